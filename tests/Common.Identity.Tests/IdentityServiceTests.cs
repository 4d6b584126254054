using System.Text;
using Alrenex.Talvivex.Common.Identity;
using Microsoft.Data.Sqlite;
using Xunit;

public class IdentityServiceTests
{
    static string Basic(string user, string password) =>
        "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{password}"));

    [Fact]
    public async Task BasicUserAuthenticatesInWritableAndReadOnlyStore()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var secret = Path.Combine(root, "secret");
            var uac = Directory.CreateDirectory(Path.Combine(root, "uac")).FullName;
            var identity = IdentityService.Create(secret, uac, false);
            await identity.CreateUser(new User("alice", "password123", User.UserRoleArchitect, User.ProviderType.Basic));
            await identity.SetIsEnabled(true);

            SqliteConnection.ClearAllPools();

            // The web APIs open the same store read-only, once its writer has closed it.
            foreach (var service in new[] { IdentityService.Create(secret, uac, true), identity })
            {
                var user = await service.AuthenticateAsync(Basic("alice", "password123"));
                Assert.Equal(("alice", "Architect", User.ProviderType.Basic), (user.Name, user.Role, user.Provider));
                Assert.Null(await service.AuthenticateAsync(Basic("alice", "wrong-password")));
                Assert.Null(await service.AuthenticateAsync(null));
            }
        }
        finally
        {
            SqliteConnection.ClearAllPools();
            Directory.Delete(root, true);
        }
    }
}
