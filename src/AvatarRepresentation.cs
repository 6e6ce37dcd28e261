using System;
using UnityEngine;

/// <summary>
/// A face on the map: the player's or a friend's Facebook picture standing at a node. The avatar
/// faces the middle of the map, so it is flipped on the right half.
/// </summary>
public class AvatarRepresentation : MonoBehaviour
{
	public UITexture picture;
	public GameObject playerFrame;

	private string _facebookId;

	public void SetFacebookId(string facebookId, bool isPlayer)
	{
		playerFrame.SetActive(isPlayer);
		if (string.IsNullOrEmpty(facebookId) || facebookId == _facebookId)
		{
			return;
		}
		_facebookId = facebookId;

		// On failure the avatar keeps the picture it had.
		SocialManager.Instance.GetFacebookProfilePicture(facebookId, delegate(bool isSuccessful, Texture2D texture) {
			if (isSuccessful && picture != null) {
				picture.mainTexture = texture;
			}
		});
	}

	public void SetLocalPositionAndCheckForFlipping(Vector3 localPosition)
	{
		transform.localPosition = localPosition;
		CheckForFlipping();
	}

	/// <summary>
	/// Walks to a local position, then faces the middle again.
	/// </summary>
	public void MoveTo(Vector3 localPosition, float time, Action onComplete, MyTween.Ease ease)
	{
		MyTween.MoveTo(this, localPosition, time, 0, MyTween.CoordinateSystem.Local, ease, () =>
		{
			CheckForFlipping();
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}

	private void CheckForFlipping()
	{
		Vector3 scale = transform.localScale;
		scale.x = transform.localPosition.x > 0 ? -Mathf.Abs(scale.x) : Mathf.Abs(scale.x);
		transform.localScale = scale;
	}
}
