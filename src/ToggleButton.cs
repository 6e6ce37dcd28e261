/*
 * Base for on/off buttons: shows one of two optional sprite objects and hides the other, skipping
 * either when unset.
 */
using UnityEngine;

public class ToggleButton : MonoBehaviour
{
    public GameObject enabledSprite;
    public GameObject disabledSprite;

    protected void SetEnabledState(bool isEnabled)
    {
        if (enabledSprite != null)
        {
            enabledSprite.SetActive(isEnabled);
        }
        if (disabledSprite != null)
        {
            disabledSprite.SetActive(!isEnabled);
        }
    }
}
