/*
 * Reads a WSDL from a URL, a local file or supplied text parts, turns it into proxy source with
 * ServiceDescriptionImporter and CodeDom, compiles that in memory, and reflects over the compiled
 * proxy classes. The result is a list of services and methods whose complex arguments and results
 * are flattened into dotted leaf names. CallMethodAsync works the other way: it takes a flat
 * name-to-value map, rebuilds the complex arguments, applies Basic or OAuth credentials, invokes
 * the compiled method and flattens out-values and the return value back into a map. TryLoad fills
 * the service list and the method lookup that CallMethodAsync reads, so a Load method must succeed
 * before any call. Dispose releases the OAuth clients taken from the factory and clears both
 * collections.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Serialization;
using Alrenex.Talvivex.Oauth;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.Client
{
    /// <summary>
    /// Holds the settings for one WSDL source and, after a load, the compiled proxy instances. Each
    /// load appends to the service list. Loading the same WSDL twice adds the same service and
    /// method names to the lookup again, which throws; the Load methods turn that into result code
    /// -1.
    /// </summary>
    public class Endpoint : IDisposable
    {
        /// <summary>
        /// None applies no credentials. Basic sets a NetworkCredential built from the user name and
        /// password. OAuth rewrites the proxy base class before compiling and sends a fresh access
        /// token on each call.
        /// </summary>
        public enum AuthenticationType
        {
            None = 0,
            Basic = 1,
            OAuth = 2
        };

        /// <summary>
        /// Public so callers can match the message. Each Load method returns it with code -1 before
        /// doing any I/O when invalid certificates are to be accepted.
        /// </summary>
        public const string AcceptAnyCertSettingsError = "Accepting self-signed or invalid certificates is not supported.";

        /// <summary>
        /// Suffix of the bool companion properties and parameters that XmlSerializer-generated code
        /// pairs with an optional member, e.g. "Amount" followed by "AmountSpecified". This file
        /// handles them in four places: flattening types, listing parameters, filling objects and
        /// building call arguments.
        /// </summary>
        private const string SpecifiedSuffix = "Specified";

        /// <summary>
        /// 15000 ms is 15 seconds. It is written to each proxy's Timeout property in TryLoad, which
        /// replaces the 100 second default.
        /// </summary>
        private const int WebServiceCallTimeoutMs = 15000;

        private string _wsdlUrl;
        private List<WsdlPart> _wsdlParts;
        /// <summary>
        /// Filled by TryLoad, handed out in every successful WebServiceResult, and cleared by
        /// Dispose.
        /// </summary>
        private List<WebService> _webServices;

        private AuthenticationType _authentication;
        private string _username;
        private string _password;
        private string _oauthAuthorizationUrl;
        private string _oauthClientId;
        private string _oauthClientSecret;
        /// <summary>
        /// Copied onto the AllowAutoRedirect property of each compiled proxy.
        /// </summary>
        private bool _followRedirects;
        /// <summary>
        /// When true, every Load method refuses to load.
        /// </summary>
        private bool _acceptInvalidCertificates;
        private bool _enableCallLogs;

        private IOauthClientFactory _oauthClientFactory;
        /// <summary>
        /// Computed once in the constructor and passed to the OAuth factory for each proxy type.
        /// </summary>
        private string _oauthClientKey;

        /// <summary>
        /// The outer key is the compiled proxy type name and the inner key is the method name.
        /// CallMethodAsync resolves its two string arguments through this map instead of scanning
        /// the service lists.
        /// </summary>
        private Dictionary<String, Dictionary<String, MethodRef>> _serviceMethodRefs;

        /// <summary>
        /// Pairs a method with the service that owns the proxy instance it has to be invoked on.
        /// </summary>
        private class MethodRef
        {
            public MethodRef(WebService service, Method method)
            {
                Service = service;
                Method = method;
            }

            public WebService Service { get; set; }
            public Method Method { get; set; }
        }

        /// <summary>
        /// Only stores settings and creates empty collections. Nothing is read or compiled until
        /// one of the Load methods runs.
        /// </summary>
        public Endpoint(
            IOauthClientFactory oauthClientFactory,
            string wsdlUrl,
            List<WsdlPart> wsdlParts, 
            AuthenticationType authentication,
            string username,
            string password,
            string oauthAuthorizationUrl,
            string oauthClientId,
            string oauthClientSecret,
            bool followRedirects,
            bool acceptInvalidCertificates,
            bool enableCallLogs
            )
        {
            _oauthClientFactory = oauthClientFactory;
            _wsdlUrl = wsdlUrl;
            _wsdlParts = wsdlParts;
            _webServices = new List<WebService>();

            _authentication = authentication;
            _username = username;
            _password = password;
            _oauthAuthorizationUrl = oauthAuthorizationUrl;
            _oauthClientId = oauthClientId;
            _oauthClientSecret = oauthClientSecret;
            _oauthClientKey = MakeOauthClientKey(oauthClientId, oauthClientSecret, oauthAuthorizationUrl);
            _followRedirects = followRedirects;
            _acceptInvalidCertificates = acceptInvalidCertificates;
            _enableCallLogs = enableCallLogs;

            _serviceMethodRefs = new Dictionary<string, Dictionary<string, MethodRef>>();
        }

        /// <summary>
        /// Read-only; the value can only come from the constructor.
        /// </summary>
        public bool EnableCallLogs  {  get { return _enableCallLogs; } }

        /// <summary>
        /// TryLoad sets this to the same object it then edits and compiles. With OAuth, the
        /// rewritten base type is therefore visible here too.
        /// </summary>
        public CodeCompileUnit CompileUnit { get; set; }

        //
        // Constructs a web proxy class and method lists for each service and method
        //

        public WebServiceResult LoadFromUrl()
        {
            var result = new WebServiceResult();
            if (_acceptInvalidCertificates)
            {
                result.ResultCode = -1;
                result.ResultMessage = AcceptAnyCertSettingsError;
                return result;
            }

            try
            {
                if (_wsdlUrl.StartsWith("file:///"))
                {
                    if (_wsdlParts != null && _wsdlParts.Count == 1)
                    {
                        using (var inputStream = new MemoryStream(Encoding.UTF8.GetBytes(_wsdlParts[0].Content)))
                        {
                            TryLoad(null, inputStream, null);
                            // Code 0 is also reported when the importer rejected the WSDL and
                            // TryLoad added nothing. WebServices is then whatever list is held,
                            // which is empty on a first load.
                            result.ResultCode = 0;
                            result.WebServices = _webServices;
                            return result;
                        }
                    }
                    else
                    {
                        result.ResultCode = -2;
                        result.ResultMessage = "Invalid WSDL";
                        return result;
                    }
                }
                else
                {
                    // The client is passed on to TryLoad so that schemas imported by the WSDL are
                    // downloaded with the same client.
                    using (var client = new SoapWebClient(_acceptInvalidCertificates))
                    {
                        // OpenRead downloads the main WSDL, which TryLoad reads to the end.
                        using (var inputStream = client.OpenRead(_wsdlUrl))
                        {
                            TryLoad(client, inputStream, null);
                            result.ResultCode = 0;
                            result.WebServices = _webServices;
                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result.ResultCode = -1;
                result.ResultMessage = ex.Message;
                return result;
            }
        }

        public WebServiceResult LoadFromFile(string filename)
        {
            var result = new WebServiceResult();
            if (_acceptInvalidCertificates)
            {
                result.ResultCode = -1;
                result.ResultMessage = AcceptAnyCertSettingsError;
                return result;
            }

            try
            {
                using (var inputStream = File.Open(filename, FileMode.Open))
                {
                    TryLoad(null, inputStream, null);
                    result.ResultCode = 0;
                    result.WebServices = _webServices;
                    return result;
                }
            }
            catch (Exception ex)
            {
                result.ResultCode = -1;
                result.ResultMessage = ex.Message;
                return result;
            }
        }

        public WebServiceResult LoadFromParts()
        {
            var result = new WebServiceResult();
            if (_acceptInvalidCertificates)
            {
                result.ResultCode = -1;
                result.ResultMessage = AcceptAnyCertSettingsError;
                return result;
            }

            try
            {
                if (_wsdlParts != null && _wsdlParts.Count > 0)
                {
                    using (var mainStream = new MemoryStream(Encoding.UTF8.GetBytes(_wsdlParts[0].Content)))
                    {
                        var urlToContentMap = new Dictionary<string, string>();
                        // Two parts with the same Url make Add throw ArgumentException, which
                        // becomes result -1.
                        for (int i = 1; i < _wsdlParts.Count; i++)
                        {
                            urlToContentMap.Add(_wsdlParts[i].Url, _wsdlParts[i].Content);
                        }
                        TryLoad(null, mainStream, urlToContentMap);
                        result.ResultCode = 0;
                        result.WebServices = _webServices;
                        return result;
                    }
                }
                else
                {
                    // With no parts the caller gets null, not a result object with a code.
                    return null;
                }
            }
            catch (Exception ex)
            {
                result.ResultCode = -1;
                result.ResultMessage = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// Writes one tab-indented line: the data type, the name, an optional marker, and, for
        /// leaves produced by flattening, the full property path.
        /// </summary>
        private void PrintParam(MethodParam p)
        {
            Console.Write("\t\t\t" + p.DataType.ToString() + "\t" + p.Name);
            if (p.IsOptional)
            {
                Console.Write(" (optional)");
            }
            if (p.IsComplex)
            {
                Console.Write(" (complex child) ");
                Console.Write(p.PropertyName);
            }
            Console.WriteLine();
        }


        /// <summary>
        /// Writes each service with its methods, listing parameters in three passes: In, then Out,
        /// then Result. Virtual trigger parameters are In and so appear under IN.
        /// </summary>
        public void Print()
        {
            foreach (WebService ws in _webServices)
            {
                Console.WriteLine(ws.Name + ": " + ws.BindingName);

                foreach (Method m in ws.Methods)
                {
                    Console.WriteLine("\t" + m.Name);

                    Console.WriteLine("\t\tIN:");
                    foreach (MethodParam p in m.Params)
                    {
                        if (p.Direction == MethodParam.ParamDirectionType.In)
                        {
                            PrintParam(p);
                        }
                    }
                    Console.WriteLine("\t\tOUT:");
                    foreach (MethodParam p in m.Params)
                    {
                        if (p.Direction == MethodParam.ParamDirectionType.Out)
                        {
                            PrintParam(p);
                        }
                    }
                    Console.WriteLine("\t\tRESULT:");
                    foreach (MethodParam p in m.Params)
                    {
                        if (p.Direction == MethodParam.ParamDirectionType.Result)
                        {
                            PrintParam(p);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides which types count as leaf values. One array level is stripped, then one by-ref
        /// level. So int[] and ref int are leaves, but int[][] and ref int[] are not. Enums and
        /// Nullable types are not primitive, so they count as complex and are flattened by
        /// property.
        /// </summary>
        private bool TypeIsQuasiPrimitive(Type type)
        {
            if (type.IsArray)
            {
                type = type.GetElementType();
            }
            if (type.IsByRef)
            {
                type = type.GetElementType();
            }

            return type.IsPrimitive || type == typeof(decimal) || type == typeof(string) || type == typeof(Guid) || type == typeof(DateTime);
        }

        /// <summary>
        /// Keeps declaration order and returns the same MethodParam objects. Renaming them in
        /// SimplifyDisplayNames therefore renames them inside the method's own list.
        /// </summary>
        private List<MethodParam> CollectParams(Method m, MethodParam.ParamDirectionType direction)
        {
            var collectedParams = new List<MethodParam>();

            foreach (var p in m.Params)
            {
                if (p.Direction == direction)
                {
                    collectedParams.Add(p);
                }
            }

            return collectedParams;
        }

        /// <summary>
        /// Takes the first non-virtual name up to and including its second dot as a common prefix.
        /// It strips that prefix only if every non-virtual name starts with it. Example:
        /// "arg0.Order.Id" and "arg0.Order.Total" become "Id" and "Total". If "count" is also in
        /// the list, nothing changes. Names with fewer than two dots stop the whole simplification.
        /// </summary>
        private void SimplifyDisplayNames(List<MethodParam> methodParams)
        {
            string firstCommonNamePart = null;

            foreach (var p in methodParams)
            {
                if (!p.IsVirtual)
                {
                    if (firstCommonNamePart != null || p.Name == null)
                    {
                        // can't simplify
                        return;
                    }

                    var firstDot = p.Name.IndexOf('.');
                    if (firstDot < 0)
                    {
                        // can't simplify
                        return;
                    }
                    var secondDot = p.Name.IndexOf('.', firstDot + 1);
                    // Because the search starts after firstDot, a found second dot is always
                    // greater than zero, so only -1 reaches the return here.
                    if (secondDot <= 0)
                    {
                        // can't simplify
                        return;
                    }

                    firstCommonNamePart = p.Name.Substring(0, secondDot + 1);
                    break;
                }
            }

            if (firstCommonNamePart == null)
            {
                // can't simplify
                return;
            }

            foreach (var p in methodParams)
            {
                if (!p.IsVirtual)
                {
                    if (!p.Name.StartsWith(firstCommonNamePart))
                    {
                        //can't simplify
                        return;
                    }
                }
            }

            // simplify
            foreach (var p in methodParams)
            {
                if (!p.IsVirtual)
                {
                    p.Name = p.Name.Substring(firstCommonNamePart.Length);
                }
            }
        }

        /// <summary>
        /// In and Result parameters are simplified as separate groups, each with its own prefix.
        /// Out parameters keep their names unchanged.
        /// </summary>
        private void GenerateDisplayNames()
        {
            foreach (var service in _webServices)
            {
                foreach (var method in service.Methods)
                {
                    var inputParams = CollectParams(method, MethodParam.ParamDirectionType.In);
                    SimplifyDisplayNames(inputParams);

                    var resultParams = CollectParams(method, MethodParam.ParamDirectionType.Result);
                    SimplifyDisplayNames(resultParams);
                }
            }
        }

        /// <summary>
        /// Walks the public properties depth-first and adds one parameter for each leaf. At level 0
        /// the path is argument.TypeName.Property; deeper levels append ".Property" to the parent
        /// path. Example: argument "order" of type OrderHeader with property SalesOrg gives
        /// "order.OrderHeader.SalesOrg". Levels 0 to 9 are processed and level 10 returns at once.
        /// Deeper or self-referencing types are therefore cut off silently.
        /// </summary>
        private void FlattenComplexType(string argName, string pathName, Type type, List<MethodParam> paramList, MethodParam.ParamDirectionType direction, int level = 0)
        {
            // set circuit breaker for infinite recursion
            if (level > 9)
            {
                return;
            }

            MethodParam lastMethodParam = null;
            string lastPropertyName = null;

            foreach (PropertyInfo pinfo in type.GetProperties())
            {
                string fullPathName;
                if (level == 0)
                {
                    fullPathName = argName + "." + pathName + "." + pinfo.Name;
                }
                else
                {
                    fullPathName = pathName + "." + pinfo.Name;
                }

                //
                // Handle the special case of fields that have an associated *Specified 
                // field that denotes when the child field has been explicitly set to indicate
                // that the child should be used as a parameter.
                //
                string displayName = fullPathName;

                // When a property carries XmlElementAttribute, the first constructor argument (the
                // element name) replaces the property name in the display name only. The path name
                // keeps the CLR property name.
                if (pinfo.CustomAttributes != null)
                {
                    foreach (var attrData in pinfo.CustomAttributes)
                    {
                        if (attrData.AttributeType == typeof(XmlElementAttribute))
                        {
                            if (attrData.ConstructorArguments != null)
                            {
                                foreach (var c in attrData.ConstructorArguments)
                                {
                                    if (level == 0)
                                    {
                                        displayName = argName + "." + pathName + "." + (c.Value as string);
                                    }
                                    else
                                    {
                                        displayName = pathName + "." + (c.Value as string);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }

                // A bool named X + "Specified" that directly follows X marks X's leaf as optional
                // and adds no parameter of its own. Only the immediately preceding property can
                // match, because lastPropertyName is overwritten on every iteration.
                if (pinfo.PropertyType == typeof(Boolean))
                {
                    if (pinfo.Name.EndsWith(SpecifiedSuffix) && lastPropertyName != null)
                    {
                        if (pinfo.Name.Substring(0, pinfo.Name.Length - SpecifiedSuffix.Length) == lastPropertyName)
                        {
                            // A flattened (enum or complex) property has no parameter of its own.
                            if (lastMethodParam != null)
                            {
                                lastMethodParam.IsOptional = true;
                            }
                            lastMethodParam = null;
                            lastPropertyName = null;

                            continue;
                        }
                    }
                }

                // This is recorded for complex properties too, so a Specified flag after one is
                // still consumed. In that case lastMethodParam is null and nothing is marked
                // optional.
                lastPropertyName = pinfo.Name;

                if (TypeIsQuasiPrimitive(pinfo.PropertyType))
                {
                    // IsComplex marks a leaf that came from flattening; PrintParam shows it as a
                    // complex child. The declaring type is passed as the second argument.
                    lastMethodParam = new MethodParam(pinfo.PropertyType, type, displayName, fullPathName, direction);
                    lastMethodParam.IsComplex = true;
                    paramList.Add(lastMethodParam);
                }
                else
                {
                    // Cleared so that a Specified flag following a complex property cannot mark a
                    // leaf from inside the nested type.
                    lastMethodParam = null;
                    FlattenComplexType(argName, fullPathName, pinfo.PropertyType, paramList, direction, level + 1);
                }
            }
        }

        // Candidate key for cached OAuth client
        private string MakeOauthClientKey(
            string oauthClientId,
            string oauthClientSecret,
            string oauthAuthorizationUrl
            )
        {
            // Plain concatenation with no separator. Equal settings always produce equal keys.
            return oauthClientId + oauthClientSecret + oauthAuthorizationUrl;
        }

        /// <summary>
        /// Parses the WSDL into a compile unit, optionally swaps the proxy base class, compiles,
        /// and then reflects each proxy class into a WebService with its Method list. It also
        /// registers each method in _serviceMethodRefs and finally adds a trigger parameter to
        /// every method. A null compile unit makes the whole method do nothing without throwing.
        /// </summary>
        private void TryLoad(WebClient client, Stream stream, Dictionary<string, string> cachedPartsByUrl)
        {
            CodeCompileUnit compileUnit;
            List<WsdlPart> wsdlParts;

            CreateCodeCompileUnit(client, stream, cachedPartsByUrl, out compileUnit, out wsdlParts);

            if (compileUnit != null)
            {
                this.CompileUnit = compileUnit;

                var proxyBaseType = typeof(SoapHttpClientProtocol);
                // The base-class rewrite has to happen before compiling. proxyBaseType is switched
                // as well, because the later filter compares each exported type's base type with
                // it.
                if (_authentication == AuthenticationType.OAuth)
                {
                    // For OAuth, we'll reference a derived version of SoapHttpClientProtocol that provides
                    // hooks for dynamic retrieval of OAuth access tokens. To do this, we perform a AST transplant, effectively
                    // replacing the inherited class name right before compilation.
                    foreach (CodeNamespace n in compileUnit.Namespaces)
                    {
                        foreach (CodeTypeDeclaration d in n.Types)
                        {
                            foreach (CodeTypeReference ct in d.BaseTypes)
                            {
                                if (ct.BaseType == "System.Web.Services.Protocols.SoapHttpClientProtocol")
                                {
                                    ct.BaseType = "Alrenex.Talvivex.Connector.SOAP.Client.SoapHttpClientProtocolEx";
                                    proxyBaseType = typeof(SoapHttpClientProtocolEx);
                                }
                            }
                        }
                    }
                }

                // The reference list names this client's own assembly so that the rewritten base
                // class can be resolved during compilation.
                CodeDomProvider provider = CodeDomProvider.CreateProvider("CSharp");
                CompilerParameters compilerParams = new CompilerParameters(
                    new string[] { "System.dll", "System.Web.Services.dll", "System.Web.dll", "System.Xml.dll", "System.Data.dll", "Alrenex.Talvivex.Connector.SOAP.Client.dll" });
                CompilerResults results = provider.CompileAssemblyFromDom(compilerParams, compileUnit);
                if (results.Errors.Count > 0)
                {
                    // The Load methods catch this exception and report its message with code -1.
                    throw new Exception("Compile Error Occured calling webservice. Check Debug ouput window.");
                }

                Assembly assembly = results.CompiledAssembly;
                foreach (Type t in assembly.ExportedTypes)
                {
                    // Only direct subclasses of the proxy base are services. Data classes
                    // generated from the schemas are skipped here.
                    if (t.BaseType != proxyBaseType)
                    {
                        // skip non-serviceNameFilter types
                        continue;
                    }

                    // The generated code sits in a CodeNamespace with no name, so the simple type
                    // name is also the full name CreateInstance needs; the lookup ignores case.
                    object serviceObject = results.CompiledAssembly.CreateInstance(t.Name, true);

                    var allowAutoRedirect = t.GetProperty("AllowAutoRedirect");
                    if (allowAutoRedirect != null)
                    {
                        allowAutoRedirect.SetValue(serviceObject, _followRedirects);
                    }

                    string url = null;
                    // Reads the Url value the proxy holds right after construction.
                    foreach (var serviceProps in new List<PropertyInfo>(t.GetProperties()))
                    {
                        if (serviceProps.Name == "Url")
                        {
                            url = (string)serviceProps.GetValue(serviceObject, null);
                        }
                    }

                    IOauthClient oauthClient = null;
                    if (_authentication == AuthenticationType.OAuth)
                    {
                        // One OAuth client per proxy type, created or shared by the factory under
                        // the key computed in the constructor. Dispose later releases it by the
                        // client's own key.
                        oauthClient = _oauthClientFactory.CreateOrReferenceClientWithClientCredentialsFlow(
                            _oauthClientKey, t.Name, _oauthAuthorizationUrl, _oauthClientId, _oauthClientSecret);
                    }

                    // Explicitly set the call timeout to a bit shorter value than the default (100 seconds)
                    // to avoid the call hanging for too long
                    PropertyInfo timeoutProperty = t.GetProperty("Timeout");
                    if (timeoutProperty != null)
                    {
                        timeoutProperty.SetValue(serviceObject, WebServiceCallTimeoutMs);
                    }

                    // The type name is passed twice; Print shows the first as the service name and
                    // the second as the binding name.
                    WebService wsrv = new WebService(t.Name, url, t.Name, wsdlParts, serviceObject, proxyBaseType, oauthClient);
                    _webServices.Add(wsrv);

                    // GetMethods also returns inherited members, such as those of the protocol
                    // base. The DeclaringType check keeps only methods declared on the generated
                    // class itself.
                    foreach (MethodInfo m in serviceObject.GetType().GetMethods())
                    {
                        MethodInfo ms = serviceObject.GetType().GetMethod(m.Name);
                        if (ms.DeclaringType == serviceObject.GetType())
                        {
                            var methodParams = ms.GetParameters();
                            Method newMethod = new Method(m.Name, ms);

                            List<MethodParam> lastParamList = null;
                            string lastParamName = null;
                            foreach (var p in methodParams)
                            {
                                // Only true out parameters go to Out; ref parameters are treated
                                // as In.
                                MethodParam.ParamDirectionType direction;
                                if (p.IsOut)
                                {
                                    direction = MethodParam.ParamDirectionType.Out;
                                }
                                else
                                {
                                    direction = MethodParam.ParamDirectionType.In;
                                }

                                bool parameterIsBoolean = false;
                                // An out parameter's type is by-ref (bool& for a bool), so the
                                // element type is compared instead.
                                if (p.IsOut)
                                {
                                    if (p.ParameterType.IsByRef)
                                    {
                                        parameterIsBoolean = p.ParameterType.GetElementType() == typeof(bool);
                                    }
                                    else
                                    {
                                        parameterIsBoolean = p.ParameterType == typeof(bool);
                                    }
                                }
                                else
                                {
                                    parameterIsBoolean = p.ParameterType == typeof(bool);
                                }

                                //
                                // Handle the special case of fields that have an associated *Specified 
                                // field that denotes when the child field has been explicitly set to indicate
                                // that the child should be used as a parameter.
                                //

                                if (parameterIsBoolean)
                                {
                                    // When X + "Specified" follows X, every parameter produced for
                                    // X becomes optional: one leaf for a simple X, or all
                                    // flattened leaves for a complex X. The flag itself is not
                                    // listed. Replacing lastParamList inside the loop does not
                                    // disturb it, because the enumeration runs over the list that
                                    // was current when it started.
                                    if (p.Name.EndsWith(SpecifiedSuffix) && lastParamName != null)
                                    {
                                        if (p.Name.Substring(0, p.Name.Length - SpecifiedSuffix.Length) == lastParamName)
                                        {
                                            foreach (var methodParam in lastParamList)
                                            {
                                                methodParam.IsOptional = true;

                                                // drop the "specified" param from our new method
                                                lastParamList = new List<MethodParam>();
                                                lastParamName = null;
                                            }
                                            continue;
                                        }
                                    }
                                }

                                // Recorded for every listed parameter so that the next parameter
                                // can be checked as its Specified flag.
                                lastParamName = p.Name;
                                if (TypeIsQuasiPrimitive(p.ParameterType))
                                {
                                    lastParamList = new List<MethodParam>();
                                    // A simple parameter keeps its own name as both the display
                                    // name and the path.
                                    lastParamList.Add(new MethodParam(p.ParameterType, p.ParameterType.BaseType, p.Name, p.Name, direction));
                                }
                                else
                                {
                                    lastParamList = new List<MethodParam>();
                                    // The type name becomes the second path segment, giving
                                    // "arg.TypeName.Prop". GetComplexTopLevelTypes depends on that
                                    // segment when a call comes in.
                                    FlattenComplexType(p.Name, p.ParameterType.Name, p.ParameterType, lastParamList, direction);
                                }

                                foreach (var p2 in lastParamList)
                                {
                                    newMethod.Params.Add(p2);
                                }
                            }

                            var methodReturnParam = ms.ReturnParameter;
                            var methodReturnType = methodReturnParam.ParameterType;
                            // A void method gets no Result entries. A simple return value gets one
                            // entry named after the return parameter. A complex one is flattened
                            // using the return parameter's name as the first segment.
                            if (methodReturnType != typeof(void))
                            {
                                if (!TypeIsQuasiPrimitive(methodReturnType))
                                {
                                    List<MethodParam> flattenedResultParams = new List<MethodParam>();
                                    
                                    // Use result argument name as the base instead of complex type name
                                    string resultArgName = methodReturnParam.Name;
                                    FlattenComplexType(resultArgName, methodReturnType.Name, methodReturnType, flattenedResultParams, MethodParam.ParamDirectionType.Result);
                                    foreach (var m2 in flattenedResultParams)
                                    {
                                        newMethod.Params.Add(m2);
                                    }
                                }
                                else
                                {
                                    MethodParam resultParam = new MethodParam(methodReturnParam.ParameterType, methodReturnParam.ParameterType.BaseType, methodReturnParam.Name, methodReturnParam.Name, MethodParam.ParamDirectionType.Result);
                                    newMethod.Params.Add(resultParam);
                                }
                            }

                            wsrv.Methods.Add(newMethod);

                            Dictionary<string, MethodRef> methodRefs;
                            // The first method of a service creates its inner map. A method name
                            // repeated within one service makes Add throw.
                            if (!_serviceMethodRefs.TryGetValue(t.Name, out methodRefs))
                            {
                                methodRefs = new Dictionary<string, MethodRef>();
                                _serviceMethodRefs.Add(t.Name, methodRefs);
                            }
                            methodRefs.Add(newMethod.Name, new MethodRef(wsrv, newMethod));
                        }
                    }
                }

                // Display names are simplified before the triggers are added, so the trigger names
                // never affect the common prefix.
                GenerateDisplayNames();

                // add 'trigger' pseudo input variables where needed
                foreach (var service in _webServices)
                {
                    foreach (var method in service.Methods)
                    {
                        // Picks a free name. "Trigger" is used if free. Otherwise the base becomes
                        // "_Trigger", and numbers are appended while the name is taken. Example:
                        // with both "Trigger" and "_Trigger" present, the loop tries "_Trigger",
                        // then "_Trigger0", which is free.
                        var existingParams = new HashSet<string>();
                        foreach (var p in method.Params)
                        {
                            existingParams.Add(p.Name);
                        }

                        string triggerBaseName = "Trigger";
                        if (existingParams.Contains(triggerBaseName))
                        {
                            triggerBaseName = "_Trigger";
                        }

                        string triggerName = triggerBaseName;
                        int i = 0;
                        while (existingParams.Contains(triggerName))
                        {
                            triggerName = triggerBaseName + i.ToString();
                            i++;
                        }

                        // Virtual and has no path. CallMethodAsync builds arguments from the
                        // compiled parameters, not from Method.Params, so this entry never reaches
                        // the SOAP call.
                        MethodParam triggerParam = new MethodParam(typeof(bool), typeof(bool), triggerName, null, MethodParam.ParamDirectionType.In);
                        triggerParam.IsVirtual = true;
                        method.Params.Add(triggerParam);
                    }
                }
            }
        }

        private void CreateCodeCompileUnit(WebClient client, Stream stream, Dictionary<string, string> cachedPartsByUrl, out CodeCompileUnit compileUnit, out List<WsdlPart> wsdlParts)
        {
            ServiceDescriptionImporter sdi = new ServiceDescriptionImporter();

            wsdlParts = new List<WsdlPart>();

            compileUnit = null;

            //
            // Process the main WSDL file
            //
            string mainWsdlContents;
            ServiceDescription myServiceDescription;
            // The whole stream is read into a string so it can be stored as a part and also
            // parsed. The caller owns and disposes the stream.
            mainWsdlContents = new StreamReader(stream).ReadToEnd();
            wsdlParts.Add(new WsdlPart(_wsdlUrl, mainWsdlContents));

            using (var stringReader = new MemoryStream(Encoding.UTF8.GetBytes(mainWsdlContents)))
            {
                myServiceDescription = System.Web.Services.Description.ServiceDescription.Read(stringReader);
            }

            //
            // Process and "import" including any nested 'import' WSDLs
            //
            foreach (System.Xml.Schema.XmlSchema xs in myServiceDescription.Types.Schemas)
            {
                foreach (XmlSchemaObject xo in xs.Includes)
                {
                    if (xo is XmlSchemaImport)
                    {
                        // A relative SchemaLocation is resolved against _wsdlUrl, which must
                        // therefore be an absolute URI even for LoadFromFile. For example,
                        // "types.xsd" replaces the last path segment of the WSDL URL and drops its
                        // query.
                        System.Uri uri = new Uri(new System.Uri(_wsdlUrl), (xo as XmlSchemaImport).SchemaLocation);
                        string nextWsdlContents;

                        if (client != null)
                        {
                            using (var nextSr = new StreamReader(client.OpenRead(uri)))
                            {
                                nextWsdlContents = nextSr.ReadToEnd();
                            }
                            wsdlParts.Add(new WsdlPart(uri.AbsoluteUri, nextWsdlContents));
                        }
                        else
                        {
                            if (!cachedPartsByUrl.TryGetValue(uri.AbsoluteUri, out nextWsdlContents))
                            {
                                // A missing cached import ends the whole load with compileUnit
                                // still null, not just this schema.
                                return;
                            }
                            wsdlParts.Add(new WsdlPart(uri.AbsoluteUri, nextWsdlContents));
                        }

                        using (var stringReader = new MemoryStream(Encoding.UTF8.GetBytes(nextWsdlContents)))
                        {
                            var importXmlSchema = System.Xml.Schema.XmlSchema.Read(stringReader, null);
                            // Imported schemas go into the importer's schema set, which supplies
                            // the types the main description references.
                            sdi.Schemas.Add(importXmlSchema);
                        }
                    }
                }
            }

            //
            // Assemble the parts
            //
            sdi.AddServiceDescription(myServiceDescription, null, null);

            // Specify the mode for the import, client or server???
            sdi.Style = ServiceDescriptionImportStyle.Client;

            // Specify that the importer should generate sample/default methods that use properties on the return object
            // otherwise we wind up with nasty looking things like SetPropertyValue(Data, "MyProperty", "12345");
            sdi.CodeGenerationOptions = CodeGenerationOptions.GenerateProperties;

            // Use CodeDom to generate the main part of the class from the objects defined in the wsdl,
            // part, name, etc
            CodeNamespace cn = new CodeNamespace();

            // The namespace is created without a name; TryLoad later depends on this when it
            // instantiates types by simple name.
            compileUnit = new CodeCompileUnit();
            compileUnit.Namespaces.Add(cn);

            // Analyze the ServiceDescription for potential errors that we might have trouble with.
            var warnings = sdi.Import(cn, compileUnit);

            // The warnings value is a flags enum. Only "no warnings" or exactly
            // OptionalExtensionsIgnored keep the compile unit; any other flag, alone or combined,
            // falls through to null.
            if (warnings == 0 || warnings == ServiceDescriptionImportWarnings.OptionalExtensionsIgnored)
            {
                // HACK: We are going to allow Optional EXtensions to be ignored but the real solution may not always
                // be acceptible.  We should revist this issue if/when we encounter problems.
                return;
            }

            compileUnit = null;
        }

        /// <summary>
        /// Turns an object into path/value pairs. Example: pathName "Order" and a property Id=5
        /// give "Order.Id" = 5. Leaf values are added even when null, while null complex children
        /// are skipped with all of their leaves. It has the same ten-level depth cap as
        /// FlattenComplexType.
        /// </summary>
        private void FlattenComplexValue(object value, string pathName, Dictionary<string, object> flattenedResult, int level = 0)
        {
            // set circuit breaker for infinite recursion
            if (level > 9)
            {
                return;
            }

            // Produce a map of flattened values (recursively)
            foreach (PropertyInfo pinfo in value.GetType().GetProperties())
            {
                string childPathName = pathName + "." + pinfo.Name;
                object childValue = pinfo.GetValue(value, null);

                if (TypeIsQuasiPrimitive(pinfo.PropertyType))
                {
                    flattenedResult.Add(childPathName, childValue);
                }
                else if (childValue != null)
                {
                    FlattenComplexValue(childValue, childPathName, flattenedResult, level + 1);
                }
            }
        }

        /// <summary>
        /// A tree rebuilt from flat input keys. Each complex node's TypePrefix ends with a dot
        /// ("Order."), and each leaf's prefix is its full path after the argument segment
        /// ("Order.Id"). SetComplexChildValues puts argName + "." in front of a leaf prefix to find
        /// the value.
        /// </summary>
        private class ComplexTypeHierarchy
        {
            public ComplexTypeHierarchy(string typeName, string typePrefix)
            {
                TypeName = typeName;
                TypePrefix = typePrefix;
                Children = new Dictionary<string, ComplexTypeHierarchy>();
            }

            public string TypeName { get; private set; }
            public string TypePrefix { get; private set; }
            public bool IsComplex { get; set; }
            public Dictionary<string, ComplexTypeHierarchy> Children { get; private set; }
        }

        /// <summary>
        /// Each key with at least two dots makes its second segment a root. "arg0.Order.Lines.Qty"
        /// gives the root "Order", while a plain key such as "count" is ignored. Roots are keyed by
        /// type name, so two arguments of the same type share one root.
        /// </summary>
        private Dictionary<string, ComplexTypeHierarchy> GetComplexTopLevelTypes(
            Dictionary<string, object> inputValues)
        {
            var result = new Dictionary<string, ComplexTypeHierarchy>();

            foreach (var kvp in inputValues)
            {
                ComplexTypeHierarchy cth = null;

                string inputArgName = kvp.Key;

                var firstDot = inputArgName.IndexOf('.');
                if (firstDot >= 0)
                {
                    var secondDot = inputArgName.IndexOf('.', firstDot + 1);
                    if (secondDot >= 0)
                    {
                        var typeName = inputArgName.Substring(firstDot + 1, secondDot - firstDot - 1);
                        if (!result.ContainsKey(typeName))
                        {
                            cth = new ComplexTypeHierarchy(typeName, typeName + ".");
                            cth.IsComplex = true;
                            result.Add(typeName, cth);
                        }
                    }
                }
            }

            // Now discover child complex types
            foreach (var kvp in result)
            {
                var complexParent = kvp.Value;
                if (complexParent != null)
                {
                    BuildComplexTypeChildren(complexParent, inputValues);
                }
            }

            return result;
        }

        /// <summary>
        /// Removes the argument segment from each key and keeps the keys under the parent's prefix.
        /// A direct leaf becomes a child; a deeper key creates its complex child once and recurses
        /// into it. When two keys differ only in their argument segment, for example "a.Order.Id"
        /// and "b.Order.Id", the second Add of leaf "Id" throws ArgumentException, and
        /// CallMethodAsync passes that on.
        /// </summary>
        private void BuildComplexTypeChildren(ComplexTypeHierarchy complexParent, 
            Dictionary<string, object> inputValues)
        {
            foreach (var kvp in inputValues)
            {
                string inputArgName = kvp.Key;
                var firstDot = inputArgName.IndexOf('.');
                if (firstDot >= 0)
                {
                    var remainder = inputArgName.Substring(firstDot + 1);
                    if (remainder.StartsWith(complexParent.TypePrefix))
                    {
                        string propName = remainder.Substring(
                            complexParent.TypePrefix.Length,
                            remainder.Length - complexParent.TypePrefix.Length);

                        var childDot = propName.IndexOf('.');
                        if (childDot < 0)
                        {
                            ComplexTypeHierarchy ch = new ComplexTypeHierarchy(propName, complexParent.TypePrefix + propName
                                );

                            complexParent.Children.Add(propName, ch);
                        }
                        else
                        {
                            string childName = propName.Substring(0, childDot);
                            if (!complexParent.Children.ContainsKey(childName))
                            {
                                ComplexTypeHierarchy ch = new ComplexTypeHierarchy(childName, complexParent.TypePrefix + childName + ".");
                                complexParent.Children.Add(childName, ch);
                                ch.IsComplex = true;
                                BuildComplexTypeChildren(ch, inputValues);
                            }
                        }
                    }
                }
            }
        }

        private void BuildComplexTypeChildren(ComplexTypeHierarchy complexParent,
            List<MethodParam> methodParams)
        {
            foreach (var param in methodParams)
            {
                string inputArgName = param.PropertyName;
                var firstDot = inputArgName.IndexOf('.');
                if (firstDot >= 0)
                {
                    var remainder = inputArgName.Substring(firstDot + 1);
                    if (param.PropertyName.StartsWith(complexParent.TypePrefix))
                    {
                        string propName = param.PropertyName.Substring(
                            complexParent.TypePrefix.Length,
                            param.PropertyName.Length - complexParent.TypePrefix.Length);

                        if (TypeIsQuasiPrimitive(param.DataType))
                        {
                            ComplexTypeHierarchy child = new ComplexTypeHierarchy(propName, complexParent.TypePrefix + propName);

                            complexParent.Children.Add(propName, child);
                        }
                        else
                        {
                            ComplexTypeHierarchy child = new ComplexTypeHierarchy(propName, complexParent.TypePrefix + propName + ".");
                            complexParent.Children.Add(propName, child);
                            child.IsComplex = true;
                            BuildComplexTypeChildren(child, methodParams);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills an instance in property declaration order. A complex child gets a new instance
        /// from its parameterless constructor and is filled recursively. A leaf is read from the
        /// key argName + "." + prefix, for example "arg0.Order.Id". A leaf with no key keeps its
        /// default value. Nodes without a matching property are ignored.
        /// </summary>
        private void SetComplexChildValues(
            ComplexTypeHierarchy parentType,
            object complexValue,
            string argName,
            Dictionary<string, object> inputValues)
        {
            if (complexValue == null)
            {
                throw new Exception(String.Format("Unsupported complex argument '{0}'.", argName));
            }

            PropertyInfo[] allChildren = complexValue.GetType().GetProperties();

            PropertyInfo lastAppliedChild = null;

            foreach (var propInfo in allChildren)
            {
                //
                // Handle the special case of fields that have an associated *Specified 
                // field that denotes when the child field has been explicitly set to indicate
                // that the child should be used as a parameter.
                //

                if (propInfo.PropertyType == typeof(Boolean))
                {
                    // Only a flag that directly follows an applied property can be set. Any
                    // property in between, even one with no input, does not reset
                    // lastAppliedChild, so a later flag can still match the older property's name.
                    if (propInfo.Name.EndsWith(SpecifiedSuffix) && lastAppliedChild != null)
                    {
                        if (propInfo.Name.Substring(0, propInfo.Name.Length - SpecifiedSuffix.Length) == lastAppliedChild.Name)
                        {
                            // A "*Specified" flag that directly follows a property is set to true
                            // only when a value was applied to that property.
                            propInfo.SetValue(complexValue, true);
                            continue;
                        }
                    }
                }

                ComplexTypeHierarchy childType;
                if (parentType.Children.TryGetValue(propInfo.Name, out childType))
                {
                    if (childType.IsComplex)
                    {
                        // handle sub-complex
                        object childInstance = Activator.CreateInstance(propInfo.PropertyType, null);

                        propInfo.SetValue(complexValue, childInstance);
                        // A created complex child counts as applied, so its Specified flag is set
                        // even if none of its leaves received a value.
                        lastAppliedChild = propInfo;

                        SetComplexChildValues(childType, childInstance, argName, inputValues);
                    }
                    else
                    {
                        // handle simple
                        // construct and evaluate the childs value
                        string inputValueName = argName + "." + childType.TypePrefix;

                        object inputValue;
                        if (inputValues.TryGetValue(inputValueName, out inputValue))
                        {
                            object targetValue = GetTargetValue(propInfo.PropertyType, propInfo.Name, inputValue);
                            propInfo.SetValue(complexValue, targetValue);
                            lastAppliedChild = propInfo;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null passes through as null. Any other value goes through DataValue.ConvertToType for
        /// the target type's id. A failed conversion becomes an exception naming the parameter and
        /// both types; the value text is cut to 19 characters plus "..." when longer than 20, so a
        /// 25-character value shows as 22 characters.
        /// </summary>
        private object GetTargetValue(Type targetType, string valueName, object value)
        {
            if (value == null)
            {
                return null;
            }

            var targetTypeId = DataValue.GetTypeId(targetType);

            try
            {
                return DataValue.ConvertToType(value, targetTypeId);
            }
            catch
            {
                string valueString;
                string valueTypeName;
                if (value == null)
                {
                    valueString = "(undefined)";
                    valueTypeName = valueString;
                }
                else
                {
                    valueString = value.ToString();
                    valueTypeName = DataValue.GetTypeName(DataValue.GetTypeId(value.GetType()));
                }
                if (valueString.Length > 20)
                {
                    valueString = valueString.Substring(0, 19) + "...";
                }

                throw new Exception(string.Format("Failed to convert input value '{0}' of type '{1}' for parameter '{2}' to type '{3}'.",
                    valueString, valueTypeName, valueName, DataValue.GetTypeName(targetTypeId)));
            }
        }

        /// <summary>
        /// Returns null when the service or method name is unknown. Otherwise it returns a map
        /// holding each out value and the return value, flattened where complex. The SOAP request
        /// itself runs synchronously inside Invoke; only the OAuth token fetch is awaited.
        /// </summary>
        public async Task<Dictionary<string, object>> CallMethodAsync(string serviceName, string methodName, Dictionary<string, object> inputValues)
        {
            // The by-ref bool type, equal to typeof(bool).MakeByRefType(); it is used to spot out
            // Specified flags.
            var boolByRefType = Type.GetType("System.Boolean&");

            Dictionary<string, object> resultValues = null;

            MethodRef methodRef;
            Dictionary<string, MethodRef> methodRefs;
            if (_serviceMethodRefs.TryGetValue(serviceName, out methodRefs) &&
                methodRefs.TryGetValue(methodName, out methodRef))
            {
                List<object> args = new List<object>();
                List<int> outIndices = new List<int>();
                List<string> outNames = new List<string>();

                // Built once from all input keys and shared by every complex parameter of this
                // call.
                var complexTypes = GetComplexTopLevelTypes(inputValues);

                // Arguments are appended in the compiled parameter order, and Invoke matches them
                // by position. prevParameterInfo and prevValue track the parameter just before the
                // current one so Specified flags can be paired.
                var parameters = methodRef.Method.CompiledMethod.GetParameters();
                ParameterInfo prevParameterInfo = null;
                object prevValue = null;
                foreach (var parameter in parameters)
                {
                    // For ordinary "in" params, just plug in the next arg. We handle weirdness like "*Specified" optional argument tags
                    if (!parameter.IsOut)
                    {
                        //
                        // Handle the special case of fields that have an associated *Specified 
                        // field that denotes when the child field has been explicitly set to indicate
                        // that the child should be used as a parameter.
                        //

                        if (parameter.ParameterType == typeof(Boolean))
                        {
                            if (parameter.Name.EndsWith(SpecifiedSuffix) && prevParameterInfo != null)
                            {
                                if (parameter.Name.Substring(0, parameter.Name.Length - SpecifiedSuffix.Length) == prevParameterInfo.Name)
                                {
                                    // The flag is true exactly when the preceding argument got a
                                    // non-null value. Example: with "amount"=5 given,
                                    // amountSpecified becomes true; without it, both values stay
                                    // unset and the flag is false.
                                    object specifiedValue = (prevValue != null);

                                    args.Add(specifiedValue);

                                    // Cleared so a single value cannot drive two flags.
                                    prevParameterInfo = null;
                                    prevValue = null;

                                    continue;
                                }
                            }
                        }

                        if (TypeIsQuasiPrimitive(parameter.ParameterType))
                        {
                            object inputValue;
                            if (inputValues.TryGetValue(parameter.Name, out inputValue))
                            {
                                var targetValue = GetTargetValue(parameter.ParameterType, parameter.Name, inputValue);
                                args.Add(targetValue);

                                prevValue = targetValue;
                            }
                            else
                            {
                                // A missing key passes null. For a value-type parameter,
                                // MethodBase.Invoke then supplies that type's default value.
                                object targetValue = null;
                                args.Add(targetValue);
                                prevValue = targetValue;
                            }
                        }
                        else
                        {
                            // Here we're processing a complex input argument

                            // hydrate and apply our complex parameters based on the flattened key => value map
                            // note that idea here is to allow operators to set complex input arguments as if they
                            // where simple primitives (e.g. instead of setting an Order header object, you can just
                            // set arg0.SalesOrg, arg0.DistributionChannel, arg0.Division, etc.

                            ComplexTypeHierarchy complexTypeHierarchy;
                            // Input keys look like "arg0.OrderHeader.SalesOrg". At the top level,
                            // flattening builds names as argName + "." + type name + ".", so the
                            // second segment is the parameter's type name. That is why the lookup
                            // here goes by ParameterType.Name and not by parameter name.
                            if (complexTypes.TryGetValue(parameter.ParameterType.Name, out complexTypeHierarchy))
                            {
                                // The argument's own parameter name is passed on below, so leaf
                                // keys are read as "param.TypeName.Prop". That matches the names
                                // FlattenComplexType produced during the load.
                                object p = Activator.CreateInstance(parameter.ParameterType, null);

                                SetComplexChildValues(complexTypeHierarchy, p, parameter.Name, inputValues);

                                args.Add(p);

                                prevValue = p;
                            }
                            else
                            {
                                // Without input keys the argument is passed as null (its default).
                                args.Add(null);
                                prevValue = null;
                            }
                        }
                    }
                    else
                    {
                        //
                        // Handle the special case of fields that have an associated *Specified 
                        // field that denotes when the child field has been explicitly set to indicate
                        // that the child should be used as a parameter.
                        //

                        if (parameter.ParameterType == boolByRefType)
                        {
                            if (parameter.Name.EndsWith(SpecifiedSuffix) && prevParameterInfo != null)
                            {
                                if (parameter.Name.Substring(0, parameter.Name.Length - SpecifiedSuffix.Length) == prevParameterInfo.Name)
                                {
                                    // An out Specified flag always goes in as true, whatever
                                    // happened to the preceding argument. The value Invoke writes
                                    // back is not read.
                                    object specifiedValue = true;

                                    args.Add(specifiedValue);

                                    continue;
                                }
                            }
                        }

                        // The positions are stored because Invoke writes out values back into the
                        // argument array, and they are read from there after the call.
                        outIndices.Add(args.Count);
                        outNames.Add(parameter.Name);
                        // The holder is an instance of the element type behind the by-ref type,
                        // for example Int32 for Int32&, or null for a reference type such as a
                        // string or an array.
                        Type outType = parameter.ParameterType.GetElementType();
                        object targetHolder = outType.IsValueType ? Activator.CreateInstance(outType) : null;

                        args.Add(targetHolder);
                    }

                    // Every parameter that reaches this point, out parameters included, becomes
                    // the candidate for the next Specified flag. Parameters that were themselves
                    // consumed as flags skip this line.
                    prevParameterInfo = parameter;
                }

                // Credentials are written onto the shared proxy instance before every call, so the
                // latest token or password is always used. PreAuthenticate makes the protocol send
                // them with the first request.
                if (_authentication != AuthenticationType.None)
                {
                    if (_authentication == AuthenticationType.Basic)
                    {
                        var credsProp = methodRef.Service.SoapProtocolType.GetProperty("Credentials");
                        if (credsProp != null)
                        {
                            ICredentials myCreds = new NetworkCredential(_username, _password);
                            credsProp.SetValue(methodRef.Service.CompiledService, myCreds);
                        }
                    }
                    else if (_authentication == AuthenticationType.OAuth)
                    {
                        var credsProp = methodRef.Service.SoapProtocolType.GetProperty("Credentials");
                        if (credsProp != null)
                        {
                            // The token is requested on every call, and a null token stops the
                            // call before anything is sent. The token is then sent as the password
                            // with the fixed user name "token".
                            var accessToken = await methodRef.Service.OauthClient.GetCurrentAccessTokenAsync().ConfigureAwait(false);
                            if (accessToken == null)
                            {
                                throw new Exception("OAuth authorization failed.");
                            }

                            ICredentials myCreds = new NetworkCredential("token", accessToken);
                            credsProp.SetValue(methodRef.Service.CompiledService, myCreds);
                        }
                    }

                    var preAuthProp = methodRef.Service.SoapProtocolType.GetProperty("PreAuthenticate");
                    if (preAuthProp != null)
                    {
                        preAuthProp.SetValue(methodRef.Service.CompiledService, true);
                    }
                }

                object[] argArray = args.ToArray();
                // Any exception thrown by the proxy reaches the caller wrapped in
                // TargetInvocationException, and no result map is built.
                object soapCallResult = methodRef.Method.CompiledMethod.Invoke(methodRef.Service.CompiledService, argArray);
                
                // store output parameters
                resultValues = new Dictionary<string, object>();
                for (int i = 0; i < outNames.Count; i++)
                {
                    // Out keys are the parameter name for null or simple values, or TypeName.Prop
                    // for complex ones. The argument name is not used as a segment there.
                    var outArg = argArray[outIndices[i]];
                    var outArgType = outArg?.GetType();

                    // A null out value is kept under its own name.
                    if (outArg == null || TypeIsQuasiPrimitive(outArgType))
                    {
                        resultValues.Add(outNames[i], outArg);
                    }
                    else
                    {
                        // Add a set of name/value pairs for simple type flattened from complex type
                        var flattenedValues = new Dictionary<string, object>();
                        FlattenComplexValue(outArg, outArgType.Name, flattenedValues);
                        foreach (var flatKvp in flattenedValues)
                        {
                            resultValues.Add(flatKvp.Key, flatKvp.Value);
                        }
                    }
                }

                if (soapCallResult != null)
                {
                    var resultType = soapCallResult.GetType();

                    if (TypeIsQuasiPrimitive(resultType))
                    {
                        // A simple return value is stored under the empty-string key.
                        resultValues.Add("", soapCallResult);
                    }
                    else
                    {
                        // Add a set of name/value pairs for simple type flattened from complex type
                        var flattenedValues = new Dictionary<string, object>();
                        FlattenComplexValue(soapCallResult, resultType.Name, flattenedValues);
                        foreach (var flatKvp in flattenedValues)
                        {
                            // The leading dot gives ".TypeName.Prop", which sets these keys apart
                            // from out-parameter keys, since those begin with the type name.
                            resultValues.Add("."  + flatKvp.Key, flatKvp.Value);
                        }
                    }
                }
            }

            return resultValues;
        }

        #region IDisposable Support

        /// <summary>
        /// Makes a second Dispose call a no-op.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Releases each service's OAuth client through the factory by the client's own key, then
        /// clears the method lookup and the service list. Any later CallMethodAsync returns null
        /// because nothing can be found.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Dispose managed state (managed objects).
                    _serviceMethodRefs.Clear();
                    foreach (var service in _webServices)
                    {
                        if (service.OauthClient != null)
                        {
                            _oauthClientFactory.ReleaseClient(service.OauthClient.ClientKey);
                        }
                    }
                    _webServices.Clear();
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
