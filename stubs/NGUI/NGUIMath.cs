// Stands in for NGUI's NGUIMath: the bounds of the active widgets under a transform, each widget
// a width x height rectangle centred on its own transform.
using UnityEngine;

public static class NGUIMath
{
	// In world space; zero-sized at the transform's position when it holds no widget.
	public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
	{
		return WidgetBounds(trans, null, trans.position);
	}

	// In the transform's own space; zero-sized at its origin when it holds no widget.
	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		return WidgetBounds(trans, trans, Vector3.zero);
	}

	private static Bounds WidgetBounds(Transform root, Transform space, Vector3 empty)
	{
		bool found = false;
		Vector3 min = empty, max = empty;
		foreach (UIWidget widget in root.GetComponentsInChildren<UIWidget>())
		{
			if (!widget.enabled) continue;
			Transform t = widget.cachedTransform;
			for (int i = 0; i < 4; i++)
			{
				Vector3 corner = t.TransformPoint(new Vector3((i < 2 ? -0.5f : 0.5f) * widget.width, (i % 2 == 0 ? -0.5f : 0.5f) * widget.height, 0f));
				if (space != null) corner = space.InverseTransformPoint(corner);
				min = found ? Vector3.Min(min, corner) : corner;
				max = found ? Vector3.Max(max, corner) : corner;
				found = true;
			}
		}
		return new Bounds((min + max) * 0.5f, max - min);
	}
}
