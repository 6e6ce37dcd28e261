/*
 * Component declaring one private camera field and no methods.
 */
using UnityEngine;

public class FixCameraForWebplayer : MonoBehaviour
{
	private Camera _uiCamera;
}
