using System;
using System.IO;
using System.IO.Compression;

/// <summary>
/// Compressed blocks with a 9-byte header: a flags byte (bit 0 compressed, bit 1 long header,
/// bits 2-3 the level, bit 6 always set), the total size and the decompressed size as int32.
/// The payload is Deflate data, or the raw bytes when compressing does not make them smaller.
/// Decompress also reads the 3-byte header (one-byte sizes) of blocks under 256 bytes.
/// </summary>
public static class LZCompression
{
	private const int HEADER_SIZE = 9;

	public static byte[] compress(byte[] source, int level)
	{
		byte[] packed;
		using (MemoryStream output = new MemoryStream())
		{
			using (DeflateStream deflate = new DeflateStream(output, level >= 3 ? CompressionLevel.SmallestSize : CompressionLevel.Fastest))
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
		bool isLongHeader = (source[0] & 0x02) != 0;
		int headerSize = isLongHeader ? HEADER_SIZE : 3;
		int totalSize = isLongHeader ? BitConverter.ToInt32(source, 1) : source[1];
		int size = isLongHeader ? BitConverter.ToInt32(source, 5) : source[2];
		if (totalSize != source.Length || size < 0)
		{
			throw new FormatException("Compressed block sizes do not match its length.");
		}
		byte[] result = new byte[size];
		if ((source[0] & 0x01) == 0)
		{
			Buffer.BlockCopy(source, headerSize, result, 0, size);
			return result;
		}
		using (DeflateStream deflate = new DeflateStream(new MemoryStream(source, headerSize, source.Length - headerSize), CompressionMode.Decompress))
		{
			deflate.ReadExactly(result, 0, size);
		}
		return result;
	}
}
