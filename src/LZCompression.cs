using System;
using System.IO;
using System.IO.Compression;

/// <summary>
/// Compressed blocks with a 9-byte header: a flags byte (bit 0 compressed, bit 1 long header,
/// bits 2-3 the level, bit 6 always set), the total size and the decompressed size as int32.
/// The payload is Deflate data, or the raw bytes when compressing does not make them smaller.
/// </summary>
public static class LZCompression
{
	private const int HEADER_SIZE = 9;

	public static byte[] compress(byte[] source, int level)
	{
		byte[] packed;
		using (MemoryStream output = new MemoryStream())
		{
			using (DeflateStream deflate = new DeflateStream(output, CompressionLevel.SmallestSize))
			{
				deflate.Write(source, 0, source.Length);
			}
			packed = output.ToArray();
		}
		bool isCompressed = packed.Length < source.Length;
		byte[] payload = isCompressed ? packed : source;
		byte[] result = new byte[HEADER_SIZE + payload.Length];
		result[0] = (byte)(0x40 | 0x02 | ((level >= 3 ? 3 : 1) << 2) | (isCompressed ? 1 : 0));
		BitConverter.GetBytes(result.Length).CopyTo(result, 1);
		BitConverter.GetBytes(source.Length).CopyTo(result, 5);
		Buffer.BlockCopy(payload, 0, result, HEADER_SIZE, payload.Length);
		return result;
	}

	public static byte[] decompress(byte[] source)
	{
		int totalSize = BitConverter.ToInt32(source, 1);
		int size = BitConverter.ToInt32(source, 5);
		if (totalSize != source.Length || size < 0)
		{
			throw new FormatException("Compressed block sizes do not match its length.");
		}
		byte[] result = new byte[size];
		if ((source[0] & 0x01) == 0)
		{
			Buffer.BlockCopy(source, HEADER_SIZE, result, 0, size);
			return result;
		}
		using (DeflateStream deflate = new DeflateStream(new MemoryStream(source, HEADER_SIZE, source.Length - HEADER_SIZE), CompressionMode.Decompress))
		{
			deflate.ReadExactly(result, 0, size);
		}
		return result;
	}
}
