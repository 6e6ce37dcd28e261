using UnityEngine;

// A dialog for the special offer in multiplayer that is shown the first time you open a level, and the player information has arrived
public class MultiplayerCollectSpecialOfferDialog : MonoBehaviour
{
	public UISprite powerupSprite;
	public UILabel count;

	private bool _shouldShowOnViewingMap;
	
	//--------------------------------------------
    // Awake Callback
	//--------------------------------------------
	void Awake()
	{
		NotificationCenter.AddListener(OnViewingMap, NotificationType.ViewingMap);
		// Deactivating does not remove the notification listener, so OnViewingMap still runs while
		// the dialog is hidden.
		gameObject.SetActive(false); // deactivate this dialog right away when it is created
	}
	
	//--------------------------------------------
    // OnDestroy Callback
	//--------------------------------------------
	void OnDestroy()
	{
		if (App.isQuitting)
			return;
		
		NotificationCenter.RemoveListener(OnViewingMap, NotificationType.ViewingMap);
	}
	
    //--------------------------------------------
    // OnEnable Callback
	//--------------------------------------------
	void OnEnable()
	{
		// Offer data is read each time the dialog is enabled, so it shows the current offer.
		MultiplayerSpecialOfferData d = LeanplumWrapper.Instance.MultiplayerSpecialOffer;
		TypocalyptoInventoryItem item = d.PowerUp;
		powerupSprite.spriteName = item.GetSpriteName();
		count.text = "x" + d.Count;
	}
	
	//--------------------------------------------
    // OnViewingMap Callback
	//--------------------------------------------
	void OnViewingMap(Notification note)
	{
		// This is required for when the dialog is being generated - it's uncertain that the map is loaded yet. setting to delayed solves the issue
		if (_shouldShowOnViewingMap)
		{
			_shouldShowOnViewingMap = false;
			// A 0.1 s delay so the map is loaded before the dialog shows. The flag is cleared
			// first, so it is shown only once per request.
			Invoke("DelayedShowInvokeMsg", 0.1f);
		}
	}

    //--------------------------------------------
    // DelayedShowInvokeMsg Msg
	// a delay of an invoke for the method show of this script's gameobject's ScreenBase script
	//--------------------------------------------
	void DelayedShowInvokeMsg()
	{
		GetComponent<ScreenBase>().Show();
	}
	
	//--------------------------------------------
    // Show On Viewing Map
	//--------------------------------------------
	public void ShowOnViewingMap()
	{
		_shouldShowOnViewingMap = true;
	}
	
	//--------------------------------------------
    // On Collect Button Clicked MSG Msg
	//--------------------------------------------
	public void OnCollectButtonClickedMsg()
	{
		MultiplayerSpecialOfferData d = LeanplumWrapper.Instance.MultiplayerSpecialOffer;
		// Grants the powerup and clears availability in the same click, so the offer is collected
		// only once.
		GenericInventoryManager<TypocalyptoInventoryItem>.Instance.AddToItem(d.PowerUp, d.Count);
		MultiplayerManager.IsSpecialOfferAvailable = false;
	}
}
