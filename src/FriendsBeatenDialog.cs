/*
 * Lists friends' scores after a level, with the top scorer pre-ticked. It then shares a Facebook
 * feed post to each ticked friend, one after another. `Show` sorts the scores and spawns rows. The
 * share button collects ticked user ids into a queue and starts the chain. Each share's callback
 * dequeues and posts the next, until the queue is empty.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Facebook.Unity;

public class FriendsBeatenDialog : SelectableFriendsRowDialogBase
{
    public UITexture avatar;
    /// <summary>
    /// Holds the user ids still waiting to be shared to; refilled on each share button press.
    /// </summary>
    Queue<string> _shareQueue = new Queue<string>();

    public void Show(List<Score> scores) {
        _screen.Show();

        SocialManager.Instance.GetFacebookProfilePicture(FacebookHelper.UserId,
            (bool isSuccessful, Texture2D textureObject) => {
                if (isSuccessful) {
                    avatar.mainTexture = textureObject;
                }
            }
        );

        ClearBoard();
        // Sorted highest score first, so row 0 holds the top score.
        scores.Sort(new ScoreComparer());
        for(int i = 0; i < scores.Count; i++) {
            Score score = scores[i];
            SelectableFriendItem item = SpawnItem(i);
            item.Init(score);
            // Only the first row, the highest score, starts ticked.
            bool isFriendBeatened = i == 0;
            item.tick.SetActive(isFriendBeatened);
        }
    }

    public void OnShareButtonMsg() {
        // The screen is hidden right after the first share starts; the remaining shares continue
        // through the callback chain.
        _shareQueue.Clear();
        for(int i = 0; i < _items.Count; i++) {
            if(_items[i].IsTicked()) {
                _shareQueue.Enqueue(_items[i].facebookUserId);
            }
        }
        ShareNext();
        _screen.Hide();
    }

    void ShareNext() {
        if(_shareQueue.Count > 0) {
            Share(_shareQueue.Dequeue());
        }
    }

    void Share(string userId) {
        // The int overload excludes the upper bound, so this picks option 1 to 4 of the localized
        // title and text keys.
        int randomChoice = UnityEngine.Random.Range(1, 5);
        string prefix = "friendsBeaten.share.option" + randomChoice;

        FB.FeedShare(
            toId: userId,
            link: new Uri("https://apps.facebook.com/languinis?level=" + (LevelLauncher.Instance.CurrentLevelIndex)),
            linkName: string.Format(Localization.Get(prefix + ".title"), LevelLauncher.Instance.CurrentLevelIndex + 1),
            linkCaption: string.Format(Localization.Get("friendsBeaten.share.score"), StatsManager.GetScore()),
            linkDescription: string.Format(Localization.Get(prefix + ".text"), LevelLauncher.Instance.CurrentLevelIndex + 1),
            picture: new Uri("https://cdn.example/ForFacebook/beatenPlayer.jpg"),
            mediaSource: string.Empty,
            callback: OnSharedCallback
        );
    }

    /// <summary>
    /// Continues the chain whatever the result, so a cancelled or failed share does not stop the
    /// remaining friends.
    /// </summary>
    void OnSharedCallback(IShareResult result) {
        ShareNext();
    }

    public class ScoreComparer : IComparer<Score> {
        public int Compare(Score x, Score y) {
            // Subtracting in reverse order gives a descending sort; scores of 50 and 80 return a
            // positive value, placing 80 first.
            return y.score - x.score;
        }
    }
}
