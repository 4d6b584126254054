/*
 * Wraps one SOAP web service as an endpoint held by a runtime service, which it addresses by the
 * endpoint id that the runtime returns. The constructor checks and stores credentials for the
 * chosen authentication type. InitAsync must run next to create the endpoint, and
 * ReinitializeAsync repeats that with the stored settings. Method calls and keep-alives are sent
 * by endpoint id, and callers report outcomes through SetCallStatus, which drives IsOperational.
 * Dispose asks the runtime to destroy the endpoint and logs the release.
 */
namespace Alrenex.Talvivex.Connector.SOAP.Ops {
  using System;
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using Alrenex.Talvivex.Common.Interfaces;
  using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;

  using IpcContracts = Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;

  using OperationsContracts = Alrenex.Talvivex.Connector.SOAP.Ops.Interfaces;

  public class WebServiceProxy : OperationsContracts.IWebServiceProxy, IDisposable {
    private ISoapRuntimeService _runtimeService;
    private int _webServiceId;
    private string _name;
    private List<WsdlPart> _wsdlParts;
    private bool _followRedirects;
    private bool _acceptInvalidCertificates;
    private bool _enableCallLogs;
    /// <summary>
    /// Stays Guid.Empty until InitAsync succeeds, because it is assigned only after the runtime
    /// result is checked.
    /// </summary>
    private Guid _endpointId;
    private ILogger _logger;
    private IpcContracts.WebService.AuthenticationType _authentication;
    private string? _username;
    private string? _password;
    private string? _oauthAuthorizationUrl;
    private string? _oauthClientId;
    private string? _oauthClientSecret;
    /// <summary>
    /// Guards Dispose so the endpoint is destroyed and the release logged at most once.
    /// </summary>
    private bool disposedValue;
    private DateTime _lastErrorUtc;
    /// <summary>
    /// Defaults to OK (0), so a new proxy reports operational before any call.
    /// </summary>
    private CallStatusType _callStatus;
    public WebServiceProxy(
      ISoapRuntimeService runtimeService,
      int webServiceId,
      string name,
      IpcContracts.WebService.AuthenticationType authentication,
      string? username,
      string? password,
      string? oauthAuthorizationUrl,
      string? oauthClientId,
      string? oauthClientSecret,
      ILogger logger
    ) {
      this._runtimeService = runtimeService;
      this._logger = logger;

      this._webServiceId = webServiceId;
      this._name = name;
      this._lastErrorUtc = DateTime.MinValue;
      this._authentication = authentication;
      // Basic needs a non-empty username and password. The password arrives as Base64 text and is
      // passed to SecureStore.Data.Retrieve. Any failure, whether the ArgumentException thrown
      // here, a bad Base64 format or a failed retrieve, becomes one TalvivexException naming the
      // service, and the inner detail is dropped.
      if (authentication == IpcContracts.WebService.AuthenticationType.Basic) {
        try {
          if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password)) {
            throw new ArgumentException();
          }
          password = SecureStore.Data.Retrieve(Convert.FromBase64String(password));
        }
        catch {
          throw new Common.IPC.Contracts.TalvivexException($"Service '{name}' has invalid credentials.");
        }

