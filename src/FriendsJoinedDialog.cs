/*
 * Pays a coin reward when friends join, shows them in a selectable row, and lets the player send
 * lives to the ticked ones. A notification carrying the joined ids shows a reward dialog. When the
 * player dismisses it, coins are credited and a persisted joined-friend count is increased.
 * Crossing a configured threshold triggers a one-time bonus dialog, guarded by a persisted flag.
 * While the dialog is active, map panning is disabled every frame and restored on disable.
 */
using UnityEngine;
using System.Collections.Generic;

public class FriendsJoinedDialog : SelectableFriendsRowDialogBase
{
    protected override void Awake() {
        base.Awake();
        // Overrides the base row start position after the base `Awake` has run.
        START_Y = -10;
        NotificationCenter.AddListener(OnShowNewFriendsJoinedReward, NotificationType.ShowNewFriendsJoinedReward);

    }

    void OnDestroy() {
        NotificationCenter.RemoveListener(OnShowNewFriendsJoinedReward, NotificationType.ShowNewFriendsJoinedReward);
    }

    /// <summary>
    /// Reapplied every frame, presumably so other code cannot re-enable panning while this dialog
    /// is open.
    /// </summary>
    void Update() {
        // Disables all map view scroll
        MapViewManager.Instance.pinchPan.enabled = false;
    }

    void OnDisable() {
        MapViewManager.Instance.pinchPan.enabled = true;
    }

    /// <summary>
    /// Persisted as 0 or 1 and saved immediately, so the one-time bonus survives restarts.
    /// </summary>
    bool HasAlreadyGivenBonusForXFriendsJoined {
        get {
            return AVPrefs.GetInt("HasAlreadyGivenBonusForXFriendsJoined", 0) == 1;
        } set {
            AVPrefs.SetInt("HasAlreadyGivenBonusForXFriendsJoined", value ? 1 : 0);
            AVPrefs.Save();
        }
    }

    int NumFriendsJoined {
        get {
            return AVPrefs.GetInt("NumFriendsJoinedForRewardBonus", 0);
        } set {
            AVPrefs.SetInt("NumFriendsJoinedForRewardBonus", value);
            AVPrefs.Save();
            // The setter itself triggers the bonus check. For example, with a stored count of 4
            // and a threshold of 5, adding a batch of 2 stores 6 and shows the bonus dialog.
            if(!HasAlreadyGivenBonusForXFriendsJoined && value >= LeanplumWrapper.Instance.NumFriendsToTriggerJoinedRewardBonus) {
                System.Action EARN_REWARD = () => {
                    // The flag is set only when the dialog's action runs, not when it is shown.
                    // Both dialog callbacks use the same action, so either button awards the
                    // bonus.
                    HasAlreadyGivenBonusForXFriendsJoined = true;
                    VirtualCurrency.IncrementBy(LeanplumWrapper.Instance.RewardBonusForXFriendsJoined);
                    VirtualCurrency.lastIncrement = 0;
                };
                ModalDialogInfo modalDialog = new ModalDialogInfo(
                    "friendsJoinedBonusReward.title",
                    string.Format(Localization.Get("friendsJoinedBonusReward.text"), LeanplumWrapper.Instance.RewardBonusForXFriendsJoined),
                    "button.ok",
                    null,
                    EARN_REWARD,
                    EARN_REWARD
                );
                NotificationCenter.Post(NotificationType.UI_ShowModalDialog, modalDialog);
            }
        }
    }

    void OnShowNewFriendsJoinedReward(Notification note) {
        List<string> ids = (List<string>)note.data;
        // The reward scales with the batch size; 3 ids at a configured 10 per friend gives 30
        // coins.
        int reward = ids.Count * LeanplumWrapper.Instance.RewardPerJoinedFriend;
        InfoBar.sourceOfCoins = Vector3.zero;
        // Coins are credited and the count is raised only when the modal's action runs, not at
        // notification time.
        System.Action EARN_REWARD = () => {
            VirtualCurrency.IncrementBy(reward);
            VirtualCurrency.lastIncrement = 0;
            // Counts once per friend, so a batch of 3 adds 3 toward the
            // bonus threshold.
            NumFriendsJoined += ids.Count;
        };
        ModalDialogInfo modalDialog = new ModalDialogInfo(
            string.Format(Localization.Get("friendsJoinedReward.title"), ids.Count),
            string.Format(Localization.Get("friendsJoinedReward.text"), reward),
            "button.ok", null, EARN_REWARD, EARN_REWARD
        );
        NotificationCenter.Post(NotificationType.UI_ShowModalDialog, modalDialog);

        _screen.Show();
        ClearBoard();

        for(int i = 0; i < ids.Count; i++) {
            SelectableFriendItem item = SpawnItem(i);
            // The second argument is passed as true for every joined friend row.
            item.Init(ids[i], true);
        }
    }

    public void OnSendLiveButtonMsg() {
        List<string> selectedIds = new List<string>();
        for(int i = 0; i < _items.Count; i++) {
            if(_items[i].IsTicked()) {
                selectedIds.Add(_items[i].facebookUserId);
            }
        }

        // Sends one request covering every ticked row; if none are ticked, an empty array is
        // passed.
        FacebookHelper.Instance.SendLifeTo(selectedIds.ToArray());
        _screen.Hide();
    }
}
