/*
 * Static helpers for MD5 digests of bytes and strings, uppercase hex rendering of those digests, a
 * character substitution scramble that also reverses the string, random password generation and
 * random hex tokens. The hash overloads funnel into GetHash(byte[], int, int), with each call
 * creating its own MD5 instance. Every string form funnels into GetHashString(byte[], int, int).
 * Scramble and descramble share the swapPairs table, reading it in opposite directions.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace SydaRel.API.Tools
{
	public class SydaRelCryptography
	{
		private SydaRelCryptography ()
		{
		}

		#region Public static methods

		public static int GetHashSize ()
		{
			MD5 md5 = MD5.Create ();

			// HashSize is in bits; MD5 reports 128, giving 16 bytes.
			if (md5.HashSize % 8 > 0)
				throw new ApplicationException ("Hash size is not byte-aligned.");

			return md5.HashSize / 8;
		}

		public static byte [] GetHash (byte [] source)
		{
			return GetHash (source, 0, source.Length);
		}

		public static byte [] GetHash (byte [] source, int offset, int count)
		{
			MD5 md5 = MD5.Create ();

			return md5.ComputeHash (source, offset, count);
		}

		public static byte [] GetHash (string source)
		{
			// Each char becomes two bytes, high byte first, so 'A' hashes the bytes 00 41 and the
			// result differs from GetHashStringASCII for the same text.
			return GetHash (Encoding.BigEndianUnicode.GetBytes (source));
		}

		public static string GetHashString (byte [] source)
		{
			return GetHashString (source, 0, source.Length);
		}

		public static string GetHashString (byte [] source, int offset, int count)
		{
			byte [] result = GetHash (source, offset, count);

			StringBuilder builder = new StringBuilder ();

			for (int i = 0; i < result.Length; i++)
			{
				// ToString("X") drops leading zeros, so 0x0A gives "A" and is padded to "0A"; a
				// 16-byte MD5 digest therefore yields 32 characters.
				string hex = result [i].ToString ("X");
				if (hex.Length == 1)
					hex = "0" + hex;

				builder.Append (hex);
			}

			return builder.ToString ();
		}

		public static string GetHashString (string source)
		{
			return GetHashString (Encoding.BigEndianUnicode.GetBytes (source));
		}

		public static string GetHashStringASCII (string source)
		{
			// Encoding.Default follows the machine's code page, so the same text can hash
			// differently on hosts with different defaults.
			return GetHashString (Encoding.Default.GetBytes (source));
		}

		#endregion

		/// <summary>
		/// Each entry is a two-char array: scrambling maps element 0 to element 1, and descrambling
		/// maps element 1 back to element 0. Lookups stop at the first matching entry in table
		/// order.
		/// </summary>
		static private object [] swapPairs = new object [] {
			new char [] { '1', '3' },
			new char [] { '2', '-' },
			new char [] { '3', 'Y' },
			new char [] { '4', '&' },
			new char [] { '5', 'k' },
			new char [] { '6', 'D' },
			new char [] { '7', 'E' },
			new char [] { '8', '8' },
			new char [] { '9', '5' },
			new char [] { '0', 'B' },

			new char [] { '-', '!' },
			new char [] { '!', '_' },
			new char [] { '@', 'b' },
			new char [] { '$', 'K' },
			new char [] { '%', 'G' },
			new char [] { '^', 'v' },
			new char [] { '&', '+' },
			new char [] { '*', ';' },
			new char [] { '(', 'N' },
			new char [] { ')', 'R' },
			new char [] { '_', '7' },
			new char [] { '+', 'Z' },
			new char [] { ']', 'z' },
			new char [] { '[', '$' },
			new char [] { '{', ':' },
			new char [] { '}', 'A' },
			new char [] { '\'', 'x' },
			new char [] { ';', 'a' },
			new char [] { '"', 'r' },
			new char [] { ':', '.' },
			new char [] { '/', '4' },
			new char [] { '.', 'U' },
			new char [] { '\\', '<' },
			new char [] { '|', 's' },
			new char [] { '<', '|' },
			new char [] { '>', 'n' },
			new char [] { 'm', '\'' },
			new char [] { 'n', '"' },
			new char [] { 'b', 'p' },
			new char [] { 'v', '[' },
			new char [] { 'c', 'T' },
			new char [] { 'x', 'I' },
			new char [] { 'z', 'q' },
			new char [] { 'a', 'V' },
			new char [] { 's', 'i' },
			new char [] { 'd', '}' },
			new char [] { 'f', 'o' },
			new char [] { 'g', ']' },
			new char [] { 'h', 'h' },
			new char [] { 'j', 'l' },
			new char [] { 'k', '^' },
			new char [] { 'l', '~' },
			new char [] { 'p', 'w' },
			new char [] { 'o', '{' },
			new char [] { 'i', '*' },
			new char [] { 'u', '1' },
			new char [] { 'y', 'C' },
			new char [] { 't', '2' },
			new char [] { 'r', 'H' },
			new char [] { 'e', 'j' },
			new char [] { 'w', 'X' },
			new char [] { 'q', 'u' },
			new char [] { 'Q', 'f' },
			new char [] { 'W', 'e' },
			new char [] { 'E', 'S' },
			new char [] { 'R', '`' },
			new char [] { 'T', 'm' },
			new char [] { 'Y', 'P' },
			new char [] { 'U', '%' },
			new char [] { 'I', 'c' },
			new char [] { 'O', 'M' },
			new char [] { 'P', '9' },
			new char [] { 'L', 'L' },
			new char [] { 'K', '\\' },
			new char [] { 'J', '@' },
			new char [] { 'H', 'W' },
			new char [] { 'G', 'd' },
			new char [] { 'F', 'y' },
			new char [] { 'D', 'g' },
			new char [] { 'S', '/' },
			new char [] { 'A', 'J' },
			new char [] { 'Z', 'Q' },
			new char [] { 'X', ')' },
			new char [] { 'C', 'O' },
			new char [] { 'V', '0' },
			new char [] { 'B', '6' },
			new char [] { 'N', '>' },
			new char [] { 'M', 't' },
			new char [] { '`', 'F' },
			new char [] { '~', '(' },
		};

		/// <summary>
		/// Linear scan over the table; a char absent from column 0 is returned unchanged.
		/// </summary>
		static private char ScrambleChar (char inp)
		{
			for (int i = 0; i < swapPairs.Length; i++)
			{
				char [] pair = swapPairs [i] as char [];
				if (pair [0] == inp)
					return pair [1];
			}

			return inp;
		}

		static private char DeScrambleChar (char inp)
		{
			for (int i = 0; i < swapPairs.Length; i++)
			{
				char [] pair = swapPairs [i] as char [];
				if (pair [1] == inp)
					return pair [0];
			}

			return inp;
		}

		/// <summary>
		/// Walks the input from the last char to the first, so the output is the reversed string
		/// with each char substituted. For example, "ab" becomes ScrambleChar('b') followed by
		/// ScrambleChar('a'). Null yields null, and empty yields empty.
		/// </summary>
		public static string SimpleScramble (string originString)
		{
			if (originString == null)
				return null;

			StringBuilder builder = new StringBuilder ();

			for (int i = originString.Length - 1; i >= 0; i--)
			{
				builder.Append (ScrambleChar (originString [i]));
			}

			return builder.ToString ();
		}

		public static string SimpleDeScramble (string scrambledString)
		{
			if (scrambledString == null)
				return null;

			StringBuilder builder = new StringBuilder ();

			// Reading backwards again undoes the reversal made by SimpleScramble.
			for (int i = scrambledString.Length - 1; i >= 0; i--)
			{
				builder.Append (DeScrambleChar (scrambledString [i]));
			}

			return builder.ToString ();
		}

		/// <summary>
		/// Draws 1024 random bytes at a time and keeps only those in the accepted set, discarding
		/// the rest, so each kept char is equally likely among accepted values. It returns only
		/// once the string holds exactly length chars and otherwise keeps drawing new buffers.
		/// </summary>
		public static string GenerateStrongPassword (int length)
		{
			RandomNumberGenerator rnd = RandomNumberGenerator.Create ();
			string str = "";

			while (true)
			{
				byte [] buffer = new byte [1024];
				rnd.GetBytes (buffer);

				foreach (byte b in buffer)
				{
					// Accepts ASCII lowercase letters, uppercase letters, digits and a fixed list
					// of punctuation codes.
					if ((b >= 97 && b <= 122) ||
						(b >= 65 && b <= 90) ||
						(b >= 48 && b <= 57) ||
						b == 95 || b == 40 || b == 41 || b == 42 || b == 38 || b == 94 || b == 37 || b == 35 || b == 64 || b == 33 || b == 46 || b == 44 || b == 91 || b == 93)
					{
						str += Encoding.ASCII.GetString (new byte [] { b });

						if (str.Length == length)
							return str;
					}
				}
			}
		}

		public static string GetRandomHex ()
		{
			// The 16 bytes of a new Guid are hashed, so the result is a 32-char uppercase hex
			// string.
			return GetHashString (Guid.NewGuid ().ToByteArray ());
		}
	}
}
