using UnityEngine;

/// <summary>
/// A map node that is a level. Tapping it, once unlocked, selects it, which opens the level info.
/// </summary>
public class LevelNode : MapNode
{
	/// <summary>
	/// Ten hues around the colour wheel; level numbers take them in turn.
	/// </summary>
	public static Color[] hueColors =
	{
		new Color(1f, 0.25f, 0.25f),
		new Color(1f, 0.55f, 0.2f),
		new Color(1f, 0.85f, 0.2f),
		new Color(0.7f, 1f, 0.25f),
		new Color(0.3f, 1f, 0.35f),
		new Color(0.25f, 1f, 0.75f),
		new Color(0.25f, 0.85f, 1f),
		new Color(0.3f, 0.5f, 1f),
		new Color(0.6f, 0.35f, 1f),
		new Color(1f, 0.35f, 0.85f)
	};

	public UILabel numberLabel;
	public GameObject lockedIcon;
	public GameObject[] stars;

	/// <summary>
	/// 1-based level number, derived from the node's global index (the gate node takes no number).
	/// </summary>
	public int LevelNumber
	{
		get { return MapViewManager.GetLevelNumberForMapNodeIndex(leaderboardId); }
	}

	public override bool IsUnlocked
	{
		set
		{
			base.IsUnlocked = value;
			lockedIcon.SetActive(!value);
		}
	}

	void Start()
	{
		numberLabel.text = LevelNumber.ToString();
		numberLabel.color = hueColors[(LevelNumber - 1) % hueColors.Length];
	}

	public override void SetData(MapNodeData data)
	{
		base.SetData(data);
		UpdateStars(data.unlockedStars);
	}

	public void UpdateStars(int numOfStars)
	{
		for (int i = 0; i < stars.Length; i++)
		{
			stars[i].SetActive(i < numOfStars);
		}
	}

	void OnClick()
	{
		if (IsUnlocked)
		{
			NotificationCenter.Post(NotificationType.UI_SelectedMapNode, leaderboardId);
		}
	}

	void AutoShowLevelInfoMsg()
	{
		OnClick();
	}
}
