using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Bot class simulates a Human player in a Decipher Word game.
/// 
/// There are three internal lists of actions in this bot, each with a different weight:
///		* playBotActions: Actions this bot will invoke while the other player is playing
///		* playAndBotTurnToSendWordBotActions: Actions this bot will invoke while the other player is taking a break, 
///										  and this bot also has to send an Anagram to the other player.
///		* decipherWordBotActions:	Actions thai bot will invoke while the other player is deciphering the word	
/// </summary>
public class DecipherBot
{	
	// Variables
	private List<BotAction> _botActions; // don't confuse with playerBotActions, this is THE list of bot actions used at the time by the Bot. It will be equal to either: playBotActions, playAndBotTurnToSendWordBotActions or decipherWordBotActions
	/// <summary>
	/// Sum of the weights in _botActions. SetBotActions recomputes it whenever the list is swapped,
	/// and GetRandomAction needs it to match the current list.
	/// </summary>
	private int _totalWeight;
	
	private BotAction _nextAction;
	/// <summary>
	/// An absolute Time.time value. If Update returns early for longer than the delay, the action
	/// fires on the first frame it runs again.
	/// </summary>
	private float _nextActionTime; // If next action time will be this amount of real seconds after the game started
	
	/// <summary>
	/// Accumulated only on frames where Update gets past the tutorial check, so silent times are
	/// measured against unblocked play time.
	/// </summary>
	private float _gameTime;
	/// <summary>
	/// Static, so the nested action classes can add to it directly and every bot instance shares
	/// one total. Start resets it to 0.
	/// </summary>
	private static int _score = 0; // Score so far
	
	List<BotAction> _playBotActions = new List<BotAction>();
	List<BotAction> _playAndBotTurnToSendWordBotActions = new List<BotAction>();
	List<BotAction> _decipherWordBotActions = new List<BotAction>();

	TextAsset _topWords;
	bool _isPlaying = true;
	
	//--------------------------------------------
    // Constructor
	//--------------------------------------------
	public DecipherBot()
	{
		// The listener stays registered until Stop removes it.
		NotificationCenter.AddListener(OnMultiplayerGameChangedState, NotificationType.MultiplayerGameChangedState);
		
		// Load top words
		_topWords = Resources.Load<TextAsset>("top" + Localization.language);
		
		if (_topWords == null)
		{
			Debug.LogError("No top words found for language " + Localization.language);
		}
		
	}
	
    //--------------------------------------------
    // Is Plaiyng Property
	//--------------------------------------------
	public bool IsPlaying
	{
		get
		{
			return _isPlaying;
		}
	}

    //--------------------------------------------
    // Destructor
	//--------------------------------------------
	~DecipherBot()
	{
		Stop();
	}
	
    //--------------------------------------------
    // Stop Bot
	// Invoke this method to stop this Bot
	//--------------------------------------------
	public void Stop()
	{
		_isPlaying = false;
		
		NotificationCenter.RemoveListener(OnMultiplayerGameChangedState, NotificationType.MultiplayerGameChangedState);
		
		if (_topWords != null)
		{
			Resources.UnloadAsset(_topWords);
			_topWords = null;
		}
		
	}
	
    //--------------------------------------------
    // OnMultiplayerGameChangedState Callback
	// Invoked when the Multiplayer game changes its state. Bot will be changing between playBotActions, playAndBotTurnToSendWordBotActions and decipherWordBotActions
	//--------------------------------------------
	void OnMultiplayerGameChangedState(Notification note)
	{
		// The notification data arrives as a boxed int, so it is unboxed to int before the cast to
		// the enum.
		MultiplayerManager.MultiplayerGameState state = (MultiplayerManager.MultiplayerGameState) (int) note.data;
			
		switch (state)
		{
		// The send-word and deciphering states keep whatever list is currently active.
		case MultiplayerManager.MultiplayerGameState.PlayingAndMyTurnToSendWord:
			break;
				
		// Entering Playing switches the bot to the deciphering list.
		case MultiplayerManager.MultiplayerGameState.Playing:
			SetBotActions(_decipherWordBotActions);
			break;
				
		case MultiplayerManager.MultiplayerGameState.Deciphering:
			break;
		
		case MultiplayerManager.MultiplayerGameState.NotPlaying:
			Stop();
			break;
		}
	}
	
