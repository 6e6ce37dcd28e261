/*
 * Each time it is enabled, shows its target only if interstitial ads are enabled.
 */
using UnityEngine;

public class ShowIfInterstitialAdsEnabled : MonoBehaviour {
    public GameObject contentToShow;

    void OnEnable()
    {
        contentToShow.SetActive(AdsManager.AreInterstitialAdsEnabled);
    }
}
