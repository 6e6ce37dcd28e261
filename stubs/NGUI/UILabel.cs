// Stands in for NGUI's UILabel: the text and its styling; `show` prints the text.
using UnityEngine;

public class UILabel : UIWidget, IDescribed
{
	public enum Effect { None, Shadow, Outline, Outline8 }
	public enum Crispness { Never, OnDesktop, Always }

	private string _text = "";

	public string text
	{
		get { return _text; }
		set { _text = value ?? ""; }
	}

	public UIFont bitmapFont;
	public Font trueTypeFont;
	public int fontSize = 16;
	public FontStyle fontStyle = FontStyle.Normal;
	public bool applyGradient;
	public Color gradientTop = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
	public Crispness keepCrispWhenShrunk = Crispness.OnDesktop;
	public Effect effectStyle = Effect.None;
	public Vector2 effectDistance = Vector2.one;
	public Color effectColor = Color.black;
	public int spacingX;
	public int spacingY;

	// NGUI copies these settings into its text printer; here the label's state is all there is.
	public void UpdateNGUIText()
	{
		MarkAsChanged();
	}

	public string Describe()
	{
		return "\"" + _text + "\"";
	}
}
