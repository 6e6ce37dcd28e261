using System.Collections.Generic;

/// <summary>
/// The power-up a player collects after their first duel, parsed from the Leanplum variable
/// "Multiplayer Special Offer".
/// </summary>
public class MultiplayerSpecialOfferData
{
	private bool _isEnabled = false;
	private TypocalyptoInventoryItem _powerUp = TypocalyptoInventoryItem.findLongestWord;
	private int _count;

	public bool IsEnabled
	{
		get
		{
			return _isEnabled && _count > 0;
		}
	}

	public TypocalyptoInventoryItem PowerUp
	{
		get
		{
			return _powerUp;
		}
	}

	public int Count
	{
		get
		{
			return _count;
		}
	}

	/// <summary>
	/// An unknown power-up name disables the offer.
	/// </summary>
	public void ParseFromLeanplum(Dictionary<string, object> dict)
	{
		_isEnabled = (bool) dict["isEnabled"];
		LeanplumWrapper.GetInt(dict["count"], out _count);
		if (!InventoryManager.ParseItem((string) dict["powerup"], out _powerUp))
		{
			_isEnabled = false;
		}
	}
}
