/*
 * Tracks progress toward one goal of a level. Init zeroes the count, removes any listeners left
 * from an earlier Init and subscribes six handlers to game notifications. Each handler checks the
 * objective's type (and, for tiles, the colour) to decide whether the event counts, and Count adds
 * one and posts UpdateObjectiveHUD. Text chooses the letters for the current language,
 * GetObjectiveText formats them into the shown line, and EncodeForNetwork packs position and count
 * into two bytes. Counting goes on until DeInit removes the listeners.
 */
using UnityEngine;

/// <summary>
/// One goal of a level. While its level is running (Init to DeInit) it counts Actual from the
/// game's notifications for its type and posts UpdateObjectiveHUD with itself on each change.
/// </summary>
public class LevelObjective
{
	// The letter, letters or word the objective is about, per language, in letter keys.
	public string textEnglish;
	public string textFrench;
	public string textItalian;
	public string textGerman;
	public string textSpanish;
	public string textPortuguese;
	public string textRussian;
	public int targetValue;
	public TileColor tileColor;
	public LevelObjectiveType type;
	public int wordLength;
	public int frequencyForBringToBottom;
	// Position among the level's objectives.
	public byte index;

	private int _actual;

	public int Actual
	{
		get { return _actual; }
	}

	public bool IsMet
	{
		// Uses >=, so an objective stays met if counting passes the target.
		get { return _actual >= targetValue; }
	}

	public string Text
	{
		get
		{
			switch (Localization.language)
			{
			case "French": return textFrench;
			case "Italian": return textItalian;
			case "German": return textGerman;
			case "Spanish": return textSpanish;
			case "Portuguese": return textPortuguese;
			case "Russian": return textRussian;
			// English and any language name not listed here fall back to the English text.
			default: return textEnglish;
			}
		}
	}

	/// <summary>
	/// The objective as one line, e.g. for "objective.info.NumOfXLetterWords" = "Make {0} words of
	/// {2}+ letters": {0} target, {1} the objective's letters as shown, {2} word length.
	/// </summary>
	public string GetObjectiveText()
	{
		// The letters are converted for display before upper-casing. The format key is built from
		// the enum name, such as "objective.info.NumOfXLetterWords".
		string letters = LanguinisLetterDistributor.Instance.GetWordWithProperCharacters(Text).ToUpper();
		return string.Format(Localization.Get("objective.info." + type), targetValue, letters, wordLength);
	}

	public void SetActualForRestoringLevel(int actual)
	{
		// Sets the count directly, without posting a HUD update.
		_actual = actual;
	}

	/// <summary>
	/// {index, Actual}, the form the opponent's UpdateObjectiveMultiplayerHUD reads.
	/// </summary>
	public byte[] EncodeForNetwork()
	{
		// Actual goes over the network as a single byte, so only counts from 0 to 255 arrive
		// unchanged.
		return new byte[] { index, (byte)_actual };
	}

	public void Init()
	{
		_actual = 0;
		// Removing first means a second Init does not add a second copy of each listener.
		DeInit();
		NotificationCenter.AddListener(OnWordMatched, NotificationType.WordMatched);
		NotificationCenter.AddListener(OnRemovedColouredTile, NotificationType.RemovedColouredTile);
		NotificationCenter.AddListener(OnActivatedStreamTile, NotificationType.ActivatedStreamTile);
		NotificationCenter.AddListener(OnActivatedBombTile, NotificationType.ActivatedBombTile);
		NotificationCenter.AddListener(OnActivatedGemTile, NotificationType.ActivatedGemTile);
		NotificationCenter.AddListener(OnClearedBTBTile, NotificationType.ClearedBTBTile);
	}

	public void DeInit()
	{
		NotificationCenter.RemoveListener(OnWordMatched, NotificationType.WordMatched);
		NotificationCenter.RemoveListener(OnRemovedColouredTile, NotificationType.RemovedColouredTile);
		NotificationCenter.RemoveListener(OnActivatedStreamTile, NotificationType.ActivatedStreamTile);
		NotificationCenter.RemoveListener(OnActivatedBombTile, NotificationType.ActivatedBombTile);
		NotificationCenter.RemoveListener(OnActivatedGemTile, NotificationType.ActivatedGemTile);
		NotificationCenter.RemoveListener(OnClearedBTBTile, NotificationType.ClearedBTBTile);
	}

	public bool IsWordObjective
	{
		// Depends on the enum order: the five word kinds are the consecutive values
		// FindSpecificWord to NumOfXLetterWords.
		get { return type >= LevelObjectiveType.FindSpecificWord && type <= LevelObjectiveType.NumOfXLetterWords; }
	}

	/// <summary>
	/// Count(false) does nothing. Each true call adds one and posts, including after the target has
	/// been reached.
	/// </summary>
	private void Count(bool counts)
	{
		if (counts)
		{
			_actual++;
			NotificationCenter.Post(NotificationType.UpdateObjectiveHUD, this);
		}
	}

	private void OnWordMatched(Notification note)
	{
		// The notification data is the matched word. Both sides are lower-cased, so matching
		// ignores case, and a null Text becomes empty.
		string word = ((string)note.data).ToLower();
		string text = (Text ?? string.Empty).ToLower();
		switch (type)
		{
		case LevelObjectiveType.FindSpecificWord:
			Count(word == text);
			break;
		case LevelObjectiveType.NumOfWordsStartingWithLetter:
			Count(text.Length > 0 && word.StartsWith(text));
			break;
		case LevelObjectiveType.NumOfWordsWithLetter:
			Count(text.Length > 0 && word.Contains(text));
			break;
		case LevelObjectiveType.NumOfWordsWithTwoLetters:
			// Both letters must sit at different positions. With text "ll", the word "ball" loses
			// its first 'l' and becomes "bal", which still has an 'l', so it counts; "bal" becomes
			// "ba", which does not.
			Count(text.Length > 1 && word.IndexOf(text[0]) >= 0 && word.Remove(word.IndexOf(text[0]), 1).IndexOf(text[1]) >= 0);
			break;
		case LevelObjectiveType.NumOfXLetterWords:
			// Words longer than wordLength also count.
			Count(word.Length >= wordLength);
			break;
		}
	}

	private void OnRemovedColouredTile(Notification note)
	{
		Count(type == LevelObjectiveType.RemoveColouredTiles && ColorOf((Tile)note.data) == tileColor);
	}

	private void OnActivatedStreamTile(Notification note)
	{
		Count(type == LevelObjectiveType.ActivateStreamTiles && ColorOf((Tile)note.data) == tileColor);
	}

	private void OnActivatedBombTile(Notification note)
	{
		Count(type == LevelObjectiveType.ActivateBombTiles && ColorOf((Tile)note.data) == tileColor);
	}

	private void OnActivatedGemTile(Notification note)
	{
		// Gem and bring-to-bottom events count whatever tile they come from.
		Count(type == LevelObjectiveType.ActivateGemTiles);
	}

	private void OnClearedBTBTile(Notification note)
	{
		Count(type == LevelObjectiveType.RemoveBringToBottomTiles);
	}

	private static TileColor ColorOf(Tile tile)
	{
		// A tile that was turned into a letter counts under the colour it had before the change.
		return tile.IsLetter ? tile.PrevTileColorBeforeConvertingToLetter : tile.tileColor;
	}
}
