/*
 * Plays the configured sound, a button click by default, when clicked.
 */
using UnityEngine;

public class UIClickSound : MonoBehaviour
{
    public SoundEvent sound = SoundEvent.ButtonClick;

    private void OnClick()
    {
		SoundManager.Play(sound);
	}
}
