// Stand-in for UnityEngine.Texture, Texture2D and TextureFormat. Nothing renders, so a texture is
// its size and pixels; images read from files keep their size but not their content (blank placeholder).
using System;
using System.IO;
using System.IO.Compression;
namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		Color32[] _pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		// Pixels are kept as RGBA whatever the format.
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) => Resize(width, height);

		void Resize(int w, int h)
		{
			width = w;
			height = h;
			_pixels = new Color32[Math.Max(0, w * h)];
		}

		// Reads a rectangle of the screen into the texture at (destX, destY). Nothing is drawn, so the
		// screen is black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height && destY + y < height; y++)
				for (int x = 0; x < (int)source.width && destX + x < width; x++)
					_pixels[(destY + y) * width + destX + x] = new Color32(0, 0, 0, 255);
		}

		// Uploads the pixels to the graphics card: there is none.
		public void Apply() { }

		// Takes the size of a PNG or JPEG image; its pixels stay blank. False when the bytes are no image.
		public bool LoadImage(byte[] data)
		{
			if (!ImageSize(data, out int w, out int h)) return false;
			Resize(w, h);
			return true;
		}

		static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null || d.Length < 24) return false;
			if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
				h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
				return true;
			}
			if (d[0] != 0xFF || d[1] != 0xD8) return false;
			// JPEG: walk the segments to a start-of-frame marker (C0..CF less C4, C8, CC).
			for (int i = 2; i + 8 < d.Length;)
			{
				if (d[i] != 0xFF) return false;
				byte m = d[i + 1];
				if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
				{
					h = d[i + 5] << 8 | d[i + 6];
					w = d[i + 7] << 8 | d[i + 8];
					return true;
				}
				i += 2 + (d[i + 2] << 8 | d[i + 3]);
			}
			return false;
		}

		// A PNG (8-bit RGBA) of the pixels, rows top first.
		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++)
				{
					Color32 c = _pixels[y * width + x];
					raw.Write(new[] { c.r, c.g, c.b, c.a });
				}
			}
			var png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
			var ihdr = new byte[13];
			WriteInt(ihdr, 0, width);
			WriteInt(ihdr, 4, height);
			ihdr[8] = 8;
			ihdr[9] = 6;
			WriteChunk(png, "IHDR", ihdr);
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
			WriteChunk(png, "IDAT", z.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// A baseline JPEG of the pixels at the block level: each 8 x 8 block keeps its mean colour (its
		// DC term; no finer detail), in YCbCr with unit quantisation.
		public byte[] EncodeToJPG()
		{
			var o = new MemoryStream();
			void Seg(int marker, params byte[] body)
			{
				o.Write(new byte[] { 0xFF, (byte)marker, (byte)((body.Length + 2) >> 8), (byte)(body.Length + 2) });
				o.Write(body);
			}
			o.Write(new byte[] { 0xFF, 0xD8 });
			var dqt = new byte[65];
			for (int i = 1; i < 65; i++) dqt[i] = 1;
			Seg(0xDB, dqt);
			Seg(0xC0, 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3, 1, 0x11, 0, 2, 0x11, 0, 3, 0x11, 0);
			// DC codes: 4 bits each for sizes 0..11; AC: the end-of-block code alone, one bit.
			var dht = new byte[1 + 16 + 12 + 1 + 16 + 1];
			dht[4] = 12;
			for (int i = 0; i < 12; i++) dht[17 + i] = (byte)i;
			dht[29] = 0x10;
			dht[30] = 1;
			Seg(0xC4, dht);
			Seg(0xDA, 3, 1, 0, 2, 0, 3, 0, 0, 63, 0);
			int acc = 0, bits = 0;
			void Put(int value, int n)
			{
				for (int i = n - 1; i >= 0; i--)
				{
					acc = acc << 1 | (value >> i & 1);
					if (++bits < 8) continue;
					o.WriteByte((byte)acc);
					if (acc == 0xFF) o.WriteByte(0);
					acc = bits = 0;
				}
			}
			var prev = new int[3];
			for (int by = 0; by < height; by += 8)
				for (int bx = 0; bx < width; bx += 8)
				{
					var sum = new double[3];
					for (int y = by; y < by + 8; y++)
						for (int x = bx; x < bx + 8; x++)
						{
							Color32 c = _pixels[(height - 1 - Math.Min(y, height - 1)) * width + Math.Min(x, width - 1)];
							sum[0] += 0.299 * c.r + 0.587 * c.g + 0.114 * c.b - 128;
							sum[1] += -0.1687 * c.r - 0.3313 * c.g + 0.5 * c.b;
							sum[2] += 0.5 * c.r - 0.4187 * c.g - 0.0813 * c.b;
						}
					for (int k = 0; k < 3; k++)
					{
						int dc = (int)Math.Round(sum[k] / 8), diff = dc - prev[k], size = 0;
						prev[k] = dc;
						while (Math.Abs(diff) >> size != 0) size++;
						Put(size, 4);
						Put(diff >= 0 ? diff : diff - 1, size);
						Put(0, 1);
					}
				}
			Put(0x7F, (8 - bits) % 8);
			o.Write(new byte[] { 0xFF, 0xD9 });
			return o.ToArray();
		}

		static void WriteInt(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			var head = new byte[8];
			WriteInt(head, 0, data.Length);
			for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
			s.Write(head);
			s.Write(data);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + data.Length; i++)
			{
				crc ^= i < 8 ? head[i] : data[i - 8];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			var tail = new byte[4];
			WriteInt(tail, 0, (int)~crc);
			s.Write(tail);
		}
	}
}
