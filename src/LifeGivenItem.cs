using System;

/// <summary>
/// A friend sent a life: accepting adds it, once the request is deleted so it cannot be taken
/// twice.
/// </summary>
public class LifeGivenItem : RequestItem
{
	protected override void Accept(Action<bool> onComplete)
	{
		MessageCenter.Instance.DeleteRequest(_request, isSuccessful => {
			if (isSuccessful)
			{
				GenericInventoryManager<TypocalyptoInventoryItem>.Instance.AddToItem(TypocalyptoInventoryItem.lives, 1);
			}
			onComplete(isSuccessful);
		});
	}
}
