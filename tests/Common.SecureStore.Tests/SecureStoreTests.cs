/*
 * Checks that values stored through Data and through the DataProtection SecureStore decrypt to
 * what was stored, and that altered data or wrong entropy is refused.
 */
using System.Security.Cryptography;
using System.Text;
using Alrenex.Talvivex.SecureStore;
using Xunit;

public class SecureStoreTests
{
    [Fact]
    public void DataRoundTripsWithMachineKeyFileAndRefusesTamperedData()
    {
        var keys = Directory.CreateTempSubdirectory().FullName;
        // Puts the ProtectedData key file in a temporary folder; it is reset in finally so later
        // tests use the default folder again.
        Environment.SetEnvironmentVariable("PROTECTEDDATA_KEY_FOLDER", keys);
        try
        {
            var stored = Data.Store("s3cret pässword");
            Assert.Equal("s3cret pässword", Data.Retrieve(stored));
            Assert.True(File.Exists(Path.Combine(keys, "machine.key")));
            Assert.Equal(new byte[] { 1, 2, 3 }, Data.RetrieveBytes(Data.StoreBytes(new byte[] { 1, 2, 3 }, new byte[] { 9 }), new byte[] { 9 }));

            // Flipping one bit of the last stored byte must make decryption fail instead of
            // returning other text.
            stored[^1] ^= 1;
            Assert.ThrowsAny<CryptographicException>(() => Data.Retrieve(stored));
            Assert.ThrowsAny<CryptographicException>(() => Data.RetrieveBytes(Data.StoreBytes(new byte[] { 1 }, new byte[] { 9 }), new byte[] { 8 }));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PROTECTEDDATA_KEY_FOLDER", null);
            Directory.Delete(keys, true);
        }
    }

    [Fact]
    public void DataProtectionSecureStoreRoundTripsInSecretFolder()
    {
        var secret = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var store = new Alrenex.Talvivex.Common.DataProtection.SecureStore(secret, "modules", "SOAP Connector", "test");
            Assert.Equal("password", store.RetrieveString(store.StoreString("password")));
            Assert.Equal(new byte[] { 4, 5 }, store.RetrieveBytes(store.StoreBytes(new byte[] { 4, 5 })));
            // A second store built with the same folder and names decrypts what the first one
            // stored.
            var other = new Alrenex.Talvivex.Common.DataProtection.SecureStore(secret, "modules", "SOAP Connector", "test");
            Assert.Equal("password", other.RetrieveString(store.StoreString("password")));
        }
        finally
        {
            Directory.Delete(secret, true);
        }
    }
}
