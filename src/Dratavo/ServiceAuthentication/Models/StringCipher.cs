/*
 * Reversibly scrambles strings with a stream cipher built on a permutation of all 256 byte values.
 * A constructor turns the key, given as raw bytes or hex text, into that permutation in _state.
 * Encrypt and Decrypt each run on their own copy of it, so every call starts from the same state
 * and one instance can be reused. Encrypt puts four random bytes in front of the text, transforms
 * the result and returns Base64; Decrypt undoes the transform and drops those four bytes.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Dratavo.ServiceAuthentication.Models
{
	/// <summary>
	/// Encodes and decodes strings
	/// </summary>
	public class StringCipher
	{
		#region Constants
		private const int HexBase      = 16;
		private const int PaddingSize  = 4;
		private const int StateSize    = 256;
		#endregion

		#region Static Methods
		/// <summary>
		/// Decodes a hex string.
		/// </summary>
		public static byte[] HexStringToByteArray(string pHex)
		{
			int pLength = pHex.Length;
			// Two hex digits make one byte, so "0aff" (length 4) yields a two-byte array {0x0A,
			// 0xFF}.
			byte[] result = new byte[((pLength) + 1) / 2];
			int index     = 0;
			while (index < pLength)
			{
				result[index / 2]
					= Convert.ToByte(pHex.Substring(index, 2), HexBase);
				index += 2;
			}

			return result;
		}
		#endregion

		#region Fields
		/// <summary>
		/// Key-derived permutation, filled once by InitializeState and after that only read,
		/// because Encrypt and Decrypt copy it before use.
		/// </summary>
		private readonly byte[] _state = new byte[StateSize];
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="StringCipher"/> class.
		/// </summary>
		public StringCipher(byte[] pKey)
		{
			this.InitializeState(pKey);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StringCipher"/> class.
		/// </summary>
		public StringCipher(string pKey)
		{
			this.InitializeState(HexStringToByteArray(pKey));
		}
		#endregion

		#region Private Methods
		private void InitializeState(byte[] pKey)
		{
			// Create a mapping with all the available bytes.
			byte left = 0;
			// Builds the identity permutation: the byte counter runs from 0 to 255, and the loop
			// stops when it wraps back to 0.
			do
			{
				_state[left] = left;
				left = (byte)(left + 1);
			}
			while (left != 0);

			// Reuse the left value.
			left = 0;

			// Create a new variable to handle the right side.
			byte right = 0;
			// Seed the initial state with the key.

			byte tempSwapValue = 0;
			// Mixes the key in by swapping entries. left steps by two, so 128 passes over the even
			// indices run before it wraps to 0. An empty key makes the modulo divide by zero.
			do
			{
				right += _state[left];
				right = (byte)(right + pKey[left % pKey.Length]);

				tempSwapValue = _state[left];
				_state[left]  = _state[right];
				_state[right] = tempSwapValue;

				left += 2;
			}
			while (left != 0);
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Encrypts the string.
		/// </summary>
		public string Encrypt(string pString)
		{
			byte[] state   = new byte[StateSize];
			byte[] padding = new byte[PaddingSize];
			byte[] bytes   = Encoding.UTF8.GetBytes(pString);
			byte[] data    = new byte[PaddingSize + bytes.Length];
			// Copying the permutation keeps _state unchanged, so the next call starts from the
			// same permutation.
			Buffer.BlockCopy(_state, 0, state, 0, state.Length);
			using (var random = new RNGCryptoServiceProvider())
			{
				random.GetBytes(padding);
			}
			// The random prefix makes the same input encrypt to different output on each call.
			Buffer.BlockCopy(padding, 0, data, 0, PaddingSize);
			Buffer.BlockCopy(bytes, 0, data, PaddingSize, bytes.Length);
			Encrypt(state, data);
			return Convert.ToBase64String(data);
		}

		/// <summary>
		/// Decrypts the string.
		/// </summary>
		public string Decrypt(string pString)
		{
			byte[] source = this._state;
			byte[] state  = new byte[source.Length];
			byte[] pData  = Convert.FromBase64String(pString);
			Buffer.BlockCopy(source, 0, state, 0, state.Length);
			Decrypt(state, pData);
			// Skips the four padding bytes that Encrypt put in front of the text.
			return Encoding.UTF8.GetString(pData, PaddingSize, pData.Length - PaddingSize);
		}

		private static void Encrypt(byte[] pState, byte[] pData)
		{
			byte previous = 255;
			int left      = 0;
			int right     = 0;
			for (int i = 0; i < pData.Length; i++)
			{
				left  = (left + 1) % StateSize;
				right = (right + pState[left]) % StateSize;
				byte swap = pState[left];
				pState[left]  = pState[right];
				pState[right] = swap;
				// Each byte is XORed with a keystream byte and then with the previous output byte,
				// which starts at 255.
				pData[i]    ^= pState[(pState[left] + pState[right]) % StateSize];
				pData[i]    ^= previous;
				previous    = pData[i];
			}
		}

		private static void Decrypt(byte[] pState, byte[] pData)
		{
			byte previous = 255;
			int left      = 0;
			int right     = 0;
			for (int i = 0; i < pData.Length; i++)
			{
				left  = (left + 1) % StateSize;
				right = (right + pState[left]) % StateSize;
				byte swap = pState[left];
				pState[left]  = pState[right];
				pState[right] = swap;
				// Saves the incoming ciphertext byte before it is overwritten, because the chain
				// in Encrypt links ciphertext bytes, not plaintext bytes.
				swap         = pData[i];
				pData[i]    ^= pState[(pState[left] + pState[right]) % StateSize];
				pData[i]    ^= previous;
				previous    = swap;
			}
		}
		#endregion
	}
}
