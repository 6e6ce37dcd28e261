/// <summary>
/// Maps each social incentive reward to a prefs key and a coin amount, and tracks whether it has
/// been granted. GetKey and GetReward handle ConnectToFacebook, LikeFacebookPage and
/// FollowTwitterPage. Any other value logs an error and returns string.Empty or 0.
/// IsAlreadyRewarded reads the key's int from AVPrefs with a default of 0 and counts only the value
/// 1 as rewarded. SetAlreadyRewarded writes 1 and saves right away.
/// </summary>
internal static class SocialIncentiveRewardExtensions
{
	public static string GetKey(this SocialIncentiveReward type)
	{
		string empty;
		switch (type)
		{
			case SocialIncentiveReward.ConnectToFacebook:
			{
				empty = "AlreadyGotSocialIncentiveReward";
				break;
			}
			case SocialIncentiveReward.LikeFacebookPage:
			{
				empty = "AlreadyGotLikeFacebookPageIncentiveReward";
				break;
			}
			case SocialIncentiveReward.FollowTwitterPage:
			{
				empty = "AlreadyGotFollowTwitterPageIncentiveReward";
				break;
			}
			default:
			{
				UnityEngine.Debug.LogError((object)("Not handling reward " + type));
				empty = string.Empty;
				break;
			}
		}
		return empty;
	}

	public static int GetReward(this SocialIncentiveReward type)
	{
		int socialLoginCoinIncentive;
		switch (type)
		{
			case SocialIncentiveReward.ConnectToFacebook:
			{
				socialLoginCoinIncentive = LeanplumWrapper.Instance.SocialLoginCoinIncentive;
				break;
			}
			case SocialIncentiveReward.LikeFacebookPage:
			{
				socialLoginCoinIncentive = LeanplumWrapper.Instance.LikeFacebookPageCoinIncentive;
				break;
			}
			case SocialIncentiveReward.FollowTwitterPage:
			{
				socialLoginCoinIncentive = LeanplumWrapper.Instance.FollowTwitterPageCoinIncentive;
				break;
			}
			default:
			{
				UnityEngine.Debug.LogError((object)("Not handling reward " + type));
				socialLoginCoinIncentive = 0;
				break;
			}
		}
		return socialLoginCoinIncentive;
	}

	public static bool IsAlreadyRewarded(this SocialIncentiveReward type)
	{
		return AVPrefs.GetInt(type.GetKey(), 0) == 1;
	}

	public static void SetAlreadyRewarded(this SocialIncentiveReward type)
	{
		AVPrefs.SetInt(type.GetKey(), 1);
		AVPrefs.Save();
	}
}
