/*
 * Each time it is enabled, applies the chosen style to the required sibling label through the
 * shared TextStyleManager.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class TextStyleSelector : MonoBehaviour
{
    public enum TextStyle
    {
        Title,
        Text,
        SmallText,
        ButtonText,
        HUDText,
        SpeechBubbleText
    }

    public TextStyle style;
    private UILabel _label;

    private void Awake()
    {
        _label = GetComponent<UILabel>();
    }

    private void OnEnable()
    {
        TextStyleManager.Instance.UpdateLabelSettingsFor(_label, style);
    }
}
