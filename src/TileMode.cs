/// <summary>
/// Bit values: combos are recognised by or-ing and and-ing two tiles' modes.
/// </summary>
public enum TileMode
{
	Normal = 1,
	Striped = 2,
	Bomb = 8,
	SuperBomb = 16,
	BringToBottom = 32
}
