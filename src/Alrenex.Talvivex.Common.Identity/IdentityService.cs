/*
 * Authenticates requests and manages users and settings for user access control on top of a
 * SQLite-backed user store, with passwords and OAuth settings encrypted through a secure store.
 * Create sets the data folder, seeds the database when writable, and builds the service; each
 * public method then opens its own unit of work, reads or writes users and named settings, and
 * disposes it. Authorization headers are handled in two ways: Basic credentials are checked
 * against decrypted stored passwords, and Bearer JWTs are checked against keys from a cached OAuth
 * issuer built from the stored settings. Two settings steer the outcome: with UAC off,
 * unauthenticated callers get an anonymous Admin, and with Basic auth off, OAuth becomes
 * mandatory. A semaphore keeps OAuth settings writes and issuer cache rebuilds from overlapping.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using Microsoft.IdentityModel.Tokens;
using Alrenex.Talvivex.Common.DataProtection;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.UserStore.EF.Sqlite;
using Alrenex.Talvivex.Common.UserStore.EF.Sqlite.DAL.DbContextFactory;
using Alrenex.Talvivex.Common.UserStore.Interfaces;
using Alrenex.Talvivex.Common.UserStore.Interfaces.DTO;
using UserRole = Alrenex.Talvivex.Common.UserStore.Interfaces.DTO.User.UserRole;

namespace Alrenex.Talvivex.Common.Identity;

/// <summary>
/// Built only through Create, since the constructor is private; it keeps no per-request state, and
/// its only mutable shared state is the cached OAuth issuer and the semaphore guarding it.
/// </summary>
public class IdentityService : IIdentityService
{
    /// <summary>
    /// Names of rows in the settings repository; UacEnabled and BasicAuthEnabled hold
    /// bool.ToString() text, and OauthSettings holds base64 of the secure store's encryption of the
    /// settings JSON.
    /// </summary>
    public const string UacEnabledSettingName = "UacEnabled";
    public const string OauthSettingsSettingName = "OauthSettings";
    public const string BasicAuthEnabledSettingName = "BasicAuthEnabled";
    /// <summary>
    /// Applies to Basic users on creation, to UpdateUser and to ChangeUserPassword; a password of
    /// exactly 8 characters passes.
    /// </summary>
    public const int MinimumPasswordLength = 8;

    /// <summary>
    /// Nullable only by declaration; the private constructor assigns both stores, so the ! uses
    /// below rely on instances coming from Create.
    /// </summary>
    private IUnitOfWorkFactory? _unitOfWorkFactory;
    private ISecureStore? _secureStore;
    /// <summary>
    /// Issuer cache built lazily by GetEffectiveOauthIssuer and disposed by UpdateOauthSettings or
    /// a rebuild; null means nothing is cached.
    /// </summary>
    private EffectiveOauthIssuer? _effectiveOauthIssuer;

    /// <summary>
    /// A null uacDataFolder throws before anything is changed; secretFolder is passed on unchecked.
    /// The unit of work factory is given the same read-only mode as the seeding decision.
    /// </summary>
    public static IIdentityService Create(string secretFolder, string uacDataFolder, bool isReadOnly = true)
    {
        if (uacDataFolder == null)
        {
            throw new Exception("UacDataFolder must not be null");
        }

        // UacDataFolder is static, so this value applies to every ApplicationDbContext created
        // afterwards in the process, including ones made for other instances.
        ApplicationDbContext.UacDataFolder = uacDataFolder;
            
        var secureStore = new Alrenex.Talvivex.Common.DataProtection.SecureStore(secretFolder, "", "identity", "Alrenex.Talvivex.Common.Identity.IdentityService");
        // Seeding runs only for writable instances, and its context is disposed as soon as
        // SeedData returns.
        if (!isReadOnly)
        {
            using(var context = new ApplicationDbContext(isReadOnly)) {
                context.SeedData();
            }
        }
        return new IdentityService(secureStore, new UnitOfWorkFactory(isReadOnly));
    }

    /// <summary>
    /// One-slot semaphore shared by UpdateOauthSettings and GetEffectiveOauthIssuer; SemaphoreSlim
    /// is not reentrant, so code holding it must not call either method again.
    /// </summary>
    private SemaphoreSlim _oauthSettingsSemLock = new SemaphoreSlim(1, 1);
    
    private IdentityService(ISecureStore secureStore , IUnitOfWorkFactory unitOfWorkFactory)
    {
        _secureStore = secureStore;
        _unitOfWorkFactory = unitOfWorkFactory;
    }

    /// <summary>
    /// Maps store roles to the role strings of the public User type; any role without its own case,
    /// Guest included, becomes "Guest".
    /// </summary>
    private string FromUserStoreRole(UserRole userRole)
    {
        switch (userRole)
        {
            case UserRole.Admin:
                return "Admin";
            case UserRole.Architect:
                return "Architect";
            case UserRole.User:
                return "User";
            case UserRole.Operator:
                return "Operator";
            default:
                return "Guest";
        }
    }
    
    /// <summary>
    /// Only OAuth is kept; every other store provider value is reported as Basic.
    /// </summary>
    private User.ProviderType FromUserStoreProviderType(ProviderType providerType)
    {
        return providerType switch
        {
            ProviderType.OAuth => User.ProviderType.OAuth,
            _ => User.ProviderType.Basic
        };
    }
    
    /// <summary>
    /// Inverse of FromUserStoreRole; matching is case-sensitive, so "admin" or " Admin" map to
    /// Guest instead of failing.
    /// </summary>
    private UserRole ToUserStoreRole(string userRole)
    {
        switch (userRole)
        {
            case  "Admin":
                return UserRole.Admin;
            case "Architect":
                return UserRole.Architect;
            case  "User":
                return UserRole.User;
            case "Operator":
                return UserRole.Operator;
            default:
                return UserRole.Guest;
        }       
    }
    
    /// <summary>
    /// A missing row or a value bool.TryParse rejects counts as disabled, so UAC stays off until
    /// SetIsEnabled(true) writes "True".
    /// </summary>
    private async Task<bool> GetUacEnabled(IUnitOfWork unitOfWork)
    {
        var setting = await unitOfWork.SettingRepository.GetByNameAsync(UacEnabledSettingName)
            .ConfigureAwait(false);
        var isEnabled = false;
        if(setting != null)
            bool.TryParse(setting.Value, out isEnabled);
        return isEnabled;
    }
    
    /// <summary>
    /// Defaults the other way from GetUacEnabled: a missing or unparsable row means Basic auth is
    /// enabled, and only a stored false value turns it off.
    /// </summary>
    private async Task<bool> GetBasicAuthIsEnabled(IUnitOfWork unitOfWork)
    {
        var setting = await unitOfWork.SettingRepository.GetByNameAsync(BasicAuthEnabledSettingName)
            .ConfigureAwait(false);
        if (setting == null)
            return true;

        if (!bool.TryParse(setting.Value, out var isEnabled))
            return true;
        return isEnabled;
    }

    /// <summary>
    /// Entry point for an Authorization header value. A null header takes the credential-less path,
    /// Basic is decoded and checked against the user store, Bearer goes to JWT validation, and any
    /// other scheme throws. Malformed input is not caught here: AuthenticationHeaderValue.Parse and
    /// Convert.FromBase64String throw on text they cannot parse.
    /// </summary>
    public Task<User?> AuthenticateAsync(string? authHeader)
    {
        if (authHeader == null)
        {
            return AuthenticateAsync(null, null);
        }

        var headerValue = AuthenticationHeaderValue.Parse(authHeader);

        // RFC 2617 sec 1.2, "scheme" name is case-insensitive
        if (string.Equals(headerValue.Scheme, "Basic", StringComparison.OrdinalIgnoreCase))
        {
            var credentialBytes = Convert.FromBase64String(headerValue.Parameter!);
            // The count of 2 splits only at the first colon, so "ann:pa:ss" gives user "ann" and
            // password "pa:ss"; this is why user names may not contain a colon.
            var credentials = Encoding.UTF8.GetString(credentialBytes).Split(new[] { ':' }, 2);
            var username = credentials[0];
            var password = credentials[1];
            return AuthenticateAsync(username, password);
        }

        if (string.Equals(headerValue.Scheme, "Bearer", StringComparison.OrdinalIgnoreCase))
        {
            var authToken = headerValue.Parameter;
            return ValidateUserToken(authToken);
        }

        throw new Exception("Unsupported authentication scheme.");
    }

    /// <summary>
    /// Returns the matching stored user, an anonymous Admin with provider None when UAC is off, or
    /// null. With no credentials, the anonymous Admin is the only possible result. With Basic auth
    /// switched off, supplied credentials are ignored and only the UAC check remains.
    /// </summary>
    private async Task<User?> AuthenticateAsync(string? username, string? password)
    {
        User? result = null;
        using var unitOfWork = _unitOfWorkFactory!.CreateAsReadOnly();
        if (username == null || password == null)
        {
            var isEnabled = await GetUacEnabled(unitOfWork)
                .ConfigureAwait(false);
            if (!isEnabled)
            {
                result = new User("", null, "Admin", User.ProviderType.None);
            }
        }
        else
        {
            var basicAuthIsEnabled = await GetBasicAuthIsEnabled(unitOfWork);
            if (basicAuthIsEnabled)
            {
                var user = await unitOfWork.UserRepository.GetByNameAsync(username)
                    .ConfigureAwait(false);
                if (user != null)
                {
                    try
                    {
                        // Stored passwords are base64 of the secure store's encrypted bytes, so
                        // they are decoded and decrypted before a plain string comparison; any
                        // exception here is swallowed and leaves result null, just like a wrong
                        // password.
                        if (_secureStore!.RetrieveString(Convert.FromBase64String(user.Password)) == password)
                        {
                            var userRole = FromUserStoreRole(user.Role);
                            // The returned user carries the plain password the caller supplied,
                            // unlike DtoToUser, which copies none.
                            result = new User(user.Name, password, userRole, FromUserStoreProviderType(user.Provider));
                        }
                    }
                    catch { }
                }

                // A failed login still yields the anonymous Admin when UAC is off, so wrong
                // credentials never block access in that mode.
                if (result == null)
                {
                    var isEnabled = await GetUacEnabled(unitOfWork)
                        .ConfigureAwait(false);
                    if (!isEnabled)
                    {
                        result = new User("", null, "Admin", User.ProviderType.None);
                    }
                }
            }
            else if (!await GetUacEnabled(unitOfWork).ConfigureAwait(false))
            {
                result = new User("", null, "Admin", User.ProviderType.None);
            }
        }

        return result;
    }

    private bool IsValidEmail(string email)
    {
        var trimmedEmail = email.Trim();
        if(trimmedEmail.EndsWith(".")) {
            return false;
        }
        
        try {
            var addr = new System.Net.Mail.MailAddress(email);
            return addr.Address == trimmedEmail;
        }
        catch {
            return false;
        }
    }
    
    /// <summary>
    /// Checks shared by CreateUser and CreateOrValidateAdmin. Names must be non-blank and
    /// colon-free for every provider. Basic users also need a non-blank password of at least
    /// MinimumPasswordLength characters, and OAuth users need a name that passes IsValidEmail,
    /// since token logins look users up by their email claim. Provider None gets only the name
    /// checks.
    /// </summary>
    private void ValidateUserNameAndPassword(User user)
    {
        if(user == null)
            throw new Exception("Invalid user.");
        if (string.IsNullOrWhiteSpace(user.Name))
        {
            throw new Exception("Invalid user name.");
        }

        if (user.Name.Contains(":"))
        {
            throw new Exception("The user name must not contain a colon.");
        }

        if (user.Provider == User.ProviderType.Basic)
        {
            if (string.IsNullOrWhiteSpace(user.Password) || user.Password.Length < MinimumPasswordLength)
            {
                throw new Exception($"The password must be at least {MinimumPasswordLength} characters long.");
            }
        }
        else if (user.Provider == User.ProviderType.OAuth)
        {
            if (!IsValidEmail(user.Name))
            {
                throw new Exception("The username must be a valid e-mail address.");
            }
        }
    }
    
    /// <summary>
    /// Projects a stored user into the public type without its password; Id comes from the store,
    /// so a user built here can be passed back to UpdateUser.
    /// </summary>
    private User DtoToUser(UserStore.Interfaces.DTO.User dto)
    {
        return new User
        {
            Id = dto.Id,
            Name = dto.Name,
            Role = FromUserStoreRole(dto.Role),
            Provider = FromUserStoreProviderType(dto.Provider)
        };
    }
    
    /// <summary>
    /// Encrypts the password through the secure store and base64-encodes it, then creates the row
    /// and saves at once. Provider None is stored as Basic, and the role string goes through
    /// ToUserStoreRole, so an unknown role is stored as Guest.
    /// </summary>
    private async Task<UserStore.Interfaces.DTO.User> SaveToUserStore(IUnitOfWork unitOfWork, User user)
    {
        var dto = new UserStore.Interfaces.DTO.User();
        dto.Name = user.Name!;
        dto.Password = Convert.ToBase64String(_secureStore!.StoreString(user.Password!));
        dto.Role = ToUserStoreRole(user.Role!);
        dto.Provider = user.Provider == User.ProviderType.OAuth
            ? ProviderType.OAuth
            : ProviderType.Basic;
        await unitOfWork.UserRepository.CreateAsync(dto)
            .ConfigureAwait(false);
        await unitOfWork.SaveChangesAsync()
            .ConfigureAwait(false);
        return dto;
    }
    
    /// <summary>
    /// Bootstrap path for an administrator, allowed only while UAC is off. If a user of that name
    /// exists, it must already be Admin and its decrypted password must equal the supplied one;
    /// otherwise a new Admin row is created. In both cases the returned user has no password.
    /// </summary>
    public async Task<User> CreateOrValidateAdmin(User user)
    {
        using var unitOfWork = _unitOfWorkFactory!.Create();
        var uacIsEnabled = await GetUacEnabled(unitOfWork)
            .ConfigureAwait(false);
        if(uacIsEnabled)
            throw new Exception("Cannot validate an administrator while UAC is enabled.");
        
        ValidateUserNameAndPassword(user);
        
        if (user.Role != "Admin")
            throw new Exception("The requested user role is not 'Administrator'.");
        var dto = await unitOfWork.UserRepository.GetByNameAsync(user.Name!)
            .ConfigureAwait(false);
        if (dto != null)
        {
            if(dto.Role != UserStore.Interfaces.DTO.User.UserRole.Admin)
                throw new Exception("The users exists but is not an administrator.");
            var password = _secureStore!.RetrieveString(Convert.FromBase64String(dto.Password));
            if(password != user.Password)
                throw new Exception("Authentication failed.");
        }
        else
        {
            dto = await SaveToUserStore(unitOfWork, user)
                .ConfigureAwait(false);
        } 
        return DtoToUser(dto);
    }
        
    /// <summary>
    /// Validates the input, rejects an existing name, then saves. A null user fails in
    /// ValidateUserNameAndPassword with "Invalid user." before the lookup dereferences it. The name
    /// is stored as given, without trimming.
    /// </summary>
    public async Task<User> CreateUser(User? user)
    {
        using var unitOfWork = _unitOfWorkFactory!.Create();
        ValidateUserNameAndPassword(user!);
        var existing = await unitOfWork.UserRepository.GetByNameAsync(user!.Name!)
            .ConfigureAwait(false);
        if(existing != null)
            throw new Exception("Duplicate user name.");
               
        var dto = await SaveToUserStore(unitOfWork, user)
            .ConfigureAwait(false);
        return DtoToUser(dto);
    }

    /// <summary>
    /// Uses a read-only unit of work; a null list from the repository yields an empty result, and
    /// no password is included.
    /// </summary>
    public async Task<List<User>> GetUsers()
    {
        using var unitOfWork = _unitOfWorkFactory!.CreateAsReadOnly();
        var list = await unitOfWork.UserRepository.GetAllAsync()
            .ConfigureAwait(false);
        var result = new List<User>();
        if (list != null)
        {
            foreach (var dto in list)
            {
                result.Add(DtoToUser(dto));
            }
        }

        return result;
    }
    
    /// <summary>
    /// Partial update keyed by Id: a null Name, Role or Password leaves the stored value unchanged,
    /// and Provider is never changed here. Changes are saved only once, at the end, so a check that
    /// throws leaves the stored row as it was.
    /// </summary>
    public async Task UpdateUser(User user)
    {
        using var unitOfWork = _unitOfWorkFactory!.Create();
        var dto = await unitOfWork.UserRepository.GetByIdAsync(user.Id)
            .ConfigureAwait(false);
        if (dto == null)
            throw new Exception("Invalid user.");

        // Only copy non-null properties
        if (user.Name is not null && user.Name != dto.Name)
        {
            // The name is trimmed before the checks, so " ann " is stored as "ann"; the duplicate
            // test ignores a match on this same row, so a change that trims to the current name
            // passes.
            var trimmedName = user.Name.Trim();
            if (trimmedName == "")
                throw new Exception("Invalid user name");
            if (trimmedName.Contains(":"))
                throw new Exception("The user name must not contain a colon.");
            var existing = await unitOfWork.UserRepository.GetByNameAsync(trimmedName)
                .ConfigureAwait(false);
            if (existing != null && existing.Id != dto.Id)
                throw new Exception("Duplicate user name.");
            dto.Name = trimmedName;
        }
                
        if (user.Role is not null)
        {
            // An unknown role string maps to Guest instead of being rejected.
            dto.Role = ToUserStoreRole(user.Role);
        }

        if (user.Password is not null)
        {
            // Only length is checked here, and whitespace counts toward it.
            if (user.Password.Length < MinimumPasswordLength)
                throw new Exception($"Invalid password");
            dto.Password = Convert.ToBase64String(_secureStore!.StoreString(user.Password));
        }
 
        await unitOfWork.SaveChangesAsync()
            .ConfigureAwait(false);
    }
    
    /// <summary>
    /// Every failure throws the same "Invalid request": an unknown user, empty input, a short new
    /// password or a wrong old password. The caller cannot tell which check failed.
    /// </summary>
    public async Task ChangeUserPassword(string username, string oldPassword, string newPassword)
    {
        using var unitOfWork = _unitOfWorkFactory!.Create();
        var dto = await unitOfWork.UserRepository.GetByNameAsync(username)
            .ConfigureAwait(false);
        if(dto == null || string.IsNullOrEmpty(oldPassword) 
                       || string.IsNullOrEmpty(newPassword) || newPassword.Length < MinimumPasswordLength)
            throw new Exception("Invalid request");

        // The old password is verified the same way AuthenticateAsync does it, by decrypting the
        // stored value and comparing strings; the new one is encrypted and base64-encoded like
        // SaveToUserStore does.
        var currentPassword = _secureStore!.RetrieveString(Convert.FromBase64String(dto.Password));
        if (currentPassword  != oldPassword)
        {
            throw new Exception("Invalid request");
        }

        dto.Password = Convert.ToBase64String(_secureStore.StoreString(newPassword));
        
        await unitOfWork.SaveChangesAsync()
            .ConfigureAwait(false);
    }
    
    /// <summary>
    /// Deletes by Id and saves within one writable unit of work.
    /// </summary>
    public async Task DeleteUser(int userId)
    {
        using var unitOfWork = _unitOfWorkFactory!.Create();
        await unitOfWork.UserRepository.DeleteAsync(userId)
            .ConfigureAwait(false);
        await unitOfWork.SaveChangesAsync()
            .ConfigureAwait(false);
    }
    
    /// <summary>
    /// Reads the UAC flag with the same default as authentication: missing or unparsable means off.
    /// </summary>
    public async Task<bool> GetIsEnabled()
    {
        using var unitOfWork = _unitOfWorkFactory!.CreateAsReadOnly();
        return await GetUacEnabled(unitOfWork);
    }
    
    /// <summary>
    /// Upserts the UacEnabled row. A new Setting is added to the repository first and its name and
    /// value filled in afterwards; both paths are written by the single SaveChangesAsync. Returns
    /// the requested value, not a re-read of the store.
    /// </summary>
    public async Task<bool> SetIsEnabled(bool enable)
    {
        using var unitOfWork = _unitOfWorkFactory!.Create();
        var setting = await unitOfWork.SettingRepository.GetByNameAsync(UacEnabledSettingName)
            .ConfigureAwait(false);
        if (setting == null)
        {
            setting = new UserStore.Interfaces.DTO.Setting();
            await unitOfWork.SettingRepository.CreateAsync(setting)
                .ConfigureAwait(false);
        }
        setting.Name = UacEnabledSettingName;
        setting.Value = enable.ToString();
        
        await unitOfWork.SaveChangesAsync()
            .ConfigureAwait(false);
        
        return enable;
    }

    /// <summary>
    /// Basic auth switched off overrides the stored preference with Mandatory, since OAuth is then
    /// the only way in; otherwise the stored preference is returned unchanged.
    /// </summary>
    private async Task<OAuthPreferenceType> GetEffectiveOauthPreference(IUnitOfWork unitOfWork, OAuthPreferenceType basePreference)
    {
        OAuthPreferenceType preference = basePreference;
        if(!await GetBasicAuthIsEnabled(unitOfWork).ConfigureAwait(false))
            preference = OAuthPreferenceType.Mandatory;
        
        return preference;
    }

  /// <summary>
  /// Builds the issuer view used for token checks from the encrypted settings row. Null is returned
  /// when no row exists, OAuth is disabled, the issuer or JWKS URL fails IsValidUrl, the client ID
  /// is empty, or decryption or JSON parsing throws. The client ID becomes the expected audience.
  /// It takes no lock itself, which lets GetEffectiveOauthIssuer call it while holding the
  /// semaphore.
  /// </summary>
  public async Task<OauthIssuer?> GetOauthIssuer()
    {
        OauthIssuer? oauthIssuer = null;
        using var unitOfWork = _unitOfWorkFactory!.Create();
        var setting = await unitOfWork.SettingRepository.GetByNameAsync(OauthSettingsSettingName)
            .ConfigureAwait(false);
        if (setting != null)
        {
            try
            {
                var settingsJson = _secureStore!.RetrieveString(Convert.FromBase64String(setting.Value));
                var oauthSettings = JsonSerializer.Deserialize<OauthSettings>(settingsJson);
                if (oauthSettings!.IsEnabled
                    && IsValidUrl("issuer", oauthSettings.IssuerUrl, false, out var _)
                    && IsValidUrl("jwks", oauthSettings.JwksUrl, false, out var _)
                    && !string.IsNullOrEmpty(oauthSettings.ClientId))
                {
                    var preference = await GetEffectiveOauthPreference(unitOfWork, oauthSettings.Preference).ConfigureAwait(false); 
                     oauthIssuer = new OauthIssuer
                     {
                         IsEnabled = oauthSettings.IsEnabled,
                         Preference = preference,
                         Name =  oauthSettings.Name,
                         IssuerUrl = oauthSettings.IssuerUrl,
                         JwksUrl = oauthSettings.JwksUrl,
                         Audience = oauthSettings.ClientId
                     };
                }
            }
            catch
            {
                // Do nothing
            }
        }

        return oauthIssuer;
    }
    
    /// <summary>
    /// Returns the full stored settings with Preference replaced by the effective one; unlike
    /// GetOauthIssuer, it checks neither IsEnabled nor the URLs. Any failure returns null,
    /// including JSON that deserializes to null and trips the ! dereference.
    /// </summary>
    public async Task<OauthSettings?> GetOauthSettings()
    {
        using var unitOfWork = _unitOfWorkFactory!.Create();
        OauthSettings? oauthSettings = null;
        var setting = await unitOfWork.SettingRepository.GetByNameAsync(OauthSettingsSettingName)
            .ConfigureAwait(false);
        if (setting != null)
        {
            try
            {
                var settingsJson = _secureStore!.RetrieveString(Convert.FromBase64String(setting.Value));
                oauthSettings = JsonSerializer.Deserialize<OauthSettings>(settingsJson);
                oauthSettings!.Preference = await GetEffectiveOauthPreference(unitOfWork
                    , oauthSettings.Preference).ConfigureAwait(false);
            }
            catch {
                // Do nothing
            }
        }

        return oauthSettings;
    }

    /// <summary>
    /// Requires a non-empty absolute URL whose scheme is HTTPS, or HTTP on a loopback host. For
    /// example, an https URL on any host passes, http on localhost passes, http on a non-loopback
    /// host fails as not HTTPS, and a relative path fails as invalid. urlName only feeds the error
    /// message.
    /// </summary>
    private bool IsValidUrl(string urlName, string? url, bool allowHttpForLocalHost, out string? errorMessage)
    {
        errorMessage = null;
        if (string.IsNullOrEmpty(url))
        {
            errorMessage = $"Invalid OAuth settings; the {urlName} URL must not be empty.";
            return false;
        }

        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            if(uri.Scheme != Uri.UriSchemeHttps 
               && (!uri.IsLoopback || uri.Scheme != Uri.UriSchemeHttp))
            {
                errorMessage = $"Invalid OAuth settings; the {urlName} URL must use HTTPS.";
                return false;
            }
        }
        else
        {
            errorMessage = $"Invalid OAuth settings; the {urlName} URL is invalid.";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks fields in a fixed order and stops at the first failure, returning its message through
    /// errorMessage. End-session and back-channel-logout URLs are optional and checked only when
    /// set; every other URL, the client ID and the client secret are required. UpdateOauthSettings
    /// stores whatever it is given, so this check is a separate step for callers.
    /// </summary>
    public bool ValidateOauthSettings(OauthSettings? oauthSettings, out string? errorMessage)
    {
        if (oauthSettings == null)
        {
            errorMessage = "Invalid OAuth settings; settings must not be empty.";
            return false;
        }

        
        if (!IsValidUrl("configuration", oauthSettings.ConfigurationUrl, false, out errorMessage))
        {
            return false;
        }
        
        if (!IsValidUrl("issuer", oauthSettings.IssuerUrl, false, out errorMessage))
        {
            return false;
        }
        
        if (!IsValidUrl("authorization", oauthSettings.AuthorizationUrl, false, out errorMessage))
        {
            return false;
        }

        if (!IsValidUrl("token", oauthSettings.TokenUrl, false, out errorMessage))
        {
            return false;
        }

        if (!string.IsNullOrEmpty(oauthSettings.EndSessionUrl))
        {
            if (!IsValidUrl("end session", oauthSettings.EndSessionUrl, false, out errorMessage))
            {
                return false;
            }
        }

        if (!IsValidUrl("JSON Web Keys", oauthSettings.JwksUrl, false, out errorMessage))
        {
            return false;
        }
        
        if (!IsValidUrl("redirect sign in", oauthSettings.RedirectSignInUrl, false, out errorMessage))
        {
            return false;
        }

        if (!IsValidUrl("redirect sign out", oauthSettings.RedirectSignOutUrl, false, out errorMessage))
        {
            return false;
        }
        
        if (!string.IsNullOrEmpty(oauthSettings.BackChannelLogoutUrl))
        {
            if (!IsValidUrl("back channel logout", oauthSettings.BackChannelLogoutUrl, false, out errorMessage))
            {
                return false;
            }
        }

        if (string.IsNullOrEmpty(oauthSettings.ClientId))
        {
            errorMessage = "Invalid OAuth settings; the client ID must not be empty.";
            return false;
        }
        
        if (string.IsNullOrEmpty(oauthSettings.ClientSecret))
        {
            errorMessage = "Invalid OAuth settings; the client secret must not be empty.";
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// Stores new OAuth settings, or clears them when given null, keeping BasicAuthEnabled
    /// consistent, all under the semaphore. Null or a non-Mandatory preference turns Basic auth
    /// back on, but only when its row exists, since a missing row already means enabled. Mandatory
    /// creates the row or sets it to false. Settings are saved as encrypted, base64-encoded JSON.
    /// </summary>
    public async Task UpdateOauthSettings(OauthSettings? oauthSettings)
    {
        try
        {
            await _oauthSettingsSemLock.WaitAsync()
                .ConfigureAwait(false);
            using var unitOfWork = _unitOfWorkFactory!.Create();
            string settingsValue;
            if (oauthSettings == null)
            {
                // Without OAuth settings Basic is the only way in, so it is switched back on.
                var basicAuthSetting = await unitOfWork.SettingRepository.GetByNameAsync(BasicAuthEnabledSettingName)
                    .ConfigureAwait(false);
                if (basicAuthSetting != null)
                {
                    basicAuthSetting.Value = true.ToString();
                }
                settingsValue = "";
            }
            else
            {
                if (oauthSettings.Preference == OAuthPreferenceType.Mandatory)
                {
                    var basicAuthSetting = await unitOfWork.SettingRepository.GetByNameAsync(BasicAuthEnabledSettingName)
                        .ConfigureAwait(false);
                    if (basicAuthSetting == null)
                    {
                        basicAuthSetting = new Setting
                        {
                            Name = BasicAuthEnabledSettingName,
                            Value = false.ToString()
                        };
                        await unitOfWork.SettingRepository.CreateAsync(basicAuthSetting)
                            .ConfigureAwait(false);
                    }
                    else
                    {
                        basicAuthSetting.Value = false.ToString();
                    }
                }
                else
                {
                    var basicAuthSetting = await unitOfWork.SettingRepository.GetByNameAsync(BasicAuthEnabledSettingName)
                        .ConfigureAwait(false);
                    if (basicAuthSetting != null)
                    {
                        basicAuthSetting.Value = true.ToString();
                    }
                }
                
                var settingsString = JsonSerializer.Serialize(oauthSettings);
                settingsValue = Convert.ToBase64String(_secureStore!.StoreString(settingsString));
            }
        
            var setting = await unitOfWork.SettingRepository.GetByNameAsync(OauthSettingsSettingName)
                .ConfigureAwait(false);
            if (setting == null)
            {
                setting = new Setting
                {
                    Name = OauthSettingsSettingName,
                    Value = settingsValue
                };
                await unitOfWork.SettingRepository.CreateAsync(setting)
                    .ConfigureAwait(false);
            }
            else
            {
                setting.Value = settingsValue;
            }

            await unitOfWork.SaveChangesAsync()
                .ConfigureAwait(false);

            // The cached issuer is disposed only after the save, so a rebuild waiting on the
            // semaphore reads the new settings.
            if (_effectiveOauthIssuer != null)
            {
                _effectiveOauthIssuer.Dispose();
                _effectiveOauthIssuer = null;
            }
        }
        finally
        {
            _oauthSettingsSemLock.Release();
        }
    }

    /// <summary>
    /// Returns the cached issuer without locking when its URL equals the token's issuer. Otherwise
    /// it takes the semaphore, disposes any cached issuer and builds a new one from GetOauthIssuer.
    /// The rebuilt issuer is returned even if its URL differs from the token's; such a token is
    /// then not accepted, either because no key is found or at the issuer check.
    /// </summary>
    private async ValueTask<EffectiveOauthIssuer?> GetEffectiveOauthIssuer(string expectedIssuerUrl)
    {
        // Note that EffectiveOauthIssuer has its own thread & lock handling
        var issuer = _effectiveOauthIssuer;
        if (issuer == null || issuer.Issuer == null || issuer.Issuer.IssuerUrl != expectedIssuerUrl)
        {
            try
            {
                
                await _oauthSettingsSemLock.WaitAsync()
                    .ConfigureAwait(false);
                if (_effectiveOauthIssuer != null)
                {
                    _effectiveOauthIssuer.Dispose();
                    _effectiveOauthIssuer = null;
                }

                var foundIssuer = await GetOauthIssuer()
                    .ConfigureAwait(false);
                if (foundIssuer != null)
                {
                    issuer = new EffectiveOauthIssuer(foundIssuer);
                    _effectiveOauthIssuer = issuer;
                }
            }
            finally
            {
                _oauthSettingsSemLock.Release();
            }
        }

        return issuer;
    }

    /// <summary>
    /// Reads the token without validating it, only to get the kid header and the issuer, which
    /// select the signing key from the effective issuer. Returns null when the header has no string
    /// kid, no issuer is configured, or no key matches. The parameters it returns require a current
    /// lifetime, the configured issuer URL, and the client ID as audience.
    /// </summary>
    private async Task<TokenValidationParameters?> GetValidationParameters (string token)
    {
        var tokenHandler = new JwtSecurityTokenHandler(); 
        JwtSecurityToken? jsonToken = tokenHandler.ReadToken(token) as JwtSecurityToken;    
        if (jsonToken!.Header.TryGetValue("kid", out var kidTmp))
        {
            var kid = kidTmp as string;
            if (kid != null)
            {
                var effectiveIssuer = await GetEffectiveOauthIssuer(jsonToken!.Issuer)
                    .ConfigureAwait(false);
                if (effectiveIssuer != null)
                {
                    var publicKey =
                        await effectiveIssuer.GetPublicKey(jsonToken.Issuer, kid)
                            .ConfigureAwait(false);
                    if (publicKey != null)
                    {
                        return new TokenValidationParameters
                        {
                            ValidateLifetime = true, // Because there is expiration in the generated token
                            ValidateAudience = true, // Because there is one trusted recipient
                            ValidateIssuer = true, // Because there is a trusted issuer

                            ValidIssuer = effectiveIssuer.Issuer!.IssuerUrl,
                            ValidAudience = effectiveIssuer.Issuer.Audience,
                            IssuerSigningKey = publicKey,
                        };
                    }
                }
            }
        }

        return null;
    }
    
    /// <summary>
    /// Raw claim name looked up in the validated token's payload; JwtSecurityToken.Claims keeps
    /// payload names as written, so no mapped claim type is involved.
    /// </summary>
    private const string emailClaimType = "email";

    /// <summary>
    /// Turns a Bearer token into a user. Null validation parameters yield null, not an exception,
    /// so such a token ends up unauthenticated. Otherwise ValidateToken throws on a bad signature,
    /// an expired lifetime, or a wrong audience or issuer, and the email claim must then be present
    /// and non-empty.
    /// </summary>
    public async Task<User?> ValidateUserToken(string? authToken)
    {
        User? result = null;
        var validationParameters = await GetValidationParameters(authToken!);
        if (validationParameters != null)
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            if (tokenHandler.ValidateToken(authToken, validationParameters, out var validatedToken) == null
                || validatedToken == null)
            {
                throw new Exception("OAuth Token validation failed.");
            }
            if(!(validatedToken is JwtSecurityToken jsonToken))
            {
                throw new Exception("OAuth Token validation failed. Invalid JWT token.");
            }
            
            var emailClaim = jsonToken.Claims.FirstOrDefault(c => c.Type == emailClaimType);
            if (emailClaim == null)
            {
                throw new Exception("OAuth Token validation failed. The token does not contain an 'email' claim.");
            }

            var username = emailClaim.Value;
            if (string.IsNullOrEmpty(username))
            {
                throw new Exception("OAuth Token validation failed. The 'email' claim is invalid.");
            }
            
            using var unitOfWork = _unitOfWorkFactory!.CreateAsReadOnly();
            var user = await unitOfWork.UserRepository.GetByNameAsync(username)
                .ConfigureAwait(false);
            // The email must name an existing user whose provider is OAuth; a Basic user with the
            // same name cannot sign in by token. The returned user gets an empty password string.
            if (user == null || user.Provider != ProviderType.OAuth)
            {
                throw new Exception("Invalid user.");   
            }
            result = new User(user.Name, "", FromUserStoreRole(user.Role), FromUserStoreProviderType(user.Provider));
        }
        
        return result;
    }
}

/// <summary>
/// The subset of OAuth settings needed to check tokens, built by GetOauthIssuer only when the
/// settings are enabled and complete; Audience holds the client ID.
/// </summary>
public class OauthIssuer
{
    public bool IsEnabled { get; set; }
    public OAuthPreferenceType Preference { get; set; }
    public string? Name { get; set;}
    public string? IssuerUrl { get; set; }
    public string? JwksUrl { get; set; }
    public string? Audience { get; set; }
}
