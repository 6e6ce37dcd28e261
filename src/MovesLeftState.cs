/*
 * Plays the end-of-level bonus once the objectives are met. After the notifications and effects,
 * it turns as many random normal tiles as there are moves left into striped tiles, each scoring a
 * move bonus. It then queues the first one still present for deletion, removes tiles and sets
 * RemovedMovesBonusTiles. The whole sequence runs as a coroutine on the owner, so OnEnter returns
 * at once.
 */
using System.Collections;
using UnityEngine;

public class MovesLeftState : FSMState<TilePuzzleController, TilePuzzleTransition, TilePuzzleStateID> {
	public MovesLeftState() {
		stateID = TilePuzzleStateID.MovesLeftState;
	}
	
	public override void OnEnter ()
	{
		owner.StartCoroutine(ProcessMovesLeftCoroutine());
	}

	IEnumerator ProcessMovesLeftCoroutine() {
		TilePuzzleController.Instance.StopHint();

		NotificationCenter.Post(NotificationType.ObjectivesMet);
		NotificationCenter.Post(NotificationType.UI_LevelNotification, Localization.Get("levelNotification.objectivesMet"));
		
		yield return new WaitForSeconds(2f);
		
		UnityEngine.ParticleSystem.EmissionModule emission = FXUtils.Instance.godRays.emission;
		emission.enabled = true;
		
		SoundManager.Play(SoundEvent.AngelicSound);
		NotificationCenter.Post(NotificationType.CameraShake, 5f);
		
		MovesConstraint movesConstraint = TilePuzzleController.Instance.GetComponent<MovesConstraint>();
		movesConstraint.MarkMovesLeftWhenWon();

		// Having 20 or more moves left at the win unlocks the achievement.
		if(movesConstraint.MovesLeft >= 20) {
			AchievementsHelper.Instance.Unlock("YOUR_MOVES_LEFT_ACHIEVEMENT_ID");
		}

		NotificationCenter.Post(NotificationType.EncouragePlayer, 
		                        string.Format(Localization.Get("encouragementText.movesLeft"), movesConstraint.MovesLeft));
		
		yield return new WaitForSeconds(1f);

		
		TilePlaceHolder[] tph = owner.GetRandomNormalTileplaceHolders(movesConstraint.MovesLeft);
		for(int i=0;i<tph.Length;i++) {
			TilePlaceHolder t = tph[i];
			SoundManager.Play(SoundEvent.CreateStreamTileFromMovesLeft);
			StripedTile stripedTile = (StripedTile) t.ChangeToStripe();
			// Each striped tile created from a leftover move is flagged to decrement moves left
			// when it is activated.
			stripedTile.decrementMovesLeftOnActivation = true;
			FXUtils.Instance.CreateLightningFromGod(t.transform.position);
			yield return new WaitForSeconds(0.2f);
			StatsManager.AddToScore(StatType.MoveBonus, 1, t.transform.position);
		}
		
		yield return new WaitForSeconds(1f);

		Tile[] letterTiles = TilePuzzleController.Instance.FindAllLetterTiles();
		// Every current letter tile is marked as just converted before any removal starts.
		for(int i=0;i<letterTiles.Length;i++) {
			letterTiles[i].isConvertedToLetterJustNow = true;
		}
		
		// Only the first place holder that still has a tile is queued here; the break stops after
		// one, and the other striped tiles stay on the board.
		for(int i=0;i<tph.Length;i++) {
			TilePlaceHolder t = tph[i];
			if(t.tile == null) {
				continue;
			}
			Tile stripedtile = t.tile;
			TilePuzzleController.Instance.QueueTileForDeletion(stripedtile);
			break;
		}
		owner.RemoveTiles();
		
		owner.SetTransition(TilePuzzleTransition.RemovedMovesBonusTiles);
	}

	public override void OnExit ()
	{
	}

	public override void OnUpdate ()
	{
	}
}
