/*
 * Converts web service definitions between three shapes: stored DTOs, the IPC contract objects and
 * the Ops model. Going from DTO to contract, stored secrets are replaced by a "*" or "" marker, so
 * only their presence is exposed. Going from contract to DTO, only the credential fields that fit
 * the chosen authentication mode are written, the rest are cleared, and secrets are stored as
 * base64 of the Data.Store output. Going from DTO to Ops, stored credential text is copied
 * unchanged. Method lists go through MethodConverter in both directions, and every method is
 * static with no shared state, so calls can come in any order.
 */
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Alrenex.Talvivex.SecureStore;
using System;
using System.Collections.Generic;

namespace Alrenex.Talvivex.Connector.SOAP.Api.Common
{
    public class WebServiceConverter
    {
        // ── DTO → Contract (full) ───────────────────────────────────
        public static List<WebService> DtoToContract(List<Persistence.Interfaces.DTO.WebService> dto)
        {
            // A null list yields null rather than an empty list, and each entry goes through the
            // single-item overload, so a null entry becomes a null element at the same position.
            if (dto == null) return null;
            List<WebService> result = new List<WebService>();
            foreach (Persistence.Interfaces.DTO.WebService entry in dto)
            {
                result.Add(DtoToContract(entry));
            }
            return result;
        }

        /// <summary>
        /// Any value other than None or OAuth maps to Basic, so a mode added to
        /// the stored enum later is treated as Basic until listed here.
        /// </summary>
        public static Ops.WebService.AuthenticationType DtoToOps(Persistence.Interfaces.DTO.WebService.AuthenticationType authentication)
        {
            switch (authentication)
            {
                case Persistence.Interfaces.DTO.WebService.AuthenticationType.None:
                    return Ops.WebService.AuthenticationType.None;
                case Persistence.Interfaces.DTO.WebService.AuthenticationType.OAuth:
                    return Ops.WebService.AuthenticationType.OAuth;
                default:
                    return Ops.WebService.AuthenticationType.Basic;
            }
        }

        /// <summary>
        /// Same mapping as DtoToOps but for the contract enum: None and OAuth match by name, and
        /// every other stored value, Basic included, becomes Basic.
        /// </summary>
        public static WebService.AuthenticationType DtoToContract(Persistence.Interfaces.DTO.WebService.AuthenticationType authentication)
        {
            switch (authentication)
            {
                case Persistence.Interfaces.DTO.WebService.AuthenticationType.None:
                    return WebService.AuthenticationType.None;
                case Persistence.Interfaces.DTO.WebService.AuthenticationType.OAuth:
                    return WebService.AuthenticationType.OAuth;
                default:
                    return WebService.AuthenticationType.Basic;
            }
        }

        /// <summary>
        /// Builds a new contract from a stored DTO, copying Id and the plain fields directly; a
        /// null DTO returns null.
        /// </summary>
        public static WebService DtoToContract(Persistence.Interfaces.DTO.WebService dto)
        {
            if (dto == null)
                return null;
            WebService result = new WebService();
            result.Id = dto.Id;
            result.Name = dto.Name;
            result.ServiceUrl = dto.ServiceUrl;
            result.BindingName = dto.BindingName;
            result.Authentication = DtoToContract(dto.Authentication);
            result.Username = dto.Username;
            // Mask passwords: hide actual value but send a placeholder
            // so that callers know a credential is set.
            if (!string.IsNullOrEmpty(dto.Password))
                result.Password = "*";
            else
                result.Password = "";
            result.StoreCredentials = dto.StoreCredentials;
            result.AcceptAnyCertificate = dto.AcceptAnyCertificate;
            result.FollowRedirects = dto.FollowRedirects;
            result.EnableCallLogs = dto.EnableCallLogs;
            result.OauthAuthorizationUrl = dto.OauthAuthorizationUrl;
            result.OauthClientId = dto.OauthClientId;
            // The client secret is masked the same way as the password: a stored value of any
            // length becomes "*", and null or empty becomes "", so the contract never carries null
            // here.
            if (!string.IsNullOrEmpty(dto.OauthClientSecret))
                result.OauthClientSecret = "*";
            else
                result.OauthClientSecret = "";
            // Convert WSDL parts
            if (dto.WsdlParts != null)
            {
                // WsdlParts stays unset when the DTO has none, so the contract can carry null;
                // OrderNo is not copied, and the parts keep the order of the DTO list.
                result.WsdlParts = new List<WsdlPart>();
                foreach (Persistence.Interfaces.DTO.WsdlPart part in dto.WsdlParts)
                {
                    WsdlPart wp = new WsdlPart();
                    wp.Content = part.Content;
                    wp.Url = part.Url;
                    result.WsdlParts.Add(wp);
                }
            }
            // Methods are converted by MethodConverter, which decides how a null list is handled.
            result.Methods = MethodConverter.DtoToContract(dto.Methods);
            return result;
        }