    //--------------------------------------------
    // Start Bot
	// Invoke this to start simulating the bot
	//--------------------------------------------
	public void Start(MonoBehaviour mb)
	{
		// The running score restarts with each new bot game.
		_score = 0;

		// Play Bot Actions
		_playBotActions.Add(new Match3Action(50));
		// Play list weights are 50+15+10+2+1 = 78 before objectives are added. A match-3 is then
		// picked about 50/78 (roughly 64%) of the time.
		_playBotActions.Add(new WordSubmittedAction(15));
		_playBotActions.Add(new Match4Action(10));
		_playBotActions.Add(new SpecialTileActivationAction(2));
		_playBotActions.Add(new Match5Action(1));

		// Decipher words Bot actions
		_decipherWordBotActions.Add(new DecipheredWordCorrectlyAction(100, this));
		_decipherWordBotActions.Add(new DecipheredWordIncorrectlyAction(50));

		mb.StartCoroutine(WaitForPuzzleControllerCoroutine());
	}

	/// <summary>
	/// Waits for puzzle controller coroutine.
	/// </summary>
	/// <returns>The for puzzle controller coroutine.</returns>
    IEnumerator WaitForPuzzleControllerCoroutine()
	{
		// Polls once per frame until the puzzle controller exists, because the level's objectives
		// come from it.
		while (TilePuzzleController.Instance == null)
		{
			yield return null;
		}

		LevelTemplate level = TilePuzzleController.Instance.CurrentLevel;
		for (int i = 0; i < level.objectives.Length; i++)
		{
			LevelObjective objective = level.objectives[i];
			// Objectives are added to the play list before it is copied below, so both lists
			// contain them.
			_playBotActions.Add(new ObjectiveAction(objective));
		}
		
		// Prepare Play and Bot turn to Send Word (add all the playBotActions to this list of actions)
		_playAndBotTurnToSendWordBotActions.AddRange(_playBotActions);
		// Only the send-word list holds this action. After a word is sent, the bot switches to the
		// plain play list and cannot send another until it deciphers one correctly.
		_playAndBotTurnToSendWordBotActions.Add(new SubmitWordToOpponent(40, this));
		
		SetBotActions(_playAndBotTurnToSendWordBotActions);
	}
	
	/// <summary>
	/// Sets the bot actions.
	/// </summary>
	/// <param name="botActions">Bot actions.</param>
	private void SetBotActions(List<BotAction> botActions)
	{
		_botActions = botActions;
		// Must run before PrepareForNextAction, which draws against _totalWeight.
		_totalWeight = GetTotalActionsWeight();
		
		PrepareForNextAction();
	}
	
	
    //--------------------------------------------
    // PrepareForNextAction Method
	//--------------------------------------------
	private void PrepareForNextAction()
	{
		// The weight of the action is the random one
		int numOfTries = 0;
		do
		{
			// The action picked on the last pass is the one that gets scheduled.
			_nextAction = GetRandomAction();
			numOfTries++;
		}
		while (_gameTime < _nextAction.SilentTime || numOfTries < 100); // try at least 100 times, and until an action outside its silent time is found
		
		// Prepare when we will invoke the next action
		float delay = _nextAction.GetRandomDelay(); // a random amount of seconds from now
		Debug.Log("Next bot action in " + delay + " " + _nextAction);
		// Next action time is now plus the action's random delay.
		_nextActionTime = Time.time + delay;
	}
	
    //--------------------------------------------
    // Update Method
	//--------------------------------------------
	public void Update()
	{	if (!DecipherTutorial.Instance.HasAlreadySeenNormalGameplayPart || // if we have not seen the first part of the tutorial
		    (DecipherTutorial.Instance.HasAlreadySeenNormalGameplayPart && !DecipherTutorial.Instance.HasAlreadySeenDecipherWordPart // or we have not seen the second deciphering part of the tutorial
		      && MultiplayerManager.Instance.CurrentState == MultiplayerManager.MultiplayerGameState.Deciphering)) // and we are in the deciphering state
		{
			// The bot stays idle while a tutorial part is pending: during the whole first part,
			// and while deciphering until the second part has been seen.
			return;
		}
		
		_gameTime += Time.deltaTime;
		// _nextAction stays null until the coroutine started in Start has set a list.
		if (_nextAction != null && Time.time > _nextActionTime)
		{
			// Some actions switch lists inside DoAction, so the next pick below comes from the new
			// list.
			_nextAction.DoAction();
			
			// Some actions get removed and modified
			PrepareForNextAction();
		}
	}
	
