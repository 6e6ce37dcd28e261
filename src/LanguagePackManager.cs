using UnityEngine;

/// <summary>
/// Answers DownloadLanguagePack. A language whose dictionary is in Resources is chosen at once;
/// another one's pack is downloaded first, and the language changes only once it has arrived.
/// </summary>
public class LanguagePackManager : MonoBehaviour
{
	void Awake()
	{
		NotificationCenter.AddListener(OnDownloadLanguagePack, NotificationType.DownloadLanguagePack);
	}

	void OnDestroy()
	{
		if (App.isQuitting)
		{
			return;
		}
		NotificationCenter.RemoveListener(OnDownloadLanguagePack, NotificationType.DownloadLanguagePack);
	}

	void OnDownloadLanguagePack(Notification note)
	{
		string language = (string)note.data;
		if (Resources.Load<TextAsset>("dawg" + language) != null)
		{
			ChangeLanguage(language);
			return;
		}

		// As for the atlases: the throbber blocks input until the download ends, either way.
		NotificationCenter.Post(NotificationType.UI_ShowBlockingThrobbler);
		AssetBundleDownloadManager.Instance.DownloadAssetBundle("LanguagePack_" + language, null, www =>
		{
			NotificationCenter.Post(NotificationType.UI_HideBlockingThrobbler);
			if (www.error == null)
			{
				ChangeLanguage(language);
			}
			else
			{
				Debug.LogWarning("Language pack " + language + " not downloaded: " + www.error);
			}
			www.Dispose();
		});
	}

	void ChangeLanguage(string language)
	{
		Localization.language = language;
		NotificationCenter.Post(NotificationType.ChangedLanguage, language);
	}
}
