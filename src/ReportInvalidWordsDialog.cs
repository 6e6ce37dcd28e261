/*
 * Lists the words the player spelled that were not accepted, lets the player pick some and send
 * them to a server, and can also delete the whole list. The dialog starts inactive and opens on a
 * ShowReportInvalidWordsDialog notification. Each enable rebuilds the item grid from
 * InvalidWordsManager and each disable destroys it, so item state lasts only for one showing. Item
 * clicks, the select-all tick and the report button all share one selected count, which
 * OnItemClicked recounts from the items and UpdateButtons writes into the button label.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;

public class ReportInvalidWordsDialog : MonoBehaviour {
    public Transform anchor;
    public InvalidWordItem invalidWordItemPrefab;
    public GameObject selectAllTick;
    public GameObject emptyLabel;
    public UILabel buttonReport;
    public GameObject speechBubble;

    private ScreenBase _screenBase;
    private UIScrollView _scrollView;
    private List<InvalidWordItem> _items = new List<InvalidWordItem>();
    /// <summary>
    /// Number of selected items. OnItemClicked recounts it by scanning, ClearItems resets it to
    /// zero, and both the button label and the report guard read it.
    /// </summary>
    private int _numSelected;

    private void Awake () {
        _screenBase = GetComponent<ScreenBase> ();
        _scrollView = GetComponentInChildren<UIScrollView> ();

        // The listener is added in Awake rather than OnEnable because the object deactivates
        // itself on the next line and must still hear the show request while inactive.
        NotificationCenter.AddListener (OnShowReportInvalidWordsDialog, NotificationType.ShowReportInvalidWordsDialog);
        gameObject.SetActive (false);
    }

    private void OnDestroy () {
        // During application quit the listener removal is skipped.
        if (App.isQuitting) {
            return;
        }

        NotificationCenter.RemoveListener (OnShowReportInvalidWordsDialog, NotificationType.ShowReportInvalidWordsDialog);
    }

    private void OnEnable () {
        // This static click event is shared by all items; OnDisable unsubscribes, so only the
        // enabled dialog recounts on clicks.
        InvalidWordItem.onItemClicked += OnItemClicked;
        selectAllTick.SetActive (false);
        Populate ();

        DebugViewManager.OnDebugView += OnDebugView;

        // The speech bubble keeps appearing on each opening until the player dismisses it, which
        // is stored through HasAlreadySeenDialog.
        speechBubble.SetActive (!HasAlreadySeenDialog);
    }

    private void OnDisable () {
        InvalidWordItem.onItemClicked -= OnItemClicked;
        ClearItems ();

        DebugViewManager.OnDebugView -= OnDebugView;
    }

    private void OnDebugView () {
        if (GUILayout.Button ("Add 10 valid words as unnaccepted")) {
            InvalidWordsManager.Instance.AddInvalidWords (new string[] {
                "hello", "bye", "book", "books", "volcano", "power", "powerful", "take", "taken", "slow"
            });
            Refresh ();
            DebugViewManager.isShowingDebug = false;
        }

        if (GUILayout.Button ("Add 100 invalid words as unnaccepted")) {
            List<string> words = new List<string> ();
            StringBuilder sb = new StringBuilder ();
            for (int i = 0; i < 100; i++) {
                // Integer Random.Range excludes its upper bound, so each word is 3 to 14 letters,
                // each from 'a' to 'z'.
                int numChars = UnityEngine.Random.Range (3, 15);
                // Setting Length to zero lets one builder be reused for every word.
                sb.Length = 0;
                for (int j = 0; j < numChars; j++) {
                    sb.Append ((char)(UnityEngine.Random.Range (0, 26) + 'a'));
                }
                words.Add (sb.ToString ());
            }
            InvalidWordsManager.Instance.AddInvalidWords (words.ToArray ());
            Refresh ();
            DebugViewManager.isShowingDebug = false;
        }
    }

    private void OnShowReportInvalidWordsDialog (Notification note) {
        _screenBase.Show ();
    }

    private void ClearItems () {
        // Despawn is broadcast to everything under the scroll view before the items are destroyed;
        // objects without that method are ignored.
        _scrollView.BroadcastMessage ("Despawn", SendMessageOptions.DontRequireReceiver);
        for (int i = 0; i < _items.Count; i++) {
            Destroy (_items [i].gameObject);
        }
        _items.Clear ();
        _numSelected = 0;
    }

    private void Populate () {
        string[] invalidWords = InvalidWordsManager.Instance.GetInvalidWordsSortedByFrequency ();
        if (invalidWords.Length == 0) {
            emptyLabel.SetActive (true);
        } else {
            emptyLabel.SetActive (false);
            for (int i = 0; i < invalidWords.Length; i++) {
                // Words fill two columns, row by row, in frequency order; for example index 5
                // gives row 2, col 1, so local position (250, 50).
                int row = i / 2;
                int col = i % 2;
                InvalidWordItem item = Instantiate (invalidWordItemPrefab);
                // Handing each item the dialog's scroll view lets a drag that starts on an item
                // scroll the list.
                item.dragScrollView.scrollView = _scrollView;
                _items.Add (item);
                item.Word = invalidWords [i];
                Transform t = item.transform;
                // Reparenting keeps world scale and position, so local scale and position are set
                // afterwards in the anchor's space.
                t.parent = anchor;
                t.localScale = Vector3.one;
                t.localPosition = new Vector3 (col * 250.0f, 170.0f + -row * 60.0f);
            }
        }

        // After a rebuild no tick is shown and the label shows the count that ClearItems reset.
        IsSelectAllTicked = false;
        UpdateButtons ();

        _scrollView.ResetPosition ();
    }

    private void Refresh () {
        ClearItems ();
        Populate ();
    }

    public void OnSelectAllMsg () {
        // The tick state is toggled first and then applied to every item. Passing true to
        // OnItemClicked recounts without the unticking branch; with an empty list, the count 0
        // equals the item count 0, so the tick ends up set.
        IsSelectAllTicked = !IsSelectAllTicked;
        SetAllSelected (IsSelectAllTicked);
        OnItemClicked (true);
    }

    private bool IsSelectAllTicked {
        // The tick's active flag is the only storage for the select-all state.
        get { return selectAllTick.activeSelf; }
        set { selectAllTick.SetActive (value); }
    }

    private void SetAllSelected (bool isSelected) {
        for (int i = 0; i < _items.Count; i++) {
            _items [i].SetSelected (isSelected);
        }
    }

    private void OnItemClicked (bool isNowSelected) {
        // Deselecting any item clears select-all. For example, with 3 items all selected,
        // deselecting one unticks it and the recount gives 2.
        if (!isNowSelected && IsSelectAllTicked) {
            IsSelectAllTicked = false;
        }

        _numSelected = 0;
        for (int i = 0; i < _items.Count; i++) {
            if (_items [i].IsSelected) {
                _numSelected++;
            }
        }

        // Selecting the last unselected item by hand turns select-all on.
        if (_numSelected == _items.Count) {
            IsSelectAllTicked = true;
        }

        UpdateButtons ();
    }

    private void UpdateButtons () {
        // The localized format string receives the selected count as its first argument.
        buttonReport.text = string.Format (Localization.Get ("reportInvalidWordsDialog.button.report"), _numSelected);
    }

    public void OnDeleteButtonClickedMsg () {
        // Every stored invalid word is deleted, whatever the selection. The list is then rebuilt
        // empty and listeners such as the count badge are notified.
        InvalidWordsManager.Instance.DeleteAllInvalidWords ();
        Refresh ();
        NotificationCenter.Post (NotificationType.InvalidWordsModified);
    }

    public void OnReportButtonClickedMsg () {
        if (_numSelected > 0) {
            List<string> words = new List<string> ();
            StringBuilder csv = new StringBuilder ();
            for (int i = 0; i < _items.Count; i++) {
                if (_items [i].IsSelected) {
                    string word = _items [i].Word;
                    words.Add (word);
                    // Each word is followed by a comma, so two words give "cat,dog," with a
                    // trailing comma.
                    csv.Append (word).Append (",");
                }
            }

            string csvString = csv.ToString ();

            // The same comma-joined string goes into an analytics event before the upload.
            Mixpanel.SendEvent ("Reported Invalid Words", "words", csvString);

            string from = SocialManager.Instance.Email;
            WWWForm form = new WWWForm ();
            // The sender field is sent only when an email address is known.
            if (!string.IsNullOrEmpty (from)) {
                form.AddField ("from", from);
            }
            form.AddField ("language", Localization.language);
            form.AddField ("words", csvString);

            Debug.Log (string.Format ("Sending report {0}, {1}, {2}", from, Localization.language, csvString));
            // The selected words are passed along so that the success path marks exactly those
            // words as reported.
            StartCoroutine (SendReportCoroutine (form, words));
        } else {
            ModalDialogInfo info = new ModalDialogInfo (
                                       "reportInvalidWordsDialog.errorSelectItems.title",
                                       "reportInvalidWordsDialog.errorSelectItems.text",
                                       "button.ok");
            NotificationCenter.Post (NotificationType.UI_ShowModalDialog, info);
        }
    }

    private IEnumerator SendReportCoroutine (WWWForm form, List<string> words) {
        // A blocking throbber covers the request and is hidden at the end on both outcomes.
        NotificationCenter.Post (NotificationType.UI_ShowBlockingThrobbler);
        WWW www = new WWW ("https://api.wordgame.example/SocialPlatform/DbScripts_2_15/ReportWords.php", form);
        yield return www;

        // A null error is treated as success. The success text is formatted with the number of
        // words sent.
        if (www.error == null) {
            ModalDialogInfo info = new ModalDialogInfo (
                                       "reportInvalidWordsDialog.successDialog.title",
                                       string.Format (Localization.Get ("reportInvalidWordsDialog.successDialog.text"), words.Count),
                                       "button.ok");
            NotificationCenter.Post (NotificationType.UI_ShowModalDialog, info);
            InvalidWordsManager.Instance.MarkAsReported (words.ToArray ());
            NotificationCenter.Post (NotificationType.InvalidWordsModified);
        } else {
            UIUtils.ShowServerError ("Error reporting words: " + www.error);
        }

        NotificationCenter.Post (NotificationType.UI_HideBlockingThrobbler);
    }

    public void OnDismissSpeechBubbleClickedMsg () {
        // Dismissing the bubble stores the flag, so it stays hidden on later openings.
        speechBubble.SetActive (false);
        HasAlreadySeenDialog = true;
    }

    public static bool HasAlreadySeenDialog {
        get {
            // Only a stored value of 1 counts as seen; the setter saves the preferences
            // immediately.
            return AVPrefs.GetInt ("HasSeenReportInvalidWordsDialog", 0) == 1 ? true : false;
        }
        set {
            AVPrefs.SetInt ("HasSeenReportInvalidWordsDialog", value ? 1 : 0);
            AVPrefs.Save ();
        }
    }
}
