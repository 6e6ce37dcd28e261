/// <summary>
/// Kind of a level objective. Stored as one byte in level files, so the order is part of the
/// format.
/// </summary>
public enum LevelObjectiveType : byte
{
	RemoveBringToBottomTiles,
	FindSpecificWord,
	NumOfWordsStartingWithLetter,
	NumOfWordsWithLetter,
	NumOfWordsWithTwoLetters,
	NumOfXLetterWords,
	RemoveColouredTiles,
	ActivateStreamTiles,
	ActivateBombTiles,
	ActivateGemTiles
}
