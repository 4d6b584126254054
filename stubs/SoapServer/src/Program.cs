// Stands in for an outside SOAP web service on loopback and for the OAuth sign-in service that issues its tokens:
//   /Calculator.asmx         no authentication
//   /basic/Calculator.asmx   HTTP Basic (--user, --password)
//   /bearer/Calculator.asmx  Bearer token issued by /token
//   <service>?wsdl           the WSDL (open), its soap:address pointing at the service URL as requested
//   POST /token              client credentials flow (grant_type=client_credentials, client_id/client_secret in the
//                            form or as Basic; --client-id, --client-secret) -> {"access_token","token_type","expires_in"};
//                            grant_type=password with username (an e-mail, put in the "email" claim) and password
//                            (--password) signs a user in. Tokens are RS256 JWTs: iss the base URL, aud the client id.
//   GET /jwks                the public key of the tokens (made at start) as a JSON Web Key Set
// Usage: SoapServer [--port 8089] [--user user] [--password password] [--client-id client] [--client-secret secret] [--expires 3600]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using Microsoft.IdentityModel.Tokens;

namespace Alrenex.Talvivex.Stubs.SoapServer
{
	/// <summary>
	/// Handles each HTTP request from a loopback HttpListener on its own task: Handle routes
	/// /token, /jwks and the three Calculator.asmx paths, and Calculator answers the SOAP calls.
	/// Options come from the command line as name-value pairs. The RSA signing key and its key id
	/// are made anew at each start, so tokens and key sets from an earlier run no longer match.
	/// </summary>
	static class Program
	{
		static readonly ConcurrentDictionary<string, DateTime> Tokens = new();
		static Dictionary<string, string> _options;
		static readonly RsaSecurityKey SigningKey = new(RSA.Create(2048)) { KeyId = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)) };

		static string Option(string name, string fallback) => _options.TryGetValue(name, out var value) ? value : fallback;

		static void Main(string[] args)
		{
			_options = new Dictionary<string, string>();
			for (int i = 0; i + 1 < args.Length; i += 2)
				_options[args[i].TrimStart('-')] = args[i + 1];
			string port = Option("port", "8089");
			var listener = new HttpListener();
			listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			listener.Prefixes.Add($"http://localhost:{port}/");
			listener.Start();
			Console.WriteLine($"SOAP stand-in: http://127.0.0.1:{port}/Calculator.asmx?wsdl (also /basic/..., /bearer/...), token endpoint http://127.0.0.1:{port}/token, key set http://127.0.0.1:{port}/jwks");
			while (true)
			{
				var context = listener.GetContext();
				Task.Run(() => Handle(context));
			}
		}

		static void Handle(HttpListenerContext context)
		{
			var request = context.Request;
			var response = context.Response;
			try
			{
				string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
				string path = request.Url.AbsolutePath.ToLowerInvariant();
				Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery}");
				if (path == "/token" && request.HttpMethod == "POST")
				{
					Token(request, response, HttpUtility.ParseQueryString(body));
				}
				else if (path == "/jwks")
				{
					var jwk = JsonWebKeyConverter.ConvertFromRSASecurityKey(SigningKey);
					Write(response, 200, "application/json", JsonSerializer.Serialize(new { keys = new[] { new { kty = jwk.Kty, use = "sig", alg = SecurityAlgorithms.RsaSha256, kid = jwk.Kid, n = jwk.N, e = jwk.E } } }));
				}
				else if (path == "/calculator.asmx" || path == "/basic/calculator.asmx" || path == "/bearer/calculator.asmx")
				{
					if (request.HttpMethod == "GET" && request.Url.Query.Equals("?wsdl", StringComparison.OrdinalIgnoreCase))
						Write(response, 200, "text/xml; charset=utf-8", Calculator.Wsdl(request.Url.GetLeftPart(UriPartial.Path)));
					else if (request.HttpMethod != "POST")
						Write(response, 405, "text/plain", "POST a SOAP 1.1 envelope, or GET ?wsdl");
					else if (path.StartsWith("/basic/") && request.Headers["Authorization"] != "Basic " + Base64(Option("user", "user") + ":" + Option("password", "password")))
						Challenge(response, "Basic realm=\"Calculator\"");
					else if (path.StartsWith("/bearer/") && !IsValidBearer(request.Headers["Authorization"]))
						Challenge(response, "Bearer realm=\"Calculator\"");
					else
					{
						var (status, xml) = Calculator.Call(body);
						Write(response, status, "text/xml; charset=utf-8", xml);
					}
				}
				else
					Write(response, 404, "text/plain", "Not found");
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				response.Abort();
			}
		}

		static void Token(HttpListenerRequest request, HttpListenerResponse response, System.Collections.Specialized.NameValueCollection form)
		{
			string id = form["client_id"], secret = form["client_secret"];
			var basic = request.Headers["Authorization"];
			if (basic != null && basic.StartsWith("Basic "))
			{
				var pair = Encoding.UTF8.GetString(Convert.FromBase64String(basic.Substring(6))).Split(':', 2);
				(id, secret) = (Uri.UnescapeDataString(pair[0]), pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : null);
			}
			string grant = form["grant_type"];
			if (grant != "client_credentials" && grant != "password")
				Write(response, 400, "application/json", "{\"error\":\"unsupported_grant_type\"}");
			else if (id != Option("client-id", "client") || secret != Option("client-secret", "secret"))
				Write(response, 401, "application/json", "{\"error\":\"invalid_client\"}");
			else if (grant == "password" && (string.IsNullOrEmpty(form["username"]) || form["password"] != Option("password", "password")))
				Write(response, 400, "application/json", "{\"error\":\"invalid_grant\"}");
			else
			{
				int expires = int.Parse(Option("expires", "3600"));
				var now = DateTime.UtcNow;
				var claims = grant == "password" ? new[] { new Claim("email", form["username"]) } : null;
				string token = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(request.Url.GetLeftPart(UriPartial.Authority), id, claims,
					now, now.AddSeconds(expires), new SigningCredentials(SigningKey, SecurityAlgorithms.RsaSha256)));
				Tokens[token] = now.AddSeconds(expires);
				Write(response, 200, "application/json", $"{{\"access_token\":\"{token}\",\"token_type\":\"Bearer\",\"expires_in\":{expires}}}");
			}
		}

		/// <summary>
		/// A Bearer token passes only if this process issued it and its stored expiry has not
		/// passed, found by lookup in Tokens, so tokens do not outlive the process.
		/// </summary>
		static bool IsValidBearer(string authorization) =>
			authorization != null && authorization.StartsWith("Bearer ") && Tokens.TryGetValue(authorization.Substring(7), out var expires) && DateTime.UtcNow < expires;

		static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

		static void Challenge(HttpListenerResponse response, string scheme)
		{
			response.AddHeader("WWW-Authenticate", scheme);
			Write(response, 401, "text/plain", "Unauthorized");
		}

		static void Write(HttpListenerResponse response, int status, string contentType, string text)
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			response.StatusCode = status;
			response.ContentType = contentType;
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes);
			response.Close();
		}
	}
}
