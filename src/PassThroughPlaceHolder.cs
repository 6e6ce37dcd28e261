/*
 * Scores its cell like a blocker. On SetPathSearchOffset it stores how many rows lower the nearest
 * cell that is not pass-through lies.
 */
using UnityEngine;

public class PassThroughPlaceHolder : PlaceHolder
{
	public float score;

	#region Monobehaviours
	private void OnEnable()
	{
		NotificationCenter.AddListener(OnSetPathSearchOffset, NotificationType.SetPathSearchOffset);
	}

	private void OnDisable()
	{
		if (App.isQuitting)
		{
			return;
		}
		NotificationCenter.RemoveListener(OnSetPathSearchOffset, NotificationType.SetPathSearchOffset);
	}

	private void OnSetPathSearchOffset(Notification note)
	{
		var puzzleGrid = TilePuzzleController.Instance.puzzleGrid;
		// Example: at y 5, with pass-through cells at 4 and 3 and another kind at 2, the offset
		// becomes 3. If every lower cell passes through, the offset is left unchanged.
		for (int i = gridCoord.y-1; i >= 0; i--)
		{
			var placeHolder = puzzleGrid.GetPlaceHolder(gridCoord.x, i);
			if (placeHolder is PassThroughPlaceHolder) continue;

			pathSearchOffset = gridCoord.y - i;
			return;
		}
	}
	#endregion

	public override float GetMovementScore(PlaceHolder placeHolder, float movementPenalty)
	{
		score = LevelWeight + 10 + movementPenalty;
		return LevelWeight + 10 + movementPenalty;
	}
}
