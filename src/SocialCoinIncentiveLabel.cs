/*
 * On each enable, the sibling label shows the social-login coin incentive with a leading plus.
 */
using UnityEngine;

public class SocialCoinIncentiveLabel : MonoBehaviour
{
    private UILabel _label;

    private void Awake()
    {
        _label = GetComponent<UILabel>();
    }

    private void OnEnable()
    {
        _label.text = "+" + LeanplumWrapper.Instance.SocialLoginCoinIncentive;
    }
}
