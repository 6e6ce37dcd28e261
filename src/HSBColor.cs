/*
 * Converts a hue, saturation and brightness colour to a Unity Color by splitting the hue circle
 * into six sectors.
 */
using UnityEngine;

/// <summary>
/// A colour as hue, saturation and brightness, each 0 to 1, plus alpha.
/// </summary>
public struct HSBColor
{
	public float h;
	public float s;
	public float b;
	public float a;

	public HSBColor(float h, float s, float b, float a)
	{
		this.h = h;
		this.s = s;
		this.b = b;
		this.a = a;
	}

	public Color ToColor()
	{
		// Only the hue's fractional part counts, so it wraps: h = 1.25 gives 1.5, sector 1, f =
		// 0.5.
		float hue = (h - (float)System.Math.Floor(h)) * 6f;
		int sector = (int)hue;
		float f = hue - sector;
		float p = b * (1f - s);
		float q = b * (1f - s * f);
		float t = b * (1f - s * (1f - f));
		switch (sector)
		{
		case 0:
			return new Color(b, t, p, a);
		case 1:
			return new Color(q, b, p, a);
		case 2:
			return new Color(p, b, t, a);
		case 3:
			return new Color(p, q, b, a);
		case 4:
			return new Color(t, p, b, a);
		// Sector 5, from magenta back to red.
		default:
			return new Color(b, p, q, a);
		}
	}
}
