/*
 * Fills the settings dialog each time it is enabled, setting the pause-dependent object groups,
 * the selected language, the server user ID and the Facebook avatar. While enabled it listens for
 * Facebook login so the avatar updates later. ChangeLanguageMsg requests a language pack only when
 * the selection differs from the current language.
 */
using UnityEngine;

public class SettingsDialog : MonoBehaviour
{
    public UIPopupList languages;
    public GameObject[] paused, notPaused;
    public UILabel serverUserId;
    public UITexture avatar;

    void OnEnable()
    {
        // Indexes notPaused by paused's length, so notPaused needs at least as many entries.
        for ( int i = 0; i < paused.Length; i++ )
        {
            paused[ i ].SetActive( GameInput.IsGamePaused );
            notPaused[ i ].SetActive( !GameInput.IsGamePaused );
        }

        languages.value = Localization.language;

        serverUserId.text = "ID: " + SocialManager.Instance.ServerUserId;

        UpdateAvatar();
        NotificationCenter.AddListener(OnFBLoggedIn, NotificationType.FB_LoggedIn);
    }

    void OnDisable()
    {
        NotificationCenter.RemoveListener( OnFBLoggedIn, NotificationType.FB_LoggedIn);
    }

    void OnFBLoggedIn(Notification note)
    {
        UpdateAvatar();
    }

    void UpdateAvatar()
    {
        if (FacebookHelper.Instance.IsLoggedIn())
            SocialManager.Instance.GetFacebookProfilePicture(FacebookHelper.UserId, (isSuccessful, textureObject) =>
            {
                if (isSuccessful)
                    avatar.mainTexture = textureObject;

            });
    }


    public void ChangeLanguageMsg() {
        if ( Localization.language != languages.value ) {
            NotificationCenter.Post( NotificationType.DownloadLanguagePack, languages.value);
        }
    }
}
