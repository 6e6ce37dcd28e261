/*
 * Blocks movement with a fixed score: level weight plus 10 plus penalty.
 */
using UnityEngine;

public class InvisibleBlockerPlaceHolder : PlaceHolder
{
	public override float GetMovementScore(PlaceHolder placeHolder, float movementPenalty)
	{
		return LevelWeight + 10 + movementPenalty;
	}
}
