using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class WordsTests
{
	[Fact]
	public void LZCompressionRoundTrips()
	{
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
		string round = new string(Enumerable.Range(0, 4).Select(i => bag.Next()).ToArray());
		Assert.Equal("aaab", string.Concat(round.OrderBy(c => c)));

		MemoryStream stream = new MemoryStream();
		bag.Serialize(new BinaryWriter(stream), true);
		stream.Position = 0;
		ShuffleBag<char> copy = ShuffleBag<char>.Deserialize(new BinaryReader(stream));
		Assert.Equal(Enumerable.Range(0, 12).Select(i => bag.Next()), Enumerable.Range(0, 12).Select(i => copy.Next()));
	}
}
