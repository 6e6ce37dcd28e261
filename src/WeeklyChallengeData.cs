/*
 * Holds the current weekly challenge: one letter picked from the number of weeks since a
 * configured start date, a target count of golden tiles, a per-day chance that a tile of that
 * letter turns golden, and the chest prizes. ParseFromLeanplum loads the configuration and must
 * run before the other members give meaningful results. It calls UpdateWeeklyChallenge, which
 * derives the letter, the week's end date and _id. _id keys the stored progress, so each week and
 * letter starts with fresh counts. Game notifications drive the rest: game start picks the day's
 * chance, matched words add golden tiles, and a language change re-picks the letter.
 */
using System;
using System.Collections.Generic;

public class WeeklyChallengeData
{
	/// <summary>
	/// OnGameStart divides SecondsLeft by this to get whole days remaining.
	/// </summary>
	const int SECONDS_IN_A_DAY = 60 * 60 * 24;
	const int DAYS_IN_A_WEEK = 7;

	DateTime _startDate;

	ChestLoot[] _chestLoot;

	int _letterIndex;
	/// <summary>
	/// IsLetterGolden reads this at _currentDayIndex, which runs from 0 to 6, so the list needs at
	/// least seven entries.
	/// </summary>
	List<float> _daysGoldenLetterProbabilities;

	/// <summary>
	/// Set only by OnGameStart, so it stays 0 until the first game start.
	/// </summary>
	int _currentDayIndex;

	/// <summary>
	/// Because this starts at construction time, the challenge counts as ended until
	/// UpdateWeeklyChallenge sets a real end date.
	/// </summary>
	DateTime _endDate = DateTime.UtcNow;
	string _id = string.Empty;
	char _letter = 'a';
	int _targetGoldTiles;
	bool _isEnabledFromLeanplum;

	public WeeklyChallengeData()
	{
		NotificationCenter.AddListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.AddListener(OnChangedLanguage, NotificationType.ChangedLanguage);
		NotificationCenter.AddListener(OnPreWordMatched, NotificationType.PreWordMatched);
		DebugViewManager.OnDebugView += OnDebugView;
	}

	public ChestLoot[] ChestLoot
	{
		get { return _chestLoot; }
	}

	public char Letter
	{
		get { return _letter; }
	}

	public int MaskIndex
	{
		get { return GetMaskIndexForLetterIndex(_letterIndex); }
	}

	public int WordsToForm
	{
		get { return _targetGoldTiles; }
	}

	public bool IsEnabled
	{
		get
		{
			//Enable only if the player is not new so that we dont have 6 windows at the same time ("Get free hearts", "Watch this video", "Weekly challenge" etc.)
			return _isEnabledFromLeanplum && !Mixpanel.IsFirstSession && StatsManager.NumOfLevelsCompleted >= 5;
		}
	}

	~WeeklyChallengeData()
	{
		if (App.isQuitting)
			return;

		NotificationCenter.RemoveListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.RemoveListener(OnChangedLanguage, NotificationType.ChangedLanguage);
		NotificationCenter.RemoveListener(OnPreWordMatched, NotificationType.PreWordMatched);
		DebugViewManager.OnDebugView -= OnDebugView;
	}

	void OnDebugView()
	{
		if (UnityEngine.GUILayout.Button("Reset Weekly Challenge Gold Counter"))
		{
			HasAlreadySeenThisWeeklyChallenge = false;
			HasAlreadyWonWeeklyChallenge = false;
			NumOfGoldenTilesUsed = 0;
			DebugViewManager.isShowingDebug = false;
		}

		if (UnityEngine.GUILayout.Button("Complete Weekly Challenge (In-Game)"))
		{
			NumOfGoldenTilesUsed = _targetGoldTiles;
			DebugViewManager.isShowingDebug = false;
		}

		if (UnityEngine.GUILayout.Button("Always get gold letter (In-Game)"))
		{
			// Sets every day's chance to 1, so while the challenge runs nearly every tile of the
			// letter rolls golden.
			for (int i = 0; i < _daysGoldenLetterProbabilities.Count; i++)
				_daysGoldenLetterProbabilities[i] = 1;
			DebugViewManager.isShowingDebug = false;
		}
	}

