/*
 * Coroutine that reveals a label's text one character every 0.025 s, jumping over whole bracketed
 * tags at once.
 */
using System;
using System.Collections;
using UnityEngine;

public class TextEffects
{
    public static IEnumerator RevealTextCoroutine(UILabel label, string text, Action onComplete = null)
    {
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == '[')
            {
                while (text[i] != ']')
                    i++;
            }

            // The unrevealed remainder stays in the label after the inserted tag, so the full text
            // is present from the first step.
            label.text = text.Substring(0, i + 1) + "[00000000]" + text.Substring(i + 1);
            yield return new WaitForSeconds(0.025f);
        }

        if (onComplete != null)
            onComplete();
    }
}
