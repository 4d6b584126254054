// Stands in for System.Security.Cryptography.ProtectedData (Windows DPAPI) where DPAPI is not supported
// (036 references this project instead of the package when not built on Windows).
// Data is encrypted with AES-256-GCM (the entropy is authenticated as associated data) under a random
// 32-byte key kept in a key file that is created on first use (mode 0600):
//   $PROTECTEDDATA_KEY_FOLDER, else <LocalApplicationData>/ProtectedData (~/.local/share/ProtectedData),
//   else <temp>/ProtectedData; file machine.key (LocalMachine) or user.key (CurrentUser).
// All processes that share protected data must see the same key file. Blobs are not exchangeable with Windows DPAPI.
using System;
using System.IO;

namespace System.Security.Cryptography
{
	public enum DataProtectionScope
	{
		CurrentUser = 0,
		LocalMachine = 1
	}

	public static class ProtectedData
	{
		const int NonceSize = 12, TagSize = 16, KeySize = 32;

		public static byte[] Protect(byte[] userData, byte[] optionalEntropy, DataProtectionScope scope)
		{
			ArgumentNullException.ThrowIfNull(userData);
			var blob = new byte[NonceSize + TagSize + userData.Length];
			var nonce = blob.AsSpan(0, NonceSize);
			RandomNumberGenerator.Fill(nonce);
			using (var aes = new AesGcm(GetKey(scope), TagSize))
				aes.Encrypt(nonce, userData, blob.AsSpan(NonceSize + TagSize), blob.AsSpan(NonceSize, TagSize), optionalEntropy);
			return blob;
		}

		public static byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy, DataProtectionScope scope)
		{
			ArgumentNullException.ThrowIfNull(encryptedData);
			if (encryptedData.Length < NonceSize + TagSize)
				throw new CryptographicException("The data is invalid.");
			var data = new byte[encryptedData.Length - NonceSize - TagSize];
			using (var aes = new AesGcm(GetKey(scope), TagSize))
				aes.Decrypt(encryptedData.AsSpan(0, NonceSize), encryptedData.AsSpan(NonceSize + TagSize),
					encryptedData.AsSpan(NonceSize, TagSize), data, optionalEntropy);
			return data;
		}

		static byte[] GetKey(DataProtectionScope scope)
		{
			string folder = Environment.GetEnvironmentVariable("PROTECTEDDATA_KEY_FOLDER");
			if (string.IsNullOrEmpty(folder))
			{
				string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				folder = Path.Combine(string.IsNullOrEmpty(local) ? Path.GetTempPath() : local, "ProtectedData");
			}
			string path = Path.Combine(folder, scope == DataProtectionScope.LocalMachine ? "machine.key" : "user.key");
			if (!File.Exists(path))
			{
				// Write a new key beside the file and move it in place, so that concurrent first users agree on one key.
				Directory.CreateDirectory(folder);
				string tmp = path + "." + Guid.NewGuid().ToString("N");
				var options = new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write };
				if (!OperatingSystem.IsWindows())
					options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
				using (var stream = new FileStream(tmp, options))
					stream.Write(RandomNumberGenerator.GetBytes(KeySize));
				try { File.Move(tmp, path, false); }
				catch (IOException) { File.Delete(tmp); }
			}
			byte[] key = File.ReadAllBytes(path);
			if (key.Length != KeySize)
				throw new CryptographicException("The key file " + path + " is invalid.");
			return key;
		}
	}
}
