/*
 * A user record with a name, password, role and provider kind, plus the Id from BaseEntity.
 */
namespace Alrenex.Talvivex.Common.UserStore.Interfaces.DTO
{
    public class User : BaseEntity
    {
        //DB
        public string? Name { get; set; }

        public string? Password { get; set; }

        /// <summary>
        /// An unset Role is Guest, the zero member of UserRole, and an unset Provider is Basic.
        /// </summary>
        public UserRole Role { get; set; }

        public ProviderType Provider { get; set; }

        public enum UserRole
        {
            Guest,
            User,
            Admin,
            Operator,
            Architect
        }
    }
}