        this._username = username;
        this._password = password;
      }
      else if (authentication == IpcContracts.WebService.AuthenticationType.OAuth) {
        try {
          // The URL must parse as absolute and the client id must be non-empty; a null secret is
          // allowed and leaves the field null.
          if (!Uri.TryCreate(oauthAuthorizationUrl, UriKind.Absolute, out Uri? _)
            || string.IsNullOrEmpty(oauthClientId)) {
            throw new ArgumentException();
          }
          this._oauthAuthorizationUrl = oauthAuthorizationUrl;
          this._oauthClientId = oauthClientId;
          if (oauthClientSecret != null) {
            this._oauthClientSecret = SecureStore.Data.Retrieve(Convert.FromBase64String(oauthClientSecret));
          }
        }
        catch {
          throw new Common.IPC.Contracts.TalvivexException($"Service '{name}' has invalid OAuth settings.");
        }
      }
    }

    public async Task InitAsync(
      List<WsdlPart> wsdlParts,
      bool followRedirects,
      bool acceptInvalidCertificates,
      bool enableCallLogs
    ) {
      // Settings are stored before the endpoint is created, so ReinitializeAsync can replay them
      // even if this call throws.
      this._wsdlParts = wsdlParts;
      this._followRedirects = followRedirects;
      this._acceptInvalidCertificates = acceptInvalidCertificates;
      this._enableCallLogs = enableCallLogs;

      List<IpcContracts.WsdlPart> ipcWsdlParts = new List<IpcContracts.WsdlPart>();
      foreach (WsdlPart part in wsdlParts) {
        IpcContracts.WsdlPart ipcPart = new IpcContracts.WsdlPart {
          Url = part.Url,
          Content = part.Content
        };
        ipcWsdlParts.Add(ipcPart);
      }
      // The first part's URL is used as the WSDL URL; an empty list throws
      // ArgumentOutOfRangeException before the runtime is called.
      string wsdlUrl = wsdlParts[0].Url;
      // Credential fields for the unused authentication type are still null and are passed through
      // as null; the null-forgiving operators only silence the compiler.
      IpcContracts.CreateSoapEndpointResult createSoapEndpointResult = await this._runtimeService.CreateEndpointAsync(
        wsdlUrl: wsdlUrl,
        wsdlParts: ipcWsdlParts,
        authentication: this._authentication,
        username: this._username!,
        password: this._password!,
        oauthAuthorizationUrl: this._oauthAuthorizationUrl!,
        oauthClientId: this._oauthClientId!,
        oauthClientSecret: this._oauthClientSecret!,
        followRedirects: followRedirects,
        acceptInvalidCertificates: acceptInvalidCertificates,
        enableCallLogs: enableCallLogs
      ).ConfigureAwait(false);

      // A null result and a nonzero ResultCode both throw, and the runtime's message is used when
      // one is given.
      if (createSoapEndpointResult == null) {
        throw new Common.IPC.Contracts.TalvivexException("Failed to load SOAP endpoint.");
      }
      else if (createSoapEndpointResult.ResultCode != 0) {
        throw new Common.IPC.Contracts.TalvivexException(createSoapEndpointResult.ResultMessage);
      }

      this._endpointId = createSoapEndpointResult.EndpointId;
    }

    public Task ReinitializeAsync() {
      // Builds a new endpoint from the stored settings and replaces the stored endpoint id.
      return this.InitAsync(
        wsdlParts: this._wsdlParts,
        followRedirects: this._followRedirects,
        acceptInvalidCertificates: this._acceptInvalidCertificates,
        enableCallLogs: this._enableCallLogs
      );
    }

    public int WebServiceId { get => this._webServiceId; }

    public string Name { get => this._name; }

    public async Task<SoapEndpointMethodCallResult?> CallEndpointMethodAsync(
      string webServiceBindingName,
      string methodName,
      Dictionary<string, Common.IPC.Contracts.DataValue> valuesByPropertyName
    ) {
      // Passes the runtime result through unchanged, including null; the call status is not
      // updated here, so callers must call SetCallStatus.
      SoapEndpointMethodCallResult? result = await this._runtimeService.CallEndpointMethodAsync(
        endpointId: this._endpointId,
        serviceName: webServiceBindingName,
        methodName: methodName,
        valuesByPropertyName: valuesByPropertyName
      ).ConfigureAwait(false);

      return result;
    }

    public Task KeepAliveAsync() {
      return this._runtimeService.KeepSoapEndpointAliveAsync(this._endpointId);
    }

    /// <summary>
    /// A success clears the error state at once; a failure also records the current UTC time for
    /// IsOperational.
    /// </summary>
    public void SetCallStatus(bool success) {
      if (success) {
        this._callStatus = CallStatusType.OK;
      }
      else {
        this._callStatus = CallStatusType.Error;
        this._lastErrorUtc = DateTime.UtcNow;
      }
    }

    public bool IsOperational {
      get {
        if (this._callStatus == CallStatusType.OK) {
          return true;
        }
        else {
          // If the last error was 10 seconds ago, elapsed is 10 and the result is false. At 15
          // seconds or more, the status is reset to OK and true is returned, so the getter changes
          // state.
          TimeSpan elapsed = DateTime.UtcNow - this._lastErrorUtc;
          if (elapsed.TotalSeconds >= 15) {
            this._callStatus = CallStatusType.OK;
            return true;
          }
          else {
            return false;
          }
        }
      }
    }

    public enum CallStatusType {
      OK = 0,
      Error = 1
    }

    public bool ValidateCredentials(
      string username,
      string password
    ) {
      // For Basic, the given password is decoded like the stored one and both strings must match
      // exactly. A decode failure returns false. Other authentication types accept anything.
      if (this._authentication == IpcContracts.WebService.AuthenticationType.Basic) {
        try {
          password = SecureStore.Data.Retrieve(Convert.FromBase64String(password));
          if (this._username == username && this._password == password) {
            return true;
          }
        }
        catch {
        }

        return false;
      }
      else {
        return true;
      }
    }

    /// <summary>
    /// Compares the URL, client id and decrypted secret with the stored values; a null secret is
    /// compared as it is, as the constructor keeps it. It returns false if decoding fails, and true
    /// when OAuth is not in use.
    /// </summary>
    public bool ValidateOAuthSettings(
      string oauthAuthorizationUrl,
      string oauthClientId,
      string oauthClientSecret
    ) {
      if (this._authentication == IpcContracts.WebService.AuthenticationType.OAuth) {
        try {
          if (oauthClientSecret != null) {
            oauthClientSecret = SecureStore.Data.Retrieve(Convert.FromBase64String(oauthClientSecret));
          }
          if (this._oauthAuthorizationUrl == oauthAuthorizationUrl
            && this._oauthClientId == oauthClientId
            && this._oauthClientSecret == oauthClientSecret) {
            return true;
          }
        }
        catch {
        }

        return false;
      }
      else {
        return true;
      }
    }

    protected virtual void Dispose(bool disposing) {
      if (!this.disposedValue) {
        if (disposing) {
          try {
            // The destroy task is not awaited, so this catch only covers exceptions thrown while
            // starting it, and the release is logged before the runtime finishes.
            _ = this._runtimeService.DestroySoapEndpointAsync(this._endpointId);
          }
          catch {
          }

          this._logger.LogInfo("Web service connection {0} released.", this._name);
        }

        this.disposedValue = true;
      }
    }

    public void Dispose() {
      this.Dispose(disposing: true);
      // Stops a finalizer from running Dispose again after explicit disposal.
      GC.SuppressFinalize(this);
    }
  }
}