	/// <summary>
	/// Gets a random action from _botActions
	/// </summary>
	/// <returns>The random action.</returns>
	private BotAction GetRandomAction()
	{
		// Find a random value in the internval [0, 100] for instance
		int randomWeight = UnityEngine.Random.Range(0, _totalWeight);
		// Int Random.Range excludes its maximum, so randomWeight is in [0, _totalWeight - 1].
		// Example with weights 50,15,10,2,1: a draw of 60 passes 50, stops at 65, and picks
		// WordSubmittedAction.
		int currentIntervalValue = 0;
		
		// This for works great, BUT relies on the fact that Bot Actions are being added to 
		// the actions List in increasing Start interval value for generate a random action
		// between all possible actions.
		for (int i = 0; i < _botActions.Count; i++)
		{
			currentIntervalValue += _botActions[i].weight;
			
			// Whichever intervals the generated value falls into will be our action
			if (currentIntervalValue > randomWeight)
			{
				// An action with weight 0 adds nothing to the running sum and so is never chosen
				// here.
				return _botActions[i];
			}
		}
		
		// Reached only when no running sum exceeds the draw, as when every weight is 0.
		return _botActions[0];
	}
	
	/// <summary>
	/// Gets the total actions weight by adding each Action weight.
	/// </summary>
	/// <returns>The total actions weight.</returns>
	private int GetTotalActionsWeight()
	{
		int totalWeight = 0;
		
		for (int i = 0; i < _botActions.Count; i++)
		{
			totalWeight += _botActions[i].weight;
		}
		
		return totalWeight;
	}
	
	//--------------------------------------------
    // BotAction
	// In order for the Decipher player to emulate the behaviour of a human player
	// we rate each type of action to in decreasing order of probability of occurrence.
	//--------------------------------------------
	abstract class BotAction
	{
		/// <summary>
		/// Default delay window is 3–7 s. Float Random.Range includes both ends.
		/// </summary>
		protected float _minDelay = 3.0f; // Min time for the bot to do some action
		protected float _maxDelay = 7.0f; // Max time for the bot to do some action
		
		//--------------------------------------------
	    // BotAction Constructor
		// weight -> The weight for bot Action, used in the PickRandomAction
		//--------------------------------------------
		public BotAction(int weight)
		{
			this.weight = weight;
		}
		
		//--------------------------------------------
	    // SilentTime Property
		// Time is silent period after an action has been performed
		//--------------------------------------------
		public float SilentTime
		{
			get
			{
				return _silentTime;
			}
		}
		
		//--------------------------------------------
		// DoAction Method
		// Perform the past action
		//--------------------------------------------
		public abstract void DoAction();
		
		//--------------------------------------------
		// GetRandomDelay Method
		// The Random delay for the bot until the next action is performed. 
		// Different bot actions occur at different time intervals
		//--------------------------------------------
		public virtual float GetRandomDelay() // virtual so that we can override this method in any child class for any special randon delay behaviour
		{
			return UnityEngine.Random.Range(_minDelay, _maxDelay);
		}
		
		/// <summary>
		/// Defaults to 0, so actions that never set it can be picked from the start of the game.
		/// </summary>
		protected float _silentTime;
		public int weight; // the weight of the action
		
	}
	
	//--------------------------------------------
    // Match3Action
	// A bot action for match 3. OBS! Uses 300 Score, don't change to anything else or will break stuff
	//--------------------------------------------
	class Match3Action : BotAction
	{
		public Match3Action(int weight) : base (weight)
		{
		}
		
		public override void DoAction()
		{
			// The compound assignment posts the new running total, not the 300 increment.
			NotificationCenter.Post(NotificationType.UpdateOtherPlayerScore, _score += 300);
		}
	}
	
	//--------------------------------------------
    // Match4Action
	// A bot action for match 4. OBS! Uses 800 Score, don't change to anything else or will break stuff
	//--------------------------------------------
	class Match4Action : BotAction
	{
		public Match4Action(int weight) : base (weight)
		{
			_silentTime = 5;
		}
		
