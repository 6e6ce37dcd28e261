/*
 * Holds one level's settings, objectives, starting squares and letter distribution. After loading,
 * SetUp sorts the place holders into row-major order and numbers the objectives. Init and DeInit
 * start and stop every objective's counting for one play, and GetStarTypeFromScore maps a score
 * onto the three thresholds. SaveToFile writes every field with a BinaryWriter in a fixed order,
 * and that order is the file layout.
 */
using System.Collections.Generic;
using System.IO;

/// <summary>
/// One level as LevelsManager.LoadLevel reads it from a level file. SaveToFile writes the same
/// format back.
/// </summary>
public class LevelTemplate
{
	public bool areLettersTimed;
	public int bronzeThreshold;
	public int silverThreshold;
	public int goldThreshold;
	public int numOfMoves;
	public TypocalyptoInventoryItem[] inGamePowerUps;
	public bool isPrefilled;
	public LevelObjective[] objectives;
	public List<PlaceHolderInfo> placeHolders;
	// -1 seeds the level's generator from the clock.
	public int seed;
	public List<TileInfo> tileDistribution;
	public bool timedLettersBecomeBlockers;
	public int numOfTiersForBlockers;
	public string facebookLevelId;
	public bool giveFreePowerUpOnlyOnce;
	public TypocalyptoInventoryItem freePowerUp;
	public LetterDistributionOverride[] letterDistributionOverrides;
	public LetterDistributionOverrideForLanguage[] letterDistributionOverridesForLanguages;

	/// <summary>
	/// Runs after loading: PuzzleGrid reads the squares by y * 8 + x, so they are put in that
	/// order, and each objective learns its position.
	/// </summary>
	public void SetUp()
	{
		// The sort key treats the grid as 8 wide. For example, (x=7, y=0) gives key 7 and (x=3,
		// y=1) gives key 11, so the square in row 0 comes first.
		placeHolders.Sort((a, b) => (a.coordinates.y * 8 + a.coordinates.x).CompareTo(b.coordinates.y * 8 + b.coordinates.x));
		for (int i = 0; i < objectives.Length; i++)
		{
			// This index is the first byte that EncodeForNetwork sends.
			objectives[i].index = (byte)i;
		}
	}

	/// <summary>
	/// The level starts being played: its objectives count from zero.
	/// </summary>
	public void Init()
	{
		for (int i = 0; i < objectives.Length; i++)
		{
			objectives[i].Init();
		}
	}

	public void DeInit()
	{
		for (int i = 0; i < objectives.Length; i++)
		{
			objectives[i].DeInit();
		}
	}

	/// <summary>
	/// True if at least one starting square is a blocker.
	/// </summary>
	public bool StartsWithBlockers()
	{
		return placeHolders.Exists(p => p.placeHolderType == PlaceHolderType.Blocker);
	}

	public StarType GetStarTypeFromScore(int score)
	{
		// Thresholds are checked from the highest down. With bronze 100, silver 200 and gold 300,
		// a score of 250 gives Silver and a score of 50 gives None.
		if (score >= goldThreshold) return StarType.Gold;
		if (score >= silverThreshold) return StarType.Silver;
		if (score >= bronzeThreshold) return StarType.Bronze;
		return StarType.None;
	}

	/// <summary>
	/// Writes level index (zero-based) as dir/level_{index+1}.bytes, or, for a downloaded update,
	/// as dir/level_{index+1}_526.bytes, the file LevelsManager.GetLevel prefers.
	/// </summary>
	public void SaveToFile(int index, string dir, bool isUpdate)
	{
		// For index 0 and dir "Levels" the path is "Levels/level_1.bytes", or
		// "Levels/level_1_526.bytes" when isUpdate is true.
		string path = string.Format("{0}/level_{1}{2}.bytes", dir, index + 1, isUpdate ? "_526" : "");
		// File.Create replaces an existing file. The using block closes the file even if a write
		// throws.
		using (BinaryWriter w = new BinaryWriter(File.Create(path)))
		{
			w.Write(areLettersTimed);
			w.Write(bronzeThreshold);
			// Moves are stored in one byte, as are the blocker tiers and the enum values, so they
			// hold 0 to 255.
			w.Write((byte)numOfMoves);
			w.Write(goldThreshold);
			// Each array or list is written as its Int32 count followed by its items, so a reader
			// knows how many to read.
			w.Write(inGamePowerUps.Length);
			foreach (TypocalyptoInventoryItem item in inGamePowerUps)
			{
				w.Write((byte)item);
			}
			w.Write(isPrefilled);
			w.Write(objectives.Length);
			foreach (LevelObjective o in objectives)
			{
				foreach (string text in new string[] { o.textEnglish, o.textFrench, o.textItalian, o.textGerman, o.textSpanish, o.textPortuguese, o.textRussian })
				{
					// BinaryWriter cannot write a null string, so null texts are stored as empty
					// strings.
					w.Write(text ?? string.Empty);
				}
				w.Write(o.targetValue);
				w.Write((byte)o.tileColor);
				w.Write((byte)o.type);
				w.Write(o.wordLength);
				w.Write(o.frequencyForBringToBottom);
			}
			w.Write(placeHolders.Count);
			foreach (PlaceHolderInfo p in placeHolders)
			{
				w.Write(p.coordinates.x);
				w.Write(p.coordinates.y);
				w.Write((byte)p.placeHolderType);
				w.Write(p.isChained);
				w.Write(p.startAsLetter ?? string.Empty);
				// The six translated start letters are written only when the English one is not
				// empty, so a reader has to test the same condition.
				if (!string.IsNullOrEmpty(p.startAsLetter))
				{
					foreach (string letter in new string[] { p.startAsLetterFrench, p.startAsLetterItalian, p.startAsLetterGerman, p.startAsLetterSpanish, p.startAsLetterPortuguese, p.startAsLetterRussian })
					{
						w.Write(letter ?? string.Empty);
					}
				}
				w.Write(p.blockerTierOverride);
			}
			w.Write(seed);
			w.Write(silverThreshold);
			w.Write(tileDistribution.Count);
			foreach (TileInfo tileInfo in tileDistribution)
			{
				w.Write(tileInfo.probability);
				w.Write((byte)tileInfo.tileType);
			}
			w.Write(timedLettersBecomeBlockers);
			w.Write((byte)numOfTiersForBlockers);
			w.Write(facebookLevelId ?? string.Empty);
			w.Write(giveFreePowerUpOnlyOnce);
			w.Write((byte)freePowerUp);
			WriteOverrides(w, letterDistributionOverrides);
			w.Write(letterDistributionOverridesForLanguages.Length);
			foreach (LetterDistributionOverrideForLanguage forLanguage in letterDistributionOverridesForLanguages)
			{
				w.Write(forLanguage.forLanguage);
				WriteOverrides(w, forLanguage.overrides);
			}
		}
	}

	private static void WriteOverrides(BinaryWriter w, LetterDistributionOverride[] overrides)
	{
		w.Write(overrides.Length);
		foreach (LetterDistributionOverride o in overrides)
		{
			w.Write(o.amount);
			// Only the first character of each override's string is stored, written as a char.
			w.Write(o.character[0]);
		}
	}
}
