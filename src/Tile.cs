/*
 * Holds a tile's mode and colour, defaulting to Normal and Unset, and maps each tile colour to the
 * sprite name it is drawn with.
 */
using UnityEngine;

[System.Serializable]
public class TileType
{
	public TileMode tileMode = TileMode.Normal;
	public TileColor tileColor = TileColor.Unset;
}

public static class TileColorExtensions
{
    public static string GetSpriteName(this TileColor tileColor)
    {
        switch(tileColor)
        {
            case TileColor.Blue:
                return "hud_tilesWater";
            case TileColor.Red:
                return "hud_tilesFire";
            case TileColor.Green:
                return "hud_tilesEarth";
            case TileColor.Cyan:
                return "hud_tilesAir";
            case TileColor.Yellow:
                return "hud_tilesLight";
            case TileColor.Pink:
                return "hud_tilesLightning";
            // Unset and any other colour fall back to the star sprite.
            default:
                return "hud_star";
        }
    }
}
