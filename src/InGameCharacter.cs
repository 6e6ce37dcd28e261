/// <summary>
/// A freed character standing on the board's bridge, kept by InGameCharacterController.
/// </summary>
public class InGameCharacter : Character
{
	private void OnDestroy()
	{
		if (!App.isQuitting && InGameCharacterController.Instance != null)
		{
			InGameCharacterController.Instance.characters.Remove(this);
		}
	}
}
