// Stands in for the platform's user management: it creates the user store that the connectors' web APIs open read-only
// (004 IdentityService), adds Basic and OAuth users, stores the OAuth settings and switches user access control on or off.
//   uac on|off                               create the user store if missing and switch user access control
//   user <name> <password> <role>            add a Basic user (role Admin, Architect, Operator, User or Guest)
//   user <email> - <role> --oauth            add an OAuth user, signed in by a Bearer token with that "email" claim
//   oauth <issuerUrl> <jwksUrl> <clientId> [--mandatory]
//                                            enable OAuth sign-in (preferred, or mandatory, which turns Basic off)
// SecretFolder comes from --secretfolder or from appsettings.json beside this program; the store lies where the web
// APIs look for it (002 HostSettings: <SecretFolder>/Core/uac).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.Identity;

namespace Alrenex.Talvivex.Stubs.Platform
{
	static class UserStore
	{
		public static async Task<int> Run(List<string> words, ILookup<string, string> options)
		{
			var secretFolder = options["secretfolder"].FirstOrDefault()
				?? JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))).RootElement.GetProperty("SecretFolder").GetString();
			var identity = IdentityService.Create(secretFolder, Directory.CreateDirectory(Path.Combine(secretFolder, "Core", "uac")).FullName, false);
			if (words[0] == "uac" && words.Count == 2)
			{
				Console.WriteLine($"user access control: {(await identity.SetIsEnabled(words[1] == "on") ? "on" : "off")}");
				return 0;
			}
			if (words[0] == "oauth" && words.Count == 4)
			{
				var mandatory = options.Contains("mandatory");
				await identity.UpdateOauthSettings(new OauthSettings
				{
					IsEnabled = true, Preference = mandatory ? OAuthPreferenceType.Mandatory : OAuthPreferenceType.Preferred,
					IssuerUrl = words[1], JwksUrl = words[2], ClientId = words[3]
				});
				Console.WriteLine($"OAuth sign-in: {words[1]} ({(mandatory ? "mandatory" : "preferred")})");
				return 0;
			}
			if (words[0] == "user" && words.Count == 4)
			{
				var oauth = options.Contains("oauth");
				var user = await identity.CreateUser(new User(words[1], oauth ? "" : words[2], words[3], oauth ? User.ProviderType.OAuth : User.ProviderType.Basic));
				Console.WriteLine($"{user.Id}\t{user.Name}\t{user.Role}");
				return 0;
			}
			Console.Error.WriteLine("Usage: Platform uac on|off | user <name> <password> <role> | user <email> - <role> --oauth | oauth <issuerUrl> <jwksUrl> <clientId> [--mandatory]");
			return 2;
		}
	}
}