	public bool ParseFromLeanplum(Dictionary<string, object> dict)
	{
		// Each key is read with a direct cast, so a missing key or a value of another type throws
		// instead of returning false.
		string daysGoldenLetterProbabilities = (string)dict["daysGoldenLetterProbabilities"];
		_daysGoldenLetterProbabilities = InventoryManager.ParseFloats(daysGoldenLetterProbabilities);

		LeanplumWrapper.GetInt(dict["wordsToForm"], out _targetGoldTiles);
		_isEnabledFromLeanplum = (bool)dict["isEnabled"];

		string prizesStr = (string)dict["prizes"];
		List<TypocalyptoInventoryItem> items = InventoryManager.ParseItems(prizesStr);

		// The probabilities, target and enabled flag are already stored at this point, so they
		// keep their new values even when a check below returns false.
		if (items.Count == 0)
		{
			Log("prizes empty");
			return false;
		}

		string prizeCountsStr = (string)dict["prizeCounts"];
		List<int> counts = InventoryManager.ParseIntegers(prizeCountsStr);

		if (counts.Count == 0)
		{
			Log("prizeCounts empty");
			return false;
		}

		string weightsStr = (string)dict["prizeWeights"];
		List<int> weights = InventoryManager.ParseIntegers(weightsStr);

		if (weights.Count == 0)
		{
			Log("weights empty");
			return false;
		}

		// Items, counts and weights are combined by position below, so all three lists must have
		// the same length.
		if (items.Count != counts.Count || items.Count != weights.Count)
		{
			Log("prizeCounts, prizes and weights do not have the same number of entries");
			return false;
		}

		string startStr = (string)dict["starts"];
		_startDate = Mixpanel.ParseTimeStampInUtc(startStr);

		// Must run before the return, which reads the end date through
		// IsWeeklyChallengeStillRunning.
		UpdateWeeklyChallenge();

		_chestLoot = new ChestLoot[items.Count];

		for (int i = 0; i < items.Count; i++)
		{
			var loot = _chestLoot[i] = new ChestLoot();
			loot.prize = new ChestPrizeData();
			loot.prize.item = items[i];
			loot.prize.count = counts[i];
			loot.weight = weights[i];
		}

		return IsWeeklyChallengeStillRunning;
	}

	public void UpdateWeeklyChallenge()
	{
		TimeSpan diffTime = new TimeSpan(DateTime.UtcNow.Ticks - _startDate.Ticks);
		Log("Diff days :" + diffTime.Days + "," + diffTime.TotalDays);

		int numOfWeeks = diffTime.Days / DAYS_IN_A_WEEK;
		// Week numbers wrap around the current language's characters. Example: with a start 20
		// days ago, Days is 20, numOfWeeks is 2, and with 26 characters the letter index is 2.
		_letterIndex = numOfWeeks % LanguinisLetterDistributor.Instance.NumOfCharacersInCurrentLanguage;
		_letter = LanguinisLetterDistributor.Instance.GetCurrentLanguageCharacterAtIndex(_letterIndex);
		Log("Letter: " + _letter + " " + _letterIndex);

		//the + 1 is because dialy reward are always a day late
		_endDate = _startDate.AddDays(DAYS_IN_A_WEEK * (numOfWeeks + 1));

		// Re-reads the letter and ends the challenge at once if this language has no character at
		// the index.
		UpdateLetterAccordingToCurrentLanguage();
		// In the example, the end date is the start plus 21 days, one day from now. Pairing it
		// with the letter means a new week or a new letter reads fresh stored counters.
		_id = string.Format("{0} - {1}", _endDate.ToString(), Letter);

		Log("Id is " + _id);
	}

	public int GetNextLetterIndex()
	{
		TimeSpan diffTime = new TimeSpan(DateTime.UtcNow.Ticks - _startDate.Ticks);

		int numOfWeeks = diffTime.Days / DAYS_IN_A_WEEK;
		numOfWeeks++;
		// Uses the same week count one week ahead: at 20 days it gives 3 modulo the character
		// count.
		return numOfWeeks % LanguinisLetterDistributor.Instance.NumOfCharacersInCurrentLanguage;
	}

	public int SecondsLeft
	{
		get
		{
			// Clamped so callers get 0 rather than a negative count once the end date has passed.
			return UnityEngine.Mathf.Max(0, (int)(_endDate - DateTime.UtcNow).TotalSeconds);
		}
	}

	public string GetFormattedTimeLeft()
	{
		return UIUtils.FormatSecondsWithDays(SecondsLeft, "weeklyChallenge.daysLeft");
	}

	public bool IsWeeklyChallengeStillRunning
	{
		get
		{
			return IsEnabled && (_endDate - DateTime.UtcNow).TotalSeconds >= 0;
		}
	}