		public override void DoAction()
		{
			NotificationCenter.Post(NotificationType.UpdateOtherPlayerScore, _score += 800);
		}
	}
	
	//--------------------------------------------
    // Match5Action
	// A bot action for match 5. OBS! Uses 2500 Score, don't change to anything else or will break stuff
	//--------------------------------------------
	class Match5Action : BotAction
	{
		public Match5Action(int weight) : base (weight)
		{
			_silentTime = 15;
		}
		
		public override void DoAction()
		{
			NotificationCenter.Post(NotificationType.UpdateOtherPlayerScore, _score += 2500);
		}
	}
	
	//--------------------------------------------
    // SpecialTileActivationAction
	//--------------------------------------------
	class SpecialTileActivationAction : BotAction
	{
		private const int MIN_SCORE_HUNDREDS = 20; // Minimum hundreds of points that this bot will add for each SpecialTileActivation
		private const int MAX_SCORE_HUNDREDS = 50;
		
		//--------------------------------------------
	    // SpecialTileActivationAction Constructor
		//--------------------------------------------
		public SpecialTileActivationAction(int weight) : base (weight)
		{
			_silentTime = 20;
		}
		
	    //--------------------------------------------
	    // DoAction Method
		// Invoke for this bot to perform a SpecialTileActivationAction
		//--------------------------------------------
		public override void DoAction()
		{
			NotificationCenter.Post(NotificationType.UpdateOtherPlayerScore, _score += GetRandomScore());
		}
		
		//--------------------------------------------
	    // GetRandomScore Method
		// Returns a random and typical score for a SpecialTileActivationAction
		//--------------------------------------------
		public static int GetRandomScore()
		{
			// Int Random.Range gives 20..49 hundreds, i.e. 2000..4900 points.
			return UnityEngine.Random.Range(MIN_SCORE_HUNDREDS, MAX_SCORE_HUNDREDS) * 100; // because the min and max values for hundreds
		}
	}
	
	//--------------------------------------------
    // WordSubmittedAction
	//--------------------------------------------
	class WordSubmittedAction : BotAction
	{
		private const int MIN_WORD_LENGTH = 3;
		private const int MAX_WORD_LENGTH = 5;
		
		
		//--------------------------------------------
	    // WordSubmittedAction Constructor
		//--------------------------------------------
		public WordSubmittedAction(int weight) : base (weight)
		{
			_silentTime = 6;
		}
		
	    //--------------------------------------------
	    // DoAction Method
		// Invoke for this bot to perform a WordSubmittedAction
		//--------------------------------------------
		public override void DoAction()
		{
			NotificationCenter.Post(NotificationType.UpdateOtherPlayerScore, _score += GetRandomScore());
		}
		
	    //--------------------------------------------
	    // GetRandomScore Method
		// Returns a random typical score for a WordSubmittedAction
		//--------------------------------------------
		public static int GetRandomScore()
		{
			// Max is exclusive, so this is 3 or 4.
			int numOfLetters = UnityEngine.Random.Range(MIN_WORD_LENGTH, MAX_WORD_LENGTH); // 3 or 4 letter words
			int baseScore = 0;
			
			// for each letter 1-7 points are added, in order to make varience in score (not the same score for each word) 
			for (int i = 0; i < numOfLetters; i++)
				baseScore += UnityEngine.Random.Range(1, 8);
			
			// Each letter adds 1..7 points (Range(1, 8)), giving 3..28 base and 600..5600 points.
			// Example: letters 2,5,1,7 give 15 × 200 = 3000.
			return baseScore * 200; // because 200 is the score multiplier in the game
		}
	}
	
	//--------------------------------------------
    // ObjectiveAction
	//--------------------------------------------
	class ObjectiveAction : BotAction
	{
		private LevelObjective _objective;
		/// <summary>
		/// [0] is the objective index and [1] the bot's progress on it. Both are bytes, so progress
		/// wraps back to 0 past 255.
		/// </summary>
		private byte[] _data = new byte[2];
		
