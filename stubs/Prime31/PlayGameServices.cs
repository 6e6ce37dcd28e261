// Stands in for Prime31's Google Play Games plugin (PlayGameServices, GPGManager), with the
// members the game calls. There are no Play services here: every sign-in fails on a later frame
// through GPGManager.authenticationFailedEvent, and the achievement calls are recorded and logged.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public static class PlayGameServices
	{
		/// <summary>Stand-in only: the achievements unlocked, and the steps added to each.</summary>
		public static readonly HashSet<string> UnlockedAchievements = new HashSet<string>();
		public static readonly Dictionary<string, int> AchievementSteps = new Dictionary<string, int>();

		/// <summary>Stand-in only: how often the achievements screen was asked for.</summary>
		public static int AchievementScreensShown { get; private set; }

		public static bool isSignedIn()
		{
			return false;
		}

		public static void authenticate()
		{
			StandInRunner.Later(() => GPGManager.FailAuthentication());
		}

		public static void attemptSilentAuthentication()
		{
			authenticate();
		}

		public static void showAchievements()
		{
			AchievementScreensShown++;
		}

		public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
		{
			UnlockedAchievements.Add(achievementId);
			Debug.Log("Play Games: achievement " + achievementId + " unlocked");
		}

		public static void incrementAchievement(string achievementId, int numSteps)
		{
			int steps;
			AchievementSteps.TryGetValue(achievementId, out steps);
			AchievementSteps[achievementId] = steps + numSteps;
			Debug.Log("Play Games: achievement " + achievementId + " incremented by " + numSteps + " (" + AchievementSteps[achievementId] + " steps)");
		}
	}

	public static class GPGManager
	{
		public static Action<string> authenticationSucceededEvent;
		public static Action<string> authenticationFailedEvent;

		internal static void FailAuthentication()
		{
			if (authenticationFailedEvent != null)
			{
				authenticationFailedEvent("Google Play services are not available");
			}
		}
	}
}
