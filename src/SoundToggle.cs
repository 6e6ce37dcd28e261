/*
 * Sound button that switches effects volume between 0 and 1, keeps the inherited sprites in step,
 * and reports each change to analytics.
 */
using UnityEngine;

public class SoundToggle : ToggleButton
{
    private void Start()
    {
        // Only a volume of exactly 1 shows as on, so a partial volume starts shown as off.
        SetEnabledState(SoundManager.Instance.SfxVolume == 1f);
    }

    private void OnClick()
    {
        Toggle();

        // mixpanel event

        string eventName = "Sound Toggled ";
        // Toggle has already run, so the event names the new state.
        if (SoundManager.Instance.SfxVolume != 0f)
        {
            eventName += "On";
        }
        else
        {
            eventName += "Off";
        }
        Mixpanel.SendEvent(eventName, "after_plays", StatsManager.TotalPlays);
    }

    private void Toggle()
    {
        if (SoundManager.Instance.SfxVolume != 0f)
        {
            SoundManager.Instance.SetSfxVolume(0f);
            SetEnabledState(false);
        }
        else
        {
            SoundManager.Instance.SetSfxVolume(1f);
            SetEnabledState(true);
        }
    }
}
