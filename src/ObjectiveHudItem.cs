using UnityEngine;

/// <summary>
/// In-game counter of one level objective (the objective at index): how many are still needed.
/// Hidden when a level starts until the level-start panel flies its icon here (Show). Also keeps
/// the opponent's progress on the objective in a duel.
/// </summary>
public class ObjectiveHudItem : MonoBehaviour
{
	public int index;
	public UILabel remainingLabel;

	private int _opponentValue;

	void Awake()
	{
		NotificationCenter.AddListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.AddListener(OnUpdateObjectiveHUD, NotificationType.UpdateObjectiveHUD);
		NotificationCenter.AddListener(OnUpdateObjectiveMultiplayerHUD, NotificationType.UpdateObjectiveMultiplayerHUD);
	}

	void OnDestroy()
	{
		if (App.isQuitting)
		{
			return;
		}
		NotificationCenter.RemoveListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.RemoveListener(OnUpdateObjectiveHUD, NotificationType.UpdateObjectiveHUD);
		NotificationCenter.RemoveListener(OnUpdateObjectiveMultiplayerHUD, NotificationType.UpdateObjectiveMultiplayerHUD);
	}

	private LevelObjective Objective
	{
		get
		{
			TilePuzzleController controller = TilePuzzleController.Instance;
			if (controller == null || controller.CurrentLevel == null || index >= controller.Objectives.Length)
			{
				return null;
			}
			return controller.Objectives[index];
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);
		UpdateRemaining();
	}

	public bool HasOtherPlayerCompletedObjective()
	{
		LevelObjective objective = Objective;
		return objective != null && _opponentValue >= objective.targetValue;
	}

	private void UpdateRemaining()
	{
		LevelObjective objective = Objective;
		if (objective != null)
		{
			remainingLabel.text = Mathf.Max(0, objective.targetValue - objective.Actual).ToString("00");
		}
	}

	private void OnGameStart(Notification note)
	{
		_opponentValue = 0;
		UpdateRemaining();
		gameObject.SetActive(false);
	}

	private void OnUpdateObjectiveHUD(Notification note)
	{
		LevelObjective objective = (LevelObjective)note.data;
		if (objective != Objective)
		{
			return;
		}
		UpdateRemaining();
		// The letters of a word that counted fly to this counter.
		if (objective.IsWordObjective)
		{
			NotificationCenter.Post(NotificationType.LetterTilesShouldGoTowardsObjective, transform.position);
		}
	}

	private void OnUpdateObjectiveMultiplayerHUD(Notification note)
	{
		byte[] data = (byte[])note.data;
		if (data[0] == index)
		{
			_opponentValue = data[1];
		}
	}
}
