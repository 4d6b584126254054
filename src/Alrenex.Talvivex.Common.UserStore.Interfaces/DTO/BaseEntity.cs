/*
 * Supplies the integer Id that Setting and User inherit, used by the repositories' id lookups.
 */
namespace Alrenex.Talvivex.Common.UserStore.Interfaces.DTO
{
    public class BaseEntity
    {
        public int Id { get; set; }
    }
}
