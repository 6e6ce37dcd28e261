// Stands in for NGUI's UIFont: a bitmap font, which may be replaced by another (HD/SHD switch).
using UnityEngine;

public class UIFont : MonoBehaviour
{
	public UIFont replacement;
}
