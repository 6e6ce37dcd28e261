/*
 * Shows or hides the screen on this object from the boolean in each HighlightBoard notification,
 * and hides an active screen when the game is lost.
 */
using UnityEngine;

public class BoardHighlighter : MonoBehaviour
{
	private ScreenBase _screen;
	
	void Awake()
	{
		_screen = GetComponent<ScreenBase>();
		
		// Starts inactive; the listeners added next still receive notifications while it is
		// inactive.
		gameObject.SetActive(false);
		NotificationCenter.AddListener(OnGameLost, NotificationType.GameLost);
		NotificationCenter.AddListener(OnHighlightBoard, NotificationType.HighlightBoard);
	}
	
	void OnDestroy()
	{
		if (App.isQuitting)
		{
			return;
		}

		NotificationCenter.RemoveListener(OnGameLost, NotificationType.GameLost);
		NotificationCenter.RemoveListener(OnHighlightBoard, NotificationType.HighlightBoard);
	}
	
	void OnGameLost(Notification note)
	{
		if (_screen.gameObject.activeInHierarchy)
		{
			_screen.Hide();
		}
	}
	
	void OnHighlightBoard(Notification note)
	{
		bool highlight = (bool)note.data;
		
		if (highlight)
		{
			_screen.Show();
		}
		else
		{
			_screen.Hide();
		}
	}
}
