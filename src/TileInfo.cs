/// <summary>
/// One entry of a level's tile distribution: a colour and its weight.
/// </summary>
public class TileInfo
{
	public int probability;
	public TileColor tileType;
}
