/// <summary>
/// How a dictionary graph numbers its letters: letter i of the language's letter list has bit i
/// in a node's mask, and the end-of-word bit follows the last letter.
/// </summary>
public class DawgMetadata
{
	public int LetterNodeCount;
	// Indexed by the letter's char code, covering every key char up to 'z'.
	public int[] TranslatorChars = new int[128];

	public DawgMetadata(char[] letters)
	{
		LetterNodeCount = letters.Length;
		for (int i = 0; i < letters.Length; i++)
		{
			TranslatorChars[letters[i]] = i;
		}
	}
}
