/*
 * Holds a username, a password and a flag choosing whether to store them.
 */
namespace Alrenex.Talvivex.Connector.CSV.WebApi.Models
{
    public class Credentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public bool StoreCredentials { get; set; }
    }
}
