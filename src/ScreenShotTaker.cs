/*
 * Holds inspector references to three button objects and defines no behaviour.
 */
using UnityEngine;

public class ScreenShotTaker : MonoBehaviour {

	public GameObject levelInfoOkButton;
	public GameObject pauseButton;
	public GameObject goToMapButton;
}
