/*
 * Reveals text in a label through TextEffects.RevealTextCoroutine, keeping the continue button
 * hidden until the reveal finishes and showing it only when requested.
 */
using UnityEngine;

public class LevelInfoTutorialSpeechBubble : MonoBehaviour
{
    public GameObject continueButton;
    public UILabel label;

    public void SetText(string text, bool showContinueButton)
    {
        continueButton.SetActive(false);
        StartCoroutine(TextEffects.RevealTextCoroutine(label, text, () =>
        {
            if (showContinueButton)
            {
                continueButton.SetActive(true);
            }
        }));
    }
}
