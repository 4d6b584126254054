/*
 * Encrypts and decrypts byte arrays and strings, choosing how once at construction from the
 * operating system. On Windows every call goes to the static Data class; elsewhere an ASP.NET Core
 * data protector does the work, keyed from a per-module keys folder and a purpose string.
 */
using Microsoft.AspNetCore.DataProtection;
using Alrenex.Talvivex.Common.Interfaces;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Alrenex.Talvivex.Common.DataProtection;

public class SecureStore : ISecureStore
{
    private bool _isWindows;
    private IDataProtectionProvider _dataProtectionProvider;
    /// <summary>
    /// Stays null on Windows, where only the Data class is used.
    /// </summary>
    private IDataProtector _dataProtector;

    public SecureStore(string secretFolder, string moduleParentFolder, string moduleFolder, string purpose)
    {
        _isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        if (!_isWindows)
        {
            // Example: folders /s, a, b give /s/a/b/keys, where the key ring is kept between runs.
            string strProtectorFolder = Path.Combine(secretFolder, moduleParentFolder, moduleFolder, "keys");
            _dataProtectionProvider = DataProtectionProvider.Create(new DirectoryInfo(strProtectorFolder));
            // Payloads protected under a different purpose cannot be unprotected by this
            // protector.
            _dataProtector = _dataProtectionProvider.CreateProtector(purpose);
        }

    }

    public byte[] RetrieveBytes(byte[] encryptedData)
    {
        if (_isWindows)
        {
            return Alrenex.Talvivex.SecureStore.Data.RetrieveBytes(encryptedData);
        }
        else
        {
            // Unprotect throws if the payload was altered or its key is absent from the key ring.
            return _dataProtector.Unprotect(encryptedData);
        }
    }

    public string RetrieveString(byte[] encryptedData)
    {
        if (_isWindows)
        {
            return Alrenex.Talvivex.SecureStore.Data.Retrieve(encryptedData);
        }
        else
        {
            byte[] unprotectedData = _dataProtector.Unprotect(encryptedData);
            // UTF-8 matches the encoding StoreString uses, so strings round-trip.
            return Encoding.UTF8.GetString(unprotectedData);
        }
    }

    public byte[] StoreBytes(byte[] plainData)
    {
        if (_isWindows)
        {
            return Alrenex.Talvivex.SecureStore.Data.StoreBytes(plainData);
        }
        else
        {
            return _dataProtector.Protect(plainData);
        }
    }

    public byte[] StoreString(string plainText)
    {
        if (_isWindows)
        {
            return Alrenex.Talvivex.SecureStore.Data.Store(plainText);
        }
        else
        {
            byte[] plainData = Encoding.UTF8.GetBytes(plainText);
            return _dataProtector.Protect(plainData);
        }
    }
}
