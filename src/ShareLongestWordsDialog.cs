/*
 * After a win, shows a summary of the words spelled in that level and lets the player share a
 * screenshot of it. OnGameWon checks the level and stars and schedules the dialog after four
 * seconds. Each enable reads parallel comma lists of words and scores, then lists up to five
 * top-scoring words plus letter and length stats, each line in the next hue color. Sharing shows
 * the screenshot-only graphics, captures the lower part of the screen, closes the dialog and posts
 * ShareScreenshot with the texture for ShareScreenshotDialog.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using Facebook.Unity;

public class ShareLongestWordsDialog : MonoBehaviour {
    public UILabel textLabel;
    public UILabel wordsLabel;
    public UILabel scoresLabel;
    public UILabel statsLabel;
    public GameObject[] enableDuringScreenshotTaking;
    public GameObject[] disableDuringScreenshotTaking;
    public Transform topAnchorForStartingScreenshotCropping;

    private void Awake () {
        // Subscribed in Awake so the win notification is still received while the dialog is
        // inactive.
        NotificationCenter.AddListener (OnGameWon, NotificationType.GameWon);
        DebugViewManager.OnDebugView += OnDebugView;
        gameObject.SetActive (false);
    }

    private void OnDestroy () {
        if (App.isQuitting) {
            return;
        }

        NotificationCenter.RemoveListener (OnGameWon, NotificationType.GameWon);
        DebugViewManager.OnDebugView -= OnDebugView;
    }

    private void OnDebugView () {
        if (GUILayout.Button ("Show Share Longest Words Dialog")) {
            GetComponent<ScreenBase> ().Show ();
            DebugViewManager.isShowingDebug = false;
        }
    }

    private void OnGameWon (Notification note) {
        int levelIndex = LevelLauncher.Instance.CurrentLevelIndex;
        int stars = StatsManager.CalculateCachedStarsForLevelWithScore (levelIndex, StatsManager.GetScore ());
        AVPrefs.Save ();

        // Shown only from the sixth level (index 5) on, and only with three stars; a win at index
        // 4 never shows it.
        if (levelIndex >= 5 && stars == 3) {
            // The coroutine runs on MenuManager because this GameObject is inactive, and Unity
            // cannot start coroutines on inactive objects.
            MenuManager.Instance.StartCoroutine (DelayedShowCoroutine ());
        }
    }

    private IEnumerator DelayedShowCoroutine () {
        yield return new WaitForSeconds (4.0f);
        GetComponent<ScreenBase> ().Show ();
    }

    private void OnEnable () {
        // Words and scores are matched by index. Empty entries, such as the one after a trailing
        // comma, are skipped.
        string[] words = StatsManager.WordsSpelledAsCSV.Split (',');
        if (words.Length == 0) {
            gameObject.SetActive (false);
            return;
        }

        textLabel.text = string.Format (Localization.Get ("shareLongestWordsDialog.text"), LevelLauncher.Instance.CurrentLevelIndex + 1);

        string[] scores = StatsManager.WordsSpelledScoresAsCSV.Split (',');
        List<WordScorePair> wordScorePairs = new List<WordScorePair> ();
        // Keys are word lengths in ascending order; values count the words of each length.
        SortedDictionary<int, int> lengthFrequency = new SortedDictionary<int, int> ();
        int totalLetters = 0;
        for (int i = 0; i < words.Length; i++) {
            if (string.IsNullOrEmpty (words [i])) {
                continue;
            }
            wordScorePairs.Add (new WordScorePair (words [i], scores [i]));
            int wordLength = words [i].Length;
            if (lengthFrequency.ContainsKey (wordLength)) {
                ++lengthFrequency [wordLength];
            } else {
                lengthFrequency [wordLength] = 1;
            }
            totalLetters += wordLength;
        }

        // Uses WordScorePair.CompareTo, so the highest scores come first.
        wordScorePairs.Sort ();

        StringBuilder wordsBuilder = new StringBuilder ();
        StringBuilder scoresBuilder = new StringBuilder ();
        int hueIndex = 0;
        // hueIndex keeps running into the stats below, so every line gets its own color.
        for (int i = 0; i < 5 && i < wordScorePairs.Count; i++) {
            Color c = LevelNode.hueColors [hueIndex++];
            string rgbString = GetNGUIRGBString (c);
            wordsBuilder.Append (rgbString);
            // The letter distributor converts the stored word to its proper characters before it
            // is upper-cased.
            string word = LanguinisLetterDistributor.Instance.GetWordWithProperCharacters (wordScorePairs [i].word);
            wordsBuilder.AppendLine (word.ToUpper ());
            scoresBuilder.Append (rgbString);
            scoresBuilder.AppendLine (wordScorePairs [i].score.ToString ());
        }
        wordsLabel.text = wordsBuilder.ToString ();
        scoresLabel.text = scoresBuilder.ToString ();

        StringBuilder statsBuilder = new StringBuilder ();
        // With five words listed, the letters line uses hue 5 and the length lines use hues 6 to
        // 9.
        Color color = LevelNode.hueColors [hueIndex++];
        string rgb = GetNGUIRGBString (color);
        statsBuilder.Append (rgb).AppendLine (string.Format (Localization.Get ("shareLongestWordsDialog.lettersUsed"), totalLetters));
        int numPopularLengths = 0;
        int[] keysArr = new int[lengthFrequency.Keys.Count];
        lengthFrequency.Keys.CopyTo (keysArr, 0);
        // Keys are walked from the longest length down and at most four get a line; lengths
        // {3,4,5,7,9} give lines for 9, 7, 5 and 4.
        for (int i = keysArr.Length - 1; i >= 0; i--) {
            int length = keysArr [i];
            if (numPopularLengths < 4) {
                color = LevelNode.hueColors [hueIndex++];
                rgb = GetNGUIRGBString (color);
                statsBuilder.Append (rgb)
                    .AppendLine (string.Format (Localization.Get ("shareLongestWordsDialog.xLetterWordsStat"), length, lengthFrequency [length]));
                numPopularLengths++;
            } else {
                break;
            }
        }
        statsLabel.text = statsBuilder.ToString ();
    }

    public void OnShareButtonClickedMsg () {
        StartCoroutine (TakeScreenshotCoroutine ());
    }

    private IEnumerator TakeScreenshotCoroutine () {
        ShowExtraGraphics (true);
        // Waiting for the end of the frame makes sure the toggled graphics are rendered before
        // ReadPixels reads the frame.
        yield return new WaitForEndOfFrame ();
        int width = Screen.width;
        // The height is the screen y of a point 40 units above the anchor, so the capture covers
        // the full width from the screen bottom up to there.
        int height = (int)UICamera.mainCamera.WorldToScreenPoint (topAnchorForStartingScreenshotCropping.TransformPoint (new Vector3 (0, 40.0f))).y;
        Texture2D tex = new Texture2D (width, height, TextureFormat.RGB24, false);
        tex.ReadPixels (new Rect (0, 0, width, height), 0, 0);
        tex.Apply ();
        // The graphics are restored and the dialog is closed only after the pixels are copied.
        ShowExtraGraphics (false);
        GetComponent<Dialog> ().ClosedByPlayerMsg ();
        ShareScreenShotInfo info = new ShareScreenShotInfo (
                                       "shareLongestWordsDialog.shareConfirmation.title",
                                       string.Format (Localization.Get ("shareLongestWordsDialog.shareConfirmation.prefill"), LevelLauncher.Instance.CurrentLevelIndex + 1),
                                       tex,
                                       FacebookHelper.Instance.OnSharedScreenshot);
        NotificationCenter.Post (NotificationType.ShareScreenshot, info);
    }

    private void ShowExtraGraphics (bool isShowingExtraGraphics) {
        for (int i = 0; i < enableDuringScreenshotTaking.Length; i++) {
            enableDuringScreenshotTaking [i].SetActive (isShowingExtraGraphics);
        }
        for (int i = 0; i < disableDuringScreenshotTaking.Length; i++) {
            disableDuringScreenshotTaking [i].SetActive (!isShowingExtraGraphics);
        }
    }

    private string GetNGUIRGBString (Color c) {
        // Builds an NGUI colour tag; for example (1, 0.5, 0) gives (255, 127, 0) and then
        // "[FF7F00]".
        return string.Format ("[{0:X2}{1:X2}{2:X2}]", (int)(c.r * 255.0f), (int)(c.g * 255.0f), (int)(c.b * 255.0f));
    }

    /// <summary>
    /// Scores arrive as strings and are parsed with int.Parse. CompareTo returns other minus this,
    /// so 10 against 30 gives 20 and the 30 sorts first.
    /// </summary>
    private class WordScorePair : System.IComparable {
        public string word;
        public int score;

        public WordScorePair (string word, string score) {
            this.word = word;
            this.score = int.Parse (score);
        }

        public int CompareTo (object obj) {
            WordScorePair other = (WordScorePair)obj;
            return other.score - this.score;
        }
    }
}

/// <summary>
/// Bundle sent with the ShareScreenshot notification: a title key, a prefill value, the captured
/// texture and the callback for the share result.
/// </summary>
public class ShareScreenShotInfo {
    public string titleKey;
    public string prefillTextKey;
    public Texture2D texture;
    public FacebookDelegate<IGraphResult> onComplete;

    public ShareScreenShotInfo (string titleKey, string prefillTextKey, Texture2D texture, FacebookDelegate<IGraphResult> onComplete) {
        this.titleKey = titleKey;
        this.prefillTextKey = prefillTextKey;
        this.texture = texture;
        this.onComplete = onComplete;
    }
}
