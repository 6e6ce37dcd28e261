/*
 * Tile holding a character that is freed once no TilePlaceHolder lies below it in its column.
 * Freeing happens at the end of a drop path or after a successful swap. The tile is unset from its
 * placeholder and ClearedBTBTile is posted. The tile then moves to the character controller's
 * height while the character scales to in-game size, and an in-game character replaces it at the
 * same x. Fresh spawns bring the character in on a pooled animation prop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BringToBottomTile : Tile
{
	public PoolObject 					animationPropPrefab;
	public Character					character;
	
	/// <summary>
	/// Set once the tile is freed; OnCompleteMove and AnimatePath then despawn the tile.
	/// </summary>
	private bool						_wasBTBRemoved;
	private Vector3 					_originalCharacterScale;
	private Vector3						_originalCharacterPos;
	/// <summary>
	/// Local targets for the drop coroutine, plus an extra bridge-height node when the tile is
	/// freed.
	/// </summary>
	private List<Vector3>				_nodes = new List<Vector3>();

	protected override void Awake()
	{
		base.Awake();

		_originalCharacterScale = character.transform.localScale;
		_originalCharacterPos	= character.transform.localPosition;
	}
	
	private void OnEnable()
	{
		character.transform.localScale = _originalCharacterScale;
	}

	/// <summary>
	/// Checks every row below, down to row 0; other PlaceHolder kinds and null cells do not block,
	/// and a holder in row 0 always passes.
	/// </summary>
	private bool CanDropToBottom(TilePlaceHolder tph)
	{
		for (int y = tph.gridCoord.y - 1; y >= 0; y--)
		{
			PlaceHolder newTph 
				= TilePuzzleController.Instance.puzzleGrid.GetPlaceHolder(tph.gridCoord.x, y);
			
			if (newTph is TilePlaceHolder)
			{
				return false;
			}
		}
		
		return true;
	}

	protected override IEnumerator AnimatePathCoroutine()
	{
		_nodes.Clear();
		
		int j = 0;
		while (j < _animationPathNodes.Length)
		{
			TilePlaceHolder tp = _animationPathNodes[j];
			_nodes.Add(tp.transform.localPosition);
			j++;
		}
		
		// Freed case: the last holder is unset before the fall, and the path gains a final node at
		// bridge height.
		if (CanDropToBottom(_animationPathNodes[_animationPathNodes.Length - 1]))
		{
			Vector3 lastPos 		= _nodes[_nodes.Count - 1];
			// Controller height in the first node's local space plus half a tile; e.g. y -300 with
			// tileWidth 80 gives -260.
			float 	bridgeYPos 		= _animationPathNodes[0].transform.InverseTransformPoint(InGameCharacterController.Instance.transform.position).y;
			bridgeYPos 				+= TilePuzzleController.Instance.puzzleGrid.tileWidth / 2;
			
			_nodes.Add(new Vector3(lastPos.x, bridgeYPos, lastPos.z));
			
			_animationPathNodes[_animationPathNodes.Length - 1].UnSetTile();
			_wasBTBRemoved = true;
			
			SoundManager.Play(SoundEvent.BTB_Freed);
			
			NotificationCenter.Post(NotificationType.ClearedBTBTile);
			
			MyTween.ScaleTo(character, InGameCharacterController.Instance.GetScaleForCharacterAccordingToAspectRatio(), 0.5f, 0, MyTween.Ease.linear);
		}

		int i = 0;
		bool isAnimating = true;
		Vector3 direction = Vector3.zero;
		yield return new WaitForSeconds(_animationPathDelay);
		
		while (isAnimating)
		{
			if (!GameInput.IsGamePaused)
			{
				// Direction runs from the node to the tile, and velocity drops by TileAcceleration
				// each second, so the negative increment pulls the tile toward the node.
				direction			= (transform.localPosition - _nodes[i]).normalized;
				_velocity 			+= -GameplaySettings.Instance.TileAcceleration * Time.deltaTime;
				float increment 	= _velocity * Time.deltaTime;
				
				Vector3 nextPosition = transform.localPosition + increment * direction;
				
				// Arrival is tested on y only, so nodes must lie below the tile; the tile snaps to
				// each node, and the loop ends with i at the last node.
				if (nextPosition.y <= _nodes[i].y)
				{
					transform.localPosition = _nodes[i];
					
					if (i == _nodes.Count - 1)
					{
						isAnimating = false;
					}
					else
					{
						i++;
					}
				}
				else
				{
					transform.localPosition = nextPosition;
				}
			}

			yield return null;
		}
		
		if (_wasBTBRemoved)
		{
			InGameCharacter inGameCharacter = InGameCharacterController.Instance.CreateCharacterAtX(transform.position.x, LevelLauncher.Instance.MaskIndex);
			inGameCharacter.PlayAnimation("Salto", () => inGameCharacter.Idle(), false, LETTER_FLIP_ANIMATION_DELAY);
		}
		
		OnCompleteMove();

		// Bouncing
		int bounces = 0;

		// Each dip below the last node snaps the tile back and flips the velocity, scaled by
		// TileBounceDecay, until TileBounces bounces have happened.
		while (bounces < GameplaySettings.Instance.TileBounces)
		{
			_velocity 				+= -GameplaySettings.Instance.TileAcceleration * Time.deltaTime;
			float increment 		= _velocity * Time.deltaTime;

			transform.localPosition = transform.localPosition + increment * direction;

			if (transform.localPosition.y < _nodes[i].y)
			{
				bounces++;
				
				_velocity 			*= -GameplaySettings.Instance.TileBounceDecay;
				transform.localPosition 	= _nodes[i];
			}

			yield return null;
		}
		
		_nodes.Clear();
		
		NotificationCenter.Post(NotificationType.TileDropAnimationComplete);
	}
	
	
	protected override void AnimatePath(TilePlaceHolder[] pathNodes, float delay)
	{
		// Instant version of the drop: a freeable tile lands one tile width below the last node
		// and is unset, otherwise it snaps onto that node; completion is posted immediately.
		if (CanDropToBottom(pathNodes[pathNodes.Length - 1]))
		{
			Vector3 pos 		= pathNodes[pathNodes.Length - 1].transform.position;
			pos.y -= TilePuzzleController.Instance.puzzleGrid.tileWidth;
			
			transform.position 	= pos;
			
			pathNodes[pathNodes.Length - 1].UnSetTile();
			_wasBTBRemoved 		= true;

			NotificationCenter.Post(NotificationType.ClearedBTBTile);
		}
		else
		{
			transform.position = pathNodes[pathNodes.Length - 1].transform.position;
		}
		
		isMoving = false;
		NotificationCenter.Post(NotificationType.TileDropAnimationComplete);
		
		if (_wasBTBRemoved)
		{
			Despawn();
		}
	}
	
	protected override void OnDisable()
	{
		// Quitting or unspawned objects skip all cleanup, base.OnDisable included.
		if (App.isQuitting)
		{
			return;
		}
		
		if (!_isSpawned)
		{
			return;
		}
		
		base.OnDisable();
		NotificationCenter.RemoveListener(HandleSuccessfulSwap, NotificationType.SuccessfulTileSwap);
		NotificationCenter.RemoveListener(OnBoardDoorOpened, NotificationType.BoardDoorOpened);
	}
	
	protected override void OnDespawnTiles(Notification note)
	{
		base.OnDespawnTiles(note);
		
		// Returns the character to this tile at its saved position after the intro or resume path
		// moved it.
		character.transform.parent = transform;
		character.transform.localPosition = _originalCharacterPos;
	}

	protected override void OnSpawnMsg()
	{
		base.OnSpawnMsg();
		NotificationCenter.AddListener(HandleSuccessfulSwap, NotificationType.SuccessfulTileSwap);
		
		// We need to setup it again on every spawn because this tile is stored for later and spawned again and again
		_wasBTBRemoved = false;
	
		// E.g. MaskIndex 30 gives mask 4 and eyes 2; MaskIndex 5 gives mask 5 and eyes 1.
		int currentMaskIndex = LevelLauncher.Instance.MaskIndex;
		int maskIndex 		= currentMaskIndex % 26;
		int eyesIndex 		= currentMaskIndex / 26 + 1;
		
		character.SetMaskAndDisableRandomMaskChoosing(maskIndex, eyesIndex);
		
		// The tile counts as falling until the prop opens its door and decrements the counter.
		if (!TilePuzzleController.IsResumingALevel())
		{
			DropTilesState.fallingTileCount++;
			
			StartCoroutine(DelayedCharacterIntroductionCoroutine());
		}
		else
		{
			// Resumed level: the character is parked at y 1000 until BoardDoorOpened tweens it
			// back to the saved y.
			TilePuzzleController.Instance.canCreateBtbTile = false;
			
			Transform charTransf 	= character.transform;
			Vector3	charTransfPos 	= charTransf.localPosition;
			
			_originalCharacterPos	= charTransfPos;
			
			charTransfPos.y 		= 1000;
			charTransf.localPosition = charTransfPos;
			
			NotificationCenter.AddListener(OnBoardDoorOpened, NotificationType.BoardDoorOpened);
		}
	}
	
	private void OnBoardDoorOpened(Notification note)
	{
		MyTween.MoveYTo(character, _originalCharacterPos.y, 1f, 0, MyTween.CoordinateSystem.Local, MyTween.Ease.easeInCubic);
	}

	IEnumerator DelayedCharacterIntroductionCoroutine()
	{
		character.gameObject.SetActive(false);
		yield return null;
		character.gameObject.SetActive(true);
		
		PoolObject animationProp 				= Pool.Get(animationPropPrefab, 1).Spawn(false);
		Transform animationPropTransform 		= animationProp.transform;
		
		animationPropTransform.parent 			= transform.parent;
		animationPropTransform.localScale 		= Vector3.one;
		animationPropTransform.position 		= transform.position;
		
		Transform characterTransform 			= character.transform;
		
		// The character's local y under this tile, restored with a bounce after the prop hands it
		// back.
		float characterDiffY 					= characterTransform.localPosition.y;
		
		characterTransform.parent 				= animationPropTransform;
		
		animationProp.GetComponent<BringToBottomAnimationProp>().Animate(() =>
		{
			DropTilesState.fallingTileCount--;
			
			// This will return the stickman back to the board
			characterTransform.parent 			= transform;
			
			character.Idle();
			
			// And then bounces at the end pos
			MyTween.MoveYTo(character, characterDiffY, 0.5f, 0, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutBounce);
		});
	}
	
	private void HandleSuccessfulSwap(Notification note)
	{
		// note.data holds the swapped tiles; only a swapped tile with a clear column below is
		// freed.
		Tile[] _tiles = (Tile[])note.data;
		foreach (Tile t in _tiles)
		{
			if (t == this && CanDropToBottom(currentHolder))
			{
				currentHolder.UnSetTile();
				
				float bridgeYPos 	= transform.InverseTransformPoint(InGameCharacterController.Instance.transform.position).y;
				bridgeYPos 			+= TilePuzzleController.Instance.puzzleGrid.tileWidth / 2;
				
				SoundManager.Play(SoundEvent.BTB_Freed);
				
				NotificationCenter.Post(NotificationType.ClearedBTBTile);
				
				// Unsubscribing means at most one swap can free this tile.
				NotificationCenter.RemoveListener(HandleSuccessfulSwap, NotificationType.SuccessfulTileSwap);
				
				MyTween.MoveYTo(this, bridgeYPos, 0.5f, 0, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutBounce);
				// After the 0.5 second scale, the tile is removed and an in-game character takes
				// its place at the same x.
				MyTween.ScaleTo(character, InGameCharacterController.Instance.GetScaleForCharacterAccordingToAspectRatio(), 0.5f, 0, MyTween.Ease.linear, () => 
				{
					Remove();
					InGameCharacter inGameCharacter = InGameCharacterController.Instance.CreateCharacterAtX(transform.position.x, LevelLauncher.Instance.MaskIndex);
					inGameCharacter.PlayAnimation("Salto", () => inGameCharacter.Idle(), false, LETTER_FLIP_ANIMATION_DELAY);
				});
				
				_wasBTBRemoved = true;
			}
		}
	}

	protected override void OnCompleteMove()
	{
		base.OnCompleteMove();
		
		// Tile gets removed after the movement is complete because it can be assigned to other placeholders and we wouldn't like that to happen
		if (_wasBTBRemoved)
		{
			NotificationCenter.Post(NotificationType.TileDropAnimationComplete);
			Despawn();
		}
	}
	
	/// <summary>
	/// Empty so that special effects neither destroy nor queue this tile.
	/// </summary>
	public override void DestroyedBySpecialEffect()
	{
	}
}
