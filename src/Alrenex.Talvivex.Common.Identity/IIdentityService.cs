/*
 * Declares the identity operations: authenticating from a request header, creating, listing,
 * updating and deleting users, changing passwords, switching identity on or off, and reading,
 * updating and checking OAuth settings and user tokens.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.Identity
{
    public interface IIdentityService
    {
        Task<User> AuthenticateAsync(string authHeader);
        Task<User> CreateOrValidateAdmin(User user);
        Task<User> CreateUser(User user);
        Task<List<User>> GetUsers();
        Task UpdateUser(User user);
        Task ChangeUserPassword(string username, string oldPassword, string newPassword);
        Task DeleteUser(int userId);
        Task<bool> GetIsEnabled();
        Task<bool> SetIsEnabled(bool enable);

        Task<OauthIssuer> GetOauthIssuer();
        Task<OauthSettings> GetOauthSettings();
        Task UpdateOauthSettings(OauthSettings settings);
        /// <summary>
        /// Reports the result as a bool and gives the message through the out parameter.
        /// </summary>
        bool ValidateOauthSettings(OauthSettings oauthSettings, out string errorMessage);
        Task<User> ValidateUserToken(string token);
    }
}
