/// <summary>
/// The six tile colours are 0 to 5, so they index per-colour arrays and bitmask layers directly.
/// Unset is layer 6; Letter and None follow.
/// </summary>
public enum TileColor
{
	Blue,
	Red,
	Green,
	Cyan,
	Yellow,
	Pink,
	Unset,
	Letter,
	None
}
