using Prime31;

/// <summary>
/// Remembers whether the player signs in to Play Games, so that later launches only try the
/// silent sign-in for a player who signed in before.
/// </summary>
public static class GooglePlayGameServicesHelper
{
	const string KEY = "ShouldConnectToGPG";

	static GooglePlayGameServicesHelper()
	{
		GPGManager.authenticationSucceededEvent += userId => ShouldConnectToGPG = true;
		GPGManager.authenticationFailedEvent += error => ShouldConnectToGPG = false;
	}

	public static bool ShouldConnectToGPG
	{
		get
		{
			return AVPrefs.GetInt(KEY, 1) == 1;
		}
		private set
		{
			AVPrefs.SetInt(KEY, value ? 1 : 0);
			AVPrefs.Save();
		}
	}
}
