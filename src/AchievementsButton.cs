/*
 * Opens the Play Games achievements screen on click, signing in first when needed; the success and
 * failure handlers are attached for one sign-in attempt, and each one detaches both.
 */
using UnityEngine;
using Prime31;

public class AchievementsButton : MonoBehaviour
{
	void OnClick()
	{
		if (PlayGameServices.isSignedIn())
		{
			PlayGameServices.showAchievements();
			MatchableWrapper.Instance.Navigate("nav_achievements");
		}
		else
		{
			PlayGameServices.authenticate();
			// Subscribed only on the sign-in path; the success handler repeats what the signed-in
			// branch does.
			GPGManager.authenticationSucceededEvent += OnAuthenticated;
			GPGManager.authenticationFailedEvent += OnAuthenticatedFailed;
		}
	}
	
	void OnAuthenticated(string userId)
	{
		PlayGameServices.showAchievements();
		MatchableWrapper.Instance.Navigate("nav_achievements");
		GPGManager.authenticationSucceededEvent -= OnAuthenticated;
		GPGManager.authenticationFailedEvent -= OnAuthenticatedFailed;
	}
	
	void OnAuthenticatedFailed(string error)
	{
		GPGManager.authenticationSucceededEvent -= OnAuthenticated;
		GPGManager.authenticationFailedEvent -= OnAuthenticatedFailed;
	}
}
