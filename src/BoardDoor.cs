using UnityEngine;

/// <summary>
/// The door in front of the board; it opens when a game starts. Opening takes DOOR_TIME and then
/// posts BoardDoorOpened. Closing at the end of a game posts BoardDoorClosed once closed, which
/// brings the summary and ends the level; closing between rounds (endless mode, a duel's anagram)
/// posts nothing.
/// </summary>
public class BoardDoor : MonoBehaviour, IDescribed
{
	private const float DOOR_TIME = 0.5f;

	private static BoardDoor _instance;

	private float _openness = 1f;
	private int _animationId;

	public static BoardDoor Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(BoardDoor)) as BoardDoor;
			}
			return _instance;
		}
	}

	private void Awake()
	{
		_instance = this;
		NotificationCenter.AddListener(OnGameStart, NotificationType.GameStart);
	}

	private void OnDestroy()
	{
		if (App.isQuitting)
		{
			return;
		}
		NotificationCenter.RemoveListener(OnGameStart, NotificationType.GameStart);
	}

	private void OnGameStart(Notification note)
	{
		Open();
	}

	public void Open()
	{
		MoveTo(1f, () => NotificationCenter.Post(NotificationType.BoardDoorOpened));
	}

	public void Close()
	{
		MoveTo(0f, null);
	}

	public static void CloseForEndOfGame()
	{
		Instance.MoveTo(0f, () => NotificationCenter.Post(NotificationType.BoardDoorClosed));
	}

	private void MoveTo(float openness, System.Action onDone)
	{
		MyTween.StopAnimation(this, _animationId);
		_animationId = MyTween.ValueTo(this, _openness, openness, DOOR_TIME, value => _openness = value, 0f, MyTween.Ease.easeOutCubic, onDone);
	}

	public string Describe()
	{
		return _openness >= 1f ? "open" : _openness <= 0f ? "closed" : "moving";
	}
}
