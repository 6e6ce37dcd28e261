/*
 * Shows an email signup popup on a trigger notification and records persistently that the player
 * has seen it. A signup takes text that differs from the placeholder and matches EMAIL_REGEX,
 * stores it, closes the dialog, grants 10 currency and shows a success modal; any other text shows
 * an error modal.
 */
using System.Text.RegularExpressions;
using UnityEngine;

public class RegisterEmailDialog : MonoBehaviour
{
    public const string DEFAULT_EMAIL = "example@email.com";
    public const string EMAIL_REGEX   = @"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*@((([\-\w]+\.)+[a-zA-Z]{2,4})|(([0-9]{1,3}\.){3}[0-9]{1,3}))$";

    public UILabel emailField;

    #region MonoBehaviour

    private void Awake()
    {
        NotificationCenter.AddListener(OnTriggerRegisterEmailPopup, NotificationType.TriggerRegisterEmailPopup);
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        if (App.isQuitting)
        {
            return;
        }

        NotificationCenter.RemoveListener(OnTriggerRegisterEmailPopup, NotificationType.TriggerRegisterEmailPopup);
    }

    private void OnTriggerRegisterEmailPopup(Notification note)
    {
        HasSeenDialog = true;
        GetComponent<ScreenBase>().Show();
    }
    #endregion

    public void OnSignupButtonClickedMsg()
    {
		// Text still equal to the placeholder is rejected even where it would pass the pattern.
		if(emailField.text != DEFAULT_EMAIL && new Regex(EMAIL_REGEX).Match(emailField.text).Success)
		{
			SocialManager.Instance.Email = emailField.text;
   
			Mixpanel.SendEvent("Email Registered Manually");
			GetComponent<Dialog>().ClosedByPlayerMsg();

            VirtualCurrency.IncrementBy(10);

            ModalDialogInfo message = new ModalDialogInfo("purchasingCoinsSuccessful.title", 
                                                          string.Format(Localization.Get("purchasingCoinsSuccessful.text"), VirtualCurrency.lastIncrement), 
                                                          "button.ok");

            // lastIncrement has already been formatted into the success text, so clearing it here
            // does not change the message.
            VirtualCurrency.lastIncrement = 0;
            NotificationCenter.Post(NotificationType.UI_ShowModalDialog, message);
		}
		else
		{
            ModalDialogInfo message = new ModalDialogInfo("registerEmail.error.title", "registerEmail.error.text", "button.ok");

			NotificationCenter.Post(NotificationType.UI_ShowModalDialog, message);
		}
	}
	
	public void OnCloseButtonClickedMsg()
    {
        HasSeenDialog = true;
    }

    // PERSITENT

    public static bool HasSeenDialog
    {
        get
        {
            // Stored as 1 or 0; a missing key reads as 0, so the flag starts false for a new
            // player.
            return AVPrefs.GetInt("HasSeenRegisterEmailDialog", 0) == 1;
        }

        private set
        {
            AVPrefs.SetInt("HasSeenRegisterEmailDialog", value ? 1 : 0);
            // Save runs right after each write, so the flag is persisted immediately.
            AVPrefs.Save();
        }
    }
}
