/*
 * Stores only a language string and the wordsCSV string as public fields, with no methods of its
 * own.
 */
using UnityEngine;

public class WordsValidation : MonoBehaviour
{
	public string language;
	public string wordsCSV;
}
