using System;
using System.Collections.Generic;
using System.Text;


/// <summary>
/// Dictionary contains invalid words sent by player
/// </summary>
public class InvalidWordsManager
{
    /// <summary>
    /// Every key is prefixed with Localization.language, so each language keeps its own tally and
    /// reported list.
    /// </summary>
    public const string INVALID_WORDS_KEYS_PLAYER_PREFS_KEY = "DFGgij5%4545F12";
    public const string INVALID_WORDS_VALUES_PLAYER_PREFS_KEY = "ugRjsBl34058#@";
    public const string REPORTED_WORDS_KEYS_PLAYER_PREFS_KEY = "HYidfbH576&*44";

    private static InvalidWordsManager _instance;
	#region Static Members
	/// <summary>
	/// Created on first access.
	/// </summary>
	public static InvalidWordsManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new InvalidWordsManager();
			}
			return _instance;
		}
	}
    #endregion
    #region Tally Marks Logic

    /// <summary>
    /// Save the invalid words the player has submitted
    /// </summary>
    /// <param name="invalidWords"></param>
    public void AddInvalidWords(string[] invalidWords)
    {
        Dictionary<string, int> invalidWordsFrequencyDict = LoadInvalidWordsFromPlayerPrefs();

        for (int i = 0; i < invalidWords.Length; i++)
	    {
            string word = invalidWords[i];
		    // Null or empty words are skipped. A word repeated within one call is counted once per
		    // occurrence.
		    if (string.IsNullOrEmpty(word))
            {
                continue;
            }

            if (invalidWordsFrequencyDict.ContainsKey(word))
            {
                invalidWordsFrequencyDict[word]++;   
            }
            else
            {
                invalidWordsFrequencyDict[word] = 1;
            }
        }
        SaveInvalidWordsToPlayerPrefs(invalidWordsFrequencyDict);


    }

    /// <summary>
    /// Save the latest list of invalid words in the player prefs
    /// </summary>
    /// <param name="invalidWordsFrequencyDict"></param>
    private void SaveInvalidWordsToPlayerPrefs(Dictionary<string, int> invalidWordsFrequencyDict)
    {
        // Words and counts are written as two comma-terminated lists in the same order, so entry i
        // of one matches entry i of the other. For example, "cat,dog," goes with "3,1,".
        StringBuilder wordsKeysSB = new StringBuilder();
        StringBuilder wordsValueSB = new StringBuilder();

        foreach (string word in invalidWordsFrequencyDict.Keys)
        {
            wordsKeysSB.Append(word).Append(",");
            wordsValueSB.Append(invalidWordsFrequencyDict[word]).Append(",");
        }

        AVPrefs.SetString(Localization.language + INVALID_WORDS_KEYS_PLAYER_PREFS_KEY, wordsKeysSB.ToString());
        AVPrefs.SetString(Localization.language + INVALID_WORDS_VALUES_PLAYER_PREFS_KEY, wordsValueSB.ToString());
        AVPrefs.Save();
    }

    private Dictionary<string, int> LoadInvalidWordsFromPlayerPrefs()
    {
        Dictionary<string, int> invalidWordsFrequencyDict = new Dictionary<string, int>();
        string[] words = AVPrefs.GetString(Localization.language + INVALID_WORDS_KEYS_PLAYER_PREFS_KEY, string.Empty).Split(',');
        string[] wordsValues = AVPrefs.GetString(Localization.language + INVALID_WORDS_VALUES_PLAYER_PREFS_KEY, string.Empty).Split(',');

        // Reading stops at the shorter list. The empty entry after the final comma is skipped.
        for (int i = 0; i < words.Length && i < wordsValues.Length; i++)
        {
            if (string.IsNullOrEmpty(words[i]))
            {
                continue;
            }
            // int.Parse throws if a stored count is not a number.
            int frequency = int.Parse(wordsValues[i]);
            invalidWordsFrequencyDict[words[i]] = frequency;
        }
        return invalidWordsFrequencyDict;
    }

    
    /// <summary>
    /// Get words sorted by frequency (the most common first)
    /// </summary>
    public string[] GetInvalidWordsSortedByFrequency()
    {
        Dictionary<string, int> invalidWordsFrequencyDict = LoadInvalidWordsFromPlayerPrefs();
        List<KeyValuePair<string, int>> invalidWordsList = new List<KeyValuePair<string,int>>();
        foreach (KeyValuePair<string, int> pair in invalidWordsFrequencyDict)
        {
            invalidWordsList.Add(new KeyValuePair<string, int>(pair.Key, pair.Value));
        }
        // Sorted by count, highest first. List.Sort is unstable, so words with equal counts have
        // no set order.
        invalidWordsList.Sort((pair1, pair2) => pair2.Value.CompareTo(pair1.Value));

        string[] result = new string[invalidWordsList.Count];
        for (int i = 0; i < invalidWordsList.Count; i++)
	    {
            result[i] = invalidWordsList[i].Key;
	    }

        return result;
    }

    /// <summary>
    /// Mark submitted word as reported so that when  user enters them in a game
    /// that is submitted to the server but not download the player will not be reward
    /// with more word tally marks.
    /// </summary>
    /// <param name="words"></param>
    public void MarkAsReported(string[] words)
    {
        // Each word leaves the tally and is appended to the reported list, even if it was never
        // tallied.
        Dictionary<string, int> invalidWordsFrequencyDict = LoadInvalidWordsFromPlayerPrefs();
        List<string> reportedWords = LoadReportedWordsFromPlayerPrefs();
	    {
            for (int i = 0; i < words.Length; i++)
            {
                invalidWordsFrequencyDict.Remove(words[i]);
                reportedWords.Add(words[i]);
            }
            SaveInvalidWordsToPlayerPrefs(invalidWordsFrequencyDict);
            SavedReportedWordsToPlayerPrefs(reportedWords);
	    }

    }

    public List<string> GetReportedWords()
    {
        return LoadReportedWordsFromPlayerPrefs();
    }

    private List<string> LoadReportedWordsFromPlayerPrefs()
    {
        string[] words = AVPrefs.GetString(Localization.language + REPORTED_WORDS_KEYS_PLAYER_PREFS_KEY, string.Empty).Split(',');
        List<string> reportedWords = new List<string>();
        for (int i = 0; i < words.Length; i++)
        {
            if (string.IsNullOrEmpty(words[i]))
	        {
                continue;
	        }
            reportedWords.Add(words[i]);
        }
        return reportedWords;
    }

    private void SavedReportedWordsToPlayerPrefs(List<string> reportedWords)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < reportedWords.Count; i++)
	    {
            sb.Append(reportedWords[i]).Append(',');
	    }
        AVPrefs.SetString(Localization.language + REPORTED_WORDS_KEYS_PLAYER_PREFS_KEY, sb.ToString());
        AVPrefs.Save();
    }

    /// <summary>
    /// Clears only the tally for the current language. Reported words and NumAcceptedWords stay.
    /// </summary>
    public void DeleteAllInvalidWords()
    {
        AVPrefs.DeleteKey(Localization.language + INVALID_WORDS_KEYS_PLAYER_PREFS_KEY);
        AVPrefs.DeleteKey(Localization.language + INVALID_WORDS_VALUES_PLAYER_PREFS_KEY);
        AVPrefs.Save();
    }

    private SecureIntValue _numAcceptedWords = new SecureIntValue("68hDFGhjfgh$", 7, 3, 0);
    public int NumAcceptedWords
    {
        get
        {
            return _numAcceptedWords.Value;
        }

        set
        {
            _numAcceptedWords.Value = value;
        }
    }

    /// <summary>
    /// Checks if reported words are now valid in the new dawg. i.e. the
    /// Scrabble company might have added some of the words later on and
    /// we must validate them.
    /// </summary>
    /// <param name="dawg"></param>
    public List<string> CheckForRewardForReportedWords(SharpDawg dawg)
    {
        // Matches are collected first and removed afterwards, so the indexed loop never runs over
        // a list that is shrinking.
        List<string> words = new List<string>();
        List<string> reportedWords = GetReportedWords();
        for (int i = 0; i < reportedWords.Count; i++)
	    {
            if (dawg.ContainsWord(reportedWords[i]))
            {
                words.Add(reportedWords[i]);
            }

	    }
        for (int i = 0; i < words.Count; i++)
	    {
            // List.Remove drops only the first occurrence of a word.
            reportedWords.Remove(words[i]);
        }
        SavedReportedWordsToPlayerPrefs(reportedWords);
        // One point for each accepted word in the new dictionary update!
        NumAcceptedWords += words.Count;
        return words;
    }

    public int GetNumOfInvalidWords()
    {
        string temp = AVPrefs.GetString(Localization.language + INVALID_WORDS_KEYS_PLAYER_PREFS_KEY, string.Empty);
        // Stored "cat,dog," splits into 3 entries, giving 2. An empty value splits into one empty
        // entry, giving 0.
        string[] words = temp.Split(',');
        // Every stored word is followed by a comma, so the last entry is always empty.
        return words.Length - 1;
    }

    #endregion

}
