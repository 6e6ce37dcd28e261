/*
 * Runs a chest reward reel: four ChestPrize views are recycled over a ring of 20 prize slots and
 * scrolled until slot 0 sits in the center, where it is awarded. Show starts a coroutine that
 * fills the ring, jumps to slot 19 and auto-scrolls. MoveChestPrizesBy is the only method that
 * shifts positions, and it also swaps the left, center, right and spare roles and reapplies the
 * arc. A snap tween ends in OnSelectedPrize, which grants the prize, posts ChestPrizeSelected and
 * switches sounds.
 */
using UnityEngine;
using System.Collections;

public class ChestPrizesScrollAnimation : MonoBehaviour {

	public ChestPrize prize0;
	public ChestPrize prize1;
	public ChestPrize prize2;
	public ChestPrize prize3;

	public float deceleration = 0.1f;
	public float minSpeedToSnap = 0.5f;
	public float maxVelocity = 1000;
	public float autoScrollVelocity = 1000;
	public float maxYDisplacement = 200;
	public float maxChestPrizeAngle = 15;

	private float _distanceBetweenChestPrizes;
	private ChestPrize _leftPrize;
	private ChestPrize _centerPrize;
	private ChestPrize _rightPrize;
	private ChestPrize _invisiblePrize;
	private bool _isScrollingRight;
	private float _velocity;

	/// <summary>
	/// Ring of prize slots. Its length sets the wrap for every index and how many slots the
	/// auto-scroll passes through.
	/// </summary>
	private ChestPrizeData[] _prizes = new ChestPrizeData[20];

	private ChestType _chestType;

	void OnDisable () {
		// SoundManager may not be there if exiting the game.
		if (App.isQuitting) {
			return;
		}
		
		SoundManager.Stop (SoundEvent.ChestPrizesRotatingLoop);
	}
	
	/// <summary>
	/// Momentum scrolling: velocity drops by a fixed step each frame, not scaled by time. Once its
	/// magnitude falls under minSpeedToSnap, a snap tween takes over.
	/// </summary>
	void Update () {
		if (_velocity != 0) {
			MoveChestPrizesBy (new Vector3 (_velocity * Time.deltaTime, 0));
			if (_velocity > 0) {
				_velocity -= deceleration;
				if (_velocity < minSpeedToSnap) {
					SnapToNextChestPrize ();
					_velocity = 0;
				}
			} else if (_velocity < 0) {
				_velocity += deceleration;
				if (_velocity > -minSpeedToSnap) {
					SnapToNextChestPrize ();
					_velocity = 0;
				}
			}
		}
	}

	public void Show (ChestType chestType) {
		_chestType = chestType;

		StartCoroutine (ShowCoroutine (chestType));
	}
	
	IEnumerator ShowCoroutine (ChestType chestType) {
		yield return null;

		// Initially from left to right.
		_leftPrize = prize0;
		_centerPrize = prize1;
		_rightPrize = prize2;
		_invisiblePrize = prize3;

		// Spacing comes from the authored gap between prize0 and prize1. The recycling thresholds
		// and the arc are expressed in multiples of it.
		_distanceBetweenChestPrizes = prize1.cachedTransform.localPosition.x - prize0.cachedTransform.localPosition.x;

		_invisiblePrize.cachedTransform.localPosition = new Vector3 (_distanceBetweenChestPrizes * 2, 0);

		FixChestPrizesOrientation ();

		// In the beginning we need to have a prize for each chest prize.
		var loot = GameplaySettings.Instance.GetChestLoot (chestType);
		var randomIndex = GetRandomLootIndex (loot);
		// Slot 0 is the real reward, drawn by weight. The other slots are uniform random filler
		// shown while scrolling.
		_prizes [0] = loot [randomIndex].prize;
		for (var i = 1; i < _prizes.Length; i++) {
			_prizes [i] = loot [Random.Range (0, loot.Length)].prize;
		}

		// Starts with slot 19 centered, 18 on the left and 0 on the right.
		JumpToPrize (_prizes.Length - 1);
		
		// Positive velocity moves the strip toward +x, so the centered index counts down 19, 18, …
		// until it reaches 0.
		ScrollLeftToChestPrize (0);
		
		// Everything is decided at this point. The only remaining events are performed in OnSelectedPrize().
		
		SoundManager.Play (SoundEvent.ChestPrizesRotatingStart);
		SoundManager.Loop (SoundEvent.ChestPrizesRotatingLoop);
	}

	/// <summary>
	/// Weighted pick. With weights 5, 3 and 2, the total is 10 and Random.Range gives 0..9. A draw
	/// of 6 leaves acc at 5, then 8, which is greater than 6, so index 1 is returned.
	/// </summary>
	public int GetRandomLootIndex (ChestLoot[] loot) {
		var totalLootWeight = GetTotalLootWeight (loot);
		var randomLootWeight = Random.Range (0, totalLootWeight);
		var acc = 0;
		for (int i = 0; i < loot.Length; i++) {
			acc += loot [i].weight;
			if (acc > randomLootWeight) {
				return i;
			}
		}
		// Reached when every weight is zero: the draw is then 0 and acc never exceeds it.
		return 0;
	}

