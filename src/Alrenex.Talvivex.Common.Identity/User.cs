/*
 * Describes an account by id, name, password, role and provider type. It also gives named string
 * constants for the role values.
 */
namespace Alrenex.Talvivex.Common.Identity
{
    public class User
    {
        /// <summary>
        /// Role is a plain string, so the type itself does not force it to be one of these
        /// constants.
        /// </summary>
        public const string UserRoleNone = "None";
        public const string UserRoleGuest = "Guest";
        public const string UserRoleUser = "User";
        public const string UserRoleOperator = "Operator";
        public const string UserRoleArchitect= "Architect";
        public const string UserRoleAdmin = "Admin";
        /// <summary>
        /// None is 0, so it is the default Provider of a user built with the parameterless
        /// constructor.
        /// </summary>
        public enum ProviderType
        {
            None,
            Basic,
            OAuth,
        }
        public User()
        {
        }
        /// <summary>
        /// Id is not set here and stays 0.
        /// </summary>
        public User(string name, string password, string role, User.ProviderType provider)
        {
            Name = name;
            Password = password;
            Role = role;
            Provider = provider;
        }
        public int Id { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public string Role { get; set; }
        public User.ProviderType Provider { get; set; }
    }
}
