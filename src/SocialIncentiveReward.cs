/// <summary>
/// Three reward cases with implicit values 0, 1 and 2, in declaration order.
/// </summary>
public enum SocialIncentiveReward
{
	ConnectToFacebook,
	LikeFacebookPage,
	FollowTwitterPage
}