	int GetTotalLootWeight (ChestLoot[] loot) {
		var totalWeight = 0;
		for (int i = 0; i < loot.Length; i++) {
			totalWeight += loot [i].weight;
		}
		return totalWeight;
	}

	void MoveChestPrizesBy (Vector3 delta) {
		_leftPrize.cachedTransform.localPosition += delta;
		_centerPrize.cachedTransform.localPosition += delta;
		_rightPrize.cachedTransform.localPosition += delta;
		_invisiblePrize.cachedTransform.localPosition += delta;
		
		if (delta.x < 0) {
			// On a direction change the spare moves to the side the strip is heading toward.
			// Moving left, new slots enter from the right.
			if (_isScrollingRight) {
				_isScrollingRight = false;
				SetInvisibleChestPrizeNextToRightChestPrize ();
			}
			
			// Recycles once the left prize passes 1.5 spacings; with spacing 300, that happens at
			// x ≤ -450.
			if (_leftPrize.cachedTransform.localPosition.x <= -_distanceBetweenChestPrizes * 1.5f) {
				MoveChestPrizesToTheLeft ();
			}
		} else if (delta.x > 0) {
			if (!_isScrollingRight) {
				_isScrollingRight = true;
				SetInvisibleChestPrizeNextToLeftChestPrize ();
			}
			
			if (_rightPrize.cachedTransform.localPosition.x >= _distanceBetweenChestPrizes * 1.5f) {
				MoveChestPrizesToTheRight ();
			}
		}
		
		FixChestPrizesOrientation ();
	}

	/// <summary>
	/// Rotates the roles one place left. The old left prize becomes the spare and is refilled with
	/// the slot after the new right prize.
	/// </summary>
	void MoveChestPrizesToTheLeft () {
		var tmp = _leftPrize;
		_leftPrize = _centerPrize;
		_centerPrize = _rightPrize;
		_rightPrize = _invisiblePrize;
		_invisiblePrize = tmp;

		SetInvisibleChestPrizeNextToRightChestPrize ();
	}
	
	void MoveChestPrizesToTheRight () {
		var tmp = _rightPrize;
		_rightPrize = _centerPrize;
		_centerPrize = _leftPrize;
		_leftPrize = _invisiblePrize;
		_invisiblePrize = tmp;
		
		SetInvisibleChestPrizeNextToLeftChestPrize ();
	}

	void SetInvisibleChestPrizeNextToRightChestPrize () {
		// The spare takes the slot after the right prize's slot, wrapping at the ring end, so 19
		// gives 0.
		var index = GetIndexIncrementedBy (_rightPrize.Index, 1);
		_invisiblePrize.SetPrize (_prizes [index], index);
		_invisiblePrize.cachedTransform.localPosition = _rightPrize.cachedTransform.localPosition + new Vector3 (_distanceBetweenChestPrizes, 0);
	}
	
	void SetInvisibleChestPrizeNextToLeftChestPrize () {
		var index = GetIndexIncrementedBy (_leftPrize.Index, -1);
		_invisiblePrize.SetPrize (_prizes [index], index);
		_invisiblePrize.cachedTransform.localPosition = _leftPrize.cachedTransform.localPosition - new Vector3 (_distanceBetweenChestPrizes, 0);
	}

	/// <summary>
	/// Picks the target ahead of travel. Moving right, if the center prize has already passed x =
	/// 0, the left prize is brought to 0; otherwise the center prize is. Moving left mirrors this
	/// with the right prize.
	/// </summary>
	void SnapToNextChestPrize () {
		if (_velocity > 0) {
			float d;
			if (_centerPrize.cachedTransform.localPosition.x > 0) {
				d = -_leftPrize.cachedTransform.localPosition.x;
			} else {
				d = -_centerPrize.cachedTransform.localPosition.x;
			}
			AnimateSnap (d);
		} else {
			float d;
			if (_centerPrize.cachedTransform.localPosition.x < 0) {
				d = -_rightPrize.cachedTransform.localPosition.x;
			} else {
				d = -_centerPrize.cachedTransform.localPosition.x;
			}
			AnimateSnap (d);
		}
	}

	void SnapToCenterChestPrize () {
		var d = -_centerPrize.cachedTransform.localPosition.x;
		AnimateSnap (d);
	}

	void AnimateSnap (float x) {
		float prevX = 0;
		// The tween reports absolute progress from 0 to x, and only the step difference is
		// applied. That way MoveChestPrizesBy still swaps roles and reorients during the snap.
		// Completion awards the prize.
		MyTween.ValueTo (this, 0, x, 0.5f, (newX) => {
			var delta = new Vector3 (newX - prevX, 0);
			MoveChestPrizesBy (delta);
			prevX = newX;
		}, 0, MyTween.Ease.easeOutSine, () => {
			OnSelectedPrize ();
		});
	}

