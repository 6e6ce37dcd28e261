using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the characters freed from the board on the bridge below it, at the controller's height.
/// </summary>
public class InGameCharacterController : MonoBehaviour
{
	/// <summary>
	/// The screen shape the characters' size was made for (2:3); narrower screens shrink them.
	/// </summary>
	private const float REFERENCE_ASPECT_RATIO = 2f / 3f;

	private static InGameCharacterController _instance;

	public InGameCharacter characterPrefab;

	[HideInInspector]
	public List<InGameCharacter> characters = new List<InGameCharacter>();

	public static InGameCharacterController Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(InGameCharacterController)) as InGameCharacterController;
			}
			return _instance;
		}
	}

	private void Awake()
	{
		_instance = this;
		NotificationCenter.AddListener(OnKillLevel, NotificationType.KillLevel);
	}

	private void OnDestroy()
	{
		if (App.isQuitting)
		{
			return;
		}
		NotificationCenter.RemoveListener(OnKillLevel, NotificationType.KillLevel);
	}

	private void OnKillLevel(Notification note)
	{
		for (int i = characters.Count - 1; i >= 0; i--)
		{
			Destroy(characters[i].gameObject);
		}
		characters.Clear();
	}

	public Vector3 GetScaleForCharacterAccordingToAspectRatio()
	{
		float aspectRatio = (float)Screen.width / Screen.height;
		return Vector3.one * Mathf.Min(1f, aspectRatio / REFERENCE_ASPECT_RATIO);
	}

	/// <summary>
	/// The mask index holds the mask (index % 26) and the eyes (index / 26 + 1).
	/// </summary>
	public InGameCharacter CreateCharacterAtX(float x, int maskIndex)
	{
		InGameCharacter character = (InGameCharacter)Instantiate(characterPrefab);
		Transform characterTransform = character.transform;
		characterTransform.parent = transform;
		characterTransform.position = new Vector3(x, transform.position.y, transform.position.z);
		characterTransform.localScale = GetScaleForCharacterAccordingToAspectRatio();
		character.SetMaskAndDisableRandomMaskChoosing(maskIndex % 26, maskIndex / 26 + 1);
		characters.Add(character);
		return character;
	}

	public void EndlessModeCharactersWorshipPlayer()
	{
		for (int i = 0; i < characters.Count; i++)
		{
			InGameCharacter character = characters[i];
			character.PlayAnimation("Worship", () => character.Idle());
		}
	}
}
