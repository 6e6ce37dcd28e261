/*
 * Loads level templates from a binary format and applies live level updates. GetLevel prefers a
 * downloaded copy in persistent storage over the bundled resource. UpdateFrom decompresses an
 * update package, and DeserializeLevelsUpdate reads each level with LoadLevel and saves it. The
 * count it returns decides whether new levels exist. LastLevelsCount, kept in preferences, holds
 * the count the player last acknowledged, and clearing IsFirstTimeSeeingNewLevels writes the
 * updated count there. ReadCount checks every array or list length read from the stream.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// Collection level template files.
/// </summary>
public class LevelsManager : ILiveUpdateable
{
	public const string LAST_LEVELS_COUNT_KEY = "LastLevelsCount";
	
	/// <summary>
	/// Set by UpdateFrom when an update reports more levels than GameConstants.NUM_OF_LEVELS and
	/// never cleared in this class.
	/// </summary>
	public bool isUpdatedWithNewLevels;
	
	/// <summary>
	/// Level count from the last UpdateFrom; it stays 0 until one runs.
	/// </summary>
	private int _updatedNumOfLevels;
	public int UpdatedNumOfLevels
	{
		get { return _updatedNumOfLevels; }
	}
	
	#region Singleton
	private static LevelsManager _instance;
	
	/// <summary>
	/// Created lazily on first access.
	/// </summary>
	public static LevelsManager Instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = new LevelsManager();
			}
			return _instance;
		}
	}
	#endregion
	
	#region Level
	
	/// <summary>
	/// Takes a zero-based index, but file names are one-based, so index 0 reads level_1. A
	/// persistent file named level_N_526.bytes takes priority over the Resources asset level_N.
	/// Both sources are parsed by LoadLevel and then SetUp.
	/// </summary>
	public static LevelTemplate GetLevel(int levelIndex)
	{
		// Load
		LevelTemplate t = new LevelTemplate();
		String levelName = String.Format("level_{0}", levelIndex + 1);
		string updateFile = String.Format("{0}/{1}_{2}.bytes", Application.persistentDataPath, levelName, "526");
		if (File.Exists(updateFile))
		{
			// The whole file is read into a buffer and the file is closed before parsing starts.
			FileStream fileStream = File.OpenRead(updateFile);
			int streamleng = (int)fileStream.Length;
			byte[] rgb = new byte[streamleng];
        	fileStream.Read(rgb, 0, streamleng);
        	fileStream.Close();
			using(MemoryStream stream = new MemoryStream(rgb))
			{
				using(BinaryReader f = new BinaryReader(stream))
				{
			   		LoadLevel(t, f); 
					t.SetUp();
				}
			}
		}
		else
		{
			TextAsset ta = Resources.Load(levelName) as TextAsset;
			using(MemoryStream stream = new MemoryStream(ta.bytes))
			{
				using(BinaryReader f = new BinaryReader(stream))
				{
					LoadLevel(t, f);
					t.SetUp();
				}
			}
			// Explicitly unload asset
			Resources.UnloadAsset(ta);
		}
		return t;
	}
	
	/// <summary>
	/// Fields are read in a fixed order that must match the writer exactly, because any change in
	/// order shifts every later field. Counts are Int32 values checked by ReadCount, enums and
	/// small numbers are single bytes, and strings are length-prefixed by BinaryReader.
	/// </summary>
	public static void LoadLevel(LevelTemplate t, BinaryReader f)
	{
		t.areLettersTimed = f.ReadBoolean();
		t.bronzeThreshold = f.ReadInt32();
		t.numOfMoves = f.ReadByte();
		t.goldThreshold = f.ReadInt32();
		
		int numPowerUps = ReadCount(f);
		t.inGamePowerUps = new TypocalyptoInventoryItem[numPowerUps];
		for (int i = 0; i < numPowerUps; i++)
		{
			t.inGamePowerUps[i] = (TypocalyptoInventoryItem)f.ReadByte();
		}
		
		t.isPrefilled = f.ReadBoolean();
		int numOfLevelObjectives = ReadCount(f);
		t.objectives = new LevelObjective[numOfLevelObjectives];
		for(int i=0; i<numOfLevelObjectives; ++i)
		{
			t.objectives[i] = new LevelObjective();
			LevelObjective objective = t.objectives[i];
			objective.textEnglish = f.ReadString();
			objective.textFrench = f.ReadString();
			objective.textItalian = f.ReadString();
			objective.textGerman = f.ReadString();
			objective.textSpanish = f.ReadString();
			objective.textPortuguese = f.ReadString();
			objective.textRussian = f.ReadString();
			objective.targetValue = f.ReadInt32();
			objective.tileColor = (TileColor)f.ReadByte();
			objective.type = (LevelObjectiveType)f.ReadByte();
			objective.wordLength = f.ReadInt32();
			objective.frequencyForBringToBottom = f.ReadInt32();
		}
		int placeHoldersCount = ReadCount(f);
		t.placeHolders = new List<PlaceHolderInfo>(placeHoldersCount);
		for(int i=0; i<placeHoldersCount; ++i)
		{
			PlaceHolderInfo tpi = new PlaceHolderInfo();
			t.placeHolders.Add(tpi);
			tpi.coordinates = new GridVector();
			tpi.coordinates.x = f.ReadInt32();
			tpi.coordinates.y = f.ReadInt32();
			tpi.placeHolderType = (PlaceHolderType)f.ReadByte();
			tpi.isChained = f.ReadBoolean();
			tpi.startAsLetter = f.ReadString();
			// The six other-language letters are present only when startAsLetter is non-empty. An
			// empty one is followed directly by blockerTierOverride.
			if(!string.IsNullOrEmpty(tpi.startAsLetter))
			{
				tpi.startAsLetterFrench = f.ReadString();
				tpi.startAsLetterItalian = f.ReadString();
				tpi.startAsLetterGerman = f.ReadString();
				tpi.startAsLetterSpanish = f.ReadString();
				tpi.startAsLetterPortuguese = f.ReadString();
				tpi.startAsLetterRussian = f.ReadString();
			}
			tpi.blockerTierOverride = f.ReadByte();
		}
		t.seed = f.ReadInt32();
		t.silverThreshold = f.ReadInt32();
		int tileDistCount = ReadCount(f);
		t.tileDistribution = new List<TileInfo>(tileDistCount);
		for (int i=0; i<tileDistCount; ++i)
		{
			TileInfo tileInfo = new TileInfo();
			t.tileDistribution.Add(tileInfo);
			tileInfo.probability = f.ReadInt32();
			tileInfo.tileType = (TileColor)f.ReadByte();
		}
		t.timedLettersBecomeBlockers = f.ReadBoolean();
		t.numOfTiersForBlockers = f.ReadByte();
		t.facebookLevelId = f.ReadString();
		t.giveFreePowerUpOnlyOnce = f.ReadBoolean();
		t.freePowerUp = (TypocalyptoInventoryItem)f.ReadByte();
		int numOfLetterDistributionOverrides = ReadCount(f);
		t.letterDistributionOverrides = new LetterDistributionOverride[numOfLetterDistributionOverrides];
		for(int i = 0; i < numOfLetterDistributionOverrides; i++)
		{
			t.letterDistributionOverrides[i] = new LetterDistributionOverride();
			t.letterDistributionOverrides[i].amount = f.ReadInt32();
			// ReadChar decodes one character with the reader's encoding, UTF-8 by default, so it
			// may consume more than one byte.
			t.letterDistributionOverrides[i].character = f.ReadChar().ToString();
		}
		
		int numOfLetterDistributionOverridesByLanguage = ReadCount(f);
		t.letterDistributionOverridesForLanguages = new LetterDistributionOverrideForLanguage[numOfLetterDistributionOverridesByLanguage];
		for (int i = 0; i < numOfLetterDistributionOverridesByLanguage; i++)
		{
			t.letterDistributionOverridesForLanguages[i] = new LetterDistributionOverrideForLanguage();
			t.letterDistributionOverridesForLanguages[i].forLanguage = f.ReadString();
			
			// Each language entry carries its own nested count, checked like the outer one.
			int numOfLetterDistributionOverridesForSingleLanguage = ReadCount(f);
			t.letterDistributionOverridesForLanguages[i].overrides = new LetterDistributionOverride[numOfLetterDistributionOverridesForSingleLanguage];
			for (int j = 0; j < numOfLetterDistributionOverridesForSingleLanguage; j++)
			{
				t.letterDistributionOverridesForLanguages[i].overrides[j] = new LetterDistributionOverride();
				t.letterDistributionOverridesForLanguages[i].overrides[j].amount = f.ReadInt32();
				t.letterDistributionOverridesForLanguages[i].overrides[j].character = f.ReadChar().ToString();
			}
		}	
	}
	
	/// <summary>
	/// Rejects negative counts and counts larger than the bytes left in the stream, since every
	/// element read consumes at least one byte. For example, a count of 50 with 10 bytes left
	/// throws FormatException.
	/// </summary>
	private static int ReadCount(BinaryReader f)
	{
		int count = f.ReadInt32();
		Stream s = f.BaseStream;
		if (count < 0 || count > s.Length - s.Position)
		{
			throw new FormatException("Level data declares more elements than it contains.");
		}
		return count;
	}
	
	/// <summary>
	/// Update layout: a level count, then for each level an Int32 zero-based index and a level in
	/// LoadLevel's format. Returns index + 1 of the last level read whose index is beyond the
	/// built-in count, or the built-in count otherwise. With 300 built in and indices 299 then 309,
	/// the result is 310.
	/// </summary>
	public static int DeserializeLevelsUpdate(byte[] bytes)
	{
		int result = GameConstants.NUM_OF_LEVELS;
		using(MemoryStream stream = new MemoryStream(bytes))
		{
			using(BinaryReader f = new BinaryReader(stream))
			{
				int levelCount = ReadCount(f);
				for(int i=0;i<levelCount;i++)
				{
					int index = f.ReadInt32();
					// int.MaxValue is rejected because index + 1 below would overflow.
					if (index < 0 || index == int.MaxValue)
					{
						throw new FormatException("Level index out of range.");
					}
					LevelTemplate t = new LevelTemplate();
					LoadLevel(t,f);
					// Each level is saved before the next one is read, so a format error partway
					// through leaves the earlier levels already written.
					t.SaveToFile(index, Application.persistentDataPath, true);
					
					if (index + 1 > GameConstants.NUM_OF_LEVELS)
					{
						result = index + 1;
					}
				}
			}
		}
		return result;
	}
	
	#endregion Level
	
	/// <summary>
	/// The payload is LZ-compressed. The flags change only when the update goes beyond the built-in
	/// level count.
	/// </summary>
	public void UpdateFrom(byte[] bytes)
	{
		Debug.Log("Decompressing...");
		bytes = LZCompression.decompress(bytes);
		Debug.Log("Uncompressed size is " + bytes.Length);
		_updatedNumOfLevels = DeserializeLevelsUpdate(bytes);
		
		if (UpdatedNumOfLevels > GameConstants.NUM_OF_LEVELS)
		{
			// New levels count as unseen only if they exceed the count the player last
			// acknowledged.
			if (UpdatedNumOfLevels > LastLevelsCount)
			{
				_isFirstTimeSeeingNewLevels = true;
			}
			isUpdatedWithNewLevels = true;
			
			// Unlock any new levels that fall on already unlocked islands.
			if(MapViewManager.Instance != null && MapViewManager.Instance.gameObject.activeInHierarchy)
			{
				MapViewManager.Instance.RevealAnyNewIslands();
			}
		}
	}
	
	/// <summary>
	/// Retrieves the level count that existed the last time the player launched the game.
	/// As long as players have not viewed the new levels, the counter will remain the same.
	/// Returns the current level count when player session information is unavailable.
	/// </summary>
	/// <value>The updated levels count before last application session.</value>
	private int LastLevelsCount
	{
		// Defaults to the built-in level count when nothing has been stored.
		get { return AVPrefs.GetInt(LAST_LEVELS_COUNT_KEY, GameConstants.NUM_OF_LEVELS); }
		set
		{
			AVPrefs.SetInt(LAST_LEVELS_COUNT_KEY, value);
			// Saved immediately so the acknowledged count survives a restart.
			AVPrefs.Save();
		}
	}
	
	private bool _isFirstTimeSeeingNewLevels;
	public bool IsFirstTimeSeeingNewLevels
	{
		get { return _isFirstTimeSeeingNewLevels; }
		set
		{
			_isFirstTimeSeeingNewLevels = value;
			
			// Clearing the flag records the updated count as acknowledged, so a later UpdateFrom
			// with the same count does not set it again.
			if (!value)
			{
				LastLevelsCount = _updatedNumOfLevels;
			}
		}
	}
	
	public static List<int> GetListOfUpdatedLevelsIndices ()
	{
		List<int> indices = new List<int>();
		
		for (int i = 0; i < GameConstants.NUM_OF_LEVELS; i++)
		{
			var updateFile = String.Format("{0}/level_{1}_{2}.bytes", Application.persistentDataPath, i+1, "526");
			
			if (File.Exists(updateFile))
			{
				indices.Add(i);
			}
		}
		
		return indices;
	}
}
