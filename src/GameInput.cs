/// <summary>
/// The switches that gate the player's input on the board. A change of IsSwipingEnabled is posted
/// as GameInputChange, so the word button can show or hide with it.
/// </summary>
public static class GameInput
{
	public static bool IsGamePaused;
	public static bool IsGameTimerPaused;
	public static bool isSelectingTileForPowerUp;
	public static bool isWaitingForSwipeForPowerUp;
	public static bool isLetterSelectingEnabled = true;

	private static bool _isSwipingEnabled = true;

	public static bool IsSwipingEnabled
	{
		get
		{
			return _isSwipingEnabled;
		}
		set
		{
			if (_isSwipingEnabled != value)
			{
				_isSwipingEnabled = value;
				NotificationCenter.Post(NotificationType.GameInputChange, value);
			}
		}
	}
}
