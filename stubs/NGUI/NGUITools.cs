// Stands in for NGUI's NGUITools (the helpers src calls).
using UnityEngine;

public static class NGUITools
{
	// Raises the depth of every widget in the object's hierarchy by the given amount.
	public static void AdjustDepth(GameObject go, int adjustment)
	{
		foreach (UIWidget widget in go.GetComponentsInChildren<UIWidget>(true))
		{
			widget.depth += adjustment;
		}
	}
}
