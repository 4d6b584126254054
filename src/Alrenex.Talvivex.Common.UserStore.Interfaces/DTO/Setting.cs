/*
 * A named string value that the setting repository finds by Id or by Name.
 */
namespace Alrenex.Talvivex.Common.UserStore.Interfaces.DTO
{
    public class Setting : BaseEntity
    {
        public string? Name { get; set; }
        public string? Value { get; set; }
    }
}
