namespace Alrenex.Talvivex.Common.Interfaces
{
    /// <summary>
    /// Encrypts secrets at rest; what one store protects only the same store reads back.
    /// </summary>
    public interface ISecureStore
    {
        byte[] StoreString(string plainText);
        string RetrieveString(byte[] encryptedData);
        byte[] StoreBytes(byte[] plainData);
        byte[] RetrieveBytes(byte[] encryptedData);
    }
}
