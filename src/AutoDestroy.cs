/*
 * Component holding a public time value, 3 seconds by default.
 */
using UnityEngine;

public class AutoDestroy : MonoBehaviour {
	public float time = 3f;
	
	void Start () {
	}
}
