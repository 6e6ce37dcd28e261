/*
 * Tests check that a saved level reloads with its changes, the word matcher accepts dictionary
 * words and notifies in the right order, LZ compression round-trips, and a seeded shuffle bag
 * draws fairly and repeats after serialization.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class WordsTests
{
	[Fact]
	public void LevelSavedBySaveToFileIsWhatLevelsManagerLoads()
	{
		LevelTemplate level = LevelsManager.GetLevel(2);
		// Guards the precondition that level 2 has 72 placeholders before it is changed and saved.
		Assert.Equal(72, level.placeHolders.Count);
		level.goldThreshold += 1;
		level.letterDistributionOverrides[0].amount = 7;
		level.SaveToFile(2, Application.persistentDataPath, true);
		// The finally block deletes this path even if an assertion fails, so the changed level is
		// not left behind for later GetLevel calls.
		string updateFile = Application.persistentDataPath + "/level_3_526.bytes";
		try
		{
			LevelTemplate loaded = LevelsManager.GetLevel(2);
			Assert.Equal(level.goldThreshold, loaded.goldThreshold);
			Assert.Equal(level.numOfMoves, loaded.numOfMoves);
			Assert.Equal(level.seed, loaded.seed);
			Assert.Equal(level.inGamePowerUps, loaded.inGamePowerUps);
			// Objectives, placeholders and tile weights are compared as tuples of fields, so the
			// check needs equal values, not the same instances.
			Assert.Equal(level.objectives.Select(o => (o.type, o.targetValue, o.textEnglish, o.tileColor)), loaded.objectives.Select(o => (o.type, o.targetValue, o.textEnglish, o.tileColor)));
			Assert.Equal(level.placeHolders.Select(p => (p.coordinates, p.placeHolderType, p.isChained)), loaded.placeHolders.Select(p => (p.coordinates, p.placeHolderType, p.isChained)));
			Assert.Equal(level.tileDistribution.Select(t => (t.tileType, t.probability)), loaded.tileDistribution.Select(t => (t.tileType, t.probability)));
			Assert.Equal(("s", 7), (loaded.letterDistributionOverrides[0].character, loaded.letterDistributionOverrides[0].amount));
		}
		finally
		{
			File.Delete(updateFile);
		}
	}

	[Fact]
	public void DictionaryAcceptsWordsAndRejectsOthers()
	{
		PlayerLoop.Reset();
		WordMatcher matcher = new GameObject("WordMatcher").AddComponent<WordMatcher>();
		// Polls every 10 ms for up to 500 tries, about five seconds, then goes on even if loading
		// never finished.
		for (int i = 0; i < 500 && !matcher.IsDictionaryLoaded; i++)
		{
			Thread.Sleep(10);
		}
		Assert.True(matcher.IsWordValid("house"));
		Assert.False(matcher.IsWordValid("hous"));
		Assert.False(matcher.IsWordValid("qzxv"));

		List<string> heard = new List<string>();
		// Each notification is recorded as "type:data" so the final assert can check both the
		// order and the word.
		NotificationCenter.OnNotificationDelegate listener = note => heard.Add(note.type + ":" + note.data);
		NotificationType[] types = { NotificationType.PreWordMatched, NotificationType.WordMatched, NotificationType.WordDoesNotExist };
		foreach (NotificationType type in types)
		{
			NotificationCenter.AddListener(listener, type);
		}
		// Each word is spelled one letter per AddJokerLetter post and then submitted; "cat" is
		// valid and "cta" is not.
		foreach (string word in new[] { "cat", "cta" })
		{
			foreach (char c in word)
			{
				NotificationCenter.Post(NotificationType.AddJokerLetter, c);
			}
			NotificationCenter.Post(NotificationType.ProcessWordImmediately);
		}
		NotificationCenter.Post(NotificationType.WordMatchAnimationComplete, "cat");
		foreach (NotificationType type in types)
		{
			NotificationCenter.RemoveListener(listener, type);
		}
		PlayerLoop.Reset();
		// WordMatched for "cat" comes last because it is posted only after
		// WordMatchAnimationComplete.
		Assert.Equal(new[] { "PreWordMatched:cat", "WordDoesNotExist:cta", "WordMatched:cat" }, heard);
	}

	[Fact]
	public void LZCompressionRoundTrips()
	{
		// Repeating the values 0 to 6 over 5000 bytes makes the input compressible, so the packed
		// output must be shorter.
		byte[] data = Enumerable.Range(0, 5000).Select(i => (byte)(i % 7)).ToArray();
		byte[] packed = LZCompression.compress(data, 3);
		Assert.True(packed.Length < data.Length);
		Assert.Equal(0x40 | 0x02 | 0x01, packed[0] & 0x43);
		Assert.Equal(data, LZCompression.decompress(packed));
		Assert.Equal(new byte[] { 1, 2, 3 }, LZCompression.decompress(new byte[] { 0x46, 12, 0, 0, 0, 3, 0, 0, 0, 1, 2, 3 }));
	}

	[Fact]
	public void ShuffleBagDrawsEachCopyOncePerRoundAndRepeatsWithItsSeed()
	{
		ShuffleBag<char> bag = new ShuffleBag<char>(4, new System.Random(5));
		bag.Add('a', 3);
		bag.Add('b', 1);
		// Four draws from three 'a' and one 'b' must use each copy exactly once, so the sorted
		// round is "aaab".
		string round = new string(Enumerable.Range(0, 4).Select(i => bag.Next()).ToArray());
		Assert.Equal("aaab", string.Concat(round.OrderBy(c => c)));

		MemoryStream stream = new MemoryStream();
		bag.Serialize(new BinaryWriter(stream), true);
		stream.Position = 0;
		ShuffleBag<char> copy = ShuffleBag<char>.Deserialize(new BinaryReader(stream));
		// Twelve more draws from the original and the deserialized copy must match, showing that
		// the bag's random state was carried over.
		Assert.Equal(Enumerable.Range(0, 12).Select(i => bag.Next()), Enumerable.Range(0, 12).Select(i => copy.Next()));
	}
}
