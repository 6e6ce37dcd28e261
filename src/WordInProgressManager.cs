/*
 * Shows the word the player is building as a centred row of pooled letter tiles. It reacts to
 * notifications for selecting, deselecting, joker and cancel events. Each tile remembers a Source
 * transform: a matched word flies its tiles back to those sources and posts
 * WordMatchAnimationComplete after the last one lands, while cancelled or reset words shrink and
 * despawn. LateUpdate shrinks the whole row until it fits maxWidth whenever the tile count
 * changes, except during the anagram sequence, when the row is scaled out and back by tweens.
 * Serialize and Deserialize save the tile letters and joker flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class WordInProgressManager : MonoBehaviour {
	
	private const int LETTER_OFFSET = 80;
	private const float APPEAR_ANIM_TIME = 0.15f;
	private const float DISAPPEAR_ANIM_TIME = 0.15f;
	private const float DELAY_BEFORE_SENDING_WORD_MATCH_ANIMATION_COMPLETE = 0.2f;

	private static WordInProgressManager _instance;

	public float maxWidth = 600;
	public PoolObject tilePrefab;
	public Transform targetTransformForPosition;
	public Transform constraint;

	public Transform opponentAvatar;
	public Transform weeklyChallengeInGameStateTransform;
	public ScreenBase invalidWordsWarningDialog;

	/// <summary>
	/// Tiles in display order; a tile's index here is the letterIndex given at spawn and the index
	/// carried by LetterDeselected.
	/// </summary>
	List<LetterTileInProgress> _clones = new List<LetterTileInProgress>();
	bool _isDeciphering;
	Vector3 _prevScale;
	int _previousNumOfLetters;
	LetterTileInProgress _lastJokerTile;

	public static WordInProgressManager Instance {
		get {
			if (_instance == null) {
				// Falls back to a scene search, and returns null with an error log when none
				// exists.
				_instance = FindObjectOfType(typeof(WordInProgressManager)) as WordInProgressManager;
				if (_instance == null) {
					Debug.LogError("No gameObject with WordInProgressManager component exists. Make sure to create a gameObject with WordInProgressManager component");
				}
			}
			return _instance;
		}
	}
	
	void Awake() {
		// A second instance destroys its own GameObject; the first one survives scene loads.
		if (_instance != null && _instance != this) {
			Debug.LogWarning("WordInProgressManager instance already exists on another gameObject. Destroying this gameObject " + gameObject.name);
			Destroy(gameObject);
			return;
		} else {
			_instance = this;
			DontDestroyOnLoad(gameObject);
		}
	}

	public int CurrentWordLength {
		get {
			return _clones.Count;
		}
	}

	IEnumerator Start() {
		yield return null;
		// After one frame the object moves to its great-grandparent, and the old scale is folded
		// into maxWidth before being reset. Example: a scale of 0.5 turns 600 into 300.
		transform.parent = transform.parent.parent.parent;
		maxWidth *= transform.localScale.x;
		transform.localScale = Vector3.one;
	}
	
	void OnEnable() {
		_isDeciphering = false;
		NotificationCenter.AddListener(OnLetterSelected, NotificationType.LetterSelected);
		NotificationCenter.AddListener(OnAddJokerLetter, NotificationType.AddJokerLetter);
		NotificationCenter.AddListener(OnSetJokerLetter, NotificationType.SetJokerLetter);
		NotificationCenter.AddListener(OnCancelledJokerLetter, NotificationType.CancelledJokerLetter);
		NotificationCenter.AddListener(OnLetterDeselected, NotificationType.LetterDeselected);
		NotificationCenter.AddListener(OnWordBeingBuiltUpdate, NotificationType.WordBeingBuiltUpdate);
		NotificationCenter.AddListener(OnWordMatched, NotificationType.PreWordMatched);
		NotificationCenter.AddListener(OnWordCancelled, NotificationType.WordCancelled);
		NotificationCenter.AddListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.AddListener(OnShakeOffTiles, NotificationType.ShakeOffTiles);
		NotificationCenter.AddListener(OnWordDoesNotExist, NotificationType.WordDoesNotExist);
		NotificationCenter.AddListener(OnShowingAnagram, NotificationType.ShowingAnagram);
		NotificationCenter.AddListener(OnDecipheredWord, NotificationType.DecipheredWord);
	}
	
	void OnDisable() {
		if(App.isQuitting) return;
		NotificationCenter.RemoveListener(OnLetterSelected, NotificationType.LetterSelected);
		NotificationCenter.RemoveListener(OnAddJokerLetter, NotificationType.AddJokerLetter);
		NotificationCenter.RemoveListener(OnSetJokerLetter, NotificationType.SetJokerLetter);
		NotificationCenter.RemoveListener(OnCancelledJokerLetter, NotificationType.CancelledJokerLetter);
		NotificationCenter.RemoveListener(OnLetterDeselected, NotificationType.LetterDeselected);
		NotificationCenter.RemoveListener(OnWordBeingBuiltUpdate, NotificationType.WordBeingBuiltUpdate);
		NotificationCenter.RemoveListener(OnWordMatched, NotificationType.PreWordMatched);
		NotificationCenter.RemoveListener(OnWordCancelled, NotificationType.WordCancelled);
		NotificationCenter.RemoveListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.RemoveListener(OnShakeOffTiles, NotificationType.ShakeOffTiles);
		NotificationCenter.RemoveListener(OnWordDoesNotExist, NotificationType.WordDoesNotExist);
		NotificationCenter.RemoveListener(OnShowingAnagram, NotificationType.ShowingAnagram);
		NotificationCenter.RemoveListener(OnDecipheredWord, NotificationType.DecipheredWord);
	}
	
	void LateUpdate() {
		// The anagram tweens own the scale while deciphering, so fitting waits.
		if (_isDeciphering) return;
		
		// Fitting runs only when tiles exist and their count has changed since the last fit.
		if (_clones.Count > 0 && _previousNumOfLetters != _clones.Count) {
			
			Bounds boundsWithoutChildren = NGUIMath.CalculateRelativeWidgetBounds(transform);
			transform.localScale = Vector3.one;
			// Shrinks by 1% steps until the scaled width fits. Example: width 800 against 600
			// needs 0.99^n ≤ 0.75, so 29 steps give a scale of about 0.747.
			while (boundsWithoutChildren.size.x * transform.localScale.x > maxWidth) {
				transform.localScale *= 0.99f;
			}
			_previousNumOfLetters = _clones.Count;
		}
	}
	
	void OnLetterSelected(Notification note) {
		Tile tile = (Tile)note.data;
		// The board tile receives the index its in-progress copy is about to take.
		tile.letterIndex = _clones.Count;
		SpawnATileInProgress(tile.Letter, tile.transform, tile.IsGolden);
	}

	void OnAddJokerLetter(Notification note) {
		char chr = (char)note.data;
		// The tile is kept so the following SetJokerLetter can change its letter; OnSetJokerLetter
		// relies on this having run first.
		_lastJokerTile = SpawnATileInProgress(chr, InGamePowerUp.jokerPowerUpTransform, false);
		_lastJokerTile.isJoker = true;
	}

	void OnSetJokerLetter(Notification note) {
		_lastJokerTile.Letter = (char)note.data;
	}

	void OnCancelledJokerLetter(Notification note) {
		_lastJokerTile = null;
		// Routes through the same LetterDeselected path as a normal deselect, targeting the last
		// tile.
		NotificationCenter.Post(NotificationType.LetterDeselected, _clones.Count - 1);
	}

	void OnLetterDeselected(Notification note) {
		int index = (int)note.data;
		Remove(index);
	}

	void OnWordBeingBuiltUpdate(Notification note) {
		string word = (string)note.data;
		// Only an empty or null word clears the row; other updates are ignored here.
		if (string.IsNullOrEmpty(word)) {
			ResetSelectedLetters();
		}
	}

	void OnWordMatched(Notification note) {
		string word = (string)note.data;
		StatsManager.AddWord(_clones);

		// In multiplayer the flag is consumed here so that only this word's tiles are redirected
		// to the opponent avatar.
		if (MultiplayerManager.Instance.IsPlayingAMultiplayerGame && MultiplayerManager.Instance.isSendingWordToOpponent) {
			MultiplayerManager.Instance.isSendingWordToOpponent = false;
			for (int i = 0; i < _clones.Count; i++) {
				_clones[i].Source = opponentAvatar;
			}
		}

		AnimateClonesTowardsSources(word);
	}

	void OnGameStart(Notification note) {
		if (TilePuzzleController.IsAResumedLevel) {
			// For a resumed level, _previousNumOfLetters is zeroed a frame later so the next
			// LateUpdate refits the restored row.
			StartCoroutine(DelayedScaleOfLettersTriggerCoroutine());
		}
	}

	void OnShakeOffTiles(Notification note) {
		// Iterating from the end keeps the loop valid if a click removes that tile from _clones.
		for (int i = _clones.Count - 1; i >= 0; i--) {
			_clones[i].OnClick();
		}
	}

	IEnumerator DelayedScaleOfLettersTriggerCoroutine() {
		yield return null;
		_previousNumOfLetters = 0;
	}
	
	void OnClick() {
		NotificationCenter.Post(NotificationType.ProcessWordImmediately);
	}
	
	LetterTileInProgress SpawnATileInProgress(char letter, Transform source, bool isGolden) {
		if (isGolden) {
			// Golden tiles always come from, and return to, the weekly challenge transform instead
			// of the given source.
			source = weeklyChallengeInGameStateTransform;
		}

		LetterTileInProgress letterClone = Pool.Get(tilePrefab, 1).Spawn(false, null).GetComponent<LetterTileInProgress>();
		letterClone.Letter = letter;
		letterClone.Source = source;
		letterClone.letterIndex = _clones.Count;
		letterClone.IsGolden = isGolden;
		_clones.Add(letterClone);
		
		Transform t = letterClone.transform;
		t.parent = transform;
		t.localScale = Vector3.one;
		letterClone.ScaleFrom(Vector3.zero, APPEAR_ANIM_TIME, 0, MyTween.Ease.easeOutCubic);
		// The tile starts at the target position, and RepositionClones then tweens it in local
		// space to its slot.
		t.position = targetTransformForPosition.position;
		letterClone.BroadcastMessage("ParentHasChanged");
		
		RepositionClones();
		return letterClone;
	}

	void Remove(int index) {
		// Out-of-range indices at or past the end are ignored.
		if (index >= _clones.Count) return;

		LetterTileInProgress clone = _clones[index];
		// The entry leaves the list immediately, so the remaining tiles close the gap while this
		// one is still shrinking; it despawns only when its tween ends.
		_clones.RemoveAt(index);
		clone.ScaleTo(Vector3.zero, DISAPPEAR_ANIM_TIME, 0, MyTween.Ease.easeOutCubic, () => {
			clone.Despawn();
		});
		RepositionClones();
	}

	void RepositionClones() {
		int totalElements = _clones.Count;
		// Integer spacing centred on zero. Example: 3 tiles sit at −80, 0 and 80; 4 tiles at −120,
		// −40, 40 and 120. Each tile keeps its current local y.
		int startingPoint = -(totalElements - 1) * LETTER_OFFSET / 2;
		for (int i = 0; i < totalElements; i++) {
			LetterTileInProgress clone = _clones[i];
			clone.MoveTo(new Vector3(startingPoint, clone.transform.localPosition.y), APPEAR_ANIM_TIME, 0, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic);
			startingPoint += LETTER_OFFSET;
		}
	}

	void AnimateClonesTowardsSources(string word) {
		transform.localScale = Vector3.one;
		int numOfLetters = _clones.Count;
		// The closure counts finished tile animations; the completion coroutine starts only when
		// all numOfLetters have reported, so with no tiles it never starts.
		int animationsComplete = 0;
		for (int i = 0; i < numOfLetters; i++) {
			LetterTileInProgress letter = _clones[i];
			letter.AnimateTowardsSource(i, () => {
				animationsComplete++;
				if (animationsComplete == numOfLetters) { // All animations complete
					StartCoroutine(DelayedNotificationOfWordMatchAnimationCompleteCoroutine(word));
				}
			});
		}

		// The list empties at once, letting a new word start while the old tiles are still flying.
		_clones.Clear();
	}

	IEnumerator DelayedNotificationOfWordMatchAnimationCompleteCoroutine(string word) {
		yield return new WaitForSeconds(DELAY_BEFORE_SENDING_WORD_MATCH_ANIMATION_COMPLETE);
		AchievementsHelper.Instance.Increment("WORD_COURAGE_ACHIEVEMENT_ID");
		NotificationCenter.Post(NotificationType.WordMatchAnimationComplete, word);
	}

	void OnWordDoesNotExist(Notification note) {
		string word = LanguinisLetterDistributor.Instance.GetWordWithProperCharacters((string)note.data);
		if (!EndlessModeManager.Instance.IsPlayingEndlessMode) {
			FXUtils.Instance.CreateLightningFromGod(constraint.position);
			SoundManager.Play(SoundEvent.LightningHitsScore);
		}
		NotificationCenter.Post(NotificationType.EncouragePlayer, string.Format(Localization.Get("feedback.wrongWord"), word));
		StatsManager.AddInvalidWord(word);

		// The warning dialog appears once per install, because the flag is stored and saved before
		// showing.
		if (!HasAlreadySeenInvalidWordsDialog) {
			HasAlreadySeenInvalidWordsDialog = true;
			invalidWordsWarningDialog.Show();
		}
	}

	bool HasAlreadySeenInvalidWordsDialog {
		get {
			return AVPrefs.GetInt("HasAlreadySeenInvalidWordsDialog") == 1;
		}
		set {
			// Stored as 1 or 0 and saved immediately, so the flag survives a restart.
			AVPrefs.SetInt("HasAlreadySeenInvalidWordsDialog", value == true ? 1 : 0);
			AVPrefs.Save();
		}
	}

	void OnShowingAnagram(Notification note) {
		_isDeciphering = true;
		// The current scale is saved so OnDecipheredWord can tween back to it.
		_prevScale = transform.localScale;
		this.ScaleTo(Vector3.zero, 0.5f, 0, MyTween.Ease.easeOutCubic, null, MyTween.Loop.none, int.MaxValue, true);
	}

	void OnDecipheredWord(Notification note) {
		// Restores after a 1-second delay over 0.5 seconds; fitting resumes only when the tween
		// completes.
		this.ScaleTo(_prevScale, 0.5f, 1, MyTween.Ease.easeOutCubic, () => {
			_isDeciphering = false;
		}, MyTween.Loop.none, int.MaxValue, true);
	}

	void ResetSelectedLetters() {
		// Words of three or more tiles wait 0.25 seconds before shrinking; shorter ones shrink at
		// once.
		float time = _clones.Count >= 3 ? 0.25f : 0f;
		Clear(time);
	}
	
	void OnWordCancelled(Notification note) {
		Clear();
	}
	
	void Clear(float delay = 0) {
		for (int i = 0; i < _clones.Count; i++) {
			LetterTileInProgress clone = _clones[i];
			if (clone.isJoker) {
				// Jokers are announced individually so their removal can be handled elsewhere.
				NotificationCenter.Post(NotificationType.RemovedJoker, clone);
			}
			clone.ScaleTo(Vector3.zero, APPEAR_ANIM_TIME, delay, MyTween.Ease.easeOutCubic, () => {
				clone.Despawn();
			});
		}
		_clones.Clear();
	}

	public void Serialize(BinaryWriter b) {
		// The count is written as one byte, so it round-trips only for up to 255 tiles.
		b.Write((byte)_clones.Count);
		for (int i = 0; i < _clones.Count; i++) {
			b.Write(_clones[i].Letter);
			b.Write(_clones[i].isJoker);
		}
	}

	public void Deserialize(BinaryReader b, List<RestoringLetterInfo> infos) {
		int count = b.ReadByte();
		for (int i = 0; i < count; i++) {
			char chr = b.ReadChar();
			bool isJoker = b.ReadBoolean();

			// Every entry is read to keep the stream aligned, but only joker tiles are added to
			// infos, with their position in the word.
			if (isJoker) {
				RestoringLetterInfo info = new RestoringLetterInfo();
				info.character = chr;
				info.letterIndex = i;
				infos.Add(info);
			}
		}
	}

	public int NumOfGoldenTilesInCurrentWord {
		get {
			int numInWord = 0;
			for (int i = 0; i < _clones.Count; i++) {
				if (_clones[i].IsGolden) {
					numInWord++;
				}
			}
			return numInWord;
		}
	}
}
