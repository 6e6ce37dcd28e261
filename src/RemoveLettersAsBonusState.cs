/*
 * Runs the final bonus after a win. It shakes off match-3 tiles and shows encouragement, then
 * removes every letter tile in random order with effects, score and a short pause for each.
 * Finally it turns off the god rays, removes tiles and sets WinGame, all inside one coroutine on
 * the owner.
 */
using System.Collections;
using UnityEngine;
public class RemoveLettersAsBonusState : FSMState<TilePuzzleController, TilePuzzleTransition, TilePuzzleStateID>  {
	public RemoveLettersAsBonusState() {
		stateID = TilePuzzleStateID.RemoveLettersAsBonusState;
	}
	
	public override void OnEnter ()
	{
		owner.StartCoroutine(ProcessLettersCoroutine());
	}
	
	IEnumerator ProcessLettersCoroutine() {
		owner.ShakeOffMatch3Tiles();
		yield return new WaitForSeconds(0.5f);

		NotificationCenter.Post(NotificationType.EncouragePlayer, "encouragementText.finalBonus");
		yield return new WaitForSeconds(0.5f);

		Tile[] letterTiles = TilePuzzleController.Instance.FindAllLetterTiles();
		// Each letter tile is added with weight 1 and one is drawn per loop pass, so the tiles are
		// removed in random order.
		ShuffleBag<Tile> shuffledLetterTiles = new ShuffleBag<Tile>(letterTiles.Length);
		for(int i=0;i<letterTiles.Length;i++) {
			shuffledLetterTiles.Add(letterTiles[i], 1);
		}
		
		
		for(int i=0;i<letterTiles.Length;i++) {
			Tile tile = shuffledLetterTiles.Next();
			
			Transform tileTransform = tile.transform;
			FXUtils.Instance.CreateLightningFromGod(tileTransform.position);
			FXUtils.Instance.CreateLetterTileBreakEffect(tileTransform);
			
			
			tile.GiveScoreForRemovingLetter();
			tile.Remove();
			yield return new WaitForSeconds(0.1f);
		}
		
		UnityEngine.ParticleSystem.EmissionModule emission = FXUtils.Instance.godRays.emission;
		emission.enabled = false;
		
		owner.RemoveTiles();
		
		owner.SetTransition(TilePuzzleTransition.WinGame);
	}
	
	public override void OnExit ()
	{
	}
	
	public override void OnUpdate ()
	{
	}
}
