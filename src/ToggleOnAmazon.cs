/*
 * Component holding one inspector-editable boolean, false by default, for its GameObject.
 */
using UnityEngine;

public class ToggleOnAmazon : MonoBehaviour {
	public bool isGameObjectEnabled = false;
}
