/*
 * Stores and reads PlayerPrefs values either directly or through AES-GCM. The secure setters turn
 * ints and floats into invariant-culture strings, encrypt them with a fresh nonce, and store
 * nonce, tag and ciphertext together as one Base64 string. The secure getters undo these steps and
 * return the caller's default if any step throws. The plain methods pass straight through to
 * PlayerPrefs.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

using UnityEngine;

namespace TemplateValsanix
{
	/// <summary>
	/// Static access to PlayerPrefs. The Secure variants store the value encrypted and
	/// authenticated (AES-GCM), so it can neither be read nor edited in the stored prefs. A value
	/// that is missing or does not decrypt gives the default.
	/// </summary>
	public static class PlayerPrefsWrapper
	{
		private const int NONCE_SIZE = 12;
		private const int TAG_SIZE = 16;

		/// <summary>
		/// The 32 bytes make this an AES-256 key, shared by every secure read and write.
		/// </summary>
		private static readonly byte[] m_vKey =
		{
			0x00, 0x19, 0xB5, 0xCB, 0x4A, 0xE9, 0x25, 0xBA, 0x39, 0xAF, 0x50, 0x2D, 0xF5, 0x49, 0xE7, 0x20,
			0xBE, 0x18, 0xD4, 0x26, 0xA3, 0x40, 0x3E, 0xBC, 0x02, 0xB6, 0x49, 0x69, 0xAE, 0x65, 0xDD, 0x15,
		};

		public static void SetString(string strKey, string strValue)
		{
			PlayerPrefs.SetString(strKey, strValue);
		}

		public static string GetString(string strKey, string strDefault)
		{
			return PlayerPrefs.GetString(strKey, strDefault);
		}

		public static void SetInt(string strKey, int nValue)
		{
			PlayerPrefs.SetInt(strKey, nValue);
		}

		public static int GetInt(string strKey, int nDefault)
		{
			return PlayerPrefs.GetInt(strKey, nDefault);
		}

		public static void SetStringSecure(string strKey, string strValue)
		{
			byte[] vPlain = Encoding.UTF8.GetBytes(strValue ?? string.Empty);
			// The stored layout is nonce, tag, then ciphertext, which is as long as the plaintext.
			// For example, "42" becomes 12 + 16 + 2 = 30 bytes, which is 40 Base64 characters.
			byte[] vData = new byte[NONCE_SIZE + TAG_SIZE + vPlain.Length];
			// A new random nonce on each write makes the same value store as different text each
			// time, since GCM needs a unique nonce per key.
			RandomNumberGenerator.Fill(vData.AsSpan(0, NONCE_SIZE));
			using (AesGcm cAes = new AesGcm(m_vKey, TAG_SIZE))
			{
				cAes.Encrypt(vData.AsSpan(0, NONCE_SIZE), vPlain, vData.AsSpan(NONCE_SIZE + TAG_SIZE), vData.AsSpan(NONCE_SIZE, TAG_SIZE));
			}
			PlayerPrefs.SetString(strKey, Convert.ToBase64String(vData));
		}

		public static string GetStringSecure(string strKey, string strDefault)
		{
			try
			{
				byte[] vData = Convert.FromBase64String(PlayerPrefs.GetString(strKey, string.Empty));
				// Data shorter than 28 bytes gives a negative size here and throws; an empty array
				// gives −28.
				byte[] vPlain = new byte[vData.Length - NONCE_SIZE - TAG_SIZE];
				using (AesGcm cAes = new AesGcm(m_vKey, TAG_SIZE))
				{
					cAes.Decrypt(vData.AsSpan(0, NONCE_SIZE), vData.AsSpan(NONCE_SIZE + TAG_SIZE), vData.AsSpan(NONCE_SIZE, TAG_SIZE), vPlain);
				}
				return Encoding.UTF8.GetString(vPlain);
			}
			catch (Exception)
			{
				// A missing key gives an empty array, and an edited value fails to decode or to authenticate.
				return strDefault;
			}
		}

		public static void SetIntSecure(string strKey, int nValue)
		{
			SetStringSecure(strKey, nValue.ToString(CultureInfo.InvariantCulture));
		}

		public static int GetIntSecure(string strKey, int nDefault)
		{
			int nValue;
			// Passing null as the default means a failed read makes TryParse return false, so
			// nDefault is used.
			return int.TryParse(GetStringSecure(strKey, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue) ? nValue : nDefault;
		}

		public static void SetFloatSecure(string strKey, float fValue)
		{
			// "R" formatting lets the parsed float equal the stored one exactly.
			SetStringSecure(strKey, fValue.ToString("R", CultureInfo.InvariantCulture));
		}

		public static float GetFloatSecure(string strKey, float fDefault)
		{
			float fValue;
			return float.TryParse(GetStringSecure(strKey, null), NumberStyles.Float, CultureInfo.InvariantCulture, out fValue) ? fValue : fDefault;
		}
	}
}
