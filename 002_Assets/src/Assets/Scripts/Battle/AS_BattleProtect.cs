using System;
using System.Security.Cryptography;
using System.Text;

// Encrypts the battle snapshot file: Rijndael (CBC, PKCS7) with the scene's key and IV, as Base64 text
public static class AS_BattleProtect
{
	public static int keySize = 256;
	public static int blockSize = 128;
	private static string key;
	private static string iv;

	// the sizes may be set after the key and IV: both are fitted to them when used
	public static void SetKey(string k)
	{
		key = k;
	}

	public static void SetIV(string v)
	{
		iv = v;
	}

	private static byte[] Fit(string s, int size)
	{
		byte[] b = new byte[size];
		byte[] src = Encoding.UTF8.GetBytes(s ?? string.Empty);
		Array.Copy(src, b, Math.Min(src.Length, size));
		return b;
	}

	private static Aes Create()
	{
		Aes aes = Aes.Create();
		aes.KeySize = keySize;
		aes.BlockSize = blockSize;
		aes.Mode = CipherMode.CBC;
		aes.Padding = PaddingMode.PKCS7;
		aes.Key = Fit(key, keySize / 8);
		aes.IV = Fit(iv, blockSize / 8);
		return aes;
	}

	public static string EncryptRJ256(string text)
	{
		using (Aes aes = Create())
		using (ICryptoTransform t = aes.CreateEncryptor()) {
			byte[] src = Encoding.UTF8.GetBytes(text);
			return Convert.ToBase64String(t.TransformFinalBlock(src, 0, src.Length));
		}
	}

	// an unreadable text gives an empty string (the caller then reads the file as plain JSON)
	public static string DecryptRJ256(string text)
	{
		try {
			using (Aes aes = Create())
			using (ICryptoTransform t = aes.CreateDecryptor()) {
				byte[] src = Convert.FromBase64String(text);
				return Encoding.UTF8.GetString(t.TransformFinalBlock(src, 0, src.Length));
			}
		}
		catch (Exception) {
			return string.Empty;
		}
	}
}