	public bool IsLetterGolden(char letter)
	{
		// Gold is rolled only for the challenge letter, while the week runs, before it is won, and
		// once probabilities have been parsed.
		if (!HasAlreadyWonWeeklyChallenge && IsWeeklyChallengeStillRunning && letter == _letter && _daysGoldenLetterProbabilities != null)
		{
			float random = UnityEngine.Random.value;
			Log("Random value is " + random + " vs probability " + _daysGoldenLetterProbabilities[_currentDayIndex]);
			// Example: a day chance of 0.3 makes about three rolls in ten golden.
			return random < _daysGoldenLetterProbabilities[_currentDayIndex];
		}

		return false;
	}

	void UpdateLetterAccordingToCurrentLanguage()
	{
		_letter = LanguinisLetterDistributor.Instance.GetCurrentLanguageCharacterAtIndex(_letterIndex);
		// The code treats '-' as meaning no letter at this index. Moving the end date to now makes
		// SecondsLeft 0, and the running check fails from then on.
		if (_letter == '-')
		{
			Log(string.Format("Corresponding {0}th Letter for {1} not available. Disabling weekly challenge", _letterIndex, Localization.language));
			_endDate = DateTime.UtcNow;
		}
		else
		{
			Log("Letter to find is " + LanguinisLetterDistributor.Instance.GetCharacterToDisplay(_letter));
		}
	}

	/// <summary>
	/// Maps whole days remaining to a 0-based day index. Example: 3 days left gives day 4, index 3;
	/// 0 days gives index 6; 7 or more gives index 0.
	/// </summary>
	void OnGameStart(Notification note)
	{
		int secondsLeft = SecondsLeft;
		// Despite its name, this holds whole days left: 2.5 days left gives 2.
		int daysElapsed = secondsLeft / SECONDS_IN_A_DAY;
		int dayIndex;
		if (daysElapsed <= 0)
			dayIndex = 7;
		else if (daysElapsed >= 7)
			dayIndex = 1;
		else
			dayIndex = 7 - daysElapsed;

		// Converts the 1-to-7 day number into the 0-based index that IsLetterGolden reads.
		_currentDayIndex = dayIndex - 1;
	}

	void OnChangedLanguage(Notification note)
	{
		// Leaves _id unchanged, so stored progress stays keyed to the letter set by the last
		// UpdateWeeklyChallenge.
		UpdateLetterAccordingToCurrentLanguage();
	}

	void OnPreWordMatched(Notification note)
	{
		if (!IsWeeklyChallengeStillRunning)
			return;

		string wordInProgress = (string)note.data;
		// note.data is the matched word; only words containing the challenge letter add their
		// golden tiles.
		if (wordInProgress.Contains(_letter.ToString()))
		{
			int numOfGoldenTiles = WordInProgressManager.Instance.NumOfGoldenTilesInCurrentWord;
			if (numOfGoldenTiles > 0)
			{
				NumOfGoldenTilesUsed += numOfGoldenTiles;
				Log("Num of words for weekly challenge " + NumOfGoldenTilesUsed);

				// This is an equality test, so the flag is set only by the match that brings the
				// total exactly to the target, e.g. 9 plus 1 with a target of 10.
				if (NumOfGoldenTilesUsed == _targetGoldTiles) // Hide gameplay window so that we don't show more dialogs afterwards
					IsPlayerClaimingPrize = true;
			}
		}
	}

	public int NumOfGoldenTilesUsed
	{
		// Stored under the week's _id and saved on every write.
		get { return AVPrefs.GetInt(_id); }
		set
		{
			AVPrefs.SetInt(_id, value);
			AVPrefs.Save();
		}
	}

	public bool HasAlreadySeenThisWeeklyChallenge
	{
		get { return AVPrefs.GetInt("hasAlreadySeenWeeklyChallenge" + _id) == 1; }
		set
		{
			AVPrefs.SetInt("hasAlreadySeenWeeklyChallenge" + _id, value ? 1 : 0);
			AVPrefs.Save();
		}
	}

	public bool HasAlreadyWonWeeklyChallenge
	{
		get { return AVPrefs.GetInt("hasAlreadyWonWeeklyChallenge" + _id) == 1; }
		set
		{
			AVPrefs.SetInt("hasAlreadyWonWeeklyChallenge" + _id, value ? 1 : 0);
			AVPrefs.Save();
		}
	}

	public bool IsPlayerClaimingPrize
	{
		// Uses one fixed key, so this flag is shared across weeks and does not depend on _id.
		get { return AVPrefs.GetInt("fghbounjRTH456$32dgfg") == 1; }
		set
		{
			AVPrefs.SetInt("fghbounjRTH456$32dgfg", value ? 1 : 0);
			AVPrefs.Save();
		}
	}

	public int GetMaskIndexForLetterIndex(int letterIndex)
	{
		// Wraps indexes past 25, so index 27 gives mask 1.
		return letterIndex % 26;
	}

	private void Log(string s)
	{
	}
}
