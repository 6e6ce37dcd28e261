using UnityEngine;

public class InGamePowerUpSlotsHider : MonoBehaviour
{
	private Vector3 _originalPos;
	
	//--------------------------------------------
    // Awake Callback
	//--------------------------------------------
	void Awake ()
	{
		// Awake runs before the first OnEnable, so this captures the layout position before any
		// tween moves it.
		_originalPos = transform.localPosition;
		NotificationCenter.AddListener(OnShowingAnagram, NotificationType.ShowingAnagram);
		NotificationCenter.AddListener(OnDecipheredWord, NotificationType.DecipheredWord);
	}

    //--------------------------------------------
    // OnDestroy Callback
	//--------------------------------------------
	void OnDestroy()
	{
		if (App.isQuitting)
			return;
		
		NotificationCenter.RemoveListener(OnShowingAnagram, NotificationType.ShowingAnagram);
		NotificationCenter.RemoveListener(OnDecipheredWord, NotificationType.DecipheredWord);
	}

    //--------------------------------------------
    // OnEnable Callback
	//--------------------------------------------
	void OnEnable() // reset position to original when enabled, such as when you go to another scene and then back to the game
	{
		// A tween may have been stopped part-way while the object was inactive, so the position is
		// restored here.
		transform.localPosition = _originalPos;
	}
	
	//--------------------------------------------
    // OnShowingAnagram Callback
	//--------------------------------------------
	void OnShowingAnagram(Notification note)
	{
		// Move powerups down a bit, to make space for the anagram at the top
		MyTween.MoveYTo (this, 100f, 0.5f, 0, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic, null, MyTween.Loop.none, int.MaxValue, false);
	}
	
	//--------------------------------------------
    // OnDecipheredWord Callback
	//--------------------------------------------
	void OnDecipheredWord(Notification note)
	{
		// Returns to the position captured in Awake, not a fixed y.
		MyTween.MoveTo(this, _originalPos, 0.5f, 0, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic, null, MyTween.Loop.none, int.MaxValue, false);
	}
}
