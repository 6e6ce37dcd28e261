/*
 * Lists the weekly challenge prizes. The largest coin amount among the chest entries leads the
 * text. Every other entry adds a localized line, and a powerup sprite while sprite slots remain.
 */
using UnityEngine;
using System.Text;

public class WeeklyChallengePrizesDialog : MonoBehaviour
{
	public CharacterMaskSetter character;
	public UILabel prizes;
	public UISprite[] powerupSprites;

	void OnEnable()
	{
		for (int i = 0; i < powerupSprites.Length; i++)
		{
			powerupSprites[i].enabled = false;
		}

		WeeklyChallengeData data = LeanplumWrapper.Instance.WeeklyChallenge;
		char letterChar = data.Letter;
		// The mask comes from the letter's offset from 'a' rather than from MaskIndex, so 'c'
		// gives 2.
		int maskIndex = letterChar - 'a';
		character.SetMaskAndDisableRandomMaskChoosing(maskIndex);

		var sb = new StringBuilder();

		var chestLoot = data.ChestLoot;
		int coins = 0;
		int powerupIndex = 0;
		for (int i = 0; i < chestLoot.Length; i++)
		{
			ChestPrizeData prizeData = chestLoot[i].prize;
			if (prizeData.item == TypocalyptoInventoryItem.coins)
			{
				// Only the largest coin count is kept: entries of 50 and 200 show 200.
				if (prizeData.count > coins)
					coins = prizeData.count;

				continue;
			}

			// Powerups beyond the sprite slots still get a text line.
			if (powerupIndex < powerupSprites.Length)
			{
				powerupSprites[powerupIndex].enabled = true;
				powerupSprites[powerupIndex].spriteName = prizeData.item.GetSpriteName();
				powerupIndex++;
			}
			sb.Append("\n\n").Append(string.Format(Localization.Get("weeklyChallenge.prizesDialog.powerup"), prizeData.item.GetLocalizedName()));
		}

		if (coins > 0)
		{
			prizes.text = string.Format(Localization.Get("weeklyChallenge.prizesDialog.coins"), coins) + sb.ToString();
		}
		else
		{
			prizes.text = sb.ToString();
		}
	}
}
