using UnityEngine;

public static class Texture2DExtensions
{
	/// <summary>
	/// True for the 8x8 question-mark texture WWW hands back when the download was not an image.
	/// </summary>
	public static bool IsBogus(this Texture2D texture)
	{
		return texture.width == 8 && texture.height == 8;
	}
}
