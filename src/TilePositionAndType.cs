/*
 * Serializable record of a grid position together with a tile mode and color.
 */
using System;

[Serializable] public class TilePositionAndType
{
	public GridVector pos;
	public TileMode mode;
	public TileColor color;
}
