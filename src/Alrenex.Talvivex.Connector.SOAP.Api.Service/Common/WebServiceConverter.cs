/*
 * Converts web service definitions between the Web API model classes and the IPC contract classes,
 * including their WSDL parts, authentication settings and methods. Method lists are delegated to
 * MethodConverter, so an invalid method access or parameter direction throws out of a web service
 * conversion too. Authentication mapping never throws: anything unrecognised becomes basic
 * authentication. Null input yields null at every level, and the list overloads keep element
 * order.
 */
using System.Collections.Generic;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Models = Alrenex.Talvivex.Connector.SOAP.WebApi.Models;

namespace Alrenex.Talvivex.Connector.SOAP.WebApi.Common
{
    public class WebServiceConverter
    {
        /// <summary>
        /// Only the exact lowercase "none" and "oauth" are recognised. Every other string,
        /// including null, "basic" and "OAuth", maps to Basic.
        /// </summary>
        public static WebService.AuthenticationType AuthenticationToContract(string authentication)
        {
            switch (authentication)
            {
                case "none": return WebService.AuthenticationType.None;
                case "oauth": return WebService.AuthenticationType.OAuth;
                default: return WebService.AuthenticationType.Basic;
            }
        }

        /// <summary>
        /// Null gives null. Otherwise each part's Url and Content are copied into a new contract
        /// part, in the same order.
        /// </summary>
        public static List<WsdlPart> WsdlPartsToContract(List<Models.WsdlPart> mParts)
        {
            if (null == mParts) return null;
            List<WsdlPart> cParts = new List<WsdlPart>();
            foreach (Models.WsdlPart mPart in mParts)
            {
                WsdlPart cPart = new WsdlPart();
                cPart.Url = mPart.Url;
                cPart.Content = mPart.Content;
                cParts.Add(cPart);
            }
            return cParts;
        }

        /// <summary>
        /// Credentials, including Password and OauthClientSecret, are copied as given, with no
        /// check on whether StoreCredentials or Authentication calls for them.
        /// </summary>
        public static WebService ModelToContract(Models.WebService m)
        {
            if (null == m)
            {
                return null;
            }

            WebService c = new WebService();

            c.Id = m.id;
            c.Name = m.name;
            c.ServiceUrl = m.serviceUrl;
            c.AcceptAnyCertificate = m.acceptAnyCertificate;
            c.FollowRedirects = m.followRedirects;
            c.EnableCallLogs = m.enableCallLogs;
            c.BindingName = m.bindingName;
            c.WsdlParts = WsdlPartsToContract(m.wsdlParts);
            c.Authentication = AuthenticationToContract(m.authentication);
            c.Username = m.username;
            c.Password = m.password;
            c.StoreCredentials = m.storeCredentials;
            c.OauthAuthorizationUrl = m.oauthAuthorizationUrl;
            c.OauthClientId = m.oauthClientId;
            c.OauthClientSecret = m.oauthClientSecret;
            // MethodConverter returns null for a null methods list, so Methods stays null instead
            // of becoming empty.
            c.Methods = MethodConverter.ModelToContract(m.methods);

            return c;
        }

        /// <summary>
        /// Null gives null. Otherwise each web service is converted in order, and null entries stay
        /// null.
        /// </summary>
        public static List<WebService> ModelToContract(List<Models.WebService> webServices)
        {
            if (webServices == null)
            {
                return null;
            }

            List<WebService> list = new List<WebService>();

            foreach (Models.WebService webService in webServices)
            {
                list.Add(ModelToContract(webService));
            }

            return list;
        }

        /// <summary>
        /// Any value other than None or OAuth becomes "basic". Paired with
        /// AuthenticationToContract, each of the three values round-trips: Basic gives "basic",
        /// which gives Basic again.
        /// </summary>
        public static string AuthenticationToModel(WebService.AuthenticationType authentication)
        {
            switch (authentication)
            {
                case WebService.AuthenticationType.None: return "none";
                case WebService.AuthenticationType.OAuth: return "oauth";
                default: return "basic";
            }
        }

        /// <summary>
        /// Mirror of WsdlPartsToContract: null gives null, and each part's Url and Content are
        /// copied in order.
        /// </summary>
        public static List<Models.WsdlPart> WsdlPartsToModel(List<WsdlPart> cParts)
        {
            if (null == cParts) return null;
            List<Models.WsdlPart> mParts = new List<Models.WsdlPart>();
            foreach (WsdlPart cPart in cParts)
            {
                Models.WsdlPart mPart = new Models.WsdlPart();
                mPart.Url = cPart.Url;
                mPart.Content = cPart.Content;
                mParts.Add(mPart);
            }
            return mParts;
        }

        /// <summary>
        /// Mirror of ModelToContract. A method whose Direction is not Input, Output or Function
        /// makes MethodConverter throw from here.
        /// </summary>
        public static Models.WebService ContractToModel(WebService c)
        {
            if (null == c)
            {
                return null;
            }

            Models.WebService m = new Models.WebService();

            m.id = c.Id;
            m.name = c.Name;
            m.serviceUrl = c.ServiceUrl;
            m.acceptAnyCertificate = c.AcceptAnyCertificate;
            m.followRedirects = c.FollowRedirects;
            m.enableCallLogs = c.EnableCallLogs;
            m.bindingName = c.BindingName;
            m.methods = MethodConverter.ContractToModel(c.Methods);
            m.wsdlParts = WsdlPartsToModel(c.WsdlParts);
            m.authentication = AuthenticationToModel(c.Authentication);
            m.username = c.Username;
            m.password = c.Password;
            m.storeCredentials = c.StoreCredentials;
            m.oauthAuthorizationUrl = c.OauthAuthorizationUrl;
            m.oauthClientId = c.OauthClientId;
            m.oauthClientSecret = c.OauthClientSecret;
            m.methods = MethodConverter.ContractToModel(c.Methods);

            return m;
        }

        /// <summary>
        /// Null gives null. Otherwise each contract web service is converted in order, and null
        /// entries stay null.
        /// </summary>
        public static List<Models.WebService> ContractToModel(List<WebService> webServices)
        {
            if (webServices == null)
            {
                return null;
            }

            List<Models.WebService> list = new List<Models.WebService>();

            foreach (WebService webService in webServices)
            {
                list.Add(ContractToModel(webService));
            }

            return list;
        }

        /// <summary>
        /// Wraps a WSDL parse outcome. ResultCode and ResultMessage are copied, and WebServices
        /// goes through the list overload, so a null list stays null.
        /// </summary>
        public static Models.WsdlResult ContractToModel(ParseWsdlResult c)
        {
            if (null == c)
            {
                return null;
            }

            Models.WsdlResult m = new Models.WsdlResult();
            m.ResultCode = c.ResultCode;
            m.ResultMessage = c.ResultMessage;
            m.WebServices = ContractToModel(c.WebServices);

            return m;
        }
    }
}
