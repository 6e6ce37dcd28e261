/*
 * A pooled letter tile that shows a character and its point value, and posts itself as the
 * selected anagram letter when it is clicked.
 */
using UnityEngine;

public class AnagramLetterTile : PoolObject {
	public UILabel txtLetter;
	public UILabel txtLetterPoints;
	
	private char _letter;
	public char Letter {
		get {
			return _letter;
		}
		set {
			_letter = value;
			txtLetter.text = LanguinisLetterDistributor.Instance.GetCharacterToDisplay(value);
			int val = LanguinisLetterDistributor.Instance.GetPointsForLetter(value);
			txtLetterPoints.text = val.ToString();
		}
	}
	
	/// <summary>
	/// Real clicks are ignored until the decipher part of the tutorial has been seen;
	/// OnFakeClickMsg skips this check.
	/// </summary>
	private void OnClick() {
		if (DecipherTutorial.Instance.HasAlreadySeenDecipherWordPart) {
			ProcessClick();
		}
	}
	
	private void OnFakeClickMsg() {
		ProcessClick();
	}
	
	private void ProcessClick() {
		NotificationCenter.Post(NotificationType.SelectedAnagramLetter, this);
	}
}
