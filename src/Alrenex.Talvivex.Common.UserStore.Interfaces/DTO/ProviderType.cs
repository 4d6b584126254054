/*
 * Lists the two provider kinds a User records in its Provider property.
 */
namespace Alrenex.Talvivex.Common.UserStore.Interfaces.DTO
{
    public enum ProviderType
    {
        Basic,
        OAuth,
    }
}
