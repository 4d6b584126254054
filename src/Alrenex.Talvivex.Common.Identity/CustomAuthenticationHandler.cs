/*
 * Authenticates each request by passing the raw Authorization header value to the identity
 * service, or null when the header is absent. A thrown exception is logged and becomes a generic
 * failure. A null user becomes an "Invalid credentials." failure. Any other user becomes a
 * principal with role and name claims.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Security.Claims;
using System.Security.Principal;
using System.Text.Encodings.Web;
using Alrenex.Talvivex.Common.Interfaces;

namespace Alrenex.Talvivex.Common.Identity
{
    public class CustomAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public const string AuthorizationTag = "Authorization";
        public const string BasicScheme = "Basic";
        public const string BearerScheme = "Bearer";

        private readonly IIdentityService _identityService;
        /// <summary>
        /// The project's own logger, separate from the ILoggerFactory that the base handler uses.
        /// </summary>
        private Alrenex.Talvivex.Common.Interfaces.ILogger _logger;

        public CustomAuthenticationHandler(
            IOptionsMonitor<AuthenticationSchemeOptions> options,
            ILoggerFactory loggerFactory,
            UrlEncoder encoder,
            IIdentityService identityService,
            Alrenex.Talvivex.Common.Interfaces.ILogger logger)
            : base(options, loggerFactory, encoder)
        {
            _identityService = identityService;
            _logger = logger;
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            User user = null;

            try
            {
                if (Request.Headers.ContainsKey(AuthorizationTag))
                {
                    // If the header has several values, the StringValues conversion joins them
                    // into one comma-separated string.
                    string authorization = Request.Headers[AuthorizationTag];
                    user = await _identityService.AuthenticateAsync(authorization).ConfigureAwait(false);
                }
                else
                {
                    // A request with no header still reaches the service, so the service's own
                    // rules decide whether a user comes back.
                    user = await _identityService.AuthenticateAsync(null).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the returned failure carries no
                // exception details.
                _logger.LogError($"Authorization failed. {ex.Message}");
                return AuthenticateResult.Fail($"Authorization failed.");
            }

            if (user == null)
            {
                return AuthenticateResult.Fail("Invalid credentials.");
            }

            // These claim types equal ClaimTypes.Role and ClaimTypes.Name, which ClaimsIdentity
            // uses by default for role checks and Identity.Name.
            var claims = new[]
            {
                new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", user.Role),
                new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", user.Name),
            };

            // A non-empty authentication type makes the identity report IsAuthenticated as true.
            var identity = new ClaimsIdentity(claims, user.Provider.ToString());
            var claimsPrincipal = new ClaimsPrincipal(identity);

            // The user's provider string also serves as the ticket's scheme name.
            var ticket = new AuthenticationTicket(claimsPrincipal, user.Provider.ToString());
            return AuthenticateResult.Success(ticket);
        }
    }
}
