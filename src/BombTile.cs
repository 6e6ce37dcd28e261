/*
 * Bomb tile whose removal callback, set on each spawn, posts ActivatedBombTile, has the puzzle
 * controller process a bomb at its cell and color, and plays a sound.
 */
using UnityEngine;

// Tile that is a child of a placeholder
public class BombTile : Tile
{
	public const float RIPPLE_DELAY = 0.4f;
	
	public SoundEvent soundEvent = SoundEvent.RedBombTileActivation;
	
	private bool	_alreadyActivated;
	
	protected override void OnSpawnMsg()
	{
		base.OnSpawnMsg();
		
		_alreadyActivated = false;

		StatsManager.bombsFormed++;
		onRemoveQueuedDelegate = delegate
		{
			// The flag is reset on each spawn and lets only the first call per spawn fire the
			// bomb.
			if (_alreadyActivated)
			{
				return;
			}
			
			_alreadyActivated = true;
			
			NotificationCenter.Post(NotificationType.ActivatedBombTile, this);
			TilePuzzleController.Instance.ProcessBomb(GridCoord, transform, tileColor, 1);
			
			SoundManager.Play(soundEvent);
		};
	}
	
	public override void DestroyedBySpecialEffect()
	{
		base.DestroyedBySpecialEffect();
		TilePuzzleController.Instance.QueueTileForDeletion(this);
	}
}
