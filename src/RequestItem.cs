using System;
using UnityEngine;

/// <summary>
/// A row of the requests inbox showing the sender; its button answers the request, and the row
/// goes once the request is done.
/// </summary>
public abstract class RequestItem : MonoBehaviour
{
	public UILabel nameLabel;
	public UITexture avatar;

	protected RequestInfo _request;

	public void SetData(RequestInfo request)
	{
		_request = request;
		nameLabel.text = request.senderName;
		SocialManager.Instance.GetFacebookProfilePicture(request.senderID, (isSuccessful, texture) => {
			if (avatar != null)
			{
				avatar.mainTexture = texture;
			}
		});
	}

	public void OnAcceptMsg()
	{
		Accept(isSuccessful => {
			if (isSuccessful && this != null)
			{
				Destroy(gameObject);
			}
		});
	}

	protected abstract void Accept(Action<bool> onComplete);
}
