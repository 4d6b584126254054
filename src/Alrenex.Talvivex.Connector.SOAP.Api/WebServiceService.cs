/*
 * Manages stored SOAP web service definitions and calls their methods. Each operation opens its
 * own unit of work from the factory, reads or changes DTOs through its repositories, saves, and
 * converts the result to the contract type before the unit of work is disposed. WSDL parsing and
 * method calls are handed to the injected ISoapTestService; this class supplies stored settings
 * and recovers stored secrets. Secrets are kept as base64 text of Data.Store output and read back
 * through Data.Retrieve. Both add and update refuse a service that accepts any certificate,
 * logging an error and returning null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Alrenex.Talvivex.Common.Interfaces;
using dto = Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO;
using Alrenex.Talvivex.Connector.SOAP.Api.Common;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces;
using Alrenex.Talvivex.Connector.SOAP.Api.Interfaces;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Alrenex.Talvivex.SecureStore;

namespace Alrenex.Talvivex.Connector.SOAP.Api
{
	public class WebServiceService : IWebServiceService
	{
		private object _lock = new object();
		private IUnitOfWorkFactory _unitOfWorkFactory;
		private ILogger _logger;
		private ModuleActiveStateType _activeState;
		private string _moduleName;
		private ISoapTestService _platformService;

		public WebServiceService(IUnitOfWorkFactory unitOfWorkFactory, ISoapTestService platformService, string moduleName, IServiceEndpoints serviceEndpoints, ILogger logger)
		{
			_unitOfWorkFactory = unitOfWorkFactory;
			_platformService = platformService;
			_logger = logger;
			_moduleName = moduleName;
		}

		/// <summary>
		/// Conversion happens inside the using block so the DTO is converted while its unit of work
		/// is still alive.
		/// </summary>
		public async System.Threading.Tasks.Task<WebService> GetWebServiceByIdAsync(int id)
		{
			using (var unitOfWork = _unitOfWorkFactory.Create())
			{
				return Common.WebServiceConverter.DtoToContract(await unitOfWork.WebServiceRepository.GetByIdAsync(id).ConfigureAwait(false));
			}
		}

		public async System.Threading.Tasks.Task<int> GetWebServiceCount()
		{
			using (var unitOfWork = _unitOfWorkFactory.Create())
			{
				return await unitOfWork.WebServiceRepository.GetCountAsync().ConfigureAwait(false);
			}
		}

		public async System.Threading.Tasks.Task<List<WebService>> GetWebServicesAsync()
		{
			using (var unitOfWork = _unitOfWorkFactory.Create())
			{
				List<dto.WebService> dtos = await unitOfWork.WebServiceRepository.GetAllAsync().ConfigureAwait(false);
				// Returns null rather than an empty list when the repository yields null;
				// otherwise each DTO is converted in repository order.
				if (dtos != null)
				{
					List<WebService> webServices = new List<WebService>();
					foreach (dto.WebService dto in dtos)
					{
						var webService = WebServiceConverter.DtoToContract(dto);
						webServices.Add(webService);
					}
					return webServices;
				}
				return null;
			}
		}

		/// <summary>
		/// Returns null for a null argument, or when AcceptAnyCertificate is set; in that case
		/// nothing is written to the repository.
		/// </summary>
		public async System.Threading.Tasks.Task<WebService> AddWebServiceAsync(WebService webService)
		{
			if (webService == null)
			{
				return null;
			}
			if (webService.AcceptAnyCertificate)
			{
				_logger.LogError("Accepting self-signed or invalid certificates is not supported.");
				return null;
			}
			using (var unitOfWork = _unitOfWorkFactory.Create())
			{
				var dto = new dto.WebService();
				Common.WebServiceConverter.ContractToDTO(webService, dto);
				// Make sure the name does not exist yet
				if (string.IsNullOrEmpty(dto.Name))
				{
					HashSet<string> names = new HashSet<string>();
					IEnumerable<dto.WebService> dtos = await unitOfWork.WebServiceRepository.GetAllAsync().ConfigureAwait(false);
					foreach (dto.WebService d in dtos)
					{
						names.Add(d.Name);
					}
					// Picks the lowest free WebService<n> starting at 1. With WebService1 and
					// WebService3 existing, the loop rejects WebService1 and takes WebService2.
					int i = 1;
					while (true)
					{
						var name = $"WebService{i}";
						if (!names.Contains(name))
						{
							dto.Name = name;
							break;
						}
						i++;
					}
				}
				// CreateAsync stages the DTO and SaveChangesAsync commits it; the DTO is converted
				// back only after saving, so the returned contract reflects what was persisted.
				await unitOfWork.WebServiceRepository.CreateAsync(dto).ConfigureAwait(false);
				await unitOfWork.SaveChangesAsync().ConfigureAwait(false);
				return Common.WebServiceConverter.DtoToContract(dto);
			}
		}

		/// <summary>
		/// Updates an existing service in place and throws TalvivexException when the id is
		/// unknown. An empty Name keeps the stored name. An empty ServiceUrl skips every connection
		/// and authentication field, so only EnableCallLogs (and possibly the name) changes.
		/// </summary>
		public async System.Threading.Tasks.Task<WebService> UpdateWebServiceAsync(WebService webService)
		{
			if (webService.AcceptAnyCertificate)
			{
				_logger.LogError("Accepting self-signed or invalid certificates is not supported.");
				return null;
			}
			using (var unitOfWork = _unitOfWorkFactory.Create())
			{
				dto.WebService dto = unitOfWork.WebServiceRepository.GetById(webService.Id);
				if (dto == null)
				{
					throw new TalvivexException("WebService not found");
				}
				if (!string.IsNullOrEmpty(webService.Name) && dto.Name != webService.Name)
				{
					dto.Name = webService.Name;
				}
				if (!string.IsNullOrEmpty(webService.ServiceUrl))
				{
					dto.ServiceUrl = webService.ServiceUrl;
					dto.Authentication = Common.WebServiceConverter.ContractToDto(webService.Authentication);
					// Basic keeps credentials only when both username and password are given and
					// StoreCredentials is requested; otherwise both are cleared. The OAuth fields
					// are always cleared in this branch.
					if (dto.Authentication == Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.WebService.AuthenticationType.Basic)
					{
						if (string.IsNullOrEmpty(webService.Username) || string.IsNullOrEmpty(webService.Password))
						{
							dto.StoreCredentials = false;
						}
						else
						{
							dto.StoreCredentials = webService.StoreCredentials;
						}
						if (dto.StoreCredentials)
						{
							dto.Username = webService.Username;
							// The password is stored as base64 of Data.Store output;
							// CallMethodAsync reverses this with FromBase64String and
							// Data.Retrieve.
							dto.Password = webService.Password == null ? null : Convert.ToBase64String(Data.Store(webService.Password));
						}
						else
						{
							dto.Username = null;
							dto.Password = null;
						}
						dto.OauthAuthorizationUrl = null;
						dto.OauthClientId = null;
						dto.OauthClientSecret = null;
					}
					else if (dto.Authentication == Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.WebService.AuthenticationType.OAuth)
					{
						Uri authUrl;
						// An invalid OAuth URL or an empty client ID is only logged; the values
						// are still saved as given.
						if (!Uri.TryCreate(webService.OauthAuthorizationUrl, UriKind.Absolute, out authUrl))
						{
							_logger.LogError("The OAuth server URL for Web Service {0} is invalid. OAuth authentication will be unavailable.", dto.Name);
						}
						if (string.IsNullOrEmpty(webService.OauthClientId))
						{
							_logger.LogError("The OAuth client ID for Web Service {0} is invalid. OAuth authentication will be unavailable.", dto.Name);
						}
						dto.OauthAuthorizationUrl = webService.OauthAuthorizationUrl;
						dto.OauthClientId = webService.OauthClientId;
						// The client secret uses the same base64 and Data.Store encoding; a null
						// secret stays null and later means no secret is sent.
						dto.OauthClientSecret = webService.OauthClientSecret == null ? null : Convert.ToBase64String(Data.Store(webService.OauthClientSecret));
						dto.Username = null;
						dto.Password = null;
						dto.StoreCredentials = false;
					}
					else
					{
						// Any other authentication type keeps neither credentials nor OAuth
						// settings.
						dto.Username = null;
						dto.Password = null;
						dto.StoreCredentials = false;
						dto.OauthAuthorizationUrl = null;
						dto.OauthClientId = null;
						dto.OauthClientSecret = null;
					}
					dto.FollowRedirects = webService.FollowRedirects;
					dto.AcceptAnyCertificate = webService.AcceptAnyCertificate;
				}
				// Applied whether or not ServiceUrl was supplied.
				dto.EnableCallLogs = webService.EnableCallLogs;

				await unitOfWork.SaveChangesAsync().ConfigureAwait(false);
				return Common.WebServiceConverter.DtoToContract(dto);
			}
		}

		public async System.Threading.Tasks.Task<bool> RemoveWebServiceAsync(int id)
		{
			using (var unitOfWork = _unitOfWorkFactory.Create())
			{
				// Returns true once delete and save complete; a failure surfaces as an exception
				// rather than as false.
				await unitOfWork.WebServiceRepository.DeleteAsync(id).ConfigureAwait(false);
				await unitOfWork.SaveChangesAsync().ConfigureAwait(false);
				return true;
			}
		}

		public async System.Threading.Tasks.Task<List<Method>> GetWebServiceMethodsAsync(int webServiceId)
		{
			using (var unitOfWork = _unitOfWorkFactory.Create())
			{
				List<dto.Method> dtos = await unitOfWork.MethodRepository.GetAllAsync(webServiceId).ConfigureAwait(false);
				return MethodConverter.DtoToContract(dtos);
			}
		}

		public void KeepAlive(ModuleActiveStateType activeState)
		{
			_activeState = activeState;
		}

		/// <summary>
		/// Returns null when the source id is unknown. Otherwise the detached source is renamed,
		/// given Id 0 and created as a new service.
		/// </summary>
		public async System.Threading.Tasks.Task<WebService> CloneWebServiceAsync(int webServiceId)
		{
			using (var unitOfWork = _unitOfWorkFactory.Create())
			{
				var webService = await unitOfWork.WebServiceRepository.GetByIdDetachedAsync(webServiceId).ConfigureAwait(false);
				if (webService == null)
				{
					return null;
				}
				var existingList = await unitOfWork.WebServiceRepository.GetAllAsync().ConfigureAwait(false);
				var existingNames = new HashSet<string>();
				foreach (dto.WebService e in existingList)
				{
					existingNames.Add(e.Name);
				}
				var name = webService.Name;
				// Requiring copyIndex > 0 leaves a name that begins with " Copy" intact. The regex
				// check keeps "Orders Copying" unchanged, while "Orders Copy (2)" reduces to
				// "Orders".
				int copyIndex = webService.Name.LastIndexOf(" Copy");
				// Only a trailing " Copy" or " Copy (n)" is stripped.
				if (copyIndex > 0 && System.Text.RegularExpressions.Regex.IsMatch(webService.Name.Substring(copyIndex), @"^ Copy( \(\d+\))?$"))
				{
					name = webService.Name.Substring(0, copyIndex);
				}
				var newName = name + " Copy";
				// Tries "Orders Copy", then "Orders Copy (1)", "Orders Copy (2)" and so on,
				// stopping at the first name not already present. Each taken candidate is replaced
				// by the name numbered with the current x.
				for (int x = 1; ; x++)
				{
					if (existingNames.Contains(newName))
					{
						newName = $"{name} Copy ({x})";
						continue;
					}
					break;
				}
				// Clearing Id ensures the copy is created without the source's key.
				webService.Id = 0;
				webService.Name = newName;
				await unitOfWork.WebServiceRepository.CreateAsync(webService).ConfigureAwait(false);
				await unitOfWork.SaveChangesAsync().ConfigureAwait(false);
				return Api.Common.WebServiceConverter.DtoToContract(webService);
			}
		}

		/// <summary>
		/// Only an empty URL throws. Any exception from the platform service is returned as a
		/// result with ResultCode -1 and the exception message.
		/// </summary>
		public async System.Threading.Tasks.Task<ParseWsdlResult> ParseWsdlAsync(string wsdlUrl, List<WsdlPart> wsdlParts, bool followRedirects, bool acceptAnyCertificate)
		{
			if (string.IsNullOrEmpty(wsdlUrl))
			{
				throw new TalvivexException("The WebService URL cannot be empty");
			}
			try
			{
				return await _platformService.ParseWsdlAsync(wsdlUrl, wsdlParts, followRedirects, acceptAnyCertificate).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				return new ParseWsdlResult { ResultCode = -1, ResultMessage = e.Message };
			}
		}

		/// <summary>
		/// Returns null when the service does not exist, or when the method id is missing or
		/// belongs to another service.
		/// </summary>
		public async System.Threading.Tasks.Task<Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodCallResult> CallMethodAsync(int webServiceId, int methodId, string username, string password, bool storeCredentials, List<MethodParamValue> inputValues)
		{
			using (var unitOfWork = _unitOfWorkFactory.Create())
			{
				string oauthAuthorizationUrl = null;
				string oauthClientId = null;
				string oauthClientSecret = null;

				dto.WebService ws = await unitOfWork.WebServiceRepository.GetByIdAsync(webServiceId).ConfigureAwait(false);
				if (ws != null)
				{
					dto.Method method = await unitOfWork.MethodRepository.GetByIdAsync(methodId).ConfigureAwait(false);
					if (method != null && method.WebServiceId == webServiceId)
					{
						if (ws.Authentication == dto.WebService.AuthenticationType.Basic)
						{
							// With neither credential supplied, stored ones are used only if
							// StoreCredentials is set; otherwise the call proceeds with the empty
							// values. A stored password that is not valid base64, or that
							// Data.Retrieve rejects, ends the call with ResultCode -1.
							if (string.IsNullOrEmpty(username) && string.IsNullOrEmpty(password))
							{
								if (ws.StoreCredentials)
								{
									username = ws.Username;
									try
									{
										password = Data.Retrieve(Convert.FromBase64String(ws.Password));
									}
									catch
									{
										_logger.LogError("Invalid credentials for service {0}.", ws.Name);
										return new MethodCallResult { ResultCode = -1, ResultMessage = "Invalid credentials." };
									}
								}
							}
							else
							{
								// Supplied credentials are persisted only when both are non-empty
								// and storeCredentials is set. Either way they are used for this
								// call as given, even if only one of them is present.
								if (storeCredentials && !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
								{
									ws.Username = username;
									ws.Password = Convert.ToBase64String(Data.Store(password));
									ws.StoreCredentials = true;
									await unitOfWork.SaveChangesAsync().ConfigureAwait(false);
								}
							}
						}
						else if (ws.Authentication == dto.WebService.AuthenticationType.OAuth)
						{
							oauthAuthorizationUrl = ws.OauthAuthorizationUrl;
							oauthClientId = ws.OauthClientId;
							try
							{
								// A client secret is optional; without one none is sent.
								if (ws.OauthClientSecret != null)
								{
									oauthClientSecret = Data.Retrieve(Convert.FromBase64String(ws.OauthClientSecret));
								}
							}
							catch
							{
								_logger.LogError("Invalid OAuth client secret for service {0}.", ws.Name);
								return new MethodCallResult { ResultCode = -1, ResultMessage = "Invalid OAuth client secret." };
							}
						}
						// The first WSDL part's URL is taken as the service's WSDL address, so at
						// least one part must exist or the index throws.
						var wsdlParts = await unitOfWork.WsdlPartRepository.GetAllAsync(webServiceId).ConfigureAwait(false);
						var wsdlUrl = wsdlParts[0].Url;
						Dictionary<string, string> propertyValues = new Dictionary<string, string>();
						if (inputValues != null)
						{
							foreach (MethodParamValue val in inputValues)
							{
								// Dictionary.Add throws if two input values share a PropertyName.
								propertyValues.Add(val.PropertyName, val.Value);
							}
						}
						List<WsdlPart> parts = new List<WsdlPart>();
						// The parts sent to the platform service come from ws.WsdlParts; only the
						// first URL of the separately queried list is used.
						foreach (dto.WsdlPart dtoPart in ws.WsdlParts)
						{
							WsdlPart part = new WsdlPart();
							part.Content = dtoPart.Content;
							part.Url = dtoPart.Url;
							parts.Add(part);
						}
						// Prefers MethodName and falls back to Name when MethodName is null.
						var methodName = method.MethodName ?? method.Name;
						var auth = Common.WebServiceConverter.DtoToContract(ws.Authentication);
						return await _platformService.CallWebServiceMethodAsync(wsdlUrl, parts, ws.BindingName, methodName, propertyValues, auth, username, password, 
							oauthAuthorizationUrl, oauthClientId, oauthClientSecret, ws.FollowRedirects, ws.AcceptAnyCertificate, ws.EnableCallLogs).ConfigureAwait(false);
					}
				}
			}
			return null;
		}
	}
}
