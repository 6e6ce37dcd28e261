/*
 * Represents one selectable friend row in an invite list. `SetFriendData` reads a friend
 * dictionary, shows the name, and loads an avatar, either from an embedded picture URL or from a
 * Facebook profile lookup. The row starts selected. Each click toggles a tick mark, whose active
 * state is the selection itself, and reports the new state through a shared static callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FriendInviteItem : MonoBehaviour
{
    public UITexture avatar;
    public GameObject tick;
    public UILabel friendName;
    [NonSerialized]
    [HideInInspector]
    public UIDragScrollView dragScrollView;

    /// <summary>
    /// Static, so one handler serves every row; `OnClick` invokes it without checking for null.
    /// </summary>
    public static Action<bool> friendInviteItemClicked;
    string _avatarUrl;
    string _id;

    public string Id
    {
        get { return _id; }
    }

    void Awake() {
        dragScrollView = GetComponent<UIDragScrollView>();
    }

    /// <summary>
    /// Skips unloading while the app is quitting, when the image manager may already be torn down.
    /// </summary>
    void OnDestroy()
    {
        if (App.isQuitting)
        {
            return;
        }
        ImageManager.Instance.UnloadImage(_avatarUrl);
    }

    /// <summary>
    /// Requires "id" and "name" keys. An optional "picture" entry must hold a nested "data"
    /// dictionary with a "url" string.
    /// </summary>
    public void SetFriendData(Dictionary<string, object> data) {
        _id = (string)data["id"];
        friendName.text = (string)data["name"];
        if(data.ContainsKey("picture")) {
            Dictionary<string, object> picture = (Dictionary<string, object>)data["picture"];
            Dictionary<string, object> pictureData = (Dictionary<string, object>)picture["data"];
            _avatarUrl = (string)pictureData["url"];
            ImageManager.GetImage(_avatarUrl, (bool isSuccessful, Texture2D texture) => {
                // A failed, missing or bogus download falls back to the anonymous profile picture,
                // so the avatar is never left blank on this path.
                if(!isSuccessful || texture == null || texture.IsBogus()) {
                    texture = SocialManager.Instance.anonymousProfilePic;
                }
				avatar.mainTexture = texture;
			});
        } else {
            SocialManager.Instance.GetFacebookProfilePicture((string)data["id"],
                (bool isSuccessful, Texture2D texture) => {
                    // On this path a failed lookup leaves the avatar texture unchanged.
                    if (isSuccessful) {
                        avatar.mainTexture = texture;
                    }
                }
            );
        }
        SetSelected(true);
    }

    public void SetSelected(bool isSelected) {
        tick.SetActive(isSelected);
    }

    /// <summary>
    /// Selection has no separate field; it is read back from whether the tick object is active.
    /// </summary>
    public bool IsSelected {
        get {
            return tick.activeSelf;
        }
    }

    void OnClick() {
        SetSelected(!IsSelected);
        friendInviteItemClicked(IsSelected);
    }
}
