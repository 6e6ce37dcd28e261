// Stands in for NGUI's UIButton: its hover and press colours are not drawn; clicks reach the
// object as OnClick from the player loop.
using UnityEngine;

public class UIButton : MonoBehaviour
{
}
