/*
 * Wraps Rijndael, with its default CBC mode and PKCS7 padding, in encrypt and decrypt pairs that
 * take either the built-in IV or a caller's vector string. Key and vector strings are space-padded
 * and cut to 16 ASCII bytes, so only their first 16 characters matter and keys are 128 bits.
 * Failures inside the cipher step return null instead of throwing, so callers check the result.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace iTunesAnalyze.Util.AES
{
	/// <summary>
	/// 使用AES算法Rijndael加密字符串
	/// </summary>
	public class AESEncryptDecrypt
	{
		/// <summary>
		/// Shared IV for both two-argument overloads, copied into a local array before each use;
		/// data encrypted with one is decrypted with the other and the same key.
		/// </summary>
		private static byte[] _iV = new byte[] { 0x55, 0x3c, 0x0c, 0x74, 0x63, 0xbd, 0xad, 0x13, 0x8a, 0xb7, 
			0xe8, 0xf8, 0x52, 0xe8, 0xc8, 0xf2 };

		/// <summary>
		/// 加密字节数组
		/// </summary>
		public static byte[] AESEncrypt(byte[] Data, string Key)
		{
			byte[] bKey = new byte[16];
			// "abc" becomes "abc" plus 13 spaces, a 20-character key keeps its first 16, and
			// non-ASCII characters become '?'. This runs before the try, so a null Key throws
			// rather than returning null.
			Array.Copy(Encoding.ASCII.GetBytes(Key.PadRight(bKey.Length)), bKey, bKey.Length);
			byte[] bVector = new byte[16];
			Array.Copy(_iV, bVector, bVector.Length);

			byte[] Result = null;

			Rijndael Aes = Rijndael.Create();

			try
			{
				using (MemoryStream memStream = new MemoryStream())
				{
					using (CryptoStream csEncrypt = new CryptoStream(memStream, Aes.CreateEncryptor(bKey, bVector), CryptoStreamMode.Write))
					{
						csEncrypt.Write(Data, 0, Data.Length);
						///流写入下层存储
						csEncrypt.FlushFinalBlock();
						// Read after FlushFinalBlock has written the last padded block, so the
						// output is the input length rounded up to the next multiple of 16, e.g.
						// 16 bytes in give 32 out.
						Result = memStream.ToArray();
					}
				}
			}
			catch
			{
				Result = null;
			}

			return Result;
		}

		/// <summary>
		/// 加密字节数组
		/// </summary>
		public static byte[] AESEncrypt(byte[] Data, string Key, string Vector)
		{
			byte[] bKey = new byte[16];
			Array.Copy(Encoding.ASCII.GetBytes(Key.PadRight(bKey.Length)), bKey, bKey.Length);
			byte[] bVector = new byte[16];
			// The vector string is fitted to 16 bytes the same way as the key.
			Array.Copy(Encoding.ASCII.GetBytes(Vector.PadRight(bVector.Length)), bVector, bVector.Length);

			byte[] Result = null;

			Rijndael Aes = Rijndael.Create();

			try
			{
				using (MemoryStream memStream = new MemoryStream())
				{
					using (CryptoStream csEncrypt = new CryptoStream(memStream, Aes.CreateEncryptor(bKey, bVector), CryptoStreamMode.Write))
					{
						csEncrypt.Write(Data, 0, Data.Length);
						///流写入下层存储
						csEncrypt.FlushFinalBlock();
						Result = memStream.ToArray();
					}
				}
			}
			catch
			{
				Result = null;
			}

			return Result;
		}

		/// <summary>
		/// 解密字节数组
		/// </summary>
		public static byte[] AESDecrypt(byte[] Data, string Key)
		{
			byte[] bKey = new byte[16];
			Array.Copy(Encoding.ASCII.GetBytes(Key.PadRight(bKey.Length)), bKey, bKey.Length);
			byte[] bVector = new byte[16];
			Array.Copy(_iV, bVector, bVector.Length);

			byte[] Result = null;

			Rijndael Aes = Rijndael.Create();

			try
			{
				using (MemoryStream memStream = new MemoryStream(Data))
				{
					using (CryptoStream csDecrypt = new CryptoStream(memStream, Aes.CreateDecryptor(bKey, bVector), CryptoStreamMode.Read))
					{
						//防止读取已解密后的多余字节的报错。
						using (MemoryStream outStream = new MemoryStream())
						{
							byte[] tmpBytes = new byte[1024];
							int len = 0;
							// Reads 1 KB chunks until Read returns 0, since the plaintext length
							// is not known in advance; a wrong key or damaged data usually raises
							// a padding error here, which yields null.
							while ((len = csDecrypt.Read(tmpBytes, 0, tmpBytes.Length)) > 0)
							{
								outStream.Write(tmpBytes, 0, len);
							}

							Result = outStream.ToArray();
						}
					}
				}
			}
			catch
			{
				Result = null;
			}

			return Result;
		}

		/// <summary>
		/// 解密字节数组
		/// </summary>
		public static byte[] AESDecrypt(byte[] Data, string Key, string Vector)
		{
			byte[] bKey = new byte[16];
			Array.Copy(Encoding.ASCII.GetBytes(Key.PadRight(bKey.Length)), bKey, bKey.Length);
			byte[] bVector = new byte[16];
			Array.Copy(Encoding.ASCII.GetBytes(Vector.PadRight(bVector.Length)), bVector, bVector.Length);

			byte[] Result = null;

			Rijndael Aes = Rijndael.Create();

			try
			{
				using (MemoryStream memStream = new MemoryStream(Data))
				{
					using (CryptoStream csDecrypt = new CryptoStream(memStream, Aes.CreateDecryptor(bKey, bVector), CryptoStreamMode.Read))
					{
						//防止读取已解密后的多余字节的报错。
						using (MemoryStream outStream = new MemoryStream())
						{
							byte[] tmpBytes = new byte[1024];
							int len = 0;
							while ((len = csDecrypt.Read(tmpBytes, 0, tmpBytes.Length)) > 0)
							{
								outStream.Write(tmpBytes, 0, len);
							}

							Result = outStream.ToArray();
						}
					}
				}
			}
			catch
			{
				Result = null;
			}

			return Result;
		}
	}

}
