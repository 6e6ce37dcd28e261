/*
 * Records the placeholders a tile passes through, in the order they were first added and without
 * repeats. It also reports whether the last of them lies on grid row zero.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[System.Serializable]
public class TileDestinationInfo
{
	public TilePlaceHolder lastHolder = null;
	public TilePlaceHolder[] PathNodes
	{
		get
		{
			// ToArray returns a new array, so callers cannot change the stored path through it.
			return _pathNodes.ToArray();
		}
	}
	private List<TilePlaceHolder> _pathNodes = new List<TilePlaceHolder>();

	public TileDestinationInfo(){}

	public void AddPathNode( TilePlaceHolder pathNode )
	{
		if( !_pathNodes.Contains( pathNode ) )
		{
			_pathNodes.Add( pathNode );
		}
	}

	public bool hasBottomPlaceHolderDestination()
	{
		if( _pathNodes.Count > 0 )
		{
			return _pathNodes[ _pathNodes.Count - 1 ].gridCoord.y == 0;
		}

		return false;
	}
}
