/*
 * Shows a free power-up offer when a `GiveFreeBonusFromMatchable` notification arrives. It parses
 * the item and amount out of the notification string, fills the localized title and description,
 * and shows the screen. If the player accepts, it grants the stored item. The object hides itself
 * in `Awake` but stays subscribed until destroyed.
 */
using UnityEngine;

public class FreePowerUpForRetentionDialog : MonoBehaviour
{
	public UILabel title;
	public UILabel description;
	public Character character;

	TypocalyptoInventoryItem _powerUp;
	int _amount;
	ScreenBase _screen;

	void Awake() {
		_screen = GetComponent<ScreenBase>();
		// The listener is added before the object is deactivated, so notifications still reach it
		// while hidden.
		NotificationCenter.AddListener(OnGiveFreeBonusFromMatchable, NotificationType.GiveFreeBonusFromMatchable);
		gameObject.SetActive(false);
	}

	void OnDestroy() {
		NotificationCenter.RemoveListener(OnGiveFreeBonusFromMatchable, NotificationType.GiveFreeBonusFromMatchable);
	}

	/// <summary>
	/// Expects `note.data` to be a string split on '_'. Segment 1 names the inventory item and
	/// segment 2 is the integer amount. For example, a third segment of "3" yields the plural title
	/// with 3 filled in.
	/// </summary>
	void OnGiveFreeBonusFromMatchable(Notification note) {
		string advisorString = (string)note.data;
		string[] parts = advisorString.Split('_');
		if(InventoryManager.ParseItem (parts[1], out _powerUp)) {
			_amount = int.Parse(parts[2]);
			Mixpanel.SendEvent("Matchable Advisor", "action", "free bonus", "bonus", _powerUp.ToString(), "amount", _amount);
			if(_amount > 1) {
                title.text = string.Format(Localization.Get("freePowerUpMultiple.title"), _powerUp.GetLocalizedName(), _amount);
			} else {
                title.text = string.Format(Localization.Get("freePowerUp.title"), _powerUp.GetLocalizedName());
			}
			description.text = Localization.Get("needsToBuyPowerUpPack.description." + _powerUp);
			_screen.Show();
			character.PlayAnimation("Happy");
		} else {
			Debug.LogError("Unknown free boost in advisor " + advisorString);
			// Pauses the editor so the unknown item is noticed during play testing.
			Debug.Break();
			Mixpanel.SendEvent("Matchable Advisor", "error", "unknown free boost", "advisor", advisorString);
		}
	}

	/// <summary>
	/// Grants whatever the last successful notification parsed, so it relies on that notification
	/// having arrived first.
	/// </summary>
	public void OnAcceptClickedMsg() {
		InventoryManager.Instance.AddToItem(_powerUp, _amount);
		MatchableWrapper.Instance.RetentionAction();
	}
}
