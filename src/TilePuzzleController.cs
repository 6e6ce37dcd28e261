/*
 * Runs a match-three board on which tiles can turn into letters for forming words. It owns the
 * seeded random generator, the list of tiles waiting for removal, and a finite-state machine that
 * moves the board through dropping, match processing, game checks, shuffling and the end states. A
 * player swap goes through PerformTileSwapping, which either reverts the swap, lets the matcher
 * process the matches, or hands a special-tile pair to a combo handler that hooks tileA's removal.
 * Effects that remove tiles over time raise a wait count, and any transition requested while it is
 * above zero is queued and replayed later. Board state can be written to a compressed file and
 * read back in two steps that share one static reader: GetLevelIndexToContinue reads the header,
 * and CheckIfNeedsToRestoreGame reads the rest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using UnityEngine;

public class TilePuzzleController : MonoBehaviour
{
	/// <summary>
	/// Outcome of a swap, chosen in PerformTileSwapping and passed through the swap animation to
	/// OnCompleteSwap, which picks the sound, the notifications and the state transition from it.
	/// </summary>
	private enum SwapResult
	{
		Unknown = 0,
		Succeeded = 1,
		Failed = 2,
		SwappedSpecialTile = 3
	}

	/// <summary>
	/// Binder used only when the saved generator is restored. Any type name other than
	/// System.Random's full name throws SerializationException, so deserialization either produces
	/// a System.Random or fails.
	/// </summary>
	private sealed class RandomOnlyBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			if (typeName == typeof(System.Random).FullName)
			{
				return typeof(System.Random);
			}
			throw new SerializationException("Unexpected type in saved game state: " + typeName);
		}
	}

	private static TilePuzzleController instance;
	public int puzzleBufferMultiplier = 3;
	public bool canShuffle = true;
	private GameResult result;
	public PuzzleGrid puzzleGrid;
	/// <summary>
	/// Per-colour bit masks, indexed [colour, column] and [colour, row]. Bit x of rowBits[c, y]
	/// marks column x in row y. Both arrays are sized for the grid plus one border cell on each
	/// side.
	/// </summary>
	public int[,] colBits;
	public int[,] rowBits;
	public TilePlaceHolder tileHolderPrefab;
	public BringToBottomTile[] bringToBottomPrefabs;
	public LayerMask placeHolderLayer;
	public TileMatcher tileMatcher;
	/// <summary>
	/// Public counter. Nothing in this class reads or writes it.
	/// </summary>
	public int matchesFound;
	public GameObject maskPrefab;
	public Vector3 previousSwipeDirection;
	public bool prefillPuzzle;
	public PlaceHolder[] placeHolders;
	public List<TilePlaceHolder> bufferTileHolders = new List<TilePlaceHolder>();
	public TilePlaceHolder[] tilePlaceHolders;
	public bool canCreateBtbTile;
	public GameObject holderBackgroundPrefab;
	public bool createTimeBonusTiles;
	private List<TileInfo> _tileDistribution = new List<TileInfo>();
	private bool _showHints;
	[HideInInspector]
	[NonSerialized]
	public bool hasJustRemovedTiles;
	/// <summary>
	/// Tiles queued by QueueTileForDeletion and detached from their holders. They stay alive until
	/// RemoveTiles calls Remove on each one and clears the list.
	/// </summary>
	private List<Tile> _tilesForRemoval = new List<Tile>();
	/// <summary>
	/// Runs of horizontally adjacent immovable placeholders collected by UpdatePathWeights. Each
	/// array is ordered left to right within one row.
	/// </summary>
	private List<PlaceHolder[]> _tmpPlaceHolders = new List<PlaceHolder[]>();
	private List<PlaceHolder> _tmpScratchPlaceHolders = new List<PlaceHolder>();
	/// <summary>
	/// Tiles that ShowHintCoroutine pulses. It points either at the one-slot _matchHint array or at
	/// a new array built for a word hint.
	/// </summary>
	private Tile[] _currentHint;
	/// <summary>
	/// Built lazily on the first GetUniqueTilePlaceHolder call and shrunk by each call, so it is
	/// never refilled during the controller's life.
	/// </summary>
	private List<TilePlaceHolder> playableTilePlaceHolders;
	private System.Random randomGenerator;
	private LevelTemplate _currentLevel;
	public int tileSetCounter;
	/// <summary>
	/// Transitions requested while _transitionWaitCount is above zero. DecrementTransitionWaitCount
	/// replays them in arrival order, and OnGameOver discards them.
	/// </summary>
	private Queue<TilePuzzleTransition> _queuedTransitions = new Queue<TilePuzzleTransition>();
	/// <summary>
	/// Sum of the four multiplier probabilities, computed on the first GetNextLetterMultiplier call
	/// and reused from then on.
	/// </summary>
	private float _lettersDistributionTotal;
	[HideInInspector]
	[NonSerialized]
	public Transform tilesEndOfGameExplosionLayer;
	private int _totalDistributionWeight;
	private bool _isGameOver;
	private static bool _isAResumedLevel;
	private List<Tile> _tmpTiles = new List<Tile>();
	/// <summary>
	/// The seed actually used. It is either the level's seed or a time-derived value, and the debug
	/// view displays it.
	/// </summary>
	private int seed;
	private FSMSystem<TilePuzzleController, TilePuzzleTransition, TilePuzzleStateID> _fsmSystem;
	/// <summary>
	/// Number of running effects that must finish before state transitions may run. Each increment
	/// must be matched by one decrement.
	/// </summary>
	private int _transitionWaitCount;
	/// <summary>
	/// While this is true, BackupGameState returns at once and writes no file.
	/// </summary>
	private bool DISABLE_BACKUPGAMESTATE = true;
	/// <summary>
	/// Reused one-slot array for a single-tile match hint, so showing that hint allocates nothing.
	/// </summary>
	private Tile[] _matchHint = new Tile[1];
	/// <summary>
	/// Cached level index from the backup file. It is -1 when none has been read, and it is reset
	/// to -1 on game over.
	/// </summary>
	private static int _levelIndexToContinue = -1;
	private List<Tile> _tempLetterTilesForHint = new List<Tile>(20);
	private List<char> _tempLettersForHint = new List<char>(20);
	/// <summary>
	/// Combo handler chosen by IsSwappingCombosAndSetOnProcessCombo and invoked once in
	/// OnCompleteSwap for a SwappedSpecialTile result.
	/// </summary>
	private Action<Tile, Tile> OnProcessCombo;
	private bool showCheats;
	[HideInInspector]
	public bool useIncreasedMultiplierOccurrence;
	/// <summary>
	/// Latched to true once all objectives are met. Nothing in this class clears it.
	/// </summary>
	private bool _cachedAreAllObjectivesMet;
	/// <summary>
	/// Reader over the decompressed backup. GetLevelIndexToContinue leaves it positioned after the
	/// header, and CheckIfNeedsToRestoreGame reads the remaining fields from there.
	/// </summary>
	private static BinaryReader _binaryReaderToRestoreGameState;
	/// <summary>
	/// When true, GetLevelIndexToContinue reports no level to resume, even if a backup file exists.
	/// </summary>
	public static bool alreadyResumedLevel;

	public static TilePuzzleController Instance
	{
		// Finds the controller in the scene on first access and caches it. Awake also sets the
		// cache, so a later controller replaces an earlier one.
		get
		{
			if (instance == null)
			{
				instance = UnityEngine.Object.FindObjectOfType(typeof(TilePuzzleController)) as TilePuzzleController;
			}
			return instance;
		}
	}

	public GameResult Result
	{
		get
		{
			return result;
		}
		set
		{
			result = value;
		}
	}

	public LevelTemplate CurrentLevel
	{
		get
		{
			return _currentLevel;
		}
		// Every assignment calls Init on the new level. OnDestroy calls DeInit on whichever level
		// was assigned last.
		set
		{
			_currentLevel = value;
			_currentLevel.Init();
		}
	}

	public bool IsGameOver
	{
		get
		{
			return _isGameOver;
		}
	}

	public static bool IsAResumedLevel
	{
		get
		{
			return _isAResumedLevel;
		}
	}

	public System.Random RandomGenerator
	{
		get
		{
			return randomGenerator;
		}
	}

	/// <summary>
	/// The level's seed is used as given, unless it is -1. In that case the current time in ticks,
	/// truncated to int, becomes the seed, so runs differ. The letter shuffle bag is created from
	/// the same generator, and each override lowercases its string and uses only the first
	/// character.
	/// </summary>
	private void InitRandomNumberGenerator()
	{
		seed = CurrentLevel.seed;
		if (seed == -1)
		{
			seed = (int)DateTime.Now.Ticks;
		}
		randomGenerator = new System.Random(seed);
		LanguinisLetterDistributor.Instance.CreateShuffleBag(randomGenerator, Localization.language);
		for (int i = 0; i < CurrentLevel.letterDistributionOverrides.Length; i++)
		{
			LanguinisLetterDistributor.Instance.OverrideLetterDistribution(CurrentLevel.letterDistributionOverrides[i].character.ToLower()[0], CurrentLevel.letterDistributionOverrides[i].amount);
		}
	}

	private void Awake()
	{
		// Destroying the older controller's GameObject immediately keeps a single live controller,
		// so the static Instance always points at the newest one.
		if (instance != null && instance != this)
		{
			UnityEngine.Object.DestroyImmediate(instance.gameObject);
		}
		instance = this;
		NotificationCenter.AddListener(HandleGameStart, NotificationType.GameStart);
		NotificationCenter.AddListener(OnObjectivesMet, NotificationType.ObjectivesMet);
		NotificationCenter.AddListener(OnGameOver, NotificationType.GameWon);
		NotificationCenter.AddListener(OnGameOver, NotificationType.GameLost);
		NotificationCenter.AddListener(OnUserProcessedOfferToContinuePlayingDialog, NotificationType.UserProcessedOfferToContinuePlayingDialog);
		NotificationCenter.AddListener(OnTriedAWord, NotificationType.WordDoesNotExist);
		NotificationCenter.AddListener(OnTriedAWord, NotificationType.WordMatched);
		NotificationCenter.AddListener(OnFinishedTutorial, NotificationType.FinishedTutorial);
		DebugViewManager.OnDebugView += OnDebugView;
	}

	private void OnDestroy()
	{
		// During application quit the level is not de-initialised and listeners are not removed.
		if (App.isQuitting)
		{
			return;
		}
		if (_currentLevel != null)
		{
			_currentLevel.DeInit();
		}
		NotificationCenter.RemoveListener(HandleGameStart, NotificationType.GameStart);
		NotificationCenter.RemoveListener(OnObjectivesMet, NotificationType.ObjectivesMet);
		NotificationCenter.RemoveListener(OnGameOver, NotificationType.GameWon);
		NotificationCenter.RemoveListener(OnGameOver, NotificationType.GameLost);
		NotificationCenter.RemoveListener(OnUserProcessedOfferToContinuePlayingDialog, NotificationType.UserProcessedOfferToContinuePlayingDialog);
		NotificationCenter.RemoveListener(OnTriedAWord, NotificationType.WordDoesNotExist);
		NotificationCenter.RemoveListener(OnTriedAWord, NotificationType.WordMatched);
		NotificationCenter.RemoveListener(OnFinishedTutorial, NotificationType.FinishedTutorial);
		if (_fsmSystem != null)
		{
			_fsmSystem.StopFSM(true);
		}
		DebugViewManager.OnDebugView -= OnDebugView;
	}

	/// <summary>
	/// Prints the board from the top border row (rows + 1) down to the bottom border row (0),
	/// covering columns + 2 cells per line. For example, a grid of 8 by 8 yields 10 lines of 10
	/// characters, each followed by a space.
	/// </summary>
	public string GetBoardModelAsString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		for (int num = puzzleGrid.rows + 1; num >= 0; num--)
		{
			for (int i = 0; i < puzzleGrid.columns + 2; i++)
			{
				stringBuilder.Append(GetDebugColorCharAt(i, num)).Append(' ');
			}
			stringBuilder.Append('\n');
		}
		return stringBuilder.ToString();
	}

	public void DebugOutputBoardModel()
	{
	}

	/// <summary>
	/// Returns the letter of the first colour, in enum order, whose row mask has bit x set at row
	/// y. It returns '?' when no colour claims the cell. Because Initialize sets every bit for
	/// colour index 6, any cell that no earlier colour claims resolves to that colour's entry.
	/// </summary>
	private char GetDebugColorCharAt(int x, int y)
	{
		TileColor[] array = (TileColor[])Enum.GetValues(typeof(TileColor));
		foreach (TileColor tileColor in array)
		{
			int num = rowBits[(int)tileColor, y];
			if ((num & (1 << x)) > 0)
			{
				switch (tileColor)
				{
				case TileColor.Red:
					return 'R';
				case TileColor.Blue:
					return 'B';
				case TileColor.Cyan:
					return 'C';
				case TileColor.Green:
					return 'G';
				case TileColor.Yellow:
					return 'Y';
				case TileColor.Pink:
					return 'P';
				default:
					return 'u';
				}
			}
		}
		return '?';
	}

	/// <summary>
	/// Must run before the board is used. It seeds the generator, sizes the bit masks, builds the
	/// matcher, takes the holder arrays from the grid, adds the masks and computes the path
	/// weights.
	/// </summary>
	public void Initialize(Transform tilesEndOfGameExplosionLayer)
	{
		this.tilesEndOfGameExplosionLayer = tilesEndOfGameExplosionLayer;
		InitRandomNumberGenerator();
		Array values = Enum.GetValues(typeof(TileColor));
		colBits = new int[values.Length, puzzleGrid.columns + 2];
		rowBits = new int[values.Length, puzzleGrid.rows + 2];
		// Row and column masks for colour index 6 are set to -1, which sets all bits, so that
		// index reports every cell, border included, as occupied.
		int index = 6;
		for (int i = 0; i < puzzleGrid.columns + 2; i++)
		{
			colBits[index, i] = -1;
		}
		for (int j = 0; j < puzzleGrid.rows + 2; j++)
		{
			rowBits[index, j] = -1;
		}
		tileMatcher = new TileMatcher(this);
		placeHolders = puzzleGrid.placeHolders;
		bufferTileHolders = puzzleGrid.bufferPlaceHolders;
		tilePlaceHolders = puzzleGrid.tilePlaceHolders;
		InitializeMask(puzzleGrid.transform);
		UpdatePathWeights();
	}

	/// <summary>
	/// Hands out a random playable holder. Buffer holders and blockers are excluded, and each
	/// holder is returned at most once. Once all have been handed out the list is empty, Next(0, 0)
	/// returns 0 and indexing the empty list throws.
	/// </summary>
	public TilePlaceHolder GetUniqueTilePlaceHolder()
	{
		if (playableTilePlaceHolders == null)
		{
			playableTilePlaceHolders = new List<TilePlaceHolder>();
			for (int i = 0; i < tilePlaceHolders.Length; i++)
			{
				if (tilePlaceHolders[i] != null && !tilePlaceHolders[i].isBuffer && !(tilePlaceHolders[i] is BlockerPlaceHolder))
				{
					playableTilePlaceHolders.Add(tilePlaceHolders[i]);
				}
			}
		}
		int index = RandomGenerator.Next(0, playableTilePlaceHolders.Count);
		TilePlaceHolder tilePlaceHolder = playableTilePlaceHolders[index];
		playableTilePlaceHolders.Remove(tilePlaceHolder);
		return tilePlaceHolder;
	}

	public void SetPosition()
	{
		// Moves the controller down by half the board height, less half a tile. For example, with
		// tileWidth 100 and 8 rows, y = -(400 - 50) = -350.
		base.transform.localPosition = new Vector3(0f, -(puzzleGrid.tileWidth * puzzleGrid.rows / 2f - puzzleGrid.tileWidth / 2f), 0f);
	}

	public void HandleGameStart(Notification notification = null)
	{
		InitializeFSM();
	}

	private void OnGameOver(Notification note)
	{
		_queuedTransitions.Clear();
		DestroyGameStateBackup();
		_levelIndexToContinue = -1;
	}

	private void OnUserProcessedOfferToContinuePlayingDialog(Notification note)
	{
		// A value of -1 in the dialog result marks the game as over. Any other value leaves
		// _isGameOver as it is.
		int num = (int)note.data;
		if (num == -1)
		{
			_isGameOver = true;
		}
	}

	/// <summary>
	/// Adds two copies of the mask prefab under the grid, 10 units in front on z. One is centred
	/// above the top edge. The other sits below the bottom edge and is rotated 180 degrees. Each is
	/// 100 units wider than the board.
	/// </summary>
	protected void InitializeMask(Transform pivot)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(maskPrefab) as GameObject;
		gameObject.transform.parent = pivot;
		gameObject.transform.localPosition = new Vector3(0f, puzzleGrid.tileWidth * puzzleGrid.rows - puzzleGrid.tileWidth / 2f, -10f);
		gameObject.transform.localScale = new Vector3(puzzleGrid.tileWidth * puzzleGrid.columns + 100f, puzzleGrid.tileWidth * puzzleGrid.rows, 1f);
		GameObject gameObject2 = UnityEngine.Object.Instantiate(maskPrefab) as GameObject;
		gameObject2.transform.parent = pivot;
		gameObject2.transform.localPosition = new Vector3(0f, -(puzzleGrid.tileWidth / 2f), -10f);
		gameObject2.transform.localScale = new Vector3(puzzleGrid.tileWidth * puzzleGrid.columns, puzzleGrid.tileWidth * puzzleGrid.rows, 1f);
		gameObject2.transform.Rotate(0f, 0f, 180f);
		gameObject2.transform.localScale = new Vector3(puzzleGrid.tileWidth * puzzleGrid.columns + 100f, puzzleGrid.tileWidth * puzzleGrid.rows, 1f);
	}

	/// <summary>
	/// Resets every cell's LevelWeight to 1. It then sets weight 0 on cells below runs of immovable
	/// placeholders. All resets run before any zero is written, so a later row's reset cannot
	/// overwrite an earlier row's zeros.
	/// </summary>
	public void UpdatePathWeights()
	{
		NotificationCenter.Post(NotificationType.SetPathSearchOffset);
		_tmpPlaceHolders.Clear();
		_tmpScratchPlaceHolders.Clear();
		PlaceHolder placeHolder = null;
		// Scans rows from top to bottom and columns from left to right. Adjacent immovable holders
		// in one row form a run, which ends at a movable holder or at the row's end.
		for (int num = puzzleGrid.rows - 1; num >= 0; num--)
		{
			for (int i = 0; i < puzzleGrid.columns; i++)
			{
				SetPathWeight(i, num, 1);
				placeHolder = puzzleGrid.GetPlaceHolder(i, num);
				if (placeHolder.IsImmovable())
				{
					_tmpScratchPlaceHolders.Add(placeHolder);
				}
				else if (_tmpScratchPlaceHolders.Count > 0)
				{
					_tmpPlaceHolders.Add(_tmpScratchPlaceHolders.ToArray());
					_tmpScratchPlaceHolders.Clear();
				}
			}
			if (_tmpScratchPlaceHolders.Count > 0)
			{
				_tmpPlaceHolders.Add(_tmpScratchPlaceHolders.ToArray());
				_tmpScratchPlaceHolders.Clear();
			}
		}
		for (int num2 = 0; num2 < _tmpPlaceHolders.Count; num2++)
		{
			PlaceHolder[] array = _tmpPlaceHolders[num2];
			// A run touching the left edge gets a diagonal below it that descends toward the left.
			// Cell j gets row y - (length - j). For example, a run of 3 at row 6 zeroes rows 3, 4
			// and 5 from left to right.
			if (array[0].gridCoord.x == 0)
			{
				for (int j = 0; j < array.Length; j++)
				{
					SetPathWeight(array[j].gridCoord.x, array[j].gridCoord.y - (array.Length - j), 0);
				}
			}
			else if (array[array.Length - 1].gridCoord.x == puzzleGrid.columns - 1)
			{
				for (int k = 0; k < array.Length; k++)
				{
					SetPathWeight(array[k].gridCoord.x, array[k].gridCoord.y - (k + 1), 0);
				}
			}
			else
			{
				// A run touching neither edge gets a V shape. The first ceil(length/2) cells step
				// down from the left and the rest step back up to the right. For example, a run of
				// 4 at row 6 zeroes rows 5, 4, 4 and 5.
				for (int l = 0; l < array.Length; l++)
				{
					if (l < Math.Ceiling(array.Length / 2.0))
					{
						SetPathWeight(array[l].gridCoord.x, array[l].gridCoord.y - (l + 1), 0);
						continue;
					}
					int num3 = array.Length - l - 1;
					SetPathWeight(array[l].gridCoord.x, array[l].gridCoord.y - (num3 + 1), 0);
				}
			}
		}
	}

	public void SetPathWeight(int x, int y, int weight)
	{
		// Cells with no tile placeholder are ignored, so weights only attach to tile holders.
		TilePlaceHolder placeholder = null;
		if ((placeholder = puzzleGrid.GetTilePlaceHolder(x, y)) != null)
		{
			placeholder.LevelWeight = weight;
		}
	}

	/// <summary>
	/// Builds the board state machine. Dropping leads to processing. Processing goes back to
	/// dropping when matches are found, or to the game check when none are. The game check leads to
	/// Idle, win, lose, moves-left, reprocessing, dropping or the bonus letter removal. Idle
	/// responds to player swaps, removals and having no moves (shuffle). Win and lose can both
	/// resume into Idle.
	/// </summary>
	protected void InitializeFSM()
	{
		InitializeTilesState initializeTilesState = new InitializeTilesState();
		initializeTilesState.AddTransition(TilePuzzleTransition.WinGame, TilePuzzleStateID.GameWinState);
		initializeTilesState.AddTransition(TilePuzzleTransition.PrefilledTiles, TilePuzzleStateID.ProcessTilesState);
		initializeTilesState.AddTransition(TilePuzzleTransition.DropTiles, TilePuzzleStateID.DropTiles);
		DropTilesState dropTilesState = new DropTilesState();
		dropTilesState.AddTransition(TilePuzzleTransition.DroppedTiles, TilePuzzleStateID.ProcessTilesState);
		ProcessTilesState processTilesState = new ProcessTilesState();
		processTilesState.AddTransition(TilePuzzleTransition.FoundMatches, TilePuzzleStateID.DropTiles);
		processTilesState.AddTransition(TilePuzzleTransition.FoundNoMatches, TilePuzzleStateID.GameCheckState);
		ShuffleTilesState shuffleTilesState = new ShuffleTilesState();
		shuffleTilesState.AddTransition(TilePuzzleTransition.ShuffledTiles, TilePuzzleStateID.DropTiles);
		shuffleTilesState.AddTransition(TilePuzzleTransition.LoseGame, TilePuzzleStateID.GameLoseState);
		IdleState idleState = new IdleState();
		idleState.AddTransition(TilePuzzleTransition.ProcessTiles, TilePuzzleStateID.ProcessTilesState);
		idleState.AddTransition(TilePuzzleTransition.NoMoreMatches, TilePuzzleStateID.ShuffleTiles);
		idleState.AddTransition(TilePuzzleTransition.WinGame, TilePuzzleStateID.GameWinState);
		idleState.AddTransition(TilePuzzleTransition.LoseGame, TilePuzzleStateID.GameLoseState);
		idleState.AddTransition(TilePuzzleTransition.RemovedTiles, TilePuzzleStateID.DropTiles);
		MovesLeftState movesLeftState = new MovesLeftState();
		movesLeftState.AddTransition(TilePuzzleTransition.RemovedMovesBonusTiles, TilePuzzleStateID.DropTiles);
		GameCheckState gameCheckState = new GameCheckState();
		gameCheckState.AddTransition(TilePuzzleTransition.StillPlaying, TilePuzzleStateID.Idle);
		gameCheckState.AddTransition(TilePuzzleTransition.WinGame, TilePuzzleStateID.GameWinState);
		gameCheckState.AddTransition(TilePuzzleTransition.LoseGame, TilePuzzleStateID.GameLoseState);
		gameCheckState.AddTransition(TilePuzzleTransition.MovesLeft, TilePuzzleStateID.MovesLeftState);
		gameCheckState.AddTransition(TilePuzzleTransition.CheckForNewMatches, TilePuzzleStateID.ProcessTilesState);
		gameCheckState.AddTransition(TilePuzzleTransition.DropTiles, TilePuzzleStateID.DropTiles);
		gameCheckState.AddTransition(TilePuzzleTransition.RemoveLettersAsBonus, TilePuzzleStateID.RemoveLettersAsBonusState);
		RemoveLettersAsBonusState removeLettersAsBonusState = new RemoveLettersAsBonusState();
		removeLettersAsBonusState.AddTransition(TilePuzzleTransition.WinGame, TilePuzzleStateID.GameWinState);
		GameLoseState gameLoseState = new GameLoseState();
		gameLoseState.AddTransition(TilePuzzleTransition.ResumeLostGame, TilePuzzleStateID.Idle);
		GameWinState gameWinState = new GameWinState();
		gameWinState.AddTransition(TilePuzzleTransition.ResumeLostGame, TilePuzzleStateID.Idle);
		_fsmSystem = new FSMSystem<TilePuzzleController, TilePuzzleTransition, TilePuzzleStateID>(this);
		_fsmSystem.AddState(initializeTilesState);
		_fsmSystem.AddState(dropTilesState);
		_fsmSystem.AddState(processTilesState);
		_fsmSystem.AddState(shuffleTilesState);
		_fsmSystem.AddState(gameCheckState);
		_fsmSystem.AddState(idleState);
		_fsmSystem.AddState(movesLeftState);
		_fsmSystem.AddState(gameLoseState);
		_fsmSystem.AddState(gameWinState);
		_fsmSystem.AddState(removeLettersAsBonusState);
		_fsmSystem.StartFSM(true);
	}

	/// <summary>
	/// When no effect holds the wait count, the transition runs now, or is dropped if the FSM is
	/// not built yet. Otherwise it waits in the queue for DecrementTransitionWaitCount.
	/// </summary>
	public void SetTransition(TilePuzzleTransition t)
	{
		if (_transitionWaitCount == 0)
		{
			if (_fsmSystem != null)
			{
				_fsmSystem.PerformTransition(t);
			}
		}
		else
		{
			_queuedTransitions.Enqueue(t);
		}
	}

	/// <summary>
	/// Each increment restarts a five-second watchdog coroutine. The coroutine is started and
	/// stopped by name, so only one instance runs, and it measures from the most recent increment.
	/// </summary>
	public void IncrementTransitionWaitCount()
	{
		_transitionWaitCount++;
		StopCoroutine("ResetTransitionWaitCountCoroutine");
		StartCoroutine("ResetTransitionWaitCountCoroutine");
	}

	/// <summary>
	/// Fires only if the count has not reached zero within five seconds of the last increment. It
	/// pauses the editor through Debug.Break, then forces the count to zero so that queued
	/// transitions still run.
	/// </summary>
	private IEnumerator ResetTransitionWaitCountCoroutine()
	{
		yield return new WaitForSeconds(5f);
		Debug.Break();
		_transitionWaitCount = 1;
		DecrementTransitionWaitCount();
	}

	/// <summary>
	/// When the last holder releases, the watchdog is stopped and every queued transition is
	/// performed in order, directly on the FSM.
	/// </summary>
	public void DecrementTransitionWaitCount()
	{
		_transitionWaitCount--;
		if (_transitionWaitCount == 0)
		{
			StopCoroutine("ResetTransitionWaitCountCoroutine");
			while (_queuedTransitions.Count > 0)
			{
				TilePuzzleTransition t = _queuedTransitions.Dequeue();
				_fsmSystem.PerformTransition(t);
			}
		}
	}

	/// <summary>
	/// Stores the weighted colour list and its total weight, which GetRandomTileColor needs for its
	/// draw.
	/// </summary>
	public void SetTileDistribution(List<TileInfo> tileDistribution)
	{
		_tileDistribution = tileDistribution;
		_totalDistributionWeight = 0;
		for (int i = 0; i < tileDistribution.Count; i++)
		{
			_totalDistributionWeight += tileDistribution[i].probability;
		}
	}

	/// <summary>
	/// Weighted pick. It draws r in [0, total) and returns the first entry whose running sum
	/// exceeds r. For example, with Red 2 and Blue 3 (total 5), draws 0 and 1 give Red and draws 2
	/// to 4 give Blue. If no entry qualifies, as with an empty list, it pauses the editor and
	/// returns Blue.
	/// </summary>
	public TileColor GetRandomTileColor()
	{
		int max = GetRandomNumber(0, _totalDistributionWeight);
		int num = 0;
		int i = 0;
		for (int count = _tileDistribution.Count; i < count; i++)
		{
			TileInfo tileInfo = _tileDistribution[i];
			num += tileInfo.probability;
			if (max < num)
			{
				return tileInfo.tileType;
			}
		}
		Debug.Break();
		return TileColor.Blue;
	}

	/// <summary>
	/// Uses the seeded generator, so results repeat for the same seed and the same order of calls.
	/// The upper bound is exclusive.
	/// </summary>
	public int GetRandomNumber(int start, int end)
	{
		return randomGenerator.Next(start, end);
	}

	/// <summary>
	/// Scans column by column and collects letter tiles, optionally skipping indestructible ones.
	/// The shared _tmpTiles buffer is copied out and cleared before returning, so callers get their
	/// own array.
	/// </summary>
	public Tile[] FindAllLetterTiles(bool skipIndestructable = false)
	{
		for (int i = 0; i < puzzleGrid.columns; i++)
		{
			for (int j = 0; j < puzzleGrid.rows; j++)
			{
				TilePlaceHolder tilePlaceHolder = puzzleGrid.GetTilePlaceHolder(new GridVector(i, j));
				if (tilePlaceHolder != null && tilePlaceHolder.tile != null && tilePlaceHolder.tile.IsLetter)
				{
					if (skipIndestructable && tilePlaceHolder.tile.IsLetterIndestructable)
					{
						continue;
					}
					_tmpTiles.Add(tilePlaceHolder.tile);
				}
			}
		}
		Tile[] result = _tmpTiles.ToArray();
		_tmpTiles.Clear();
		return result;
	}

	public bool HasALetterOnBoard()
	{
		for (int i = 0; i < puzzleGrid.columns; i++)
		{
			for (int j = 0; j < puzzleGrid.rows; j++)
			{
				TilePlaceHolder tilePlaceHolder = puzzleGrid.GetTilePlaceHolder(new GridVector(i, j));
				if (tilePlaceHolder != null && tilePlaceHolder.tile != null && tilePlaceHolder.tile.IsLetter)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Same scan and buffer handling as FindAllLetterTiles, matching on tile colour instead of
	/// letter status.
	/// </summary>
	public Tile[] FindTilesByType(TileColor tileType)
	{
		for (int i = 0; i < puzzleGrid.columns; i++)
		{
			for (int j = 0; j < puzzleGrid.rows; j++)
			{
				TilePlaceHolder tilePlaceHolder = null;
				tilePlaceHolder = puzzleGrid.GetTilePlaceHolder(new GridVector(i, j));
				if (tilePlaceHolder != null && tilePlaceHolder.tile != null && tilePlaceHolder.tile.tileColor == tileType)
				{
					_tmpTiles.Add(tilePlaceHolder.tile);
				}
			}
		}
		Tile[] result = _tmpTiles.ToArray();
		_tmpTiles.Clear();
		return result;
	}

	/// <summary>
	/// Calls Remove on every queued tile, then empties the queue. hasJustRemovedTiles is only ever
	/// set to true here, and only when at least one tile was removed.
	/// </summary>
	public void RemoveTiles()
	{
		for (int i = 0; i < _tilesForRemoval.Count; i++)
		{
			_tilesForRemoval[i].Remove();
		}
		if (_tilesForRemoval.Count > 0)
		{
			hasJustRemovedTiles = true;
		}
		_tilesForRemoval.Clear();
	}

	/// <summary>
	/// Handles both a matched word and a word that does not exist. Either way, queued tiles are
	/// removed and RemovedTiles is requested, which Idle maps to dropping tiles.
	/// </summary>
	public void OnTriedAWord(Notification note)
	{
		RemoveTiles();
		SetTransition(TilePuzzleTransition.RemovedTiles);
	}

	public void QueueTilesForDeletion(TileColor tileType)
	{
		Tile[] array = FindTilesByType(tileType);
		for (int i = 0; i < array.Length; i++)
		{
			QueueTileForDeletion(array[i]);
		}
	}

	/// <summary>
	/// Null tiles, tiles already queued and bring-to-bottom tiles are ignored. A tile that can turn
	/// into a letter becomes one instead of being removed, unless the player is choosing a target
	/// for the single-tile removal power-up. A tile converted during this pass is not queued again.
	/// A chained holder absorbs the hit by losing its chain and keeps its tile.
	/// </summary>
	public void QueueTileForDeletion(Tile tile, bool isForRemoveTilePowerUp = false)
	{
		if (tile != null && !_tilesForRemoval.Contains(tile) && tile.tileMode != TileMode.BringToBottom)
		{
			if (tile.canSwitchToLetter && !tile.IsLetter && (!GameInput.isSelectingTileForPowerUp || InGamePowerUp.currentPowerUp != TypocalyptoInventoryItem.removeSingleTilePowerUp))
			{
				LevelTutorial tutorialForCurrentLevel = TutorialManager.Instance.GetTutorialForCurrentLevel();
				char letter;
				// The letter comes from the current tutorial when one is active, and from the
				// shared letter distributor otherwise.
				if (tutorialForCurrentLevel != null)
				{
					letter = tutorialForCurrentLevel.GetNextLetterAccordingToLanguage();
				}
				else
				{
					letter = LanguinisLetterDistributor.Instance.GetNextLetter();
				}
				tile.ConvertToLetter(letter, true);
			}
			else if (!tile.isConvertedToLetterJustNow)
			{
				if (tile.currentHolder.IsChained)
				{
					tile.currentHolder.IsChained = false;
					return;
				}
				// The holder is cleared before the tile goes into the removal list, so the cell
				// reads as empty while removal is pending.
				tile.currentHolder.UnSetTile();
				_tilesForRemoval.Add(tile);
				tile.OnRemoveQueued(isForRemoveTilePowerUp);
			}
		}
	}

	public void QueueRowForDeletion(int r)
	{
		TilePlaceHolder[] rowPlaceHolders = puzzleGrid.GetRowPlaceHolders(r);
		foreach (TilePlaceHolder tilePlaceHolder in rowPlaceHolders)
		{
			if (tilePlaceHolder != null)
			{
				QueueTileForDeletion(tilePlaceHolder.tile);
			}
		}
	}

	public void QueueColumnForDeletion(int c)
	{
		TilePlaceHolder[] columnPlaceHolders = puzzleGrid.GetColumnPlaceHolders(c);
		foreach (TilePlaceHolder tilePlaceHolder in columnPlaceHolders)
		{
			if (tilePlaceHolder != null)
			{
				QueueTileForDeletion(tilePlaceHolder.tile);
			}
		}
	}

	/// <summary>
	/// Holders whose tile is already gone are skipped. Every remaining tile goes through the usual
	/// queueing rules.
	/// </summary>
	public void QueueShellForDeletion(GridVector gridCoord)
	{
		TilePlaceHolder[] shellPlaceHolders = puzzleGrid.GetShellPlaceHolders(gridCoord);
		foreach (TilePlaceHolder tilePlaceHolder in shellPlaceHolders)
		{
			if (tilePlaceHolder.tile != null)
			{
				QueueTileForDeletion(tilePlaceHolder.tile);
			}
		}
	}

	/// <summary>
	/// Does nothing unless both holders have enabled tiles. The swap is applied to the model first,
	/// so the combo check and the matcher both see the new layout. A plain swap that yields no
	/// match is swapped back before the animation starts.
	/// </summary>
	public void PerformTileSwapping(TilePlaceHolder tphA, TilePlaceHolder tphB)
	{
		if (tphA.tile == null || tphB.tile == null)
		{
			return;
		}
		if (!tphA.tile.IsEnabled || !tphB.tile.IsEnabled)
		{
			return;
		}
		Tile tile = tphA.tile;
		Tile tile2 = tphB.tile;
		SwapTiles(tile, tile2);
		SwapResult swapResult = SwapResult.Unknown;
		if (!IsSwappingCombosAndSetOnProcessCombo(tile, tile2))
		{
			if (tileMatcher.GetMatches().GetLength(0) > 0)
			{
				swapResult = SwapResult.Succeeded;
			}
			else
			{
				SwapTiles(tile, tile2);
				swapResult = SwapResult.Failed;
			}
		}
		else
		{
			swapResult = SwapResult.SwappedSpecialTile;
		}
		PerformSwapAnimation(swapResult, tile, tile2);
	}

	/// <summary>
	/// Captures both world positions before tweening, so each tile moves to the other's old spot. A
	/// failed swap then tweens back to the original spots before OnCompleteSwap runs, and the other
	/// results call it as soon as the first tween ends.
	/// </summary>
	private void PerformSwapAnimation(SwapResult swapResult, Tile tileA, Tile tileB)
	{
		Vector3 position = tileA.transform.position;
		Vector3 position2 = tileB.transform.position;
		MyTween.MoveTo(tileA, position2, GameplaySettings.Instance.TileSwapTime, 0f, MyTween.CoordinateSystem.Global, MyTween.Ease.easeInOutQuad);
		MyTween.MoveTo(tileB, position, GameplaySettings.Instance.TileSwapTime, 0f, MyTween.CoordinateSystem.Global, MyTween.Ease.easeInOutQuad, delegate
		{
			if (swapResult == SwapResult.Failed)
			{
				MyTween.MoveTo(tileA, position, GameplaySettings.Instance.TileSwapTime, 0f, MyTween.CoordinateSystem.Global, MyTween.Ease.easeInOutQuad);
				MyTween.MoveTo(tileB, position2, GameplaySettings.Instance.TileSwapTime, 0f, MyTween.CoordinateSystem.Global, MyTween.Ease.easeInOutQuad, delegate
				{
					OnCompleteSwap(swapResult, new Tile[2] { tileA, tileB });
				});
			}
			else
			{
				OnCompleteSwap(swapResult, new Tile[2] { tileA, tileB });
			}
		});
	}

	private void OnCompleteSwap(SwapResult swapResult, Tile[] swappedTiles)
	{
		// Swiping was disabled in SwapTiles and is turned back on here. The special-tile branch
		// turns it off again before requesting RemovedTiles.
		GameInput.IsSwipingEnabled = true;
		switch (swapResult)
		{
		case SwapResult.Succeeded:
			NotificationCenter.Post(NotificationType.SuccessfulTileSwap, swappedTiles);
			NotificationCenter.Post(NotificationType.ReduceMoves);
			SoundManager.Play(SoundEvent.TileSwapSuccess);
			SetTransition(TilePuzzleTransition.ProcessTiles);
			break;
		case SwapResult.Failed:
			SoundManager.Play(SoundEvent.TileSwapFail);
			NotificationCenter.Post(NotificationType.FailedTileSwap, swappedTiles);
			break;
		// The combo handler runs first so that tileA carries its removal delegate. Both tiles are
		// then queued and removed at once, and a move is charged.
		case SwapResult.SwappedSpecialTile:
			OnProcessCombo(swappedTiles[0], swappedTiles[1]);
			QueueTileForDeletion(swappedTiles[0]);
			QueueTileForDeletion(swappedTiles[1]);
			RemoveTiles();
			NotificationCenter.Post(NotificationType.SuccessfulTileSwap, swappedTiles);
			NotificationCenter.Post(NotificationType.ReduceMoves);
			GameInput.IsSwipingEnabled = false;
			SetTransition(TilePuzzleTransition.RemovedTiles);
			break;
		}
	}

	/// <summary>
	/// Each holder is cleared before it receives the other tile. Holder B gets tile A first, then
	/// holder A gets tile B.
	/// </summary>
	private void SwapTiles(Tile tileA, Tile tileB)
	{
		GameInput.IsSwipingEnabled = false;
		TilePlaceHolder currentHolder = tileA.currentHolder;
		TilePlaceHolder currentHolder2 = tileB.currentHolder;
		currentHolder2.UnSetTile();
		currentHolder2.SetTile(tileA);
		currentHolder.UnSetTile();
		currentHolder.SetTile(tileB);
	}

	/// <summary>
	/// Returns the midpoint between the first and last matched holders, or Vector3.zero if either
	/// end is null.
	/// </summary>
	public static Vector3 GetMatchPivot(TilePlaceHolder[] matches)
	{
		TilePlaceHolder tilePlaceHolder = matches[0];
		TilePlaceHolder tilePlaceHolder2 = matches[matches.Length - 1];
		if (tilePlaceHolder == null || tilePlaceHolder2 == null)
		{
			return Vector3.zero;
		}
		return Vector3.Lerp(tilePlaceHolder2.transform.position, tilePlaceHolder.transform.position, 0.5f);
	}

	/// <summary>
	/// When tileA is queued for removal, a column stripe and a row stripe fire through tileA's
	/// cell. tileB's delegate is set to null, leaving tileA's delegate as the only one the pair
	/// carries. The score uses the removal-list size at the moment the delegate runs.
	/// </summary>
	private void ProcessDoubleStripCombo(Tile tileA, Tile tileB)
	{
		tileA.onRemoveQueuedDelegate = delegate
		{
			TilePlaceHolder[] columnPlaceHolders2 = puzzleGrid.GetColumnPlaceHolders(tileA.GridCoord.x);
			TilePlaceHolder[] rowPlaceHolders2 = puzzleGrid.GetRowPlaceHolders(tileA.GridCoord.y);
			NotificationCenter.Post(NotificationType.ActivatedStreamTile, tileA);
			NotificationCenter.Post(NotificationType.ActivatedStreamTile, tileB);
			ProcessStripe(columnPlaceHolders2, tileA.GridCoord, false);
			ProcessStripe(rowPlaceHolders2, tileA.GridCoord, true);
			FXUtils.Instance.CreateStripeEffect(tileA.tileColor, tileA.transform, true);
			FXUtils.Instance.CreateStripeEffect(tileB.tileColor, tileA.transform, false);
			SoundManager.Play(SoundEvent.ActivateStreamTileWithStreamTile);
			StatsManager.AddToScore(StatType.DoubleStreamCombo, _tilesForRemoval.Count, tileA.transform.position, 1);
		};
		tileB.onRemoveQueuedDelegate = null;
	}

	/// <summary>
	/// Schedules deletion of every tile in the stripe, staggered by distance from the source: 0.08
	/// s per cell along the stripe's axis, then 0.3 s more. For example, with the source at x = 3,
	/// a horizontal stripe reaches x = 7 after 0.32 s. Blockers are told their delay, and
	/// indestructible letters are left in place. Returns how many tiles were scheduled.
	/// </summary>
	public int ProcessStripe(TilePlaceHolder[] tph, GridVector srcGridCoord, bool isHorizontalStripe)
	{
		int num = 0;
		float num2 = 0f;
		for (int i = 0; i < tph.Length; i++)
		{
			TilePlaceHolder tilePlaceHolder = tph[i];
			if (tilePlaceHolder != null)
			{
				float num3;
				if (isHorizontalStripe)
				{
					num3 = Mathf.Abs(tilePlaceHolder.gridCoord.x - srcGridCoord.x) * 0.08f;
				}
				else
				{
					num3 = Mathf.Abs(tilePlaceHolder.gridCoord.y - srcGridCoord.y) * 0.08f;
				}
				if (num3 > num2)
				{
					num2 = num3;
				}
				if (tilePlaceHolder is BlockerPlaceHolder)
				{
					tilePlaceHolder.OnMatchNeighbour(num3);
				}
				Tile tile = tilePlaceHolder.tile;
				if (tile != null && !tile.IsLetterIndestructable)
				{
					tile.isRemovedByHorizontalStripe = isHorizontalStripe;
					StartCoroutine(DelayedTileDeletionCoroutine(tile, num3, 0.3f));
					num++;
				}
			}
		}
		return num;
	}

	/// <summary>
	/// A tile that became a letter this pass is never deleted here, and only a letter gets its
	/// multiplier raised after the delay. Otherwise the coroutine holds the transition wait count
	/// for its whole run. After each wait it re-reads the holder's current tile, because the cell
	/// may by then hold a different or newly spawned tile.
	/// </summary>
	private IEnumerator DelayedTileDeletionCoroutine(Tile tile, float delayForRemoveFromScene, float delayForDeletion = 0f)
	{
		if (tile.isConvertedToLetterJustNow)
		{
			if (tile.IsLetter)
			{
				yield return new WaitForSeconds(delayForRemoveFromScene);
				tile.IncreaseMultiplier();
			}
			yield break;
		}
		IncrementTransitionWaitCount();
		TilePlaceHolder tph = tile.currentHolder;
		if (tph.tile != null && !tph.tile.isSpawnedJustNow)
		{
			if (delayForRemoveFromScene != 0f)
			{
				yield return new WaitForSeconds(delayForRemoveFromScene);
			}
			if (tph.tile != null && !tph.tile.isSpawnedJustNow)
			{
				tph.tile.DestroyedBySpecialEffect();
			}
			if (delayForDeletion != 0f)
			{
				yield return new WaitForSeconds(delayForDeletion);
			}
			if (tph.tile != null && !tph.tile.isSpawnedJustNow)
			{
				QueueTileForDeletion(tph.tile);
			}
		}
		DecrementTransitionWaitCount();
	}

	/// <summary>
	/// When tileA is queued for removal, it detonates a shell of size 2 around tileA's cell.
	/// tileB's delegate is cleared.
	/// </summary>
	private void ProcessDoubleBombCombo(Tile tileA, Tile tileB)
	{
		tileA.onRemoveQueuedDelegate = delegate
		{
			NotificationCenter.Post(NotificationType.ActivatedBombTile, tileA);
			NotificationCenter.Post(NotificationType.ActivatedBombTile, tileB);
			ProcessBomb(tileA.GridCoord, tileA.transform, tileA.tileColor, 2);
			FXUtils.Instance.CreateBigBombExplosion(tileA.transform, tileB.tileColor);
			StatsManager.AddToScore(StatType.DoubleBombCombo, _tilesForRemoval.Count, tileA.transform.position, 1);
			SoundManager.Play(SoundEvent.ActivateBombTileWithBombTile);
		};
		tileB.onRemoveQueuedDelegate = null;
	}

	/// <summary>
	/// Returns 0 with no effects when the grid gives no shell. Otherwise every destructible tile in
	/// the shell is deleted after 0.3 s, and the count of scheduled tiles is returned.
	/// </summary>
	public int ProcessBomb(GridVector srcCoord, Transform src, TileColor tileColor, int shellSize)
	{
		TilePlaceHolder[] shellPlaceHolders = puzzleGrid.GetShellPlaceHolders(srcCoord, shellSize);
		if (shellPlaceHolders == null)
		{
			return 0;
		}
		AchievementsHelper.Instance.Increment("ACHIEVEMENT_ID_BOMBS_EXPLODED");
		FXUtils.Instance.CreateBombExplosion(src, tileColor);
		FXUtils.Instance.RippleAt(srcCoord.x, srcCoord.y, 0.4f);
		int num = 0;
		for (int i = 0; i < shellPlaceHolders.Length; i++)
		{
			TilePlaceHolder tilePlaceHolder = shellPlaceHolders[i];
			if (tilePlaceHolder != null && tilePlaceHolder.tile != null && !tilePlaceHolder.tile.IsLetterIndestructable)
			{
				StartCoroutine(DelayedTileDeletionCoroutine(tilePlaceHolder.tile, 0f, 0.3f));
				num++;
			}
		}
		return num;
	}

	public void ProcessSuperBomb(Tile superBombTile, Tile[] tiles)
	{
		StartCoroutine(ProcessSuperBombCoroutine(superBombTile, tiles));
	}

	/// <summary>
	/// Holds the wait count for the whole sequence. After 0.3 s of sparks, it strikes each target
	/// 0.05 s apart, so 10 targets take about 0.8 s. Indestructible letters are skipped unless
	/// chained, and a chained target only loses its chain. Finally the super bomb itself is queued
	/// and removal runs.
	/// </summary>
	private IEnumerator ProcessSuperBombCoroutine(Tile superBombTile, Tile[] tiles)
	{
		AchievementsHelper.Instance.Increment("ACHIEVEMENT_ID_GEMS_EXPLODED");
		IncrementTransitionWaitCount();
		float delayPerTile = 0.05f;
		float sparksDelay = 0.3f;
		Transform destTransform = superBombTile.transform;
		FXUtils.Instance.CreateSparksFromOutOfScreenToTransform(destTransform);
		yield return new WaitForSeconds(sparksDelay);
		Vector3 sourcePos = destTransform.position;
		for (int i = 0; i < tiles.Length; i++)
		{
			Tile t = tiles[i];
			if (t != null && t.currentHolder != null)
			{
				if (t.IsLetter && t.IsLetterIndestructable && !t.currentHolder.IsChained)
				{
					continue;
				}
				Vector3 destPos = t.currentHolder.transform.position;
				FXUtils.Instance.CreateLightning(sourcePos, destPos);
				FXUtils.Instance.CreateFlareAt(destPos);
				if (t.currentHolder.IsChained)
				{
					t.currentHolder.IsChained = false;
				}
				else
				{
					t.DestroyedBySpecialEffect();
					StartCoroutine(DelayedTileDeletionCoroutine(t, delayPerTile, 0f));
				}
				yield return new WaitForSeconds(delayPerTile);
			}
		}
		QueueTileForDeletion(superBombTile);
		RemoveTiles();
		DecrementTransitionWaitCount();
	}

	/// <summary>
	/// When tileA is queued for removal, every tile on the board is queued at once with no delay.
	/// Chained holders only lose their chain, and indestructible letters stay. Every blocker also
	/// loses tiers through ReduceTiersLeft(0f). Lightning starts from the controller's own
	/// position.
	/// </summary>
	private void ProcessDoubleSuperBombCombo(Tile tileA, Tile tileB)
	{
		tileA.onRemoveQueuedDelegate = delegate
		{
			NotificationCenter.Post(NotificationType.ActivatedGemTile, tileA);
			NotificationCenter.Post(NotificationType.ActivatedGemTile, tileB);
			Vector3 position = base.transform.position;
			for (int k = 0; k < tilePlaceHolders.Length; k++)
			{
				TilePlaceHolder tilePlaceHolder = tilePlaceHolders[k];
				if (tilePlaceHolder != null && tilePlaceHolder.tile != null)
				{
					if (tilePlaceHolder.IsChained)
					{
						tilePlaceHolder.IsChained = false;
						continue;
					}
					Tile tile = tilePlaceHolder.tile;
					if (tile.IsLetter && tile.IsLetterIndestructable)
					{
						continue;
					}
					Vector3 position2 = tile.currentHolder.transform.position;
					FXUtils.Instance.CreateLightning(position, position2);
					FXUtils.Instance.CreateFlareAt(position2);
					tile.DestroyedBySpecialEffect();
					QueueTileForDeletion(tile);
				}
			}
			List<PlaceHolder> placeHoldersOfType = puzzleGrid.GetPlaceHoldersOfType(PlaceHolderType.Blocker);
			for (int k = 0; k < placeHoldersOfType.Count; k++)
			{
				BlockerPlaceHolder blockerPlaceHolder = (BlockerPlaceHolder)placeHoldersOfType[k];
				blockerPlaceHolder.ReduceTiersLeft(0f);
				FXUtils.Instance.CreateLightningFromGod(blockerPlaceHolder.transform.position);
			}
			FXUtils.Instance.CreateSparksFromOutOfScreenToTransform(base.transform);
			AchievementsHelper.Instance.IncrementBy("ACHIEVEMENT_ID_GEMS_EXPLODED", 2);
			StatsManager.AddToScore(StatType.DoubleGemCombo, _tilesForRemoval.Count, tileA.transform.position, 1);
			SoundManager.Play(SoundEvent.ActivateGemWithGem);
		};
		tileB.onRemoveQueuedDelegate = null;
	}

	/// <summary>
	/// When tileA is queued for removal, it fires stripes along three columns and three rows
	/// centred on tileA's cell. The stripe effect colour comes from the striped tile, and the
	/// explosion colour comes from the other tile.
	/// </summary>
	private void ProcessStripBombCombo(Tile tileA, Tile tileB)
	{
		tileA.onRemoveQueuedDelegate = delegate
		{
			if (tileA.tileMode == TileMode.Bomb)
			{
				NotificationCenter.Post(NotificationType.ActivatedBombTile, tileA);
				NotificationCenter.Post(NotificationType.ActivatedStreamTile, tileB);
			}
			else
			{
				NotificationCenter.Post(NotificationType.ActivatedBombTile, tileB);
				NotificationCenter.Post(NotificationType.ActivatedStreamTile, tileA);
			}
			TilePlaceHolder[] columnPlaceHolders2 = puzzleGrid.GetColumnPlaceHolders(tileA.GridCoord.x);
			TilePlaceHolder[] columnPlaceHolders3 = puzzleGrid.GetColumnPlaceHolders(tileA.GridCoord.x - 1);
			TilePlaceHolder[] columnPlaceHolders4 = puzzleGrid.GetColumnPlaceHolders(tileA.GridCoord.x + 1);
			TilePlaceHolder[] rowPlaceHolders2 = puzzleGrid.GetRowPlaceHolders(tileA.GridCoord.y);
			TilePlaceHolder[] rowPlaceHolders3 = puzzleGrid.GetRowPlaceHolders(tileA.GridCoord.y - 1);
			TilePlaceHolder[] rowPlaceHolders4 = puzzleGrid.GetRowPlaceHolders(tileA.GridCoord.y + 1);
			GridVector arg = tileA.GridCoord;
			ProcessStripe(columnPlaceHolders2, arg, false);
			ProcessStripe(columnPlaceHolders3, arg, false);
			ProcessStripe(columnPlaceHolders4, arg, false);
			ProcessStripe(rowPlaceHolders2, arg, true);
			ProcessStripe(rowPlaceHolders3, arg, true);
			ProcessStripe(rowPlaceHolders4, arg, true);
			TileColor tileColor;
			TileColor tileColor2;
			if (tileA.tileMode == TileMode.Striped)
			{
				tileColor = tileA.tileColor;
				tileColor2 = tileB.tileColor;
			}
			else
			{
				tileColor = tileB.tileColor;
				tileColor2 = tileA.tileColor;
			}
			// Stripe visuals are drawn only at the three cells across and the three cells down
			// through tileA, and only for coordinates 0 to 7.
			for (int k = 0; k < 3; k++)
			{
				int num3 = tileA.GridCoord.x - 1 + k;
				if (num3 >= 0 && num3 < 8)
				{
					PlaceHolder placeHolder5 = puzzleGrid.GetPlaceHolder(num3, tileA.GridCoord.y);
					if (placeHolder5 != null)
					{
						FXUtils.Instance.CreateStripeEffect(tileColor, placeHolder5.transform, false);
					}
				}
				int num4 = tileA.GridCoord.y - 1 + k;
				if (num4 >= 0 && num4 < 8)
				{
					PlaceHolder placeHolder6 = puzzleGrid.GetPlaceHolder(tileA.GridCoord.x, num4);
					if (placeHolder6 != null)
					{
						FXUtils.Instance.CreateStripeEffect(tileColor, placeHolder6.transform, true);
					}
				}
			}
			FXUtils.Instance.CreateBigBombExplosion(tileA.transform, tileColor2);
			SoundManager.Play(SoundEvent.ActivateStreamTileWithBombTile);
			StatsManager.AddToScore(StatType.StreamBombCombo, _tilesForRemoval.Count, tileA.transform.position, 1);
		};
		tileB.onRemoveQueuedDelegate = null;
	}

	/// <summary>
	/// Sets up the super bomb rather than a delegate. It will target tiles of the partner's colour
	/// and turn them striped.
	/// </summary>
	private void ProcessStripSuperBombCombo(Tile tileA, Tile tileB)
	{
		SuperBombTile superBombTile;
		Tile tile;
		if (tileA.tileMode == TileMode.SuperBomb)
		{
			superBombTile = (SuperBombTile)tileA;
			tile = tileB;
			tile.onRemoveQueuedDelegate = null;
		}
		else
		{
			superBombTile = (SuperBombTile)tileB;
			tile = tileA;
		}
		superBombTile.tileTypeToRemove = tile.tileColor;
		superBombTile.convertTilesToMode = TileMode.Striped;
	}

	/// <summary>
	/// Same setup as the stripe pairing, except the targeted tiles are turned into bombs.
	/// </summary>
	private void ProcessBombSuperBombCombo(Tile tileA, Tile tileB)
	{
		SuperBombTile superBombTile;
		Tile tile;
		if (tileA.tileMode == TileMode.SuperBomb)
		{
			superBombTile = (SuperBombTile)tileA;
			tile = tileB;
			tile.onRemoveQueuedDelegate = null;
		}
		else
		{
			superBombTile = (SuperBombTile)tileB;
			tile = tileA;
		}
		superBombTile.tileTypeToRemove = tile.tileColor;
		superBombTile.convertTilesToMode = TileMode.Bomb;
	}

	/// <summary>
	/// A letter partner makes the super bomb clear every letter on the board. Any other partner
	/// makes it target the partner's colour.
	/// </summary>
	private void ProcessNormalSuperBombCombo(Tile tileA, Tile tileB)
	{
		if (tileA.tileMode == TileMode.SuperBomb)
		{
			SuperBombTile superBombTileA = (SuperBombTile)tileA;
			if (tileB.IsLetter)
			{
				superBombTileA.removeAllLettersFromBoard = true;
			}
			else
			{
				superBombTileA.tileTypeToRemove = tileB.tileColor;
			}
		}
		else
		{
			SuperBombTile superBombTileB = (SuperBombTile)tileB;
			if (tileA.IsLetter)
			{
				superBombTileB.removeAllLettersFromBoard = true;
			}
			else
			{
				superBombTileB.tileTypeToRemove = tileA.tileColor;
			}
		}
	}

	/// <summary>
	/// Picks the combo handler from the two tiles' mode bits and reports whether the pair counts as
	/// a combo. Checks run in order. Both tiles with bit 8 select the double bomb handler. Both
	/// with bit 2 select the double stripe handler. A union equal to Striped|Bomb selects the
	/// stripe-bomb handler. Any tile with bit 0x10 leads to the super-bomb cases, which are checked
	/// in the order bit 1, bit 8, bit 2, and only then both tiles having 0x10.
	/// </summary>
	private bool IsSwappingCombosAndSetOnProcessCombo(Tile tileA, Tile tileB)
	{
		bool result = true;
		if (((int)tileA.tileMode & (int)tileB.tileMode & 8) > 0)
		{
			OnProcessCombo = ProcessDoubleBombCombo;
		}
		else if (((int)tileA.tileMode & 2) > 0 && ((int)tileB.tileMode & 2) > 0)
		{
			OnProcessCombo = ProcessDoubleStripCombo;
		}
		else if ((tileA.tileMode | tileB.tileMode) == (TileMode.Striped | TileMode.Bomb))
		{
			OnProcessCombo = ProcessStripBombCombo;
		}
		else if ((((int)tileA.tileMode | (int)tileB.tileMode) & 0x10) > 0)
		{
			// A super bomb paired with a bring-to-bottom tile or an indestructible letter is not
			// treated as a combo, so the swap falls back to normal match checking.
			if (tileA is BringToBottomTile || tileB is BringToBottomTile || tileA.IsLetterIndestructable || tileB.IsLetterIndestructable)
			{
				result = false;
			}
			else if ((((int)tileA.tileMode | (int)tileB.tileMode) & 1) > 0)
			{
				OnProcessCombo = ProcessNormalSuperBombCombo;
			}
			else if ((((int)tileA.tileMode | (int)tileB.tileMode) & 8) > 0)
			{
				OnProcessCombo = ProcessBombSuperBombCombo;
			}
			else if ((((int)tileA.tileMode | (int)tileB.tileMode) & 2) > 0)
			{
				OnProcessCombo = ProcessStripSuperBombCombo;
			}
			else if (((int)tileA.tileMode & (int)tileB.tileMode & 0x10) > 0)
			{
				OnProcessCombo = ProcessDoubleSuperBombCombo;
			}
		}
		else
		{
			result = false;
		}
		return result;
	}

	private void OnFinishedTutorial(Notification note)
	{
		ShowHint();
	}

	/// <summary>
	/// Clears any running hint first. No hint is shown while shuffling is disabled or a tutorial is
	/// running. A swap hint is preferred, then a three-letter word hint. When neither exists,
	/// NoMoreMatches is requested, which Idle maps to shuffling.
	/// </summary>
	public void ShowHint()
	{
		StopHint();
		if (!canShuffle || TutorialManager.Instance.IsInTutorial())
		{
			return;
		}
		TileMatcher.TileHintInfo hint = tileMatcher.GetHint();
		if (hint != null)
		{
			_showHints = true;
			_currentHint = _matchHint;
			_currentHint[0] = hint.holder.tile;
			if (LeanplumWrapper.Instance.ShowMoreObviousHintsInLevel1)
			{
				NotificationCenter.Post(NotificationType.ShowMoreObviousHint, hint);
			}
			StartCoroutine("ShowHintCoroutine");
		}
		else if (!FindHintForWordFormedWithCurrentLetters())
		{
			SetTransition(TilePuzzleTransition.NoMoreMatches);
		}
	}

	/// <summary>
	/// Waits 3 s, then pulses every non-null hinted tile every 5 s until StopHint clears
	/// _showHints. The coroutine is started by name so that StopHint can stop it by name.
	/// </summary>
	private IEnumerator ShowHintCoroutine()
	{
		yield return new WaitForSeconds(3f);
		while (_showHints)
		{
			for (int i = 0; i < _currentHint.Length; i++)
			{
				Tile tile = _currentHint[i];
				if (tile != null)
				{
					tile.ActivateHint(true);
				}
			}
			yield return new WaitForSeconds(5f);
		}
	}

	public void StopHint()
	{
		StopCoroutine("ShowHintCoroutine");
		_showHints = false;
	}

	public int GetNumOfLettersOnBoard()
	{
		int num = 0;
		for (int i = 0; i < puzzleGrid.rows; i++)
		{
			for (int j = 0; j < puzzleGrid.columns; j++)
			{
				TilePlaceHolder tilePlaceHolder = puzzleGrid.GetTilePlaceHolder(new GridVector(j, i));
				if (tilePlaceHolder != null)
				{
					Tile tile = tilePlaceHolder.tile;
					if (tile != null && tile.IsLetter)
					{
						num++;
					}
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Fills the two lists in parallel, scanning row by row. Letters on chained holders and
	/// indestructible letters are excluded, so index i of letters always belongs to tile i of
	/// letterTiles.
	/// </summary>
	public void GetCurrentSelectableLettersOnBoardForHint(List<Tile> letterTiles, List<char> letters)
	{
		letterTiles.Clear();
		letters.Clear();
		for (int i = 0; i < puzzleGrid.rows; i++)
		{
			for (int j = 0; j < puzzleGrid.columns; j++)
			{
				TilePlaceHolder tilePlaceHolder = puzzleGrid.GetTilePlaceHolder(new GridVector(j, i));
				if (tilePlaceHolder != null)
				{
					Tile tile = tilePlaceHolder.tile;
					if (tile != null && tile.IsLetter && !tilePlaceHolder.IsChained && !tile.IsLetterIndestructable)
					{
						letters.Add(tile.Letter);
						letterTiles.Add(tile);
					}
				}
			}
		}
	}

	public bool FindHintForWordFormedWithCurrentLetters()
	{
		GetCurrentSelectableLettersOnBoardForHint(_tempLetterTilesForHint, _tempLettersForHint);
		string text = WordMatcher.Instance.Get3LetterWordThatCanBeFormedWith(_tempLettersForHint.ToArray());
		if (text != null)
		{
			GiveHintForWord(text, _tempLetterTilesForHint);
		}
		return text != null;
	}

	/// <summary>
	/// Each character of the word takes the first remaining tile with that letter, and that tile is
	/// removed from the candidates, so repeated letters use different tiles. Pulses are staggered
	/// by 0.25 s per position: for example, "cat" pulses at 0, 0.25 and 0.5 s. A character with no
	/// tile leaves a null slot, which the pulse loop skips.
	/// </summary>
	private void GiveHintForWord(string word, List<Tile> letterTiles)
	{
		_currentHint = new Tile[word.Length];
		for (int i = 0; i < word.Length; i++)
		{
			char c = word[i];
			for (int j = 0; j < letterTiles.Count; j++)
			{
				Tile tile = letterTiles[j];
				if (tile.Letter == c)
				{
					_currentHint[i] = tile;
					tile.hintDelay = i * 0.25f;
					letterTiles.Remove(tile);
					break;
				}
			}
		}
		_showHints = true;
		StartCoroutine("ShowHintCoroutine");
	}

	public void ShuffleTiles()
	{
		StartCoroutine(ShuffleEffectCoroutine());
	}

	/// <summary>
	/// Shuffles only interactable, unchained, non-buffer cells that hold a tile other than
	/// bring-to-bottom. Waits use real time, so they run even when the time scale is changed. The
	/// local canShuffle declared here is separate from the field of the same name.
	/// </summary>
	private IEnumerator ShuffleEffectCoroutine()
	{
		GameInput.IsGameTimerPaused = true;
		int maxSize = puzzleGrid.rows * puzzleGrid.columns;
		ShuffleBag<TilePlaceHolder> placeHolderShuffleBag = new ShuffleBag<TilePlaceHolder>(maxSize, randomGenerator);
		List<Tile> tiles = new List<Tile>(maxSize);
		List<TilePlaceHolder> placeholders = new List<TilePlaceHolder>(maxSize);
		int[] colorTilesCounts = new int[6];
		for (int j = 0; j < puzzleGrid.rows; j++)
		{
			for (int i = 0; i < puzzleGrid.columns; i++)
			{
				GridVector gridCoord = new GridVector(i, j);
				TilePlaceHolder tilePlaceHolder = puzzleGrid.GetTilePlaceHolder(gridCoord);
				if (tilePlaceHolder != null && !tilePlaceHolder.IsChained && tilePlaceHolder.tile != null && !(tilePlaceHolder.tile is BringToBottomTile) && tilePlaceHolder.HolderType == PlaceHolderType.InteractableTile && !tilePlaceHolder.isBuffer)
				{
					if (!tilePlaceHolder.tile.IsLetter)
					{
						// Letters are not counted. A shuffle can only help if some colour has at
						// least three tiles, so with fewer than three of every colour the game is
						// lost.
						colorTilesCounts[(int)tilePlaceHolder.tile.tileColor]++;
					}
					placeHolderShuffleBag.Add(tilePlaceHolder, 1);
					tiles.Add(tilePlaceHolder.tile);
					placeholders.Add(tilePlaceHolder);
				}
			}
		}
		bool canShuffle = false;
		for (int k = 0; k < colorTilesCounts.Length; k++)
		{
			if (colorTilesCounts[k] >= 3)
			{
				canShuffle = true;
				break;
			}
		}
		if (!canShuffle)
		{
			GameInput.IsGameTimerPaused = false;
			NotificationCenter.Post(NotificationType.EncouragePlayer, "feedback.noMorePossibleMoves");
			yield return new WaitForSeconds(1.5f);
			SetTransition(TilePuzzleTransition.LoseGame);
		}
		else
		{
			float timeToContinue = Time.realtimeSinceStartup + 1.5f;
			while (Time.realtimeSinceStartup < timeToContinue)
			{
				yield return null;
			}
			Vector3[] originalPositions = new Vector3[tiles.Count];
			for (int k = 0; k < placeholders.Count; k++)
			{
				TilePlaceHolder tph = placeholders[k];
				originalPositions[k] = tph.transform.position;
				tph.AnimateTowardsCenterOfScreen();
			}
			timeToContinue = Time.realtimeSinceStartup + 2f;
			while (Time.realtimeSinceStartup < timeToContinue)
			{
				yield return null;
			}
			int tilesCount = tiles.Count;
			int shuffleTries = 0;
			// Reassigns each collected tile to a holder drawn from the bag. The tile list is then
			// rebuilt from the holders' new contents, so the next try reshuffles the current
			// layout. It stops when the matcher finds a hint, and the game is lost once more than
			// 100 tries have failed.
			do
			{
				for (int k = 0; k < tilesCount; k++)
				{
					Tile t = tiles[k];
					TilePlaceHolder tph = placeHolderShuffleBag.Next();
					tph.ReplaceTileWith(t);
				}
				tiles.Clear();
				for (int k = 0; k < tilesCount; k++)
				{
					tiles.Add(placeholders[k].tile);
				}
				yield return null;
				shuffleTries++;
				if (shuffleTries > 100)
				{
					GameInput.IsGameTimerPaused = false;
					NotificationCenter.Post(NotificationType.EncouragePlayer, "feedback.noMorePossibleMoves");
					yield return new WaitForSeconds(1.5f);
					SetTransition(TilePuzzleTransition.LoseGame);
					yield break;
				}
			}
			while (!tileMatcher.HasHints());
			// Holders return to the world positions recorded before they were animated toward the
			// centre.
			for (int k = 0; k < tilesCount; k++)
			{
				TilePlaceHolder tph = placeholders[k];
				if (tph != null)
				{
					tph.AnimateBackTo(originalPositions[k]);
				}
				else
				{
					tph.tile.Despawn();
				}
			}
			timeToContinue = Time.realtimeSinceStartup + 0.5f;
			while (Time.realtimeSinceStartup < timeToContinue)
			{
				yield return null;
			}
			GameInput.IsGameTimerPaused = false;
			// ShuffledTiles leads to dropping tiles, so the reshuffled board is processed again.
			SetTransition(TilePuzzleTransition.ShuffledTiles);
		}
	}

	/// <summary>
	/// Counts tiles with any mode bit other than 1 and 32 set, since the mask -34 clears exactly
	/// those two bits.
	/// </summary>
	public int GetSpecialTileCount()
	{
		int num = 0;
		for (int i = 0; i < tilePlaceHolders.Length; i++)
		{
			TilePlaceHolder tilePlaceHolder = tilePlaceHolders[i];
			if (tilePlaceHolder != null && tilePlaceHolder.tile != null && ((int)tilePlaceHolder.tile.tileMode & -34) > 0)
			{
				num++;
			}
		}
		return num;
	}

	/// <summary>
	/// Queues only the first special tile found, using the same mode mask as GetSpecialTileCount,
	/// then runs removal.
	/// </summary>
	public void ActivateSpecialTiles()
	{
		for (int i = 0; i < tilePlaceHolders.Length; i++)
		{
			TilePlaceHolder tilePlaceHolder = tilePlaceHolders[i];
			if (tilePlaceHolder != null && tilePlaceHolder.tile != null && ((int)tilePlaceHolder.tile.tileMode & -34) > 0)
			{
				QueueTileForDeletion(tilePlaceHolder.tile);
				break;
			}
		}
		RemoveTiles();
	}

	/// <summary>
	/// Samples without replacement from a copy of all holders. Candidates that are null, buffer,
	/// empty or not in Normal mode are discarded as they are drawn. The result can be shorter than
	/// quantity when too few normal tiles exist.
	/// </summary>
	public TilePlaceHolder[] GetRandomNormalTileplaceHolders(int quantity)
	{
		List<TilePlaceHolder> list = new List<TilePlaceHolder>();
		List<TilePlaceHolder> list2 = new List<TilePlaceHolder>();
		list2.AddRange(tilePlaceHolders);
		quantity = Mathf.Clamp(quantity, 0, list2.Count);
		while (quantity > 0 && list2.Count > 0)
		{
			int index = RandomGenerator.Next(0, list2.Count);
			TilePlaceHolder tilePlaceHolder = list2[index];
			if (tilePlaceHolder != null && !tilePlaceHolder.isBuffer && tilePlaceHolder.tile != null && tilePlaceHolder.tile.tileMode == TileMode.Normal)
			{
				list.Add(list2[index]);
				quantity--;
			}
			list2.RemoveAt(index);
		}
		return list.ToArray();
	}

	private void OnDebugView()
	{
		GUILayout.Label("seed " + seed);
		if (GUILayout.Button("Output board"))
		{
			DebugOutputBoardModel();
		}
		if (GUILayout.Button("Shuffle"))
		{
			// Performs the transition directly on the FSM, without going through the wait-count
			// queue.
			_fsmSystem.PerformTransition(TilePuzzleTransition.NoMoreMatches);
		}
		if (GUILayout.Button(((!showCheats) ? "Show Cheats" : "Hide Cheats").ToString()))
		{
			showCheats = !showCheats;
		}
		if (showCheats)
		{
			GUILayout.BeginVertical();
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("Add 10 moves", GUILayout.Width(200f), GUILayout.Height(50f)))
			{
				MovesConstraint.Instance.IncreaseMovesBy(10);
			}
			if (GUILayout.Button("Deplete moves", GUILayout.Width(200f), GUILayout.Height(50f)))
			{
				MovesConstraint.Instance.ReduceMoves();
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			if (GUILayout.Button(string.Format("Consume Life ({0}) ", LiveManager.Instance.Lives), GUILayout.Width(200f), GUILayout.Height(50f)))
			{
				LiveManager.Instance.ConsumeLife();
			}
			if (GUILayout.Button(string.Format("Add Life ({0}) ", LiveManager.Instance.Lives), GUILayout.Width(200f), GUILayout.Height(50f)))
			{
				LiveManager.Instance.RechargeLife();
			}
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
		}
		if (GUILayout.Button("Set 1-Star Treshold to 1"))
		{
			CurrentLevel.bronzeThreshold = 1;
		}
	}

	public void ShowEndOfGameAnimations(TilePuzzleTransition transition)
	{
		StartCoroutine(EndOfGameCoroutine(transition));
	}

	/// <summary>
	/// Shakes the camera at strength 5, then 15 after 0.5 s. It stops the god-ray emission, shakes
	/// off the tiles and waits 2 s before requesting the given transition.
	/// </summary>
	private IEnumerator EndOfGameCoroutine(TilePuzzleTransition transition)
	{
		NotificationCenter.Post(NotificationType.CameraShake, 5f);
		yield return new WaitForSeconds(0.5f);
		NotificationCenter.Post(NotificationType.CameraShake, 15f);
		ParticleSystem.EmissionModule emission = FXUtils.Instance.godRays.emission;
		emission.enabled = false;
		SoundManager.Play(SoundEvent.EndOfLevelExplosion);
		NotificationCenter.Post(NotificationType.ShakeOffTiles, tilesEndOfGameExplosionLayer);
		yield return new WaitForSeconds(2f);
		SetTransition(transition);
	}

	public void ShakeOffMatch3Tiles()
	{
		StartCoroutine(ShakeOffMatch3TilesCoroutine());
	}

	private IEnumerator ShakeOffMatch3TilesCoroutine()
	{
		NotificationCenter.Post(NotificationType.CameraShake, 5f);
		yield return new WaitForSeconds(0.5f);
		NotificationCenter.Post(NotificationType.CameraShake, 15f);
		SoundManager.Play(SoundEvent.EndOfLevelExplosion);
		NotificationCenter.Post(NotificationType.ShakeOffMatch3Tiles, tilesEndOfGameExplosionLayer);
	}

	/// <summary>
	/// Endless mode always yields multiplier 1. Otherwise the draw uses the power-up probabilities
	/// when increased occurrence is on, and the normal ones when it is off.
	/// </summary>
	public int GetNextLetterMultiplier()
	{
		if (EndlessModeManager.Instance.IsPlayingEndlessMode)
		{
			return 1;
		}
		if (useIncreasedMultiplierOccurrence)
		{
			return GetNextLetterMultiplier(GameplaySettings.Instance.multiplier1LetterProbabilityForIncreaseMultiplierPowerUp, GameplaySettings.Instance.multiplier2LetterProbabilityForIncreaseMultiplierPowerUp, GameplaySettings.Instance.multiplier3LetterProbabilityForIncreaseMultiplierPowerUp, GameplaySettings.Instance.multiplier4LetterProbabilityForIncreaseMultiplierPowerUp);
		}
		return GetNextLetterMultiplier(GameplaySettings.Instance.multiplier1LetterProbability, GameplaySettings.Instance.multiplier2LetterProbability, GameplaySettings.Instance.multiplier3LetterProbability, GameplaySettings.Instance.multiplier4LetterProbability);
	}

	/// <summary>
	/// Weighted pick over multipliers 1 to 4. For example, with weights 70, 20, 8 and 2 (total
	/// 100), a draw of 85 fails the first bound of 70, passes the second of 90, and returns 2.
	/// UnityEngine.Random is used here, so the seeded generator's sequence is untouched. The total
	/// is computed from the first call's arguments and kept.
	/// </summary>
	private int GetNextLetterMultiplier(float normalLetterProbability, float bronzeLetterProbability, float silverLetterProbability, float goldLetterProbability)
	{
		if (_lettersDistributionTotal == 0f)
		{
			_lettersDistributionTotal = normalLetterProbability + bronzeLetterProbability + silverLetterProbability + goldLetterProbability;
		}
		float num = UnityEngine.Random.Range(0f, _lettersDistributionTotal);
		float num2 = normalLetterProbability;
		if (num < num2)
		{
			return 1;
		}
		if (num < (num2 += bronzeLetterProbability))
		{
			return 2;
		}
		if (num < (num2 += silverLetterProbability))
		{
			return 3;
		}
		return 4;
	}

	/// <summary>
	/// Waits one frame, then performs RemovedTiles directly on the FSM, bypassing the wait queue.
	/// </summary>
	private IEnumerator RemoveMatch3TilesForBonusRound()
	{
		yield return null;
		_fsmSystem.PerformTransition(TilePuzzleTransition.RemovedTiles);
	}

	/// <summary>
	/// Always false in endless mode. Otherwise the score must reach the bronze threshold and every
	/// objective must be met. Once true, the result is latched and the checks are skipped from then
	/// on.
	/// </summary>
	public bool AreAllObjectivesMet()
	{
		if (EndlessModeManager.Instance.IsPlayingEndlessMode)
		{
			return false;
		}
		if (_cachedAreAllObjectivesMet)
		{
			return true;
		}
		if (StatsManager.GetScore() < CurrentLevel.bronzeThreshold)
		{
			return false;
		}
		LevelObjective[] objectives = Objectives;
		foreach (LevelObjective levelObjective in objectives)
		{
			if (!levelObjective.IsMet)
			{
				return false;
			}
		}
		_cachedAreAllObjectivesMet = true;
		return true;
	}

	public LevelObjective[] Objectives
	{
		get
		{
			return CurrentLevel.objectives;
		}
	}

	/// <summary>
	/// Reports NullStateID until HandleGameStart has built the FSM.
	/// </summary>
	public TilePuzzleStateID CurrentStateID
	{
		get
		{
			if (_fsmSystem == null)
			{
				return TilePuzzleStateID.NullStateID;
			}
			return _fsmSystem.CurrentStateID;
		}
	}

	private void Log(string message)
	{
	}

	/// <summary>
	/// Outside endless mode, a backup is written when the app is paused and deleted when it
	/// resumes.
	/// </summary>
	private void OnApplicationPause(bool isPaused)
	{
		if (!EndlessModeManager.Instance.IsPlayingEndlessMode)
		{
			if (isPaused)
			{
				BackupGameState();
			}
			else
			{
				DestroyGameStateBackup();
			}
		}
	}

	/// <summary>
	/// Deletes the backup file and drops the static reader, so CheckIfNeedsToRestoreGame will do
	/// nothing afterwards.
	/// </summary>
	public static void DestroyGameStateBackup()
	{
		File.Delete(GetLastGameBeingPlayedFilePath());
		_binaryReaderToRestoreGameState = null;
	}

	private static string GetLastGameBeingPlayedFilePath()
	{
		return string.Format("{0}/{1}", Application.persistentDataPath, "pausedGame.bin");
	}

	/// <summary>
	/// Marks the game over and writes a backup, subject to BackupGameState's own conditions.
	/// </summary>
	private void OnObjectivesMet(Notification note)
	{
		_isGameOver = true;
		BackupGameState();
	}

	/// <summary>
	/// Skipped in multiplayer. In endless mode any old file is replaced. Otherwise an existing file
	/// is kept, so the first backup stands. Levels with a tutorial are skipped, apart from the
	/// ask-for-help tutorial. The field order written here must match the reads in
	/// GetLevelIndexToContinue and CheckIfNeedsToRestoreGame exactly.
	/// </summary>
	public void BackupGameState()
	{
		if (DISABLE_BACKUPGAMESTATE || MultiplayerManager.Instance.IsPlayingAMultiplayerGame)
		{
			return;
		}
		string lastGameBeingPlayedFilePath = GetLastGameBeingPlayedFilePath();
		if (EndlessModeManager.Instance.IsPlayingEndlessMode)
		{
			File.Delete(lastGameBeingPlayedFilePath);
		}
		if (File.Exists(lastGameBeingPlayedFilePath))
		{
			return;
		}
		LevelTutorial tutorialForCurrentLevel = TutorialManager.Instance.GetTutorialForCurrentLevel();
		if (tutorialForCurrentLevel != null && tutorialForCurrentLevel != TutorialManager.Instance.askForHelpFromFriendsTutorial)
		{
			return;
		}
		using (MemoryStream memoryStream = new MemoryStream())
		{
			using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
			{
				// The header string and the level data version let GetLevelIndexToContinue discard
				// a backup made with different level data.
				binaryWriter.Write("526");
				binaryWriter.Write(LiveUpdate.GetLocalDataVersion("Levels", "526", 1));
				binaryWriter.Write(LevelLauncher.Instance.CurrentLevelIndex);
				EndlessModeManager.Instance.SerializePart1(binaryWriter);
				binaryWriter.Write((byte)puzzleGrid.columns);
				binaryWriter.Write((byte)puzzleGrid.rows);
				// Cells are written column by column, and only for non-null holders. Each record
				// holds the holder type, colour and mode bytes, and a letter flag followed by the
				// letter, multiplier and selection when the flag is set. Blockers add their tier
				// count, and every record ends with the chained flag.
				for (int i = 0; i < puzzleGrid.columns; i++)
				{
					for (int j = 0; j < puzzleGrid.rows; j++)
					{
						TilePlaceHolder tilePlaceHolder = puzzleGrid.GetTilePlaceHolder(i, j);
						if (tilePlaceHolder != null)
						{
							binaryWriter.Write((byte)tilePlaceHolder._holderType);
							binaryWriter.Write((byte)tilePlaceHolder.bitTileType.tileColor);
							binaryWriter.Write((byte)tilePlaceHolder.bitTileType.tileMode);
							Tile tile = tilePlaceHolder.tile;
							bool isLetter = tile != null && tile.IsLetter;
							binaryWriter.Write(isLetter);
							if (isLetter)
							{
								binaryWriter.Write(tile.Letter);
								binaryWriter.Write((byte)tile.Multiplier);
								binaryWriter.Write(tile.IsLetterSelected);
								if (tile.IsLetterSelected)
								{
									binaryWriter.Write((byte)tile.letterIndex);
								}
							}
							if (tilePlaceHolder._holderType == PlaceHolderType.Blocker)
							{
								BlockerPlaceHolder blockerPlaceHolder = (BlockerPlaceHolder)tilePlaceHolder;
								binaryWriter.Write((byte)blockerPlaceHolder.TiersLeft);
							}
							binaryWriter.Write(tilePlaceHolder.IsChained);
						}
					}
				}
				WordInProgressManager.Instance.Serialize(binaryWriter);
				binaryWriter.Write(StatsManager.GetScore());
				LevelObjective[] objectives = Objectives;
				for (int k = 0; k < objectives.Length; k++)
				{
					binaryWriter.Write(objectives[k].Actual);
				}
				EndlessModeManager.Instance.SerializePart2(binaryWriter);
				binaryWriter.Write(MovesConstraint.Instance.MovesLeft);
				// The generator's full internal state is stored, so a restored game continues the
				// same random sequence.
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				binaryFormatter.Serialize(memoryStream, randomGenerator);
				LanguinisLetterDistributor.Instance.Serialize(binaryWriter);
				StatsManager.Serialize(binaryWriter);
			}
			memoryStream.Flush();
			byte[] buffer = memoryStream.GetBuffer();
			// The buffer is compressed before the free-space check, so the check uses the
			// compressed size. Nothing is written when there is not enough space.
			buffer = LZCompression.compress(buffer, 3);
			if (FreeDiskSpaceFetcher.HasEnoughDiskSpaceFor((long)buffer.Length))
			{
				FileStream fileStream = File.Open(lastGameBeingPlayedFilePath, FileMode.Create);
				fileStream.Write(buffer, 0, buffer.Length);
				fileStream.Flush();
				fileStream.Close();
			}
		}
	}

	public static bool IsResumingALevel()
	{
		return GetLevelIndexToContinue() != -1;
	}

	/// <summary>
	/// Returns -1 once a level has been resumed. A cached index is returned without touching the
	/// file. Otherwise it reads the backup and checks the header string and the data version,
	/// deleting the backup on any mismatch. It then reads the level index and the endless part,
	/// leaving the static reader positioned at the grid data.
	/// </summary>
	public static int GetLevelIndexToContinue()
	{
		if (alreadyResumedLevel)
		{
			_isAResumedLevel = false;
			return -1;
		}
		if (_levelIndexToContinue != -1)
		{
			return _levelIndexToContinue;
		}
		_isAResumedLevel = false;
		string lastGameBeingPlayedFilePath = GetLastGameBeingPlayedFilePath();
		if (!File.Exists(lastGameBeingPlayedFilePath))
		{
			return -1;
		}
		FileStream fileStream = File.OpenRead(lastGameBeingPlayedFilePath);
		long length = fileStream.Length;
		// An empty file yields -1 and is left on disk.
		if (length == 0L)
		{
			fileStream.Close();
			return -1;
		}
		byte[] array = new byte[length];
		fileStream.Read(array, 0, (int)length);
		fileStream.Close();
		array = LZCompression.decompress(array);
		MemoryStream memoryStream = new MemoryStream(array);
		_binaryReaderToRestoreGameState = new BinaryReader(memoryStream);
		string text = _binaryReaderToRestoreGameState.ReadString();
		if (text != "526")
		{
			DestroyGameStateBackup();
			return -1;
		}
		int num = _binaryReaderToRestoreGameState.ReadInt32();
		if (num != LiveUpdate.GetLocalDataVersion("Levels", "526", 1))
		{
			DestroyGameStateBackup();
			return -1;
		}
		_levelIndexToContinue = _binaryReaderToRestoreGameState.ReadInt32();
		EndlessModeManager.Instance.DeserializePart1(_binaryReaderToRestoreGameState);
		_isAResumedLevel = true;
		return _levelIndexToContinue;
	}

	/// <summary>
	/// Subtraction cannot overflow here, because letter indices come from single bytes (0 to 255).
	/// </summary>
	private static int CompareLettersByLetterIndex(RestoringLetterInfo letter1, RestoringLetterInfo letter2)
	{
		return letter1.letterIndex - letter2.letterIndex;
	}

	/// <summary>
	/// Does nothing unless GetLevelIndexToContinue left a reader. The file is deleted before the
	/// rest is read, so a backup is used at most once. Fields are read in exactly the order
	/// BackupGameState wrote them, using the saved grid size for the loops.
	/// </summary>
	public void CheckIfNeedsToRestoreGame()
	{
		if (_binaryReaderToRestoreGameState == null)
		{
			return;
		}
		BinaryReader binaryReaderToRestoreGameState = _binaryReaderToRestoreGameState;
		DestroyGameStateBackup();
		using (binaryReaderToRestoreGameState)
		{
			int num = binaryReaderToRestoreGameState.ReadByte();
			int num2 = binaryReaderToRestoreGameState.ReadByte();
			List<RestoringLetterInfo> list = new List<RestoringLetterInfo>();
			for (int i = 0; i < num; i++)
			{
				for (int j = 0; j < num2; j++)
				{
					TilePlaceHolder tilePlaceHolder = puzzleGrid.GetTilePlaceHolder(i, j);
					if (tilePlaceHolder != null)
					{
						tilePlaceHolder._holderType = (PlaceHolderType)binaryReaderToRestoreGameState.ReadByte();
						TileType tileType = new TileType();
						tileType.tileColor = (TileColor)binaryReaderToRestoreGameState.ReadByte();
						tileType.tileMode = (TileMode)binaryReaderToRestoreGameState.ReadByte();
						bool flag = binaryReaderToRestoreGameState.ReadBoolean();
						if (tilePlaceHolder._holderType == PlaceHolderType.InteractableTile)
						{
							tilePlaceHolder.UnSetColor();
							// A tile is created when the saved colour is set, or when the mode is
							// SuperBomb or BringToBottom, both of which can be saved with an Unset
							// colour.
							if (tileType.tileColor != TileColor.Unset || tileType.tileMode == TileMode.SuperBomb || tileType.tileMode == TileMode.BringToBottom)
							{
								tilePlaceHolder.CreateTile(tileType);
							}
							if (flag)
							{
								char character = binaryReaderToRestoreGameState.ReadChar();
								Tile tile = tilePlaceHolder.tile;
								tile.ConvertToLetter(character, false);
								int multiplier = binaryReaderToRestoreGameState.ReadByte();
								tile.SetMultiplier(multiplier);
								bool flag2 = binaryReaderToRestoreGameState.ReadBoolean();
								// Selected letters are collected rather than selected immediately,
								// so they can be replayed in their saved order one frame later.
								if (flag2)
								{
									RestoringLetterInfo restoringLetterInfo = new RestoringLetterInfo();
									restoringLetterInfo.letterIndex = binaryReaderToRestoreGameState.ReadByte();
									restoringLetterInfo.tile = tile;
									list.Add(restoringLetterInfo);
								}
							}
							if (tilePlaceHolder is BlockerPlaceHolder)
							{
								((BlockerPlaceHolder)tilePlaceHolder).SetAsRemoved();
							}
						}
						else if (tilePlaceHolder._holderType == PlaceHolderType.Blocker)
						{
							// The holder is replaced by a blocker holder before its tier count is
							// applied.
							BlockerPlaceHolder blockerPlaceHolder = (BlockerPlaceHolder)puzzleGrid.ChangeToBlockerPlaceHolder(tilePlaceHolder);
							blockerPlaceHolder.TiersLeft = binaryReaderToRestoreGameState.ReadByte();
						}
						tilePlaceHolder.IsChained = binaryReaderToRestoreGameState.ReadBoolean();
					}
				}
			}
			WordInProgressManager.Instance.Deserialize(binaryReaderToRestoreGameState, list);
			StartCoroutine(DelayedRestoringOfCharactersCoroutine(list));
			int num3 = binaryReaderToRestoreGameState.ReadInt32();
			StatsManager.JumpToScoreForResumingLevel(num3);
			NotificationCenter.Post(NotificationType.UpdatedScore, num3);
			LevelObjective[] objectives = Objectives;
			for (int j = 0; j < objectives.Length; j++)
			{
				objectives[j].SetActualForRestoringLevel(binaryReaderToRestoreGameState.ReadByte());
			}
			EndlessModeManager.Instance.DeserializePart2(binaryReaderToRestoreGameState);
			int movesLeft = binaryReaderToRestoreGameState.ReadInt32();
			MovesConstraint.Instance.SetMovesLeftForRestoringLevel(movesLeft);
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			binaryFormatter.Binder = new RandomOnlyBinder();
			// Only System.Random may be deserialized through RandomOnlyBinder. The restored
			// generator is then handed to the letter shuffle bag so that both draw from the same
			// restored sequence.
			randomGenerator = (System.Random)binaryFormatter.Deserialize(binaryReaderToRestoreGameState.BaseStream);
			LanguinisLetterDistributor.Instance.Deserialize(binaryReaderToRestoreGameState);
			StatsManager.Deserialize(binaryReaderToRestoreGameState);
			LanguinisLetterDistributor.Instance.SetRandomGeneratorInShuffleBag(randomGenerator);
			LevelTutorial tutorialForCurrentLevel = TutorialManager.Instance.GetTutorialForCurrentLevel();
			if (tutorialForCurrentLevel != null && tutorialForCurrentLevel != TutorialManager.Instance.askForHelpFromFriendsTutorial)
			{
				TutorialManager.Instance.FinishTutorial();
			}
		}
	}

	/// <summary>
	/// Waits one frame, sorts the saved letters by their word position, then reselects each tile.
	/// Entries without a tile are posted as joker letters. After 2 s the rebuilt word is posted.
	/// </summary>
	private static IEnumerator DelayedRestoringOfCharactersCoroutine(List<RestoringLetterInfo> selectedLetters)
	{
		yield return null;
		selectedLetters.Sort(CompareLettersByLetterIndex);
		StringBuilder sb = new StringBuilder();
		int numOfJokers = 0;
		for (int i = 0; i < selectedLetters.Count; i++)
		{
			RestoringLetterInfo restoredLetter = selectedLetters[i];
			if (restoredLetter.tile != null)
			{
				sb.Append(restoredLetter.tile.Letter);
				restoredLetter.tile.SelectedLetter();
				NotificationCenter.Post(NotificationType.LetterSelected, restoredLetter.tile);
			}
			else
			{
				numOfJokers++;
				sb.Append(restoredLetter.character);
				NotificationCenter.Post(NotificationType.AddJokerLetter, restoredLetter.character);
			}
		}
		NotificationCenter.Post(NotificationType.JokersRestored, numOfJokers);
		yield return new WaitForSeconds(2f);
		NotificationCenter.Post(NotificationType.WordBeingBuiltUpdate, sb.ToString());
	}

	public void RemoveAllBlockers(Action onComplete)
	{
		StartCoroutine(RemovedAllBlockersCoroutine(onComplete));
	}

	/// <summary>
	/// With no blockers on the board, the power-up is cancelled, onComplete is not called and no
	/// transition is requested. Otherwise each blocker loses tiers 0.025 s after the previous one,
	/// with swiping off throughout. The callback then runs and RemovedTiles is requested.
	/// </summary>
	private IEnumerator RemovedAllBlockersCoroutine(Action onComplete)
	{
		List<PlaceHolder> blockerHolders = puzzleGrid.GetPlaceHoldersOfType(PlaceHolderType.Blocker);
		int numOfBlockers = blockerHolders.Count;
		if (numOfBlockers == 0)
		{
			NotificationCenter.Post(NotificationType.CancelledPowerUp);
			yield break;
		}
		GameInput.IsSwipingEnabled = false;
		for (int i = 0; i < numOfBlockers; i++)
		{
			BlockerPlaceHolder blockHolder = (BlockerPlaceHolder)blockerHolders[i];
			blockHolder.ReduceTiersLeft(0f);
			FXUtils.Instance.CreateLightningFromGod(blockHolder.transform.position);
			yield return new WaitForSeconds(0.025f);
		}
		GameInput.IsSwipingEnabled = true;
		if (onComplete != null)
		{
			onComplete();
		}
		Instance.SetTransition(TilePuzzleTransition.RemovedTiles);
	}
}