        // ── Contract → DTO ──────────────────────────────────────────
        public static Persistence.Interfaces.DTO.WebService.AuthenticationType ContractToDto(WebService.AuthenticationType authentication)
        {
            // Reverse of the enum mapping above; any contract value other than None or OAuth is
            // stored as Basic.
            switch (authentication)
            {
                case WebService.AuthenticationType.None:
                    return Persistence.Interfaces.DTO.WebService.AuthenticationType.None;
                case WebService.AuthenticationType.OAuth:
                    return Persistence.Interfaces.DTO.WebService.AuthenticationType.OAuth;
                default:
                    return Persistence.Interfaces.DTO.WebService.AuthenticationType.Basic;
            }
        }

        /// <summary>
        /// Copies a contract onto a DTO.
        /// Encrypts plaintext passwords and client secrets with Data.Store().
        /// </summary>
        public static void ContractToDTO(WebService webService, Persistence.Interfaces.DTO.WebService dto)
        {
            // The DTO is updated in place and its Id is not written, so it keeps its existing key.
            dto.Name = webService.Name;
            dto.ServiceUrl = webService.ServiceUrl;
            dto.BindingName = webService.BindingName;
            dto.Authentication = ContractToDto(webService.Authentication);
            dto.AcceptAnyCertificate = webService.AcceptAnyCertificate;
            dto.FollowRedirects = webService.FollowRedirects;
            dto.EnableCallLogs = webService.EnableCallLogs;
            // Exactly one branch runs per mode, and each one clears the fields the other modes
            // use, so no credential from a previous mode is left on the DTO.
            if (webService.Authentication == WebService.AuthenticationType.OAuth)
            {
                dto.OauthAuthorizationUrl = webService.OauthAuthorizationUrl;
                dto.OauthClientId = webService.OauthClientId;
                // An empty secret is stored as null instead of an encrypted empty string; a
                // non-empty one is passed to Data.Store and the returned bytes are saved as base64
                // text.
                if (!string.IsNullOrEmpty(webService.OauthClientSecret))
                    dto.OauthClientSecret = Convert.ToBase64String(Data.Store(webService.OauthClientSecret));
                else
                    dto.OauthClientSecret = null;
                // Basic credentials are cleared for OAuth2
                dto.Username = null;
                dto.Password = null;
                dto.StoreCredentials = false;
            }
            else if (webService.Authentication == WebService.AuthenticationType.Basic)
            {
                // When StoreCredentials is false, the username and password are both dropped even
                // if they were supplied, so Basic credentials are kept only when the caller asks
                // for it.
                dto.StoreCredentials = webService.StoreCredentials;
                if (dto.StoreCredentials)
                {
                    dto.Username = webService.Username;
                    if (!string.IsNullOrEmpty(webService.Password))
                        dto.Password = Convert.ToBase64String(Data.Store(webService.Password));
                    else
                        dto.Password = null;
                }
                else
                {
                    dto.Username = null;
                    dto.Password = null;
                }
                // OAuth2 fields are cleared for Basic
                dto.OauthAuthorizationUrl = null;
                dto.OauthClientId = null;
                dto.OauthClientSecret = null;
            }
            else
            {
                // None
                dto.OauthAuthorizationUrl = null;
                dto.OauthClientId = null;
                dto.OauthClientSecret = null;
                dto.Username = null;
                dto.Password = null;
                dto.StoreCredentials = false;
            }
            // A null WsdlParts list leaves the DTO's existing parts untouched; a non-null list
            // replaces them entirely, and an empty one clears them.
            if (webService.WsdlParts != null)
            {
                dto.WsdlParts = new List<Persistence.Interfaces.DTO.WsdlPart>();
                // OrderNo records each part's position starting at 0, so three parts get 0, 1 and
                // 2; each part also points back to its owning DTO.
                int order = 0;
                foreach (WsdlPart part in webService.WsdlParts)
                {
                    Persistence.Interfaces.DTO.WsdlPart wp = new Persistence.Interfaces.DTO.WsdlPart();
                    wp.OrderNo = order;
                    wp.Content = part.Content;
                    wp.Url = part.Url;
                    wp.WebService = dto;
                    dto.WsdlParts.Add(wp);
                    order++;
                }
            }
            // Methods are always replaced with MethodConverter's result, unlike WsdlParts, which
            // are kept when the contract has none.
            dto.Methods = MethodConverter.ContractToDto(webService.Methods);
        }

