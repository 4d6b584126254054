// Stands in for the platform's user management: it creates the user store that the connectors' web APIs open read-only
// (004 IdentityService), adds Basic users and switches user access control on or off.
//   uac on|off                               create the user store if missing and switch user access control
//   user <name> <password> <role>            add a Basic user (role Admin, Architect, Operator, User or Guest)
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
			if (words[0] == "user" && words.Count == 4)
			{
				var user = await identity.CreateUser(new User(words[1], words[2], words[3], User.ProviderType.Basic));
				Console.WriteLine($"{user.Id}\t{user.Name}\t{user.Role}");
				return 0;
			}
			Console.Error.WriteLine("Usage: Platform uac on|off | user <name> <password> <role>");
			return 2;
		}
	}
}
