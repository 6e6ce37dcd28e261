using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Owns the dictionary of the current language (Resources/dawg{language}) and the word being
/// built from the selected letters. ProcessWordImmediately checks that word: a word in the
/// dictionary posts PreWordMatched, and WordMatched once its letters have flown
/// (WordMatchAnimationComplete), when its tiles are removed; any other posts WordDoesNotExist.
/// </summary>
public class WordMatcher : MonoBehaviour
{
	public const int MIN_WORD_LENGTH = 3;
	public const int MAX_WORD_LENGTH = 15;

	private static WordMatcher _instance;

	private SharpDawg _dictionary;
	// The word being built; a joker letter has no tile.
	private List<Tile> _tiles = new List<Tile>();
	private StringBuilder _word = new StringBuilder();
	private int _jokerIndex = -1;
	// Tiles of the matched word, removed when its animation completes.
	private List<Tile> _matchedTiles = new List<Tile>();
	private int _lastWordLength = MIN_WORD_LENGTH;
	private bool _hasCheckedReportedWords;

	public static WordMatcher Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(WordMatcher)) as WordMatcher;
			}
			return _instance;
		}
	}

	public bool IsDictionaryLoaded
	{
		get { return _dictionary != null && _dictionary.IsInitialised; }
	}

	void Awake()
	{
		_instance = this;
		LoadDictionary();
		NotificationCenter.AddListener(OnLetterSelected, NotificationType.LetterSelected);
		NotificationCenter.AddListener(OnLetterDeselected, NotificationType.LetterDeselected);
		NotificationCenter.AddListener(OnAddJokerLetter, NotificationType.AddJokerLetter);
		NotificationCenter.AddListener(OnSetJokerLetter, NotificationType.SetJokerLetter);
		NotificationCenter.AddListener(OnSelectedLetterRemoved, NotificationType.SelectedLetterRemoved);
		NotificationCenter.AddListener(OnProcessWordImmediately, NotificationType.ProcessWordImmediately);
		NotificationCenter.AddListener(OnWordMatchAnimationComplete, NotificationType.WordMatchAnimationComplete);
		NotificationCenter.AddListener(OnWordCancelled, NotificationType.WordCancelled);
		NotificationCenter.AddListener(OnNewBoard, NotificationType.GameStart);
		NotificationCenter.AddListener(OnNewBoard, NotificationType.KillLevel);
		NotificationCenter.AddListener(OnChangedLanguage, NotificationType.ChangedLanguage);
	}

	void OnDestroy()
	{
		if (App.isQuitting)
		{
			return;
		}
		NotificationCenter.RemoveListener(OnLetterSelected, NotificationType.LetterSelected);
		NotificationCenter.RemoveListener(OnLetterDeselected, NotificationType.LetterDeselected);
		NotificationCenter.RemoveListener(OnAddJokerLetter, NotificationType.AddJokerLetter);
		NotificationCenter.RemoveListener(OnSetJokerLetter, NotificationType.SetJokerLetter);
		NotificationCenter.RemoveListener(OnSelectedLetterRemoved, NotificationType.SelectedLetterRemoved);
		NotificationCenter.RemoveListener(OnProcessWordImmediately, NotificationType.ProcessWordImmediately);
		NotificationCenter.RemoveListener(OnWordMatchAnimationComplete, NotificationType.WordMatchAnimationComplete);
		NotificationCenter.RemoveListener(OnWordCancelled, NotificationType.WordCancelled);
		NotificationCenter.RemoveListener(OnNewBoard, NotificationType.GameStart);
		NotificationCenter.RemoveListener(OnNewBoard, NotificationType.KillLevel);
		NotificationCenter.RemoveListener(OnChangedLanguage, NotificationType.ChangedLanguage);
	}

	/// <summary>
	/// The graph numbers the language's letters in the order LanguinisLetterDistributor sorts
	/// them. The graph is parsed on a background thread; IsDictionaryLoaded turns true after.
	/// </summary>
	private void LoadDictionary()
	{
		_dictionary = null;
		TextAsset data = Resources.Load<TextAsset>("dawg" + Localization.language);
		if (data == null)
		{
			Debug.LogError("No dictionary for " + Localization.language);
			return;
		}
		LanguinisLetterDistributor distributor = LanguinisLetterDistributor.Instance;
		// Rebuilds the letter tables for the current language before they are read.
		distributor.GetCurrentLanguageCharacterAtIndex(0);
		_dictionary = new SharpDawg(new DawgMetadata(distributor.GetLettersUsedInCurrentLanguage()));
		_dictionary.Initialize(data.bytes);
		Resources.UnloadAsset(data);
	}

	private void OnChangedLanguage(Notification note)
	{
		LoadDictionary();
		_hasCheckedReportedWords = false;
	}

	/// <summary>
	/// Once a dictionary is loaded, words the player reported that it now holds are credited.
	/// </summary>
	void Update()
	{
		if (!_hasCheckedReportedWords && IsDictionaryLoaded)
		{
			_hasCheckedReportedWords = true;
			InvalidWordsManager.Instance.CheckForRewardForReportedWords(_dictionary);
		}
	}

	public bool IsWordValid(string word)
	{
		if (!IsDictionaryLoaded || string.IsNullOrEmpty(word) || word.Length < MIN_WORD_LENGTH)
		{
			return false;
		}
		word = word.ToLower();
		for (int i = 0; i < word.Length; i++)
		{
			if (!LanguinisLetterDistributor.Instance.HasLetter(word[i]))
			{
				return false;
			}
		}
		return _dictionary.ContainsWord(word);
	}

	/// <summary>
	/// Empties the word being built. Its tiles are deselected unless the word matched, in which
	/// case they are being consumed.
	/// </summary>
	public void ResetWord(bool isMatched)
	{
		if (!isMatched)
		{
			for (int i = 0; i < _tiles.Count; i++)
			{
				if (_tiles[i] != null)
				{
					_tiles[i].DeselectedLetter();
				}
			}
		}
		_tiles.Clear();
		_word.Length = 0;
		_jokerIndex = -1;
		NotificationCenter.Post(NotificationType.WordBeingBuiltUpdate, string.Empty);
	}

	/// <summary>
	/// A word of three letters, each taken from a separate entry of letters; null if none.
	/// </summary>
	public string Get3LetterWordThatCanBeFormedWith(char[] letters)
	{
		if (!IsDictionaryLoaded)
		{
			return null;
		}
		List<string> words = _dictionary.GetLongestWordsWithLetters(letters, MIN_WORD_LENGTH, MIN_WORD_LENGTH);
		return words.Count > 0 ? words[0] : null;
	}

	/// <summary>
	/// The longest words the letters can form, each letter used once; empty if none.
	/// </summary>
	public void GetLongestWordsWithLetters(char[] letters, Action<List<string>> onComplete)
	{
		GetWordsWithLetters(letters, MIN_WORD_LENGTH, Mathf.Min(letters.Length, MAX_WORD_LENGTH), onComplete);
	}

	/// <summary>
	/// Words as long as the last word matched, formed from the letters.
	/// </summary>
	public void GetWordsSameLengthAsLastWordWithLetters(char[] letters, Action<List<string>> onComplete)
	{
		GetWordsWithLetters(letters, _lastWordLength, _lastWordLength, onComplete);
	}

	private void GetWordsWithLetters(char[] letters, int minWordLength, int maxWordLength, Action<List<string>> onComplete)
	{
		onComplete(IsDictionaryLoaded ? _dictionary.GetLongestWordsWithLetters(letters, minWordLength, maxWordLength) : new List<string>());
	}

	private void Changed()
	{
		NotificationCenter.Post(NotificationType.WordBeingBuiltUpdate, _word.ToString());
	}

	private void OnLetterSelected(Notification note)
	{
		Tile tile = (Tile)note.data;
		if (_tiles.Contains(tile))
		{
			return;
		}
		_tiles.Add(tile);
		_word.Append(tile.Letter);
		Changed();
	}

	private void OnAddJokerLetter(Notification note)
	{
		_jokerIndex = _tiles.Count;
		_tiles.Add(null);
		_word.Append((char)note.data);
		Changed();
	}

	private void OnSetJokerLetter(Notification note)
	{
		if (_jokerIndex >= 0 && _jokerIndex < _word.Length)
		{
			_word[_jokerIndex] = (char)note.data;
			Changed();
		}
	}

	private void OnLetterDeselected(Notification note)
	{
		int index = (int)note.data;
		if (index < 0 || index >= _tiles.Count)
		{
			return;
		}
		_tiles.RemoveAt(index);
		_word.Remove(index, 1);
		if (index == _jokerIndex)
		{
			_jokerIndex = -1;
		}
		else if (index < _jokerIndex)
		{
			_jokerIndex--;
		}
		Changed();
	}

	/// <summary>
	/// A selected letter that leaves the board leaves the word too.
	/// </summary>
	private void OnSelectedLetterRemoved(Notification note)
	{
		int index = _tiles.IndexOf((Tile)note.data);
		if (index >= 0)
		{
			NotificationCenter.Post(NotificationType.LetterDeselected, index);
		}
	}

	private void OnWordCancelled(Notification note)
	{
		ResetWord(false);
	}

	private void OnNewBoard(Notification note)
	{
		_tiles.Clear();
		_word.Length = 0;
		_jokerIndex = -1;
		_matchedTiles.Clear();
	}

	private void OnProcessWordImmediately(Notification note)
	{
		string word = _word.ToString();
		if (word.Length == 0)
		{
			return;
		}
		if (!IsWordValid(word))
		{
			// Reset first, so the tiles are no longer selected when the rejection is heard.
			ResetWord(false);
			if (word.Length >= MIN_WORD_LENGTH)
			{
				InvalidWordsManager.Instance.AddInvalidWords(new string[] { word });
				NotificationCenter.Post(NotificationType.InvalidWordsModified);
			}
			NotificationCenter.Post(NotificationType.WordDoesNotExist, word);
			return;
		}
		_lastWordLength = word.Length;
		_matchedTiles.Clear();
		for (int i = 0; i < _tiles.Count; i++)
		{
			if (_tiles[i] != null)
			{
				_tiles[i].isLetterPartOfLastWord = true;
				_matchedTiles.Add(_tiles[i]);
			}
		}
		_tiles.Clear();
		_word.Length = 0;
		_jokerIndex = -1;
		// Posted while the tiles are still selected: they and the word row react to it.
		NotificationCenter.Post(NotificationType.PreWordMatched, word);
		for (int i = 0; i < _matchedTiles.Count; i++)
		{
			_matchedTiles[i].MarkForConsumption();
		}
		ResetWord(true);
	}

	private void OnWordMatchAnimationComplete(Notification note)
	{
		for (int i = 0; i < _matchedTiles.Count; i++)
		{
			Tile tile = _matchedTiles[i];
			if (tile != null && tile.IsLetter && tile.currentHolder != null)
			{
				TilePuzzleController.Instance.QueueTileForDeletion(tile);
			}
		}
		_matchedTiles.Clear();
		NotificationCenter.Post(NotificationType.WordMatched, (string)note.data);
	}
}
