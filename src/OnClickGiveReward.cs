/*
 * Grants a social incentive's currency reward once per type on click, and logs it.
 */
using UnityEngine;

public class OnClickGiveReward : MonoBehaviour
{
	public SocialIncentiveReward type;

	void OnClick()
	{
		if(!type.IsAlreadyRewarded())
		{
			type.SetAlreadyRewarded();
			VirtualCurrency.IncrementBy(type.GetReward());

			Mixpanel.SendEvent("Follow us", "type", type.ToString());
		}
	}
}
