/*
 * Maps web service definitions between the persistence DTO and the import/export WebService model,
 * handing WSDL parts to WsdlPartConverter and methods to MethodConverter. Export either unprotects
 * stored secrets through SecureStore into plain text or drops all credentials and resets
 * authentication to None, and can rewrite hosts in the service and OAuth URLs to the local
 * machine. Import parses the authentication name back into the enum and protects again only the
 * secret that matches that authentication type, storing it as base64.
 */
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Alrenex.Talvivex.Connector.SOAP.Api.ImportExport
{
    class WebServiceConverter
    {
        /// <summary>
        /// Returns null for a null dto; includeAll only reaches MethodConverter and decides nothing
        /// here.
        /// </summary>
        internal static WebService DtoToImportExport(Persistence.Interfaces.DTO.WebService dto, bool includeAll,
            ProjectFormatTypes.CredentialsOptionType credentialsOption, ProjectFormatTypes.NetworkHostOptionType networkHostOption)
        {
            if (dto == null)
                return null;

            // Authentication is exported as its enum name, which ImportExportToDto turns back with
            // Enum.Parse.
            WebService ws = new WebService()
            {
                Name = dto.Name,
                ServiceUrl = dto.ServiceUrl,
                BindingName = dto.BindingName,
                Authentication = dto.Authentication.ToString(),
                Username = dto.Username,
                StoreCredentials = dto.StoreCredentials,
                AcceptAnyCertificate = dto.AcceptAnyCertificate,
                FollowRedirects = dto.FollowRedirects,
                EnableCallLogs = dto.EnableCallLogs,
                OauthAuthorizationUrl = dto.OauthAuthorizationUrl,
                OauthClientId = dto.OauthClientId,
                WsdlParts = WsdlPartConverter.DtoToImportExport(dto.WsdlParts),
                Topics = MethodConverter.DtoToImportExport(dto.Methods, includeAll)
            };

            if (credentialsOption == ProjectFormatTypes.CredentialsOptionType.Retain)
            {
                // Passwords :
                if (!string.IsNullOrEmpty(dto.Password))
                {
                    // Stored secrets are base64 of SecureStore-protected bytes; if decoding or
                    // retrieval throws, the exception is swallowed and the exported Password is
                    // left unset.
                    try
                    {
                        ws.Password = SecureStore.Data.Retrieve(Convert.FromBase64String(dto.Password));
                    }
                    catch { }
                }
                if (!string.IsNullOrEmpty(dto.OauthClientSecret))
                {
                    try
                    {
                        ws.OauthClientSecret = SecureStore.Data.Retrieve(Convert.FromBase64String(dto.OauthClientSecret));
                    }
                    catch { }
                }
            }
            else
            {
                // Any option other than Retain drops every credential and sets authentication to
                // None, while StoreCredentials keeps its original value.
                ws.Authentication = Persistence.Interfaces.DTO.WebService.AuthenticationType.None.ToString();
                ws.OauthClientId = null;
                ws.OauthClientSecret = null;
                ws.Username = null;
                ws.Password = null;
            }
            // With any other option both URLs are exported unchanged.
            if (networkHostOption == ProjectFormatTypes.NetworkHostOptionType.ConvertToLocalHost)
            {
                ws.ServiceUrl = TryConvertToLocalhost(ws.ServiceUrl);
                ws.OauthAuthorizationUrl = TryConvertToLocalhost(ws.OauthAuthorizationUrl);
            }
            return ws;
        }
        internal static List<WebService> DtoToImportExport(IEnumerable<Persistence.Interfaces.DTO.WebService> dto, bool includeAll,
            ProjectFormatTypes.CredentialsOptionType credentialsOption, ProjectFormatTypes.NetworkHostOptionType networkHostOption)
        {
            // Null or empty input gives null rather than an empty list; Count() walks the sequence
            // once before the loop walks it again.
            if (dto == null || dto.Count() == 0)
                return null;

            List<WebService> lst = new List<WebService>();
            foreach (Persistence.Interfaces.DTO.WebService ws in dto)
            {
                lst.Add(DtoToImportExport(ws, includeAll, credentialsOption, networkHostOption));
            }
            return lst;
        }

        /// <summary>
        /// Enum.Parse throws ArgumentNullException when Authentication is null and
        /// ArgumentException when it is not a name or number of the enum.
        /// </summary>
        internal static Persistence.Interfaces.DTO.WebService ImportExportToDto(WebService ws)
        {
            if (ws == null)
                return null;

            var dto = new Persistence.Interfaces.DTO.WebService()
            {
                Name = ws.Name,
                ServiceUrl = ws.ServiceUrl,
                BindingName = ws.BindingName,
                Authentication = (Persistence.Interfaces.DTO.WebService.AuthenticationType)Enum.Parse(typeof(Persistence.Interfaces.DTO.WebService.AuthenticationType), ws.Authentication),
                Username = ws.Username,
                StoreCredentials = ws.StoreCredentials,
                AcceptAnyCertificate = ws.AcceptAnyCertificate,
                FollowRedirects = ws.FollowRedirects,
                EnableCallLogs = ws.EnableCallLogs,
                OauthAuthorizationUrl = ws.OauthAuthorizationUrl,
                OauthClientId = ws.OauthClientId,
                WsdlParts = WsdlPartConverter.ImportExportToDto(ws.WsdlParts),
                Methods = MethodConverter.ImportExportToDto(ws.Topics)
            };
            // Passwords :
            if (dto.Authentication == Persistence.Interfaces.DTO.WebService.AuthenticationType.Basic && !string.IsNullOrEmpty(ws.Password))
            {
                // Only the secret matching the parsed type is kept, so a Basic entry carrying an
                // OauthClientSecret imports without it, and an OAuth entry without its Password.
                dto.Password = Convert.ToBase64String(SecureStore.Data.Store(ws.Password));
            }
            if (dto.Authentication == Persistence.Interfaces.DTO.WebService.AuthenticationType.OAuth && !string.IsNullOrEmpty(ws.OauthClientSecret))
            {
                dto.OauthClientSecret = Convert.ToBase64String(SecureStore.Data.Store(ws.OauthClientSecret));
            }
            return dto;
        }

        internal static string TryConvertToLocalhost(string url)
        {
            if (System.Uri.TryCreate(url, System.UriKind.Absolute, out var uri))
            {
                if (IPAddress.TryParse(uri.Host, out _))
                {
                    // String.Replace changes every occurrence of the host text, including any
                    // in the path or query.
                    return url.Replace(uri.Host, "127.0.0.1");
                }
                else
                {
                    return url.Replace(uri.Host, "localhost");
                }
            }
            return url;
        }
    }
}
