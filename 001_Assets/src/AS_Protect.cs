/*
 * Encrypts and decrypts strings with Rijndael in CBC mode and exchanges the ciphertext as Base64.
 * SetKey and SetIV store the UTF-8 bytes of their strings in shared static fields, and keySize and
 * blockSize are read on each call. All four must be set before either method is used, with byte
 * lengths equal to the sizes in bits divided by eight. Both methods log any exception and return
 * an empty string instead of throwing.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;


internal class AS_Protect
{
	internal static string key = "";
	internal static string iv = "";
	private static byte[] KeyBytes;
	private static byte[] IVBytes;
	
	public static int keySize = 0;
	public static int blockSize = 0;

	internal static void SetKey(string _key)
	{
		key = _key;
		var utf8 = new UTF8Encoding();
		KeyBytes = utf8.GetBytes (key);
	}

	internal static void SetIV(string _iv)
	{
		iv = _iv;
		var utf8 = new UTF8Encoding();
		IVBytes = utf8.GetBytes (iv);
	}

	internal static string EncryptRJ256(string plainText)
	{
		byte[] encrypted;
		string encryptStr = "";
		try
		{
			using(RijndaelManaged crypto = new RijndaelManaged())
			{
				try
				{
					// Zero padding fills the last block with zero bytes, and decryption does not
					// remove them, so a decrypted string can end with '\0' characters.
					crypto.Padding = PaddingMode.Zeros;
					crypto.Mode = CipherMode.CBC;
					crypto.KeySize = keySize;
					crypto.BlockSize = blockSize;
					crypto.Key = KeyBytes;
					crypto.IV = IVBytes;
					
					MemoryStream msEncrypt = new MemoryStream();
					using(CryptoStream csEncrypt = new CryptoStream(msEncrypt, crypto.CreateEncryptor(KeyBytes, IVBytes), CryptoStreamMode.Write))
					{
						using(StreamWriter swEncrypt = new StreamWriter(csEncrypt))
						{
							swEncrypt.Write(plainText);
						}
						// The array is read only after the writer is disposed, because disposing
						// it flushes the CryptoStream and writes the final block.
						encrypted = msEncrypt.ToArray();
					}
				}
				finally
				{
					crypto.Clear();
				}
			}
			encryptStr = Convert.ToBase64String(encrypted);
		}
		catch(Exception e)
		{
			AS_Log.Error("ERROR: EncryptRJ256 error");
			AS_Log.Error("Exception:" + e.ToString());
		}
		
		return 	encryptStr;
	}

	internal static string DecryptRJ256(string input)
	{
		string decryptStr = "";
		try
		{
			// Input that is not valid Base64 throws here and ends in the empty-string return.
			byte[] srcBytes = Convert.FromBase64String(input);
			
			// Declare the RijndaelManaged object
			// used to decrypt the data.
			using(RijndaelManaged aesAlg = new RijndaelManaged())
			{
				try
				{
					aesAlg.Padding = PaddingMode.Zeros;
					aesAlg.Mode = CipherMode.CBC;
					aesAlg.KeySize = keySize;
					aesAlg.BlockSize = blockSize;
					aesAlg.Key = KeyBytes;
					aesAlg.IV = IVBytes;
					
					MemoryStream msDecrypt = new MemoryStream(srcBytes);
					using(CryptoStream csDecrypt = new CryptoStream(msDecrypt, aesAlg.CreateDecryptor(KeyBytes, IVBytes), CryptoStreamMode.Read))
					{
						using(StreamReader srDecrypt = new StreamReader(csDecrypt))
						{
							decryptStr = srDecrypt.ReadToEnd();
						}
					}
				}
				finally
				{
					aesAlg.Clear();
				}
			}
		}
		catch(Exception e)
		{
			AS_Log.Error("ERROR: DecryptRJ256 error");
			AS_Log.Error("Exception:" + e.ToString());
		}
		return decryptStr;
	}
}
