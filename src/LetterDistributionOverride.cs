/// <summary>
/// Replaces the number of copies of one letter in the level's letter bag.
/// </summary>
public class LetterDistributionOverride
{
	public int amount;
	public string character;
}
