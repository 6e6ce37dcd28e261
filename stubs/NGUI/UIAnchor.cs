// Stands in for NGUI's UIAnchor: pins an object to a side of the screen. Nothing is drawn, so the
// stand-in leaves the object where the scene put it.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }
}
