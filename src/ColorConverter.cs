using System.Globalization;
using UnityEngine;

/// <summary>
/// Class to convert from HEX into color
/// </summary>
public class ColorConverter
{
    /// <summary>  
    /// Converts from color to hex.  
    /// </summary>  
    /// <param name="color">Color.</param>  
    /// <returns>HEX Color</returns>  
    public static string ColorToHex(Color32 color)
    {
        // Alpha is dropped; red 255, green 128, blue 0 gives "FF8000".
        string hex = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
        return hex;
    }

    /// <summary>  
    /// Hexes to color.  
    /// </summary>  
    /// <returns>The to color.</returns>  
    /// <param name="hex">Hex.</param>  
    public static Color HexToColor(string hex)
    {
        byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
        return new Color32(r, g, b, 255);
    }


}
