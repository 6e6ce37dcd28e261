/*
 * Reads fields from a parsed comment dictionary and returns an empty string when a key is missing.
 * GetAvatarImage takes the author id from the nested "from" dictionary and passes it to
 * SocialManager, or reports false with the anonymous picture.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class FacebookComment {

private Dictionary<string, object> _data;

public FacebookComment(Dictionary<string, object> data) {
	_data = data;
}

public string Id {
	get {
		if (!_data.ContainsKey("id")) {
			return string.Empty;
		}

		return (string)_data["id"];
	}
}

public string Message {
	get {
		if (!_data.ContainsKey("message")) {
			return string.Empty;
		}

		return (string)_data["message"];
	}
}

public string Name {
	get {

		if (!_data.ContainsKey("from")) {
			return string.Empty;
		}

		// "from" must hold a nested dictionary, or this cast throws.
		Dictionary<string, object> fromData = (Dictionary<string, object>) _data["from"];

		if (!fromData.ContainsKey("name")) {
			return string.Empty;
		}

		return (string) fromData["name"];
	}
}

public void GetAvatarImage(Action<bool, Texture2D> onComplete) {
	
	if (!_data.ContainsKey("from")) {
		onComplete(false, SocialManager.Instance.anonymousProfilePic);
return;
	}

	Dictionary<string, object> fromData = (Dictionary<string, object>) _data["from"];

	if (!fromData.ContainsKey("id")) {
		onComplete(false, SocialManager.Instance.anonymousProfilePic);
		return;
	}

	// onComplete is passed on as is, so SocialManager supplies the result.
	SocialManager.Instance.GetFacebookProfilePicture((string)fromData["id"], onComplete);
}
}
