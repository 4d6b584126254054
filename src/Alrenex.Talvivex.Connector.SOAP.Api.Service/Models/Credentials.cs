/*
 * Holds a username, a password and a flag for storing them.
 */
namespace Alrenex.Talvivex.Connector.SOAP.WebApi.Models
{
    public class Credentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public bool StoreCredentials { get; set; }
    }
}
