/*
 * Gathers what is known about one SOAP service: its name, endpoint URL, binding name and WSDL
 * parts, the compiled service object with its protocol type, and an OAuth client. Only Methods and
 * WsdlParts can be replaced after construction.
 */
using System;
using System.Collections.Generic;
using Alrenex.Talvivex.Oauth;

namespace Alrenex.Talvivex.Connector.SOAP.Client
{
    public class WebService
    {
        public WebService(string name, string serviceUrl, string bindingName, List<WsdlPart> wsdlParts, object compiledService, Type soapProtocolType, IOauthClient oauthClient)
        {
            Name = name;
            ServiceUrl = serviceUrl;
            BindingName = bindingName;
            // Methods starts empty, and callers add entries after construction.
            Methods = new List<Method>();
            WsdlParts = wsdlParts;
            CompiledService = compiledService;
            SoapProtocolType = soapProtocolType;
            OauthClient = oauthClient;
        }

        public object CompiledService { get; private set; }
        public Type SoapProtocolType { get; private set; }
        public IOauthClient OauthClient { get; private set; }

        public string Name { get; private set; }
        public string ServiceUrl { get; private set; }
        public string BindingName { get; private set; }
        public List<Method> Methods { get; set; }
        public List<WsdlPart> WsdlParts { get; set; }
    }
}
