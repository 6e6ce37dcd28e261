using UnityEngine;

/// <summary>
/// Shows the character that the first win of an island's last level unlocks, in place of the
/// summary. Closing it goes on to the map, as the summary's Next does.
/// </summary>
public class CharactersDialog : MonoBehaviour
{
	public CharacterMaskSetter character;

	/// <summary>
	/// The listener is added here, so it keeps working while the dialog is hidden.
	/// </summary>
	void Awake()
	{
		gameObject.SetActive(false);
		NotificationCenter.AddListener(OnUnlockedCharacter, NotificationType.UnlockedCharacter);
	}

	void OnDestroy()
	{
		// NotificationCenter may already be removed when quitting.
		if (App.isQuitting)
		{
			return;
		}

		NotificationCenter.RemoveListener(OnUnlockedCharacter, NotificationType.UnlockedCharacter);
	}

	void OnUnlockedCharacter(Notification note)
	{
		character.SetMaskAndDisableRandomMaskChoosing((int)note.data);
		MenuManager.Instance.charactersDialog.Show();
	}

	public void OnCloseClickedMsg()
	{
		MenuManager.Instance.charactersDialog.Hide();
		MenuManager.Instance.OnNextLevelButtonClickedMsg();
		MapViewManager.Instance.OnNextLevelButtonClicked();
	}
}
