/*
 * Base for UI rows that each present one level objective. SetObjective first resets every
 * indicator (passed, failed, mask, tile icons) so a reused row keeps nothing from its previous
 * objective. It then picks the description and one visual by objective type: a letter tile, a
 * coloured icon, a stream, bomb or gem icon, or a character mask. Disable clears the objective and
 * hides the row through SetEnabledUIElements, which subclasses may extend.
 */
using UnityEngine;

public abstract class ObjectiveInfoItemBase : MonoBehaviour {
	public UISprite icon;
	public UILabel description;
	public UISprite letterTile;
	public UILabel letterTileText;
	public GameObject passed;
	public GameObject failed;
	public CharacterMaskSetter mask;
	
	public GameObject[] streamTileIcons;
	public GameObject[] bombTileIcons;
	public GameObject gemIcon;
	
	/// <summary>
	/// Null after Disable; set again by SetObjective.
	/// </summary>
	protected LevelObjective _objective;
	
	public void Disable () {
		_objective = null;
		SetEnabledUIElements(false);
	}

	public virtual void SetObjective (LevelObjective objective, byte index) {
		_objective = objective;
		_objective.index = index;
		
		// The null checks let a row without passed or failed markers still be set.
		if (passed != null) {
			passed.SetActive(false);
		}
		if (failed != null) {
			failed.SetActive(false);
		}
		
		// Enables all four widgets, then hides the icon, so only the letter tile shows unless a
		// case below switches visuals.
		SetEnabledUIElements(true);
		icon.enabled = false;
		letterTile.enabled = true;
		letterTileText.enabled = true;
		mask.gameObject.SetActive(false);
		
		for (int i = 0; i < streamTileIcons.Length; i++) {
			streamTileIcons[i].SetActive(false);
		}
		
		for (int i = 0; i < bombTileIcons.Length; i++) {
			bombTileIcons[i].SetActive(false);
		}
		
		gemIcon.SetActive(false);
		
		// Converted to the language's proper characters and upper-cased once, for the cases that
		// put letters on the tile.
		var letter = LanguinisLetterDistributor.Instance.GetWordWithProperCharacters(objective.Text).ToUpper();
		switch (objective.type) {
			case LevelObjectiveType.RemoveBringToBottomTiles:
				description.text = Localization.Get("objective.removeBringToBottomTiles");
				letterTile.enabled = false;
				letterTileText.enabled = false;
				mask.gameObject.SetActive(true);
				// Splits the mask index into a colour and a pattern: index 30 gives colour 30 % 26
				// = 4 and pattern 30 / 26 + 1 = 2.
				int maskIndex = LevelLauncher.Instance.MaskIndex;
				int color = maskIndex % 26;
				int pattern = maskIndex / 26 + 1;
				mask.SetMaskAndDisableRandomMaskChoosing(color, pattern);
				break;
			case LevelObjectiveType.FindSpecificWord:
				description.text = Localization.Get("objective.findSpecificWord");
				letterTileText.text = letter;
				break;
			case LevelObjectiveType.NumOfWordsStartingWithLetter:
				description.text = Localization.Get("objective.wordStartsWithLetter");
				letterTileText.text = letter + "--";
				break;
			case LevelObjectiveType.NumOfWordsWithLetter:
				description.text = Localization.Get("objective.wordContainsLetter");
				letterTileText.text = "--" + letter + "--";
				break;
			case LevelObjectiveType.NumOfWordsWithTwoLetters:
				string letters = letter;
				description.text = Localization.Get("objective.wordContainsLetter");
				// Needs at least two characters; "AB" shows as "A&B".
				letterTileText.text = letters[0] + "&" + letters[1];
				break;
			case LevelObjectiveType.NumOfXLetterWords:
				description.text = Localization.Get("objective.wordLength");
				// E.g. a word length of 5 shows as "5+".
				letterTileText.text = objective.wordLength + "+";
				break;
			case LevelObjectiveType.RemoveColouredTiles:
				description.text = Localization.Get("objective.removeColouredTiles");
				icon.enabled = true;
				icon.spriteName = objective.tileColor.GetSpriteName();
				icon.MakePixelPerfect();
				letterTile.enabled = false;
				letterTileText.enabled = false;
				break;
			case LevelObjectiveType.ActivateStreamTiles:
				description.text = Localization.Get("objective.removeColouredTiles");
				// Picks the icon whose array position equals the tile colour's enum value, so the
				// array needs an entry for each colour used.
				streamTileIcons[(int)objective.tileColor].SetActive(true);
				letterTile.enabled = false;
				letterTileText.enabled = false;
				break;
			case LevelObjectiveType.ActivateBombTiles:
				description.text = Localization.Get("objective.removeColouredTiles");
				bombTileIcons[(int)objective.tileColor].SetActive(true);
				letterTile.enabled = false;
				letterTileText.enabled = false;
				break;
			case LevelObjectiveType.ActivateGemTiles:
				description.text = Localization.Get("objective.removeColouredTiles");
				gemIcon.SetActive(true);
				letterTile.enabled = false;
				letterTileText.enabled = false;
				break;
		}
	}
	
	/// <summary>
	/// Disabling also hides passed, failed, the mask and all tile icons. Enabling leaves them to
	/// SetObjective.
	/// </summary>
	protected virtual void SetEnabledUIElements (bool isEnabled) {
		icon.enabled = isEnabled;
		description.enabled = isEnabled;
		letterTile.enabled = isEnabled;
		letterTileText.enabled = isEnabled;
		
		if (!isEnabled) {
			passed.SetActive(false);
			failed.SetActive(false);

			for (int i = 0; i < streamTileIcons.Length; i++) {
				streamTileIcons[i].SetActive(false);
			}
			
			for (int i = 0; i < bombTileIcons.Length; i++) {
				bombTileIcons[i].SetActive(false);
			}
			
			gemIcon.SetActive(false);
			mask.gameObject.SetActive(false);
		}
	}
}
