/*
 * Chooses which pre-game power-up this slot offers from the current level: remove all blockers
 * when the level starts with blockers, otherwise additional moves, and locked in multiplayer for
 * levels without blockers.
 */
using UnityEngine;


public class GameStartPowerUpAdditionalMovesOrRemoveBlockers : GameStartPowerUp 
{
	private LevelTemplate _lastLevel;
	private TypocalyptoInventoryItem _cachedInventoryItem;
	protected override void OnEnable ()
	{
		base.OnEnable ();
		if(levelInfo.IsForMultiplayerGame && !LevelLauncher.Instance.CurrentLevel.StartsWithBlockers())
		{
			IsLocked = true;
		}
	}
	
	public override TypocalyptoInventoryItem InventoryItem
	{
		get
		{
			LevelTemplate currentLevel = LevelLauncher.Instance.CurrentLevel;
			
			// The choice is cached per level reference, so it is recomputed only after the
			// launcher's current level changes.
			if(_lastLevel != currentLevel)
			{
				_lastLevel = currentLevel;
				
				if(_lastLevel.StartsWithBlockers())
				{
					_cachedInventoryItem = TypocalyptoInventoryItem.beginWithRemoveAllBlockers;
				}
				else
				{
					_cachedInventoryItem = TypocalyptoInventoryItem.beginWithAdditionalMoves;			
				}
			}
			return _cachedInventoryItem;
		}
	}
}
