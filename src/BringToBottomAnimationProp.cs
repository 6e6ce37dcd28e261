/*
 * Pooled prop that carries a character in from above the board and then leaves. Animate slides it
 * down from 500 units higher over 2 seconds and calls onDoorOpen when it lands. It then swings the
 * door from 90 to 0 degrees and, after a 0.5 second delay, moves back up and despawns itself. A
 * DespawnTiles notification while it is enabled despawns it at once.
 */
using UnityEngine;

public class BringToBottomAnimationProp : MonoBehaviour
{
	public Transform 					door;

	private PoolObject	_poolObject;
	
	private void Awake()
	{
		_poolObject = GetComponent<PoolObject>();
	}

	private void OnEnable()
	{
		NotificationCenter.AddListener(OnDespawnTiles, NotificationType.DespawnTiles);
	}

	private void OnDisable()
	{
		NotificationCenter.RemoveListener(OnDespawnTiles, NotificationType.DespawnTiles);
	}

	private void OnDespawnTiles(Notification note)
	{
		_poolObject.Despawn();
	}

	private void OnSpawnMsg()
	{
		// Put the door back at 90 degrees on each spawn, because a finished Animate leaves it at
		// 0.
		door.localRotation = Quaternion.Euler(0, 0, 90);
	}
	
	public void Animate(System.Action onDoorOpen)
	{
		Vector3 offScreenPos 	= transform.localPosition;
		offScreenPos.y 			+= 500;
		
		SoundManager.Play(SoundEvent.BTB_PullyDown);
		
		MyTween.MoveFrom(this, offScreenPos, 2, 0, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic, () => 
		{
			SoundManager.Play(SoundEvent.BTB_OpenCage);
			
			onDoorOpen();
			
			// When the animation to put items out of the screen concludes, rotate the door
			MyTween.ValueTo(this, 90, 0, 0.5f, delegate(float newAngle) {
				door.localRotation = Quaternion.Euler(0, 0, newAngle);
			}, 0, MyTween.Ease.easeOutCubic, () =>
			{
				SoundManager.Play(SoundEvent.BTB_PullyUp, 0.15f);
				// When the end of the rotation comes, move it out of the screen
				MyTween.MoveTo(this, offScreenPos, 0.5f, 0.5f, MyTween.CoordinateSystem.Local, MyTween.Ease.easeInBack, delegate
				{
					_poolObject.Despawn();
				}, MyTween.Loop.none, int.MaxValue, false);
			});
		});
	}
}
