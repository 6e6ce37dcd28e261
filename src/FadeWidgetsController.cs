using UnityEngine;

/// <summary>
/// Fades every widget below it in or out together, as the current level glow does when the map
/// zooms in or out.
/// </summary>
public class FadeWidgetsController : MonoBehaviour
{
	public float fadeTime = 0.5f;

	private UIWidget[] _widgets;

	private UIWidget[] Widgets
	{
		get
		{
			if (_widgets == null)
			{
				_widgets = GetComponentsInChildren<UIWidget>(true);
			}
			return _widgets;
		}
	}

	public void FadeIn()
	{
		FadeAllTo(1);
	}

	public void FadeOut()
	{
		FadeAllTo(0);
	}

	private void FadeAllTo(float alpha)
	{
		for (int i = 0; i < Widgets.Length; i++)
		{
			Widgets[i].FadeTo(alpha, fadeTime);
		}
	}
}
