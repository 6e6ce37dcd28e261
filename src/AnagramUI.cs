/*
 * Runs the decipher screen. An anagram word arrives by notification and is shown as shuffled
 * pooled tiles, once no power-up and no longest-word display is in progress. Each clicked tile
 * posts a notification, and this class handles it by moving the tile between the available row (y
 * 0) and the selected row (y 200). When the last started tween ends with every letter selected,
 * the spelled word is compared with the stored word: a match unlocks, and a mismatch sends all
 * tiles back. Pass and the unlock power-up replay the solution with fake clicks before closing,
 * which reopens the board door and resumes the game timer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class AnagramUI : MonoBehaviour {
	private const float POS_Y_AVAILABLE_LETTERS = 0f;
	private const float POS_Y_SELECTED_LETTERS = 200f;
	private const float LETTER_TRANSITION_TIME = 0.25f;
	
	public BoardDoor boardDoor;
	public UILabel instruction;
	public AnagramLetterTile anagramLetterTilePrefab;
	public PoolObject anagramLetterSpacePrefab;
	public GameObject errorFeedback;
	public GameObject unlockAnagramPowerUp;
	public Transform anchor;
	
	/// <summary>
	/// Holds one slot per letter; a selected tile leaves null in its slot so the other tiles keep
	/// their positions, and MoveBack refills the first null slot.
	/// </summary>
	private List<AnagramLetterTile> _availableTiles = new List<AnagramLetterTile>();
	/// <summary>
	/// Its order is the spelled word: the tile at index i sits at GetXPosForTileIndex(i) in the top
	/// row.
	/// </summary>
	private List<AnagramLetterTile> _selectedTiles = new List<AnagramLetterTile>();
	private List<PoolObject> _spaces = new List<PoolObject>();
	private ScreenBase _screenBase;
	private string _word;
	/// <summary>
	/// Set by power-up click or buy-pack notifications, and cleared when a power-up finishes or is
	/// cancelled, or when a game starts; while set, a new anagram is held back.
	/// </summary>
	private bool _powerUpInProgress;
	private bool _isShowingWordSolution;
	
	/// <summary>
	/// Only the tile whose tween was started last runs the word check when its tween ends.
	/// </summary>
	private AnagramLetterTile _lastAnimatedTile;
	
	public bool IsShowingWordSolution {
		get {
			return _isShowingWordSolution;
		}
	}
	
	/// <summary>
	/// Listeners are added before the object is deactivated, so they stay registered while the
	/// screen is hidden.
	/// </summary>
	private void Start() {
		_screenBase = GetComponent<ScreenBase>();
		
		NotificationCenter.AddListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.AddListener(OnReceivedAnagram, NotificationType.ReceivedAnagram);
		NotificationCenter.AddListener(OnSelectedAnagramLetter, NotificationType.SelectedAnagramLetter);
		
		NotificationCenter.AddListener(OnClickedOnInGamePowerUp, NotificationType.ClickedOnInGamePowerUp);
		NotificationCenter.AddListener(OnClickedOnInGamePowerUp, NotificationType.NeedsToBuyPowerUpPack);
		NotificationCenter.AddListener(OnFinishedInGamePowerUp, NotificationType.FinishedInGamePowerUp);
		NotificationCenter.AddListener(OnFinishedInGamePowerUp, NotificationType.CancelledPowerUp);
		NotificationCenter.AddListener(OnFinishedInGamePowerUp, NotificationType.CancelledBuyingPowerUp);
		NotificationCenter.AddListener(OnFinishedInGamePowerUp, NotificationType.HideLettersForJokerPowerup);
		
		gameObject.SetActive(false);
	}

	private void OnDestroy() {
		if (App.isQuitting) {
			return;
		}
		NotificationCenter.RemoveListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.RemoveListener(OnReceivedAnagram, NotificationType.ReceivedAnagram);
		NotificationCenter.RemoveListener(OnSelectedAnagramLetter, NotificationType.SelectedAnagramLetter);
		
		NotificationCenter.RemoveListener(OnClickedOnInGamePowerUp, NotificationType.ClickedOnInGamePowerUp);
		NotificationCenter.RemoveListener(OnClickedOnInGamePowerUp, NotificationType.NeedsToBuyPowerUpPack);
		NotificationCenter.RemoveListener(OnFinishedInGamePowerUp, NotificationType.FinishedInGamePowerUp);
		NotificationCenter.RemoveListener(OnFinishedInGamePowerUp, NotificationType.CancelledPowerUp);
		NotificationCenter.RemoveListener(OnFinishedInGamePowerUp, NotificationType.CancelledBuyingPowerUp);
		NotificationCenter.RemoveListener(OnFinishedInGamePowerUp, NotificationType.HideLettersForJokerPowerup);
	}

	/// <summary>
	/// GameLost is only listened to while the screen is active, and the solution flag is reset for
	/// each new showing.
	/// </summary>
	private void OnEnable() {
		NotificationCenter.AddListener(OnGameLost, NotificationType.GameLost);
		_isShowingWordSolution = false;
		
		errorFeedback.SetActive(false);
		unlockAnagramPowerUp.SetActive(MultiplayerManager.Instance.allowPowerupsToggle.value);
	}
	
	/// <summary>
	/// Available slots may be null for selected tiles, so they are checked; every tile and space
	/// goes back to the pool and the lists are emptied for the next anagram.
	/// </summary>
	private void OnDisable() {
		NotificationCenter.RemoveListener(OnGameLost, NotificationType.GameLost);
		for (int i = 0; i < _availableTiles.Count; ++i) {
			if (_availableTiles[i] != null) {
				_availableTiles[i].Despawn();
			}
		}
		_availableTiles.Clear();
		for (int i = 0; i < _selectedTiles.Count; ++i) {
			_selectedTiles[i].Despawn();
		}
		_selectedTiles.Clear();
		for (int i = 0; i < _spaces.Count; ++i) {
			_spaces[i].Despawn();
		}
		_spaces.Clear();
	}

	private void Update() {
		if (MultiplayerManager.Instance.CurrentState == MultiplayerManager.MultiplayerGameState.ViewingGameOverScreen) {
			// if we are viewing the mulitplayer gameoverscreen and decipher screen is open; then close it.
			_screenBase.Hide();
		}
	}

	private void OnGameStart(Notification note) {
		_powerUpInProgress = false;
	}

	/// <summary>
	/// Undoes the timer pause that ShowAnagram sets.
	/// </summary>
	private void OnGameLost(Notification note) {
		_screenBase.Hide();
		GameInput.IsGameTimerPaused = false;
	}

	private void OnReceivedAnagram(Notification note) {
		_word = (string) note.data;
		
		// The waiting coroutine runs on TilePuzzleController because Unity cannot start a
		// coroutine on this object while it is inactive, which it is while hidden.
		if (CanShowAnagram) {
			ShowAnagram();
		} else {
			// a powerup is in progress so wait until is done to display the anagram
			TilePuzzleController.Instance.StartCoroutine(ShowAnagramAfterPowerUpCoroutine());
		}
	}

	IEnumerator ShowAnagramAfterPowerUpCoroutine() {
		// Polls once per frame until no power-up or longest-word display is running.
		while (!CanShowAnagram) {
			yield return null;
		}
		// after showing the longest word it's actually better to wait a bit to let the player breath a little
		yield return new WaitForSeconds(0.5f);
		ShowAnagram();
	}

	private void ShowAnagram() {
		NotificationCenter.Post(NotificationType.ShowingAnagram);
		// The anchor is reset to scale one before spawning, so the bounds measured below are
		// unscaled.
		anchor.localScale = Vector3.one;
		_screenBase.Show();
		GameInput.IsGameTimerPaused = true;
		boardDoor.Close();

		instruction.text = string.Format(Localization.Get("multiplayer.decipherInstruction"), MultiplayerManager.Instance.OpponentName, _word.Length);
		ShuffleBag<char> shuffledLetters = new ShuffleBag<char>(_word.Length);
		shuffledLetters.AddAll(_word.ToCharArray());

		for(int i = 0; i < _word.Length; i++)
		{
			AnagramLetterTile newLetter = (AnagramLetterTile)Pool.Get(anagramLetterTilePrefab, 10).Spawn();
			newLetter.GetComponent<Collider>().enabled = true; //remember it's turned off on hide
			newLetter.Letter = shuffledLetters.Next();
			
			Transform letterTransform = newLetter.transform;
			letterTransform.parent = anchor;
			letterTransform.localScale = Vector3.one;
			letterTransform.localPosition = new Vector3(GetXPosForTileIndex(i), POS_Y_AVAILABLE_LETTERS);
			
			_availableTiles.Add(newLetter);
			newLetter.BroadcastMessage("ParentHasChanged");
		}
		
		// If the tile row is wider than one world unit it is scaled down to fit; for example, a
		// width of 1.25 gives a scale of 0.8, and narrower rows keep a scale of 1.
		Bounds b = NGUIMath.CalculateAbsoluteWidgetBounds(anchor);
		float scale = Mathf.Min(1f , 1f / (b.max.x - b.min.x));
		anchor.localScale = Vector3.one * scale;
		
		// Spaces are spawned after the scale is set, at the same x positions as the tiles, and
		// mark the slots of the top row.
		for(int i = 0; i < _word.Length; i++)
		{
			PoolObject space = Pool.Get(anagramLetterSpacePrefab, 10).Spawn();
			_spaces.Add(space);
			
			Transform spaceTransform = space.transform;
			spaceTransform.parent = anchor;
			spaceTransform.localScale = Vector3.one;
			spaceTransform.localPosition = new Vector3(GetXPosForTileIndex(i), POS_Y_SELECTED_LETTERS);
			
			space.BroadcastMessage("ParentHasChanged");
		}
	}

	private void OnSelectedAnagramLetter(Notification note) {
		AnagramLetterTile anagramLetterTile = (AnagramLetterTile)note.data;
		
		int index = _availableTiles.IndexOf(anagramLetterTile);
		Vector3 newPos;
		// A tile found in the available list is being selected; any other tile is taken to be in
		// the selected list and is deselected.
		if (index != -1) {
			// select, so move up
			newPos = new Vector3(GetXPosForTileIndex(_selectedTiles.Count), POS_Y_SELECTED_LETTERS);
			
			_availableTiles[index] = null; // don't destroy, so that we keep the positions while selecting words
			
			_selectedTiles.Add(anagramLetterTile);
			
			anagramLetterTile.StopAllCoroutines();
			_lastAnimatedTile = anagramLetterTile;
			
			System.Action moveFinished = () => {
				if (anagramLetterTile != _lastAnimatedTile) {
					return;
				}
				
				// The check runs only when all letters are selected and no solution replay is
				// running, so the replay's own selections are never judged.
				if (!_isShowingWordSolution && _selectedTiles.Count == _word.Length) {
					// check if selected word is right
					StringBuilder sb = new StringBuilder(_word.Length);
					for(int i = 0; i < _selectedTiles.Count; i++)
						sb.Append(_selectedTiles[i].Letter);
					
					Debug.Log(sb.ToString().ToLower() + " vs " + _word);
					
					// The comparison uses the stored word as it is and is case sensitive; the
					// lowercased text is only logged.
					if (sb.ToString().Equals(_word)) {
						UnlockAnagram();
					} else {
						MultiplayerManager.Instance.SendEventButDoNotCache(MultiplayerManager.MultiplayerGameEvent.DecipheredWordIncorrectly);
						errorFeedback.SetActive(true);
						StartCoroutine(HideErrorCoroutine());
						SoundManager.Play(SoundEvent.Animation_Nonono);
						
						// bring back all selected letters to their original place
						for(int i = _selectedTiles.Count - 1; i >= 0; --i) {
							MoveBack(_selectedTiles[i]);
						}
					}
				}
			};
			MyTween.MoveTo(anagramLetterTile, newPos, LETTER_TRANSITION_TIME, 0f, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic, moveFinished);
		} else {
			// deselect, so remove since there's no space in between
			int selectedTileIndex = _selectedTiles.IndexOf(anagramLetterTile);
			// The removed tile is only taken out of _selectedTiles later, in MoveBack, so i still
			// refers to the old order while the tiles to its right shift left.
			for (int i = selectedTileIndex + 1; i < _selectedTiles.Count; ++i) {
				// move back one spot to the left 
				newPos = new Vector3(GetXPosForTileIndex(i - 1), POS_Y_SELECTED_LETTERS);
				 MyTween.MoveTo(_selectedTiles[i], newPos, LETTER_TRANSITION_TIME, 0f, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic);
			}
			
			// do tween after!
			MoveBack(anagramLetterTile);
		}
		
		// The count after the change is passed, so the third selected tile plays with 3.
		SoundManager.PlayLetterSound(anagramLetterTile.Letter, _selectedTiles.Count);
	}
	
	/// <summary>
	/// Expects the tile to be in _selectedTiles. It returns to the first empty available slot, not
	/// necessarily the slot it came from; a slot is always free because each selected tile left one
	/// null.
	/// </summary>
	private void MoveBack(AnagramLetterTile anagramLetterTile) {
		int selectedTileIndex = _selectedTiles.IndexOf(anagramLetterTile);
		_selectedTiles.RemoveAt(selectedTileIndex);
		int index = -1;
		for (int i = 0; i < _availableTiles.Count; ++i) {
			if (_availableTiles[i] == null) {
				index = i;
				break;
			}
		}
		_availableTiles[index] = anagramLetterTile;
		
		var newPos = new Vector3(GetXPosForTileIndex(index), POS_Y_AVAILABLE_LETTERS);
		MyTween.MoveTo(anagramLetterTile, newPos, LETTER_TRANSITION_TIME, 0f, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic);
	}
	
	IEnumerator HideErrorCoroutine() {
		// Uses real time, so the error feedback hides after half a second whatever the time scale.
		float timeToContinue = Time.realtimeSinceStartup + 0.5f;
		while (Time.realtimeSinceStartup < timeToContinue) {
			yield return null;
		}
		errorFeedback.SetActive(false);
	}
	
	/// <summary>
	/// Centres the row on x 0 with 85 units per tile. For length 5, index 0 gives -170 and index 2
	/// gives 0; for length 4, the integer 4/2 gives -170 + 42.5 = -127.5 at index 0 and 127.5 at
	/// index 3.
	/// </summary>
	private float GetXPosForTileIndex(int index) {
		const float TILE_DIAMETER = 85f;
		float ret = index * TILE_DIAMETER - (_word.Length/2 * TILE_DIAMETER);
		
		// even should be pushed right to have them centered
		if (_word.Length % 2 == 0) {
			ret += TILE_DIAMETER/2;
		}
		
		return ret;
	}
	
	/// <summary>
	/// Replays the solution, then plays the unlock sound and closes.
	/// </summary>
	public void UsedUnlockAnagramPowerup() {
		ShowWord(UnlockAnagram);
	}
	
	private void UnlockAnagram() {
		SoundManager.Play(SoundEvent.OohLaLa);
		Close();
	}
	
	public void Pass() {
		ShowWord(Close);
	}
	
	/// <summary>
	/// Shared end of every finishing path: a correct guess, the unlock power-up and a pass.
	/// </summary>
	private void Close() {
		NotificationCenter.Post(NotificationType.DecipheredWord);
		MultiplayerManager.Instance.DecipheredWord();
		_screenBase.Hide();
		GameInput.IsGameTimerPaused = false;
		boardDoor.Open();
	}

	private void ShowWord(System.Action action) {
		// Only one replay runs at a time; the flag is reset in OnEnable.
		if (!_isShowingWordSolution) {
			_isShowingWordSolution = true;
			StartCoroutine(ShowWordCoroutine(action));
		}
	}

	/// <summary>
	/// Colliders are disabled so the player cannot click during the replay, while the fake clicks
	/// still arrive through SendMessage.
	/// </summary>
	private IEnumerator ShowWordCoroutine(System.Action action) {
		for(int i = 0; i < _selectedTiles.Count; i++) {
			_selectedTiles[i].GetComponent<Collider>().enabled = false;
		}
		
		for(int i = 0; i < _availableTiles.Count; i++) {
			if (_availableTiles[i] != null) {
				_availableTiles[i].GetComponent<Collider>().enabled = false;
			}
		}
		
		// Deselects from the last tile, so each step removes the end of the top row.
		for(int i = _selectedTiles.Count - 1; i >= 0; --i) {
			_selectedTiles[i].SendMessage("OnFakeClickMsg");
			yield return new WaitForSeconds(0.2f);
		}
		
		// For each letter of the word, the first available tile holding it is fake-clicked, 0.2 s
		// apart; with repeated letters, the tile already taken is null, so the next copy is found.
		for(int i = 0; i < _word.Length; i++) {
			for (int j=0; j < _availableTiles.Count; j++) {
				if (_availableTiles[j] != null && _availableTiles[j].Letter == _word[i]) {
					_availableTiles[j].SendMessage("OnFakeClickMsg");
					yield return new WaitForSeconds(0.2f);
					break;
				}
			}
		}
		yield return new WaitForSeconds(1f);
		action();
	}
	
	private void OnClickedOnInGamePowerUp(Notification note) {
		_powerUpInProgress = true;
	}
	
	private void OnFinishedInGamePowerUp(Notification note) {
		_powerUpInProgress = false;
	}
	
	/// <summary>
	/// True only when no in-game power-up and no longest-word display are in progress.
	/// </summary>
	private bool CanShowAnagram {
		get {
			return !_powerUpInProgress && !InGamePowerUp.IsLongestWordInProgress;
		}
	}
}