        // ── Contract → Ops-model ────────────────────────────────────
        public static Ops.WebService ContractToApiModel(WebService webService)
        {
            // Carries only Id, Name and ServiceUrl; authentication, credentials and WSDL parts
            // stay at the Ops object's defaults.
            if (webService == null)
                return null;
            Ops.WebService result = new Ops.WebService();
            result.Id = webService.Id;
            result.Name = webService.Name;
            result.ServiceUrl = webService.ServiceUrl;
            return result;
        }

        // ── DTO → Ops-model ─────────────────────────────────────────
        public static Ops.WebService DtoToOps(Persistence.Interfaces.DTO.WebService dto)
        {
            // Unlike DtoToContract, credentials are copied with no masking, so Password and
            // OauthClientSecret hold whatever text the DTO stores, such as the base64 written by
            // ContractToDTO.
            if (dto == null)
                return null;
            Ops.WebService result = new Ops.WebService();
            result.Id = dto.Id;
            result.Name = dto.Name;
            result.BindingName = dto.BindingName;
            result.ServiceUrl = dto.ServiceUrl;
            result.Username = dto.Username;
            result.Password = dto.Password;
            result.OauthAuthorizationUrl = dto.OauthAuthorizationUrl;
            result.OauthClientId = dto.OauthClientId;
            result.OauthClientSecret = dto.OauthClientSecret;
            result.Authentication = DtoToOps(dto.Authentication);
            result.FollowRedirects = dto.FollowRedirects;
            // The DTO's AcceptAnyCertificate is carried over under the Ops name
            // AcceptInvalidCertificates.
            result.AcceptInvalidCertificates = dto.AcceptAnyCertificate;
            result.EnableCallLogs = dto.EnableCallLogs;
            result.WsdlParts = new List<Ops.WsdlPart>();
            // Parts are copied in list order, each built from its Url and Content; OrderNo is not
            // passed on.
            foreach (Persistence.Interfaces.DTO.WsdlPart pPart in dto.WsdlParts)
            {
                Ops.WsdlPart wsdlPart = new Ops.WsdlPart(pPart.Url, pPart.Content);
                result.WsdlParts.Add(wsdlPart);
            }
            return result;
        }

        /// <summary>
        /// Null gives null; otherwise each DTO is mapped in order by the single-item DtoToOps, so
        /// the result has the same length as the input.
        /// </summary>
        public static List<Ops.WebService> DtoToOps(List<Persistence.Interfaces.DTO.WebService> dto)
        {
            if (dto == null)
                return null;
            List<Ops.WebService> result = new List<Ops.WebService>();
            foreach (Persistence.Interfaces.DTO.WebService item in dto)
            {
                result.Add(DtoToOps(item));
            }
            return result;
        }
    }
}
