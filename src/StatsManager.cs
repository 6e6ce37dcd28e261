/*
 * Keeps the running score and word statistics for the level being played, and keeps long-lived
 * progress such as wins, losses, best scores, cached stars and play counters in AVPrefs. Callers
 * report matches, specials, combos and letters through AddToScore, and words through AddWord and
 * AddInvalidWord. Each score is looked up in a lazily built points table, added to the total and
 * posted as a notification, while the current move's scores and positions are summed until the
 * puzzle goes idle. Game-start and map notifications clear the per-level stats unless a level is
 * being resumed, in which case Serialize and Deserialize carry them across.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

public class StatsManager {

    public const int MATCH_3 = 100;
    public const int MATCH_4 = 200;
    public const int MATCH_5 = 500;

    public const int STREAM = 60;
    public const int BOMB = 540;
    public const int GEM = 60;

    public const int DOUBLE_STREAM_COMBO = 60;
    public const int STREAM_BOMB_COMBO = 60;
    public const int DOUBLE_BOMB_COMBO = 60;
    public const int STREAM_GEM_COMBO = 60;
    public const int BOMB_GEM_COMBO = 60;
    public const int DOUBLE_GEM_COMBO = 60;

    public const int MOVE_BONUS = 250;
    public const int JELLY = 20;
    public const int ICECUBE = 0;
    public const int LETTER_SCORE_MULTIPLIER = 200;

    /// <summary>
    /// Maps each stat type to one entry per AddToScore call, holding the tile count of that call,
    /// so the list length is the number of times it scored and the sum is its total tiles.
    /// </summary>
    private static Dictionary<StatType, List<int>> _stats;
    /// <summary>
    /// Built lazily by ScoreDictionary and emptied by ClearStats, so the next access rebuilds it
    /// with the letter points in effect at that time.
    /// </summary>
    private static Dictionary<StatType, int> _scoreDictionary;
    private static int _score;
    private static int _wordsFormed;
    private static int _wordsFormedIncorrectly;
    private static int _numMatches;
    public static int stripesFormed;
    public static int bombsFormed;
    public static int superBombsFormed;

    private static SecureIntValue _numOfUnlockedCharacters;

    /// <summary>
    /// These three accumulate over a single move and are reset when the puzzle reports the idle
    /// state, so a move producing several scores can show one combined total.
    /// </summary>
    private static int _scoreLastMove;
    private static Vector3 _midPointLastMove;
    private static int _numOfScoresLastMove;

    /// <summary>
    /// The two special-letter dictionaries are static field initializers, which C# runs before this
    /// constructor body, so they already exist when filled here.
    /// </summary>
    static StatsManager() {
		_stats = new Dictionary<StatType, List<int>>();

        _numOfUnlockedCharacters = new SecureIntValue("FGBSBffd234", 47, 1357, 0);

        // Registering here means these handlers are active from the first use of the class onward.
        NotificationCenter.AddListener(OnNumOfLevelsCompleted, NotificationType.NumOfLevelsCompleted);
        NotificationCenter.AddListener(OnPuzzleIdleState, NotificationType.PuzzleIdleState);
        NotificationCenter.AddListener(OnGameStart, NotificationType.GameStart);
        NotificationCenter.AddListener(OnViewingMap, NotificationType.ViewingMap);

        // The seven special letter types are mapped both ways, so tile characters can become stat
        // types and stat types can be turned back into characters to ask for their points.
        _specialLetterToChar[StatType.SpecialLetter_1] = '!';
        _specialLetterToChar[StatType.SpecialLetter_2] = '@';
        _specialLetterToChar[StatType.SpecialLetter_3] = '#';
        _specialLetterToChar[StatType.SpecialLetter_4] = '$';
        _specialLetterToChar[StatType.SpecialLetter_5] = '%';
        _specialLetterToChar[StatType.SpecialLetter_6] = '^';
        _specialLetterToChar[StatType.SpecialLetter_7] = '&';

        _charToSpecialLetter['!'] = StatType.SpecialLetter_1;
        _charToSpecialLetter['@'] = StatType.SpecialLetter_2;
        _charToSpecialLetter['#'] = StatType.SpecialLetter_3;
        _charToSpecialLetter['$'] = StatType.SpecialLetter_4;
        _charToSpecialLetter['%'] = StatType.SpecialLetter_5;
        _charToSpecialLetter['^'] = StatType.SpecialLetter_6;
        _charToSpecialLetter['&'] = StatType.SpecialLetter_7;
    }

    public static int WordsFormed {
        get {
            return _wordsFormed;
        }
    }

    public static int NumMatches {
        get {
            return _numMatches;
        }
    }

	public static int WordsFormedIncorrectly {
        get {
            return _wordsFormedIncorrectly;
        }
    }

    /// <summary>
    /// Clears unlocked characters, every per-node best score key from 0 to NUM_OF_NODES - 1, and
    /// all cached stars.
    /// </summary>
    public static void ResetForNewPlayer()
    {
        _numOfUnlockedCharacters.Value = 0;
        for (int i = 0, count = GameConstants.NUM_OF_NODES; i < count; ++i) {
            AVPrefs.DeleteKey("BestScoreForLeaderBoard" + i);   
        }
        ResetCachedStars();
        AVPrefs.Save();
    }
    public static void IncrementLostLevel(int levelIndex)
    {
        AVPrefs.SetInt("NumLostForLevel" + levelIndex, GetNumLostForLevel(levelIndex) + 1);
        AVPrefs.Save();
    }
    public static int GetNumLostForLevel(int levelIndex)
    {
        return AVPrefs.GetInt("NumLostForLevel" + levelIndex, 0);
    }
    public static void IncrementWonLevel(int levelIndex)
    {
        AVPrefs.SetInt("NumWonForLevel" + levelIndex, GetNumWonForLevel(levelIndex) + 1);
        AVPrefs.Save();
    }
    public static int GetNumWonForLevel(int levelIndex)
    {
        return AVPrefs.GetInt("NumWonForLevel" + levelIndex, 0);
    }
    /// <summary>
    /// The level index is zero based, so index 4 counts as 5 levels completed when checking for a
    /// newly unlocked character, and the unlock dialog is requested.
    /// </summary>
    public static void JustWonLevel(int levelIndex)
    {
        MarkLevelAsWon(levelIndex);
        CheckIfUnlockedCharacter(levelIndex + 1, true);
    }
    /// <summary>
    /// Only the highest won index is stored: with 5 stored, marking 3 changes nothing and marking 7
    /// stores 7.
    /// </summary>
    public static void MarkLevelAsWon(int levelIndex)
    {
        if (!HasAlreadyWonLevel(levelIndex)) {
            AVPrefs.SetInt("WonLevel", levelIndex);
            AVPrefs.Save();
        }
    }
    public static bool HasAlreadyWonLevel(int levelIndex)
    {
        // Every index at or below the stored highest one counts as won; with nothing stored the
        // default of -1 makes every index from 0 up read as not won.
        return AVPrefs.GetInt("WonLevel", -1) >= levelIndex;
    }
	
    private static Dictionary<StatType, int> ScoreDictionary {
        get {
            // The table is also rebuilt when it is empty, which is the state ClearStats leaves it
            // in.
            if (_scoreDictionary == null || _scoreDictionary.Count == 0) {
                _scoreDictionary = new Dictionary<StatType, int>();

                _scoreDictionary.Add(StatType.Match3, MATCH_3);
                _scoreDictionary.Add(StatType.Match4, MATCH_4);
                _scoreDictionary.Add(StatType.Match5, MATCH_5);

                _scoreDictionary.Add(StatType.Stream, STREAM);
                _scoreDictionary.Add(StatType.Bomb, BOMB);
                _scoreDictionary.Add(StatType.Gem, GEM);

                _scoreDictionary.Add(StatType.DoubleStreamCombo, DOUBLE_STREAM_COMBO);
                _scoreDictionary.Add(StatType.StreamBombCombo, STREAM_BOMB_COMBO);
                _scoreDictionary.Add(StatType.DoubleBombCombo, DOUBLE_BOMB_COMBO);
                _scoreDictionary.Add(StatType.StreamGemCombo, STREAM_GEM_COMBO);
                _scoreDictionary.Add(StatType.BombGemCombo, BOMB_GEM_COMBO);
                _scoreDictionary.Add(StatType.DoubleGemCombo, DOUBLE_GEM_COMBO);

                _scoreDictionary.Add(StatType.MoveBonus, MOVE_BONUS);
                _scoreDictionary.Add(StatType.Jelly, JELLY);
                _scoreDictionary.Add(StatType.Blocker, 0);

                // score for English Letters
                for (StatType statType = StatType.Letter_A; statType <= StatType.Letter_Z; statType++) {
                    int numOfPoints = GetScoreForLetter(statType);
                    if (numOfPoints != -1) {
                        // For example, a letter worth 3 points is stored as 200 * 3 = 600.
                        _scoreDictionary.Add(statType, LETTER_SCORE_MULTIPLIER * numOfPoints);
                    }
                }

                _scoreDictionary.Add(StatType.SpecialLetter_1, LETTER_SCORE_MULTIPLIER * GetScoreForLetter(StatType.SpecialLetter_1)); 
                _scoreDictionary.Add(StatType.SpecialLetter_2, LETTER_SCORE_MULTIPLIER * GetScoreForLetter(StatType.SpecialLetter_2)); 
                _scoreDictionary.Add(StatType.SpecialLetter_3, LETTER_SCORE_MULTIPLIER * GetScoreForLetter(StatType.SpecialLetter_3)); 
                _scoreDictionary.Add(StatType.SpecialLetter_4, LETTER_SCORE_MULTIPLIER * GetScoreForLetter(StatType.SpecialLetter_4)); 
                _scoreDictionary.Add(StatType.SpecialLetter_5, LETTER_SCORE_MULTIPLIER * GetScoreForLetter(StatType.SpecialLetter_5)); 
                _scoreDictionary.Add(StatType.SpecialLetter_6, LETTER_SCORE_MULTIPLIER * GetScoreForLetter(StatType.SpecialLetter_6)); 
                _scoreDictionary.Add(StatType.SpecialLetter_7, LETTER_SCORE_MULTIPLIER * GetScoreForLetter(StatType.SpecialLetter_7)); 
            }

            return _scoreDictionary;
        }
    }

    private static void OnViewingMap(Notification note) {
        ClearStats();
    }

    private static void OnGameStart(Notification note) {
        // When resuming, the score and word lists restored by Deserialize or
        // JumpToScoreForResumingLevel must survive, and the start time is set by Deserialize
        // instead.
        if (TilePuzzleController.IsResumingALevel()) return;
        ClearStats();
        _levelTimeStart = Time.realtimeSinceStartup;
    }

	public static void AddWord(List<LetterTileInProgress> tiles) {
        // The word and its score go into two parallel comma-separated lists, so the n-th entry of
        // each belongs to the same word.
        _wordsFormed++;
        if(_wordsSpelled.Length > 0)
            _wordsSpelled.Append(',');
        int length = 0;
        for(int i = 0; i < tiles.Count; i ++)
        {
            LetterTileInProgress tile = (LetterTileInProgress)tiles[i];
			StatType type = GetStatTypeForLetter(tile.Letter);
            // Each tile adds its letter's table score times the tile multiplier; a letter stored
            // as 600 on a tile with multiplier 2 adds 1200.
            length += ScoreDictionary[type] * tile.Multiplier;
            _wordsSpelled.Append(tile.Letter);
        }
        if(_wordsSpelledScores.Length > 0)
            _wordsSpelledScores.Append(',');
        _wordsSpelledScores.Append(length.ToString());

        // The thresholds are checked in turn, so a 12-letter word unlocks all three achievements;
        // any word-related power-up used before this word blocks them, and the flag is cleared
        // after every word either way.
        if(!InGamePowerUp.usedWordRelatedPowerUp)
        {
            if(tiles.Count >= 7) AchievementsHelper.Instance.Unlock("ACHIEVEMENT_ID_7_LETTERS");
            if(tiles.Count >= 9) AchievementsHelper.Instance.Unlock("ACHIEVEMENT_ID_9_LETTERS");
            if(tiles.Count >= 12) AchievementsHelper.Instance.Unlock("ACHIEVEMENT_ID_12_LETTERS");
        }
        InGamePowerUp.usedWordRelatedPowerUp = false;
	}

    public static void AddInvalidWord(string invalidWord) {
        _wordsFormedIncorrectly++;
        if(_wordsSpelledIncorrectly.Length > 0)
            _wordsSpelledIncorrectly.Append(',');
        _wordsSpelledIncorrectly.Append(invalidWord);
        AchievementsHelper.Instance.Increment("ACHIEVEMENT_ID_PUNCTUATION");
    }

    /// <summary>
    /// Lowercase 'a' to 'z' map by offset from Letter_A, e.g. 'c' gives Letter_A + 2; any other
    /// character must be one of the seven special symbols, or the dictionary lookup throws
    /// KeyNotFoundException.
    /// </summary>
    public static StatType GetStatTypeForLetter(char c) {
        if (c >= 'a' && c <= 'z') return StatType.Letter_A + (c- 'a');

        return _charToSpecialLetter[c];
    }

    public static void AddToScore(StatType statType, int tileCount, Vector3 notificationPos, int multiplier = 1) {
        // In endless mode only stat types ordered at or after Letter_A in the enum score; match,
        // special and combo types before it are ignored entirely, including their stats.
        if (EndlessModeManager.Instance.IsPlayingEndlessMode && statType < StatType.Letter_A)
            return;

        if (!_stats.ContainsKey(statType)) {
            _stats.Add(statType, new List<int>());
        }
        _stats[statType].Add(tileCount);

        // For example, a Stream over 4 tiles with multiplier 1 adds 60 * 4 = 240.
        int score = ScoreDictionary[statType] * tileCount * multiplier;
        _score += score;
        // The posted value comes from GetStatTypeScore, which ignores the multiplier, ignores the
        // tile count for some types, and uses raw letter points for letters, so it can differ from
        // the amount added to the total.
        NotificationCenter.Post(NotificationType.UpdatedStatTypeScore, GetStatTypeScore(statType, tileCount));

        // Zero-point scores, such as blockers, get no floating text but still count toward the
        // last-move totals below.
        if (score != 0)
        {
            NotificationCenter.Post(NotificationType.CreateGameTextNotification, new GameTextNotificationInfo(score.ToString(), notificationPos));
        }

        _scoreLastMove += score;
        // Positions are summed here so GetCenterForLastScore can average them over the move.
        _midPointLastMove += notificationPos;
        _numOfScoresLastMove++;
    }

    /// <summary>
    /// This is here for counting the score for unlocking a gate
    /// We put this here because we already  have all the methods for calculating the score
    /// </summary>
    public static void SetScoreForUnlockingOfGate()
    {
        _score = 3;
    }

    /// <summary>
    /// Clears per-level state only; the AVPrefs-backed progress is not touched.
    /// </summary>
    private static void ClearStats() {
        _stats.Clear();
        _goldenLettersEarned = 0;
        _score = 0;
        _wordsSpelled.Length = 0;
        _wordsSpelledIncorrectly.Length = 0;
        _wordsSpelledScores.Length = 0;

        if (_scoreDictionary != null) {
            _scoreDictionary.Clear();
        }

        _wordsFormed = 0;
        _wordsFormedIncorrectly = 0;
        _numMatches = 0;
        stripesFormed = 0;
        bombsFormed = 0;
        superBombsFormed = 0;
        ResetLastMoveStats();
    }

    public static int GetScore() {
        return _score;
    }

    public static void JumpToScoreForResumingLevel(int score) {
        _score = score;
    }

    /// <summary>
    /// Match3, Match4, Match5, Bomb and DoubleBomb return their fixed value whatever the tile
    /// count; the other listed types scale with it.
    /// </summary>
    private static int GetStatTypeScore(StatType statType, int tileCount) {
        switch(statType) {
            case StatType.Bomb:
                return ScoreDictionary[StatType.Bomb];
            case StatType.BombGemCombo:
                return ScoreDictionary[StatType.BombGemCombo] * tileCount;
            case StatType.DoubleBombCombo:
                return ScoreDictionary[StatType.DoubleBombCombo];
            case StatType.DoubleStreamCombo:
                return ScoreDictionary[StatType.DoubleStreamCombo] * tileCount;
            case StatType.DoubleGemCombo:
                return ScoreDictionary[StatType.DoubleGemCombo] * tileCount;
            case StatType.Match3:
                return ScoreDictionary[StatType.Match3];
            case StatType.Match4:
                return ScoreDictionary[StatType.Match4];
            case StatType.Match5:
                return ScoreDictionary[StatType.Match5];
            case StatType.Stream:
                return ScoreDictionary[StatType.Stream] * tileCount;
            case StatType.StreamBombCombo:
                return ScoreDictionary[StatType.StreamBombCombo] * tileCount;
            case StatType.StreamGemCombo:
                return ScoreDictionary[StatType.StreamGemCombo] * tileCount;
            case StatType.Gem:
                return ScoreDictionary[StatType.Gem] * tileCount;
            case StatType.MoveBonus:
                return ScoreDictionary[StatType.MoveBonus] * tileCount;
            case StatType.Blocker:
                return ScoreDictionary[StatType.Blocker] * tileCount;
            case StatType.Jelly:
                return ScoreDictionary[StatType.Jelly] * tileCount;
            default:
                // Letter types use the distributor points directly, without
                // LETTER_SCORE_MULTIPLIER, so a 3-point letter over 1 tile gives 3 here while the
                // table holds 600.
                return GetScoreForLetter(statType) * tileCount;
        }
    }

    public static string GetStats() {
        var stringBuilder = new StringBuilder();
        foreach (KeyValuePair<StatType, List<int>> pair in _stats) {
            // Each line reads as the stat type followed by the number of times it scored and its
            // total tiles.
            stringBuilder.AppendLine(string.Format("{0} -> [{1}, {2}]", pair.Key, GetStatsFor(pair.Key), GetTileCount(pair.Key)));
        }
        return stringBuilder.ToString();
    }

    public static int GetStatsFor(StatType statType) {
        if (_stats.ContainsKey(statType)) {
            return _stats[statType].Count;
        }
        return 0;
    }

    private static int GetTileCount(StatType statType) {
        int count = 0;
        if (_stats.ContainsKey(statType)) {
            var list = _stats[statType];
            for (int i = 0; i < list.Count; i++) {
                count += list[i];
            }
        }
        return count;
    }

    /// <summary>
    /// Returns -1 when the distributor does not have the letter; non-letter stat types outside the
    /// special set throw from the dictionary lookup.
    /// </summary>
    private static int GetScoreForLetter(StatType statType) {
        char letterChar;
        if (statType >= StatType.Letter_A && statType <= StatType.Letter_Z) 
        {
            // For example, Letter_A + 2 becomes 'c'.
            letterChar = (char) (statType - StatType.Letter_A + 'a');
        } else {
            letterChar = _specialLetterToChar[statType];
        }
        if (LanguinisLetterDistributor.Instance.HasLetter(letterChar))
        {
            return LanguinisLetterDistributor.Instance.GetPointsForLetter(letterChar);
        }
        return -1;
    }

    public static int CalculateCachedStarsForLevelWithScore(int levelIndex, int score)
    {
        // Indices at or beyond the level count yield 0 stars and touch nothing stored.
        if (levelIndex >= GameConstants.NUM_OF_LEVELS) return 0;

        string cachedStarsForLevel = string.Format("cachedStarsForLevelIndex{0}", levelIndex);
        LevelTemplate level = LevelsManager.GetLevel(levelIndex);
        // The star type from the level's thresholds is stored as an int.
        int multipliedScore = (int)level.GetStarTypeFromScore(score);
        // Only a better result is kept, but the star count for this score is returned even when it
        // is lower than the cached one.
        if (multipliedScore > GetCachedStarsForLevel(levelIndex))
        {
            AVPrefs.SetInt(cachedStarsForLevel, multipliedScore);
        }
        return multipliedScore;
    }

    public static int GetCachedStarsForLevel(int levelIndex)
    {
        if (levelIndex >= GameConstants.NUM_OF_LEVELS) return 0;

        string cachedStarsForLevel = string.Format("cachedStarsForLevelIndex{0}", levelIndex);
        return AVPrefs.GetInt(cachedStarsForLevel, 0);
    }

    public static void ResetCachedStars()
    {
        for (int i = 0; i < GameConstants.NUM_OF_LEVELS; ++i) {
            AVPrefs.DeleteKey(string.Format("cachedStarsForLevelIndex{0}", i));
        }
        AVPrefs.Save();
    }
    public static void ResetCachedStarsForLevel(int levelIndex)
    {
        AVPrefs.DeleteKey(string.Format("cachedStarsForLevelIndex{0}", levelIndex));
    }

    /// <summary>
    /// An island covers the levels from its start index up to one before the next island's start,
    /// e.g. starts 10 and 20 give levels 10 to 19.
    /// </summary>
    public static int NumOfStarsForIsland(int islandIndex) {
        int startLevelIndex = MapViewManager.GetStartLevelIndexOfIsland(islandIndex);
        int endLevelIndex = MapViewManager.GetStartLevelIndexOfIsland(islandIndex + 1) - 1;

        int total = 0;
        for (int i = startLevelIndex; i <= endLevelIndex; ++i) {
            total += GetCachedStarsForLevel(i);
        }
        return total;
    }

    public static int NumOfStarsInAllIslands {
        get {
            int total = 0;
            for (int i = 0; i < GameConstants.NUM_OF_ISLANDS; ++i) {
                total += NumOfStarsForIsland(i);
            }
            return total;
        }
    }

    public static int TotalPlays {
        get {
            return AVPrefs.GetInt("totalLevelsPlayed", 0);
        } set {
            AVPrefs.SetInt("totalLevelsPlayed", value);
            AVPrefs.Save();
        }
    }

    public static int TotalWins {
        get {
            return AVPrefs.GetInt("totalLevelsWon", 0);
        } set {
            AVPrefs.SetInt("totalLevelsWon", value);
            AVPrefs.Save();
        }
    }

    public static int GetBestScoreForLevel(int levelIndex) {
        int leaderBoardId = MapViewManager.GetLeaderBoardIdForLevelIndex(levelIndex);
        // Levels with no leaderboard id (-1) report a best score of 0.
        if (leaderBoardId == -1){
            return 0;
        }
        return GetBestScoreForLeaderBoard(leaderBoardId);
    }

    public static void SetBestScoreForLevel(int levelIndex, int score) {
        int leaderBoardId = MapViewManager.GetLeaderBoardIdForLevelIndex(levelIndex);
        // A new best deletes the level's cached stars, so GetCachedStarsForLevel reads 0 until
        // CalculateCachedStarsForLevelWithScore stores them again.
        if (SetBestScoreForLeaderBoard(leaderBoardId, score)) {
            ResetCachedStarsForLevel(levelIndex);
        }
    }

    public static int GetBestScoreForLeaderBoard(int leaderBoardId) {
        return AVPrefs.GetInt("BestScoreForLeaderBoard" + leaderBoardId, 0);
    }

    /// <summary>
    /// Returns true only when the score is strictly higher than the stored best, which is also when
    /// it is written and saved.
    /// </summary>
    public static bool SetBestScoreForLeaderBoard(int leaderBoardId, int score) {
        if (score > GetBestScoreForLeaderBoard(leaderBoardId)) {
            AVPrefs.SetInt("BestScoreForLeaderBoard" + leaderBoardId, score);
            AVPrefs.Save();
            return true;
        }
        return false;
    }

    private static void OnNumOfLevelsCompleted(Notification note) {
        int numOfLevelsCompleted = (int)note.data;

        AVPrefs.SetInt("numOfLevelsCompleted", numOfLevelsCompleted);
        AVPrefs.Save();

        // The data is a count, so the last completed level is the count minus one; no unlock
        // dialog is requested on this path.
        int levelIndex = numOfLevelsCompleted - 1;
        MarkLevelAsWon(levelIndex);
        CheckIfUnlockedCharacter(numOfLevelsCompleted, false);
    }

    public static int NumOfLevelsCompleted {
        get {
            return AVPrefs.GetInt("numOfLevelsCompleted", 0);
        }
    }

    private static void CheckIfUnlockedCharacter(int numOfLevelsCompleted, bool shouldShowUnlockedCharacterDialog) {
        int characterIndex = MapViewManager.GetMaskIndexForLevel(numOfLevelsCompleted);
        // The unlocked count only ever rises, and the posted mask is the new count minus one, e.g.
        // a mask index of 3 posts 2.
        if (characterIndex > _numOfUnlockedCharacters.Value) {
            _numOfUnlockedCharacters.Value = characterIndex;

            int mask = characterIndex - 1;
            if (shouldShowUnlockedCharacterDialog) {
                NotificationCenter.Post(NotificationType.UnlockedCharacter, mask);
            }
        }
    }

    public static int NumOfUnlockedCharacters {
        get {
            return _numOfUnlockedCharacters.Value;
        }
    }

    private static void ResetLastMoveStats() {
      _scoreLastMove = 0;
      _midPointLastMove = Vector3.zero;
      _numOfScoresLastMove = 0;
    }

    /// <summary>
    /// The average is taken over the scores summed during the current move.
    /// </summary>
    public static Vector3 GetCenterForLastScore() {
        return _midPointLastMove/_numOfScoresLastMove;
    }

    private static void OnPuzzleIdleState(Notification note) {
        // A single score already showed its own floating text, so the combined total is shown only
        // when the move produced two or more; e.g. scores at (0,0,0) and (2,4,0) center the text
        // at (1,2,0).
        if (_numOfScoresLastMove > 1) {
            NotificationCenter.Post(NotificationType.CreateLastMoveTotalScoreNotification, new GameTextNotificationInfo(_scoreLastMove.ToString(),GetCenterForLastScore()));
        }
        ResetLastMoveStats();
    }


    public static bool HasAlreadyGotAllStarsForIsland(int islandIndex) {
        return AVPrefs.GetInt("GotAllStarsForIsland" + islandIndex, 0) == 1;
    }

    public static void GotAllStarsForIsland(int islandIndex) {
        AVPrefs.SetInt("GotAllStarsForIsland" + islandIndex, 1);
        AVPrefs.Save();
    }

    /// <summary>
    /// Real time is used, so the value is measured from the last game start or restored duration.
    /// </summary>
    public static float GetLevelDuration() {
        return Time.realtimeSinceStartup - _levelTimeStart;
    }

    public static string WordsSpelledAsCSV {
        get {
            return _wordsSpelled.ToString();
        }
    }

    public static string WordsSpelledIncorrectlyAsCSV {
        get {
            return _wordsSpelledIncorrectly.ToString();
        }
    }

    public static string WordsSpelledScoresAsCSV
    {
        get {
            return _wordsSpelledScores.ToString();
        }
    }

    private static float _levelTimeStart;
    private static StringBuilder _wordsSpelled = new StringBuilder();
    private static StringBuilder _wordsSpelledIncorrectly = new StringBuilder();
    private static StringBuilder _wordsSpelledScores = new StringBuilder();
    private static Dictionary<StatType, char> _specialLetterToChar = new Dictionary<StatType, char>();
    private static Dictionary<char, StatType> _charToSpecialLetter = new Dictionary<char, StatType>();
    private static int _goldenLettersEarned=0;

    /// <summary>
    /// The write order must match Deserialize field for field; the level is saved as an elapsed
    /// duration rather than a start time, and match and golden letter counts are not written.
    /// </summary>
    public static void Serialize(System.IO.BinaryWriter b)
    {
        b.Write(_score);
        b.Write(_wordsFormed);
        b.Write(_wordsFormedIncorrectly);
        b.Write(stripesFormed);
        b.Write(bombsFormed);
        b.Write(superBombsFormed);
        b.Write(GetLevelDuration());
        b.Write(_wordsSpelled.ToString());
        b.Write(_wordsSpelledIncorrectly.ToString());
        b.Write(_wordsSpelledScores.ToString());  
    }
        
    public static void Deserialize(System.IO.BinaryReader b)
    {
        _score = b.ReadInt32();
        _wordsFormed = b.ReadInt32();
        _wordsFormedIncorrectly = b.ReadInt32();
        stripesFormed = b.ReadInt32();
        bombsFormed = b.ReadInt32();
        superBombsFormed = b.ReadInt32();

        float levelDurationFromSave = b.ReadSingle();
        // Rebasing the start time keeps GetLevelDuration continuous: a saved 42.5 seconds restored
        // at time 100 gives a start of 57.5.
        _levelTimeStart = Time.realtimeSinceStartup - levelDurationFromSave;

        // The restored text is appended to what the builders already hold.
        _wordsSpelled.Append(b.ReadString());
        _wordsSpelledIncorrectly.Append(b.ReadString());
        _wordsSpelledScores.Append(b.ReadString());
    }

    public static void AddGoldenLetter()
    {
        _goldenLettersEarned++;
    }

    public static int GoldenLettersEarned
    {
        get
        {
            return _goldenLettersEarned;
        }
    }

    /// <summary>
    /// The word is lowercased first so each character maps through GetStatTypeForLetter; an invalid
    /// word scores 0, and letter multipliers from tiles play no part here.
    /// </summary>
    public static int GetScoreForWord(string word)
    {
        word = word.ToLower();
        int length = 0;
        if (WordMatcher.Instance.IsWordValid(word)) {
            for (int i = 0; i < word.Length; i++) {
                StatType type = GetStatTypeForLetter(word[i]);
                length += ScoreDictionary[type];
            }
        }
        return length;
    }

    public static int TimesPlayedEndless
    {
        get {
            return AVPrefs.GetInt("TimesPlayedEndless", 0);
        }
        set {
            AVPrefs.SetInt("TimesPlayedEndless", value);
            AVPrefs.Save();
        }
    }
    public static int TimesPlayedMultiplayer
    {
        get {
            return AVPrefs.GetInt("TimesPlayedMultiplayer", 0);
        }
        set {
            AVPrefs.SetInt("TimesPlayedMultiplayer", value);
            AVPrefs.Save();
        }
    }
    public static void AddNumMatches(int amount) {
        _numMatches += amount;
    }

    public static int SpendCount
    {
        get {
            return AVPrefs.GetInt("SpendCount", 0);
        }
        set {
            AVPrefs.SetInt("SpendCount", value);
            AVPrefs.Save();
        }
    }
}
