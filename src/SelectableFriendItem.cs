/*
 * A row for one Facebook friend with an avatar, a name, optional rank and score, and a tick the
 * player toggles; callers read IsTicked and facebookUserId to find the chosen friends.
 */
using UnityEngine;
using System;

public class SelectableFriendItem : MonoBehaviour {
    public UILabel rankLabel;
    public UILabel scoreLabel;
    public UILabel nameLabel;
    public UITexture avatar;
    public GameObject tick;

    public string facebookUserId { get; private set; }

    public void Init (Score score) {
        // Calls the id overload first, then replaces the first name it set with the score's user
        // name in upper case.
        Init (score.user.id);
        rankLabel.text = score.rank.ToString ();
        scoreLabel.text = score.score.ToString ();
        nameLabel.text = score.user.name.ToUpper ();
    }

    public void Init (string fbId, bool disableTexts = false) {
        facebookUserId = fbId;
        // The avatar is replaced only if the picture loads successfully; on failure the previous
        // texture stays.
        SocialManager.Instance.GetFacebookProfilePicture (fbId, (bool isSuccessful, Texture2D texture) => {
            if (isSuccessful) {
                avatar.mainTexture = texture;
            }
        });
        if(disableTexts) {
            // Hides rank and score for rows without a score; nothing here enables them again.
            rankLabel.enabled = false;
            scoreLabel.enabled = false;
        }
        nameLabel.text = SocialManager.Instance.GetFriendFirstNameForId (fbId);
    }

    public void ToggleTickButtonMsg () {
        // The tick's active state is the only record of selection.
        tick.SetActive (!tick.activeSelf);
    }

    public bool IsTicked () {
        return tick.activeSelf;
    }
}
