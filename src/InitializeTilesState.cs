/*
 * Prepares the board when a level starts. It gathers the interactable, non-buffer place holders
 * and gives them random colors unless a level is being continued. It then rerolls colors until the
 * matcher finds no matches, applies the tutorial's start tiles, hooks up the game-start power-ups
 * and picks the next transition. With prefill on, tiles are created in place and the state moves
 * straight on; otherwise the colors are cleared and the DropTiles transition is set after a fixed
 * delay. A continued level that already meets all objectives goes straight to WinGame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class InitializeTilesState : FSMState<TilePuzzleController,TilePuzzleTransition, TilePuzzleStateID> {
	/// <summary>
	/// Seconds the coroutine waits before setting DropTiles, used only when the puzzle is not
	/// prefilled.
	/// </summary>
	private readonly static float DELAY_BEFORE_DROPPING_TILES = 3f;
	/// <summary>
	/// Filled in OnEnter. ChangeRandomTileToSpecial and ResetTileHolderMap read only this list, so
	/// it must be built before either of them runs.
	/// </summary>
	private List<TilePlaceHolder> validTilePlaceHolders = new List<TilePlaceHolder>();

	public InitializeTilesState() {
		stateID = TilePuzzleStateID.PrefillTiles;
	}

	public override void OnEnter ()
	{
		// A value of -1 from GetLevelIndexToContinue means there is no level to continue. In that
		// case colors are randomized below; otherwise the existing colors are kept.
		bool continuingLevel = TilePuzzleController.GetLevelIndexToContinue() != -1;
		for (int i = 0; i < owner.tilePlaceHolders.Length; i++) {
			TilePlaceHolder tilePlaceHolder = owner.tilePlaceHolders[i];
			// Null slots in the grid array are skipped, and only interactable tiles outside the
			// buffer take part.
			if (tilePlaceHolder != null && 
			    tilePlaceHolder.HolderType == PlaceHolderType.InteractableTile && 
			    !tilePlaceHolder.isBuffer) {
				validTilePlaceHolders.Add (tilePlaceHolder);
				if(!continuingLevel) {
					tilePlaceHolder.SetColor (owner.GetRandomTileColor ());
				}
			}
		}
		// A continued level whose objectives are all met skips the rest of setup, including the
		// match rerolling and the power-up wiring.
		if(continuingLevel) {
			if(owner.AreAllObjectivesMet()) {
				owner.SetTransition (TilePuzzleTransition.WinGame);
				return;
			}
		}

		// Rerolls colors until the board has no matches, so play never starts with a ready-made
		// match. Each pass recolors one or two tiles per match and then recomputes the matches;
		// the loop ends only when GetMatches returns an empty array.
		TilePlaceHolder[][] matches = owner.tileMatcher.GetMatches ();
		while (matches.Length > 0) {
			// Each filter keeps only matches of exactly one length, so a run of 4 appears only in
			// match4.
			TilePlaceHolder[][] match3 = TileMatcher.FilterMatches (matches, new int[]{ 3 });
			TilePlaceHolder[][] match4 = TileMatcher.FilterMatches (matches, new int[]{ 4 });
			TilePlaceHolder[][] match5 = TileMatcher.FilterMatches (matches, new int[]{ 5 });
			TilePlaceHolder[][] match6 = TileMatcher.FilterMatches (matches, new int[]{ 6 });
			
			// The offset picks which tile of a match is recolored. For a run of 3, index 1 is the
			// middle, which leaves two single tiles. Runs of 4 and 5 use index 2, so a run of 5
			// splits into pieces of 2 and 2. A run of 6 is changed at both index 1 and index 4,
			// leaving pieces of 1, 2 and 1.
			ChangeMatchingTiles (match3, 1);
			ChangeMatchingTiles (match4, 2);
			ChangeMatchingTiles (match5, 2);
			ChangeMatchingTiles (match6, 1);
			
			ChangeMatchingTiles (match6, 4);
			
			matches = owner.tileMatcher.GetMatches ();
		}

		//Initialize tiles with specials
		InitializeSpecialTilesAndPowerUps ();

		// On a continued level the tiles are not rebuilt here; only the specials above are applied
		// before PrefilledTiles is set.
		if(continuingLevel) {
			owner.SetTransition (TilePuzzleTransition.PrefilledTiles);
			return;
		}
		if (owner.prefillPuzzle) {
			// The color is saved before UnSetColor and written back afterward, so CreateTile
			// builds each tile with the color chosen above.
			for(int i=0;i<validTilePlaceHolders.Count;i++) {
				TilePlaceHolder tilePlaceHolder = validTilePlaceHolders[i];
				TileColor prevColor = tilePlaceHolder.bitTileType.tileColor;
				tilePlaceHolder.UnSetColor();
				tilePlaceHolder.bitTileType.tileColor = prevColor;
				tilePlaceHolder.CreateTile(tilePlaceHolder.bitTileType);
			}
			
			owner.SetTransition (TilePuzzleTransition.PrefilledTiles);
		} else {
			// Without prefill, the chosen colors are cleared because tiles will drop in instead.
			ResetTileHolderMap();
			owner.StartCoroutine (WaitForBoardBeforeDroppingOfTilesCoroutine ());
		}
	}
	
	/// <summary>
	/// Runs as a coroutine on the owner, so DropTiles is set DELAY_BEFORE_DROPPING_TILES seconds
	/// after OnEnter returns, not during it.
	/// </summary>
	IEnumerator WaitForBoardBeforeDroppingOfTilesCoroutine() {
		yield return new WaitForSeconds (DELAY_BEFORE_DROPPING_TILES);			
		owner.SetTransition (TilePuzzleTransition.DropTiles);
	}

	void ResetTileHolderMap() {
		for(int i=0;i<validTilePlaceHolders.Count;i++) {
			TilePlaceHolder tilePlaceHolder = validTilePlaceHolders[i];
			tilePlaceHolder.UnSetColor();
		}
	}

	/// <summary>
	/// Writes the board to the debug log. Tiles found in any match are upper-cased, unset colors
	/// print as XX and null slots as __. The walk runs from the last index down and starts a new
	/// line after every index that is a multiple of 9.
	/// </summary>
	private void LogTilePlaceHolderMap(TilePlaceHolder[][] matches) {
		HashSet<TilePlaceHolder> matchedTiles = new HashSet<TilePlaceHolder>();
		StringBuilder buff = new StringBuilder();
		
		for(int i=0;i<matches.Length;i++) {
			foreach(TilePlaceHolder tilePlaceHolder in matches[i]) {
				if(!matchedTiles.Contains(tilePlaceHolder)) {
					matchedTiles.Add(tilePlaceHolder);
				}
			}
		}
		System.Func<TilePlaceHolder,string> FormatPlaceHolder = (TilePlaceHolder t) =>
		{
			Debug.Log(matchedTiles.Contains(t));
			return matchedTiles.Contains(t) ? t.bitTileType.ToString().ToUpper() : t.bitTileType.ToString().ToLower();
		};
		for(int i=owner.tilePlaceHolders.Length-1; i >= 0 ;i--) {
			if(owner.tilePlaceHolders[i] != null) {
				buff.Append( owner.tilePlaceHolders[i].bitTileType.tileColor == TileColor.Unset ? "XX " :
				            FormatPlaceHolder(owner.tilePlaceHolders[i]) + " ");
			} else {
				buff.Append("__ ");
			}
			if(i % 9 == 0) {
				buff.AppendLine();
			}
		}
		
		Debug.Log(buff.ToString());
	}

	/// <summary> If there's a tutorial this method will initialize the tiles if need to be afterwords.
	/// otherwise, start listening for game start to apply power ups.</summary>
	void InitializeSpecialTilesAndPowerUps() {
		// The current level's tutorial decides both which tiles are overridden at start and when
		// the power-ups are applied.
		LevelTutorial tutorial = TutorialManager.Instance.GetTutorialForCurrentLevel();
		
		//Initialize tiles that should be different if any
		if(tutorial != null && tutorial.startWithTiles.Length > 0 && !TilePuzzleController.IsResumingALevel()) {
			for(int i=0;i<tutorial.startWithTiles.Length;i++) {
				TilePositionAndType positionAndType = tutorial.startWithTiles[i];
				TilePlaceHolder placeholder = TilePuzzleController.Instance.puzzleGrid.GetTilePlaceHolder(positionAndType.pos);
				ChangeTile(placeholder, positionAndType.mode, positionAndType.color);
			}
		}
		
		//Apply game start power ups after the specific steps/level game is over if any
		if(tutorial != null && tutorial.canUsePowerUpsAfterStep > 0) {
			// The closure counts ShowNextTutorialStep notifications in steps and applies the
			// power-ups when the count reaches canUsePowerUpsAfterStep; with a value of 2, they
			// apply on the second step. A FinishedTutorial notification also applies them.
			int steps = 0;
			NotificationCenter.OnNotificationDelegate OnNextTutorialStep = delegate (Notification note)
			{
				steps ++;
				if(steps == tutorial.canUsePowerUpsAfterStep) {
					ApplyGameStartPowerUps();
				}
				
			};
			
			NotificationCenter.AddListener(OnNextTutorialStep, NotificationType.ShowNextTutorialStep);
			
			NotificationCenter.OnNotificationDelegate OnFinishedTutorial = delegate(Notification note) 
			{
				ApplyGameStartPowerUps();
			};
			NotificationCenter.AddListener(OnFinishedTutorial, NotificationType.FinishedTutorial );

			// Declared as null first so the delegate can refer to itself and remove all four
			// registrations, its own included, on either GameLost or GameWon.
			NotificationCenter.OnNotificationDelegate OnGameOver = null; 
					OnGameOver = delegate
			{
				NotificationCenter.RemoveListener(OnNextTutorialStep, NotificationType.ShowNextTutorialStep);
				NotificationCenter.RemoveListener(OnFinishedTutorial, NotificationType.FinishedTutorial );
				NotificationCenter.RemoveListener(OnGameOver, NotificationType.GameLost);
				NotificationCenter.RemoveListener(OnGameOver, NotificationType.GameWon);
			};
			
			NotificationCenter.AddListener( OnGameOver, NotificationType.GameLost);
			NotificationCenter.AddListener( OnGameOver, NotificationType.GameWon);			
			
			
		} else {
			//Apply game start power ups  after the game starts if not tutorial found
			NotificationCenter.AddListener(OnPlayerStartedPlaying, NotificationType.PlayerStartedPlaying);
		}
	}

	/// <summary>
	/// Removes its own listener before applying, so a single registration applies the power-ups
	/// only once.
	/// </summary>
	void OnPlayerStartedPlaying(Notification note) {
		NotificationCenter.RemoveListener(OnPlayerStartedPlaying, NotificationType.PlayerStartedPlaying);
		ApplyGameStartPowerUps();
	}

	/// <summary>
	/// Each equipped start item is checked on its own. When it is present, it counts toward the
	/// achievement, is consumed and takes effect: the gem becomes a SuperBomb tile, the bomb a Bomb
	/// tile, extra moves are requested by notification and all blockers are removed.
	/// </summary>
	void ApplyGameStartPowerUps() {
		if(GenericInventoryManager<TypocalyptoInventoryItem>.Instance.HasEquipped(TypocalyptoInventoryItem.beginWithGem)) {
			AchievementsHelper.Instance.Increment("YOUR_POWER_UP_ACHIEVEMENT_ID");
			GenericInventoryManager<TypocalyptoInventoryItem>.Instance.Consume(TypocalyptoInventoryItem.beginWithGem);
			ChangeRandomTileToSpecial(TileMode.SuperBomb);
		}				
		
		if(GenericInventoryManager<TypocalyptoInventoryItem>.Instance.HasEquipped(TypocalyptoInventoryItem.beginWithBomb)) {
			AchievementsHelper.Instance.Increment("YOUR_POWER_UP_ACHIEVEMENT_ID");
			GenericInventoryManager<TypocalyptoInventoryItem>.Instance.Consume(TypocalyptoInventoryItem.beginWithBomb);
			ChangeRandomTileToSpecial(TileMode.Bomb);
		}
		
		if(GenericInventoryManager<TypocalyptoInventoryItem>.Instance.HasEquipped(TypocalyptoInventoryItem.beginWithAdditionalMoves)) {			
			AchievementsHelper.Instance.Increment("YOUR_POWER_UP_ACHIEVEMENT_ID");
			GenericInventoryManager<TypocalyptoInventoryItem>.Instance.Consume(TypocalyptoInventoryItem.beginWithAdditionalMoves);
			NotificationCenter.Post(NotificationType.AddExtraMovesOrTime);
		}
		
		if(GenericInventoryManager<TypocalyptoInventoryItem>.Instance.HasEquipped(TypocalyptoInventoryItem.beginWithRemoveAllBlockers)) {
			AchievementsHelper.Instance.Increment("YOUR_POWER_UP_ACHIEVEMENT_ID");
			GenericInventoryManager<TypocalyptoInventoryItem>.Instance.Consume(TypocalyptoInventoryItem.beginWithRemoveAllBlockers);
			TilePuzzleController.Instance.RemoveAllBlockers(null);
		}		
	}

	private void ChangeRandomTileToSpecial(TileMode tileMode) {
		bool picked = false;
		while(!picked) {
			// Keeps drawing random entries of validTilePlaceHolders until it finds a normal,
			// colored, unchained tile. It converts that one to the requested mode in its current
			// color and plays a lightning effect at its position.
			int randIndex = owner.RandomGenerator.Next(0, validTilePlaceHolders.Count);
			TilePlaceHolder placeholder =validTilePlaceHolders[randIndex];
			if(placeholder.bitTileType.tileMode == TileMode.Normal && 
			   					placeholder.bitTileType.tileColor != TileColor.Unset 
			   						&& !placeholder.IsChained ) {
				
				ChangeTile(placeholder, tileMode, placeholder.bitTileType.tileColor);
				FXUtils.Instance.CreateLightningFromGod(placeholder.transform.position);
				picked = true;
			}
		}
	}

	/// <summary>
	/// A SuperBomb always gets TileColor.Unset, whatever color is passed in. The place holder's
	/// color and mode are updated first. A visible tile, if there is one, is despawned and rebuilt
	/// with the new color and mode; an empty slot keeps only the data.
	/// </summary>
	private void ChangeTile(TilePlaceHolder tilePlaceHolder, TileMode tileMode, TileColor tileColor) {
		if(tileMode == TileMode.SuperBomb) {
			tileColor = TileColor.Unset;
		}
		
		tilePlaceHolder.UnSetColor();
		tilePlaceHolder.SetColor(tileColor);
		
		tilePlaceHolder.bitTileType.tileMode = tileMode;
		if(tilePlaceHolder.tile != null) {
			Tile prevTile = tilePlaceHolder.tile;
			tilePlaceHolder.UnSetTile();
			prevTile.Despawn();
			
			tilePlaceHolder.CreateTile(tileColor, tileMode);
		}
	}

	/// <summary>
	/// Collects match[offset] from each match, keyed by grid coordinate, so a tile shared by two
	/// matches is recolored only once. Each collected tile then gets a new random color. Every
	/// match must have more than offset entries.
	/// </summary>
	private void ChangeMatchingTiles(TilePlaceHolder[][] matches, int offset) {
		Dictionary<GridVector, TilePlaceHolder> changedTiles = new Dictionary<GridVector, TilePlaceHolder>();
		for(int i=0;i<matches.Length;i++) {
			TilePlaceHolder[] match = matches[i];
			
			if(!changedTiles.ContainsKey(match[offset].gridCoord)) {
				changedTiles.Add(match[offset].gridCoord, match[offset]);
			}
		}
		
		foreach(TilePlaceHolder t in changedTiles.Values) {
			t.UnSetColor();
			t.SetColor(owner.GetRandomTileColor());
		}
	}

	public override void OnUpdate ()
	{
	}

	public override void OnExit ()
	{
	}
}
