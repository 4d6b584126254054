/*
 * Hosts the connector service. Initialize sets up telemetry and logging, clears old endpoint
 * entries, seeds the database, and wires the domain services into dispatchers that a TCP server
 * stream serves. Run and Start launch the runtime and API child processes through a job service,
 * then start the runtime channel, the status provider and the server stream. Initialize must come
 * first, since the fields these calls use are null until it runs. Stop sets a flag that mutes the
 * child-exit warnings, shuts down the jobs and servers, and retries removing endpoints. The class
 * also creates telemetry activities for DataSinkDispatch.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Server;
using Alrenex.Talvivex.Connector.SOAP.Api;
using Alrenex.Talvivex.Connector.SOAP.Api.Interfaces;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.IPC.Server;
using Alrenex.Talvivex.Connector.SOAP.Ops;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces;
using Alrenex.Talvivex.Connector.SOAP.Persistence.EF.Sqlite;
using Alrenex.Talvivex.Common.Status;
using Alrenex.Talvivex.Common.Telemetry;
using Alrenex.Talvivex.Common.Logging;
using Alrenex.Talvivex.Connector.SOAP.Persistence.EF.Sqlite.DAL.DbContextFactory;
using Alrenex.Talvivex.Win.ChildProcess;

namespace Alrenex.Talvivex.Connector.SOAP.Core;

public class Service : IActivityFactory
{
	private IServiceSettings _serviceSettings;
	private ISecureStore _secureStore;
	private ICommonServiceIDs _serviceIds;
	private ServerTcpStream? _serverStream;
	private StatusProviderService? _statusProviderService;
	private RuntimeChannel? _platformService;
	private ServiceEndpoints _serviceEndpoints;
	private ILogger _logger;
	private JobService _jobService;
	private ConnectorTelemetry? _telemetry;

	/// <summary>
	/// Set by Stop and read by both exit handlers, so child exits that happen during shutdown are
	/// not logged as warnings.
	/// </summary>
	private Boolean _stopped = false;

	public Service(ISecureStore secureStore, IServiceSettings serviceSettings)
	{
		_secureStore = secureStore;
		_serviceSettings = serviceSettings;
	}

	public void Initialize()
	{
		// The ids and names are fixed to the 64-bit set, and every later step in Initialize reads
		// them from here.
		_serviceIds = new ServiceIds64bit();

		// This runs before any ApplicationDbContext is created below, so each context gets the
		// data folder and module name.
		ApplicationDbContext.InitStatic(_serviceSettings.DataFolder, _serviceIds.ModuleName);

		_telemetry = new ConnectorTelemetry(_serviceSettings.DataFolder, _serviceIds.ModuleName, _serviceSettings.ShortModuleName, _serviceIds.ConnectorServiceName, _serviceIds.ConnectorLoggerName, CommonSOAP.GetLogFolder(_serviceSettings.DataFolder, _serviceIds.ModuleName, _serviceIds.ConnectorServiceName), true, _secureStore);
		_logger = _telemetry.MainLogger;
		// The same relay is handed to the status provider, so its log output goes through the main
		// logger.
		var logRelay = _telemetry.MainLoggerCallback;
		
		_logger.LogInfo("Started");

		_serviceEndpoints = new ServiceEndpoints(_serviceSettings.DataFolder, _logger);
		// Old registrations for these three ids are cleared before the new servers register. The
		// TryRemove results are ignored, so an id with no entry does not stop start-up.
		_serviceEndpoints.TryRemove(_serviceIds.ConnectorServiceId);
		_serviceEndpoints.TryRemove(_serviceIds.ConnectorWebServiceId);
		_serviceEndpoints.TryRemove(_serviceIds.ConnectorRuntimeServiceId);

		// A seeding failure is logged and not rethrown, so the service still starts with whatever
		// schema is present.
		try
		{
			using var dbContext = new ApplicationDbContext();
			dbContext.SeedData();
		}
		catch (Exception errInit)
		{
			_logger.LogError("Database initialisation failed. The database schema may not be up to date. {0}", errInit.Message);
		}

		var unitOfWorkFactory = new UnitOfWorkFactory();

		var terminateChildProcessesOnExit = false;
		_jobService = new JobService(terminateChildProcessesOnExit);

		// This gets the same endpoint registry and logger as every other server built here.
		_statusProviderService = new StatusProviderService(_serviceIds.ConnectorStatusServiceId, _serviceIds.ConnectorStatusServiceName, false, 0, _serviceEndpoints, _logger, logRelay);

		// The id and name come straight from CommonSOAP64, which gives the same values as the
		// matching _serviceIds properties.
		_platformService = new RuntimeChannel($"{CommonSOAP64.ConnectorRuntimeServiceName} Client", CommonSOAP64.ConnectorRuntimeServiceId, _serviceEndpoints, _logger, true);

		new StatusProviderDispatch(_statusProviderService);
		var webServiceServiceInstance = new WebServiceService(unitOfWorkFactory, _platformService, _serviceIds.ModuleName, _serviceEndpoints, _logger);
		var webServiceServiceDispatch = new WebServiceServiceDispatch(webServiceServiceInstance);

		var topicService = new TopicService(unitOfWorkFactory, _serviceIds.ModuleName, _logger);
		var topicServiceDispatch = new TopicServiceDispatch(topicService);

		// The runtime channel is passed for both of the first two parameters.
		var webServiceProxyContainer = new WebServiceProxyContainer(_platformService, _platformService, _logger);

		var dataSinkService = new DataSinkService(unitOfWorkFactory, topicService, webServiceProxyContainer, _serviceIds.ModuleName, _logger, _telemetry);
		
		var dataTerminalDispatch = new DataTerminalDispatch(new DataTerminalService(unitOfWorkFactory, dataSinkService, topicService, _logger, _telemetry));
		// Passing this lets the data sink dispatch start Client and Server activities through
		// StartClientActivity and StartServerActivity.
		var dataSinkDispatch = new DataSinkDispatch(dataSinkService, this);

		var projectServiceInstance = new ProjectService(unitOfWorkFactory, _serviceIds, dataSinkService);
		var projectServiceDispatch = new ProjectServiceDispatch(projectServiceInstance);

		// One dispatcher combines all five service dispatchers, and it is the only one the server
		// stream is given.
		var connectorDispatch = new TargetDispatch(webServiceServiceDispatch, topicServiceDispatch, dataTerminalDispatch, dataSinkDispatch, projectServiceDispatch, _logger);

		_serverStream = new ServerTcpStream(_serviceEndpoints, _serviceIds.ConnectorServiceId, _serviceIds.ConnectorServiceName, 0, connectorDispatch, _logger);
	}

	public void Run()
	{
		// Both launch helpers log failures instead of throwing, so a missing or failed child
		// process does not stop the channels and server from starting.
		StartRuntimeService();
		StartApiService();
		_platformService!.Start();
		_statusProviderService!.Start();
		// Run and Start differ only in this last call: Run calls the server stream's Run, and
		// Start calls its Start.
		_serverStream!.Run();
	}

	public void Start()
	{
		StartRuntimeService();
		StartApiService();
		_platformService!.Start();
		_statusProviderService!.Start();
		_serverStream!.Start();
	}

	public void Stop()
	{
		// This is set before Shutdown so that exit callbacks raised while the children stop do not
		// log warnings.
		_stopped = true;

		_logger.LogInfo("Stopped");
		_jobService.Shutdown();

		_statusProviderService!.Stop();
		_serverStream!.Stop();
		_platformService!.Stop();

		// Each removal retries with a one-second pause. After the tenth failed attempt and its
		// sleep, cnt reaches 10 and the loop ends, so each endpoint can add about ten seconds to
		// Stop. Only the web and runtime endpoints are removed here.
		var cnt = 0;
		while(!_serviceEndpoints.TryRemove(_serviceIds.ConnectorWebServiceId))
		{
			Thread.Sleep(1000);
			if(++cnt >= 10)
				break;
		}

		cnt = 0;
		while(!_serviceEndpoints.TryRemove(_serviceIds.ConnectorRuntimeServiceId))
		{
			Thread.Sleep(1000);
			if(++cnt >= 10)
				break;
		}
	}

	/// <summary>
	/// Passed to CreateProcess as the exit callback for the API process.
	/// </summary>
	private void OnApiServiceJobExit(object? sender, EventArgs args)
	{
		if(!_stopped)
		{
			_logger.LogWarning("API service job has exited");
		}
	}

	private void OnRuntimeJobExit(object? sender, EventArgs args)
	{
		if(!_stopped)
		{
			_logger.LogWarning("Runtime job has exited");
		}
	}

	private void StartApiService()
	{
		// The API process is optional, but StartRuntimeService has no such check and always tries
		// to launch.
		if(!_serviceSettings.LaunchApi)
			return;

		// The entry assembly (X.Service.dll) names this executable, also when started as "dotnet X.dll".
		var path = Path.ChangeExtension(Assembly.GetEntryAssembly()!.Location, ".exe");
		// Derives the helper name from this executable's name. For example, X.Service.exe becomes
		// X.Api.Service.exe (X.Api.Service off Windows, where the apphost has no extension), looked
		// up in a sibling "api" folder one level up. If the name lacks ".Service.exe", Replace
		// leaves it unchanged.
		var name = Path.GetFileName(path).Replace(".Service.exe", OperatingSystem.IsWindows() ? ".Api.Service.exe" : ".Api.Service");
		var apiPath = Path.Combine(Path.GetDirectoryName(path)!, "..", "api", name);

		try
		{
			// A missing executable is logged rather than thrown, and no process is started.
			if(!File.Exists(apiPath))
			{
				_logger.LogError($"API service executable not found: {apiPath}");
			}
			else
			{
				var processHandle = _jobService.CreateProcess(apiPath, null, OnApiServiceJobExit, this);
				// A zero handle from CreateProcess means no process was created.
				if(processHandle == IntPtr.Zero)
				{
					_logger.LogError("The connector API service failed to start. Restarting the connector service may resolve the issue.");
				}
			}
		}
		catch(Exception e)
		{
			_logger.LogError($"API service failed to start ({apiPath}): {e}");
		}
	}

	private void StartRuntimeService()
	{
		// This uses the same entry-assembly path as StartApiService, and the same rule applies: a
		// name without ".Service.exe" is left unchanged.
		var path = Path.ChangeExtension(Assembly.GetEntryAssembly()!.Location, ".exe");
		// For example, X.Service.exe becomes X.Runtime.exe (run through mono off Windows) in a
		// sibling "runtime" folder one level up.
		var name = Path.GetFileName(path).Replace(".Service.exe", ".Runtime.exe");
		var runtimePath = Path.Combine(Path.GetDirectoryName(path)!, "..", "runtime", name);

		try
		{
			if(!File.Exists(runtimePath))
			{
				_logger.LogError($"Runtime executable not found: {runtimePath}");
			}
			else
			{
				var processHandle = _jobService.CreateProcess(runtimePath, null, OnRuntimeJobExit, this);
				if(processHandle == IntPtr.Zero)
				{
					_logger.LogError("The connector runtime failed to start. Restarting the connector service may resolve the issue.");
				}
			}
		}
		catch(Exception e)
		{
			_logger.LogError($"Runtime failed to start ({runtimePath}): {e}");
		}
	}

	/// <summary>
	/// Returns null if Initialize has not run yet, because _telemetry is still null.
	/// </summary>
	public Activity? StartClientActivity(string name)
	{
		return _telemetry?.StartActivity(name, ActivityKind.Client);
	}

	/// <summary>
	/// The trace parent and state come from the caller, so the server activity can continue a trace
	/// that started in another process.
	/// </summary>
	public Activity? StartServerActivity(string name, string? traceParentId, string? traceStateString)
	{
		return _telemetry?.StartActivity(name, traceParentId, traceStateString, ActivityKind.Server);
	}
}
