/// <summary>
/// One square of a level's board as stored in the level file.
/// </summary>
public class PlaceHolderInfo
{
	public GridVector coordinates;
	public PlaceHolderType placeHolderType;
	public bool isChained;
	public string startAsLetter;
	public string startAsLetterFrench;
	public string startAsLetterItalian;
	public string startAsLetterGerman;
	public string startAsLetterSpanish;
	public string startAsLetterPortuguese;
	public string startAsLetterRussian;
	public byte blockerTierOverride;
}
