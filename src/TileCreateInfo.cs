/*
 * Describes a tile to spawn at a placeholder with a given color and mode. CreateTile passes both
 * values to that placeholder and returns null when no placeholder is set.
 */
using UnityEngine;
using System;

public class TileCreateInfo
{
	public TilePlaceHolder tilePlaceHolder = null;
	public TileColor tileType;
	public TileMode tileMode;
	public TilePlaceHolder[] match = null;

	public TileCreateInfo(){}

	public Tile CreateTile()
	{
		if( tilePlaceHolder != null )
		{
			return tilePlaceHolder.CreateTile(tileType, tileMode);
		}	

		return null;
	}

	public override bool Equals (System.Object obj)
	{
		TileCreateInfo otherCreateInfo = obj as TileCreateInfo;
		if (otherCreateInfo == null)
			return false;

		// Only the placeholder is compared, so infos that differ in color, mode or match still
		// count as equal and as duplicates in hashed collections.
		return tilePlaceHolder == otherCreateInfo.tilePlaceHolder;
	}
	
	public override int GetHashCode()
	{
		return tilePlaceHolder != null ? tilePlaceHolder.GetHashCode() : 0;
	}
}
