using UnityEngine;

/// <summary>
/// A score text to pop up at a world position.
/// </summary>
public class GameTextNotificationInfo
{
	public string text;
	public Vector3 position;

	public GameTextNotificationInfo(string text, Vector3 position)
	{
		this.text = text;
		this.position = position;
	}
}