	void FixChestPrizesOrientation () {
		FixOrientationForChestPrize (_leftPrize);
		FixOrientationForChestPrize (_centerPrize);
		FixOrientationForChestPrize (_rightPrize);
		FixOrientationForChestPrize (_invisiblePrize);
	}
	
	void FixOrientationForChestPrize (ChestPrize chestPrize) {
		var x = chestPrize.cachedTransform.localPosition.x;
		// Example with spacing 300 and x = 300: f = 0.5, so the angle is 7.5, negated to -7.5 on
		// the right side. At 600 or beyond, f is 1 and the full tilt and dip apply.
		var f = Mathf.InverseLerp (0, _distanceBetweenChestPrizes * 2, Mathf.Abs (x));

		var y = MyTween.FloatEaseInCubic (0, -maxYDisplacement, f);
		var pos = chestPrize.cachedTransform.localPosition;
		pos.y = y;
		chestPrize.cachedTransform.localPosition = pos;

		var angle = Mathf.Lerp (0, maxChestPrizeAngle, f);
		if (x > 0) {
			angle = -angle;
		}
		chestPrize.cachedTransform.localEulerAngles = new Vector3 (0, 0, angle);
	}

	void JumpToPrize (int index) {
		SetPrize (_leftPrize, GetIndexIncrementedBy (index, -1));
		SetPrize (_centerPrize, index);
		SetPrize (_rightPrize, GetIndexIncrementedBy (index, 1));
		SetPrize (_invisiblePrize, GetIndexIncrementedBy (index, 2));
	}

	void SetPrize (ChestPrize chestPrize, int index) {
		chestPrize.SetPrize (_prizes [index], index);
	}

	/// <summary>
	/// C# % keeps the sign, hence the loop. 19 + 2 gives 1, and 0 - 1 gives -1, which becomes 19.
	/// </summary>
	int GetIndexIncrementedBy (int index, int increment) {
		var i = index + increment;
		i %= _prizes.Length;
		while (i < 0) {
			i += _prizes.Length;
		}
		return i;
	}
	
	void ScrollLeftToChestPrize (int index) {
		StartCoroutine (ScrollLeftToChestPrizeCoroutine (index));
	}
	
	IEnumerator ScrollLeftToChestPrizeCoroutine (int index) {
		_isScrollingRight = false;
		
		if (_centerPrize.Index == index) {
			OnSelectedPrize ();
			yield break;
		}
		
		while (true) {
			// Velocity is reapplied every frame, so Update's deceleration never triggers its own
			// snap during the auto-scroll.
			_velocity = autoScrollVelocity;
			if (_centerPrize.Index == index) {
				// Stop the free scroll and bring the slot now in the center to x = 0.
				_velocity = 0;
				SnapToCenterChestPrize ();
				break;
			}
			yield return null;
		}
	}

	void OnSelectedPrize () {
		InfoBar.sourceOfCoins = _centerPrize.cachedTransform.position;

		// Always grants slot 0, the weighted pick, which the auto-scroll brings to the center.
		var prizeData = _prizes [0];
		GenericInventoryManager<TypocalyptoInventoryItem>.Instance.AddToItem (prizeData.item, prizeData.count);
		switch (_chestType) {
		case ChestType.forCollectingAllStars:
			Mixpanel.SendEvent ("Collected Island Reward", "island_number", MapViewManager.GetMaskIndexForLevel (LevelLauncher.Instance.CurrentLevelIndex) + 1, "prize", prizeData.item + "_" + prizeData.count);
			break;
		case ChestType.forWinningMultiplayerLevel:
			Mixpanel.SendEvent("Multiplayer Level Reward", "prize", prizeData.item + "_" + prizeData.count);
			break;
		case ChestType.weeklyChallenge:
			Mixpanel.SendEvent ("Claim Weekly Challenge prize", "prize type", prizeData.item, "amount", prizeData.count);
			break;
		default:
			NotificationCenter.Post (NotificationType.CollectedReward);
			Mixpanel.SendEvent ("Collected Daily Reward", "reward_type", "coins", "prize", prizeData.item + "_" + prizeData.count);
			break;
		}
		_centerPrize.Zoom ();
		_leftPrize.FadeOut ();
		_rightPrize.FadeOut ();
		
		NotificationCenter.Post (NotificationType.ChestPrizeSelected, _chestType);
		
		SoundManager.Play (SoundEvent.ChestPrizesRotatingEnd);
		SoundManager.Stop (SoundEvent.ChestPrizesRotatingLoop);
		SoundManager.Play (SoundEvent.ChestOpenAndCoins);
	}
}