		//--------------------------------------------
	    // ObjectiveAction Constructor
		//--------------------------------------------
		public ObjectiveAction(LevelObjective objective) : base (0)
		{
			_objective = objective;
			// Weight starts at 0 from the base call and is set per type below. Types that leave it
			// at 0 are never picked.
			_data[0] = objective.index;
			switch (objective.type)
			{
			case LevelObjectiveType.ActivateBombTiles:
				weight = 5;
				_silentTime = 20;
				break;
			case LevelObjectiveType.ActivateGemTiles:
				weight = 3;
				_silentTime = 20;
				break;
			case LevelObjectiveType.ActivateStreamTiles:
				weight = 7;
				_silentTime = 20;
				break;
			case LevelObjectiveType.FindSpecificWord:
				// Shorter target words are found more often: 5 letters gives weight 5, and 7 or
				// more letters gives the floor of 3.
				weight = Mathf.Max(3, 10 - objective.Text.Length);
				_silentTime = 30;
				break;
			case LevelObjectiveType.NumOfWordsStartingWithLetter:
				weight = 8;
				_silentTime = 30;
				break;
			case LevelObjectiveType.NumOfWordsWithLetter:
				weight = 12;
				_silentTime = 20;
				break;
			case LevelObjectiveType.NumOfWordsWithTwoLetters:
				weight = 8;
				_silentTime = 30;
				break;
			case LevelObjectiveType.NumOfXLetterWords:
				// Longer word targets wait longer and are rarer. Example: wordLength 4 gives
				// silent 13 s and weight 42; wordLength 15 gives 35 s and the floor of 20.
				_silentTime = 5 + objective.wordLength * 2;
				weight = Mathf.Max(20, 50 - objective.wordLength * 2);
				break;
			case LevelObjectiveType.RemoveBringToBottomTiles:
				weight = 3;
				_silentTime = 45;
				break;
			case LevelObjectiveType.RemoveColouredTiles:
				// No silent time is set, so this objective can fire from the start.
				weight = 60;
				break;
			default:
				break;
			}
		}
		
	    //--------------------------------------------
	    // DoAction Method
		// Invoke for this bot to perform a ObjectiveAction
		//--------------------------------------------
		public override void DoAction()
		{
			// Coloured-tile objectives advance by 3 per action, all others by 1.
			if (_objective.type == LevelObjectiveType.RemoveColouredTiles)
				_data[1] += 3;
			else
				_data[1]++;
			
			// The same array instance is posted every time, with the updated count.
			NotificationCenter.Post(NotificationType.UpdateObjectiveMultiplayerHUD, _data);
			
			int scoreIncrement = 0;
			switch (_objective.type)
			{
				case LevelObjectiveType.ActivateStreamTiles:
				case LevelObjectiveType.ActivateBombTiles:
				case LevelObjectiveType.ActivateGemTiles:
					scoreIncrement = SpecialTileActivationAction.GetRandomScore();
					break;
				case LevelObjectiveType.FindSpecificWord:
					string word = _objective.Text;
					for (int i = 0; i < word.Length; i++)
						scoreIncrement += 200 * LanguinisLetterDistributor.Instance.GetPointsForLetter(word[i]);
					break;
				case LevelObjectiveType.NumOfXLetterWords:
				case LevelObjectiveType.NumOfWordsWithLetter:
				case LevelObjectiveType.NumOfWordsStartingWithLetter:
				case LevelObjectiveType.NumOfWordsWithTwoLetters:
					scoreIncrement += WordSubmittedAction.GetRandomScore();
					break;
				case LevelObjectiveType.RemoveBringToBottomTiles:
					scoreIncrement = 0;
					break;
				case LevelObjectiveType.RemoveColouredTiles:
					scoreIncrement = 300;
					break;
				default:
					break;
			}
			
			NotificationCenter.Post(NotificationType.UpdateOtherPlayerScore, _score += scoreIncrement);
			
		}
		
		public override string ToString()
		{
			return base.ToString() + "." + _objective.type;
		}
	}
	
	//--------------------------------------------
    // SubmitWordToOpponent
	//--------------------------------------------
	class SubmitWordToOpponent : BotAction
	{
		DecipherBot _bot;
		
		//--------------------------------------------
	    // SubmitWordToOpponent Constructor
		//--------------------------------------------
		public SubmitWordToOpponent(int weight, DecipherBot bot) : base (weight)
		{
			_silentTime = 9;
			_bot = bot;
		}
		
	    //--------------------------------------------
	    // DoAction Method
		// Invoke for this bot to perform a SubmitWordToOpponent action
		//--------------------------------------------
		public override void DoAction()
		{
			string randomWord = GetRandomWord();
			
			MultiplayerManager.Instance.ReceivedWord(randomWord);
			// Switches to the play list, which has no SubmitWordToOpponent, so only one word is
			// sent per turn.
			_bot.SetBotActions(_bot._playBotActions);
		}
		
