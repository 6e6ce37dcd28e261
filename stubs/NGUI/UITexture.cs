// Stands in for NGUI's UITexture: a widget showing a whole texture; `show` prints its name.
using UnityEngine;

public class UITexture : UIWidget, IDescribed
{
	public Texture mainTexture;

	public string Describe()
	{
		return mainTexture != null ? mainTexture.name : "";
	}
}
