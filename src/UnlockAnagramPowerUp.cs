using UnityEngine;

/// <summary>
/// The anagram screen's unlock power-up: a tap, while one is owned and the word isn't already being
/// revealed, spends one and has the word deciphered.
/// </summary>
public class UnlockAnagramPowerUp : MonoBehaviour
{
	public AnagramUI anagramUI;

	private void OnClick()
	{
		GenericInventoryManager<TypocalyptoInventoryItem> inventory = GenericInventoryManager<TypocalyptoInventoryItem>.Instance;
		if (inventory.GetItemCount(TypocalyptoInventoryItem.unlockAnagram) > 0 && !anagramUI.IsShowingWordSolution)
		{
			inventory.Consume(TypocalyptoInventoryItem.unlockAnagram);
			anagramUI.UsedUnlockAnagramPowerup();
		}
	}
}
