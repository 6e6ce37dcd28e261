// Stands in for NGUI's UIRect: the base of widgets and panels (cached object, transform, alpha).
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public GameObject cachedGameObject { get { return gameObject; } }

	public Transform cachedTransform { get { return transform; } }

	public abstract float alpha { get; set; }

	// Sent after a reparent so NGUI re-finds the panel that draws this; nothing is drawn here,
	// so there is nothing to re-find.
	public void ParentHasChanged()
	{
	}
}
