using System;
using System.Text;
using System.Security.Cryptography;

namespace EvbeDex.ZallaLio.Utilities
{
	/// <summary>
	/// Encrypts short texts, such as stored passwords, with a key string, giving Base64 text.
	/// </summary>
	public class Cryptography
	{
		/// <summary>
		/// Encrypts the UTF-8 bytes of plain with TripleDES under a key and IV derived from key.
		/// mode is not read: 0, the only value callers pass, is the only mode.
		/// </summary>
		public static string EncodeToBase64(int mode, string key, string plain)
		{
			using(TripleDES des = CreateCipher(key))
			using(ICryptoTransform encryptor = des.CreateEncryptor())
			{
				byte[] bytes = Encoding.UTF8.GetBytes(plain);
				return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
			}
		}

		/// <summary>
		/// Reverses EncodeToBase64; a wrong key or damaged data throws.
		/// </summary>
		public static string DecodeFromBase64(int mode, string key, string data)
		{
			using(TripleDES des = CreateCipher(key))
			using(ICryptoTransform decryptor = des.CreateDecryptor())
			{
				byte[] bytes = Convert.FromBase64String(data);
				return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
			}
		}

		private static TripleDES CreateCipher(string key)
		{
			// The same key string always derives the same key and IV, so stored values stay
			// readable.
			Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(key, Encoding.ASCII.GetBytes("ZallaLio"));
			TripleDES des = TripleDES.Create();
			des.Key = derive.GetBytes(24);
			des.IV = derive.GetBytes(8);
			return des;
		}
	}
}
