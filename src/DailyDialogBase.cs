using UnityEngine;

/// <summary>
/// A dialog DailyMessagesManager offers once a day, in turn with the others. Each decides for
/// itself whether to show.
/// </summary>
public abstract class DailyDialogBase : MonoBehaviour
{
	public abstract void ShowDailyDialog(int daysUnplayed);
}
