using System.IO;
using System.Text;

namespace Dratavo.Hashing
{
	/// <summary>
	/// MurmurHash2 (32 bit, seed 1) over bytes, strings and files: the fingerprint of mod files.
	/// Normalized hashes skip whitespace bytes (tab, line feed, carriage return, space), so a file
	/// hashes the same whatever its line endings.
	/// </summary>
	public static class MurmurHash2
	{
		private const uint Seed = 1;
		private const uint M = 0x5bd1e995;
		private const int R = 24;

		public static long ComputeNormalizedFileHash(string path)
		{
			return ComputeFileHash(path, true);
		}

		public static long ComputeFileHash(string path, bool normalize)
		{
			return ComputeHash(File.ReadAllBytes(path), normalize);
		}

		public static long ComputeHash(string input, bool normalize)
		{
			return ComputeHash(Encoding.UTF8.GetBytes(input ?? string.Empty), normalize);
		}

		public static long ComputeHash(byte[] input, bool normalize)
		{
			if (normalize)
			{
				input = Normalize(input);
			}

			int length = input.Length;
			uint h = Seed ^ (uint)length;
			int i = 0;
			for (; length - i >= 4; i += 4)
			{
				uint k = (uint)(input[i] | input[i + 1] << 8 | input[i + 2] << 16 | input[i + 3] << 24);
				k *= M;
				k ^= k >> R;
				k *= M;
				h *= M;
				h ^= k;
			}

			switch (length - i)
			{
				case 3:
					h ^= (uint)(input[i] | input[i + 1] << 8);
					h ^= (uint)input[i + 2] << 16;
					h *= M;
					break;
				case 2:
					h ^= (uint)(input[i] | input[i + 1] << 8);
					h *= M;
					break;
				case 1:
					h ^= input[i];
					h *= M;
					break;
			}

			h ^= h >> 13;
			h *= M;
			h ^= h >> 15;
			return h;
		}

		private static bool IsWhitespace(byte b)
		{
			return b == 9 || b == 10 || b == 13 || b == 32;
		}

		private static byte[] Normalize(byte[] input)
		{
			var result = new MemoryStream(input.Length);
			foreach (byte b in input)
			{
				if (!IsWhitespace(b))
				{
					result.WriteByte(b);
				}
			}
			return result.ToArray();
		}
	}
}
