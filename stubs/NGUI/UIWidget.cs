// Stands in for NGUI's UIWidget: a drawn rectangle's state (colour, alpha, size, depth), centred
// on its transform. Nothing is rendered.
using UnityEngine;

public class UIWidget : UIRect
{
	public Color color = Color.white;
	public int depth;
	public int width = 100;
	public int height = 100;

	public override float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}

	// Asks NGUI to rebuild the widget's geometry; with nothing rendered there is none to rebuild.
	public void MarkAsChanged()
	{
	}
}