		//--------------------------------------------
	    // GetRandomWord Method
		// Returns a random word from all these available words
		//--------------------------------------------
		string GetRandomWord()
		{
			string line = null;
			// Needs _topWords loaded. Stop unloads it and sets it to null.
			using (MemoryStream stream = new MemoryStream(_bot._topWords.bytes))
			{
				using (StreamReader file = new StreamReader(stream))
				{
					int numberOfLines = 0;
					// A new time-seeded generator is created on each call, and the whole word list
					// is read every time.
					System.Random rng = new System.Random();
					string currentLine;
					
					// Line k replaces the pick with probability 1/k, so every line ends up equally
					// likely in one pass. An empty list returns null.
					while ((currentLine = file.ReadLine()) != null)
					{
						// RAND () MOD N + 1 – Randomly choose the 1st line from a file with N lines
						// http://stackoverflow.com/a/1995501/2142522
					    if(rng.Next(++numberOfLines) == 0)
                            line = currentLine;
					}
				}
			}
			
			return line;
		}
		
	}
	
	//--------------------------------------------
    // DecipheredWordCorrectlyAction
	//--------------------------------------------
	class DecipheredWordCorrectlyAction : BotAction
	{
		DecipherBot _bot;
		
		//--------------------------------------------
	    // DecipheredWordCorrectlyAction Constructor
		//--------------------------------------------
		public DecipheredWordCorrectlyAction(int weight, DecipherBot bot) : base (weight)
		{
			_bot = bot;
		}
		
	    //--------------------------------------------
	    // GetRandomDelay Method
		// The delay for when the bot is deciphering your word - its delay is proportional with the length of the word, more letters more time spent to decipher the word. 
		//--------------------------------------------
		public override float GetRandomDelay() // Wait until writting out the decipher word, to write out deciphered word.
		{
			int numberOfLetters = MultiplayerManager.Instance.LastWordSent.Length;
			_minDelay = numberOfLetters;
			// Thinking time grows with the word sent. Example: a 6-letter word gives a delay of
			// 6..10 s.
			_maxDelay = 4 + MultiplayerManager.Instance.LastWordSent.Length;
			
			return base.GetRandomDelay();
		}
		
	    //--------------------------------------------
	    // DoAction Method
		// Invoke for this bot to perform a DecipheredWordCorrectlyAction action
		//--------------------------------------------
		public override void DoAction()
		{
			MultiplayerManager.Instance.OpponentDecipheredWordCorrectly();
			// Switches back to the send-word list, so the bot's next turn can include sending a
			// word.
			_bot.SetBotActions(_bot._playAndBotTurnToSendWordBotActions);
		}
		
	}
	
	//--------------------------------------------
    // DecipheredWordIncorrectlyAction
	//--------------------------------------------
	class DecipheredWordIncorrectlyAction : BotAction
	{	
		//--------------------------------------------
	    // DecipheredWordIncorrectlyAction Constructor
		//--------------------------------------------
		public DecipheredWordIncorrectlyAction(int weight) : base (weight)
		{
		}
		
	    //--------------------------------------------
	    // GetRandomDelay Method
		// The delay for when the bot is deciphering your word - its delay is proportional with the length of the word, more letters more time spent to decipher the word. 
		//--------------------------------------------
		public override float GetRandomDelay() // Wait until writting out the decipher word, to write out deciphered word.
		{
			int numberOfLetters = MultiplayerManager.Instance.LastWordSent.Length;
			_minDelay = numberOfLetters;
			// Same length-based window as the correct answer. Example: a 6-letter word gives 6..10
			// s.
			_maxDelay = 4 + MultiplayerManager.Instance.LastWordSent.Length;
			
			return base.GetRandomDelay();
		}
		
	    //--------------------------------------------
	    // DoAction Method
		// Invoke for this bot to perform a DecipheredWordIncorrectlyAction action
		//--------------------------------------------
		public override void DoAction()
		{
			// The action list stays unchanged, so the bot keeps trying on the same word.
			MultiplayerManager.Instance.OpponentDecipheredWordIncorrectly();
		}
	}
	
}
