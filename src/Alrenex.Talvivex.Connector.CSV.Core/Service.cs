using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.IPC.Server;
using Alrenex.Talvivex.Connector.CSV.Api;
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;
using Alrenex.Talvivex.Connector.CSV.IPC.Server;
using Alrenex.Talvivex.Connector.CSV.Ops;
using Alrenex.Talvivex.Connector.CSV.Persistence.EF.Sqlite;
using Alrenex.Talvivex.Common.Status;
using Alrenex.Talvivex.Common.Telemetry;
using Alrenex.Talvivex.Connector.CSV.Persistence.EF.Sqlite.DAL.DbContextFactory;
using Alrenex.Talvivex.Win.ChildProcess;

namespace Alrenex.Talvivex.Connector.CSV.Core;

/// <summary>
/// Hosts the connector: prepares the database and telemetry, wires the request dispatchers on one
/// server stream, launches the API helper process and tears down registered endpoints on stop. Also
/// serves as the activity factory handed to the data sink dispatcher.
/// </summary>
/// <remarks>
/// The CSV files go to the "CsvDataFolder" setting, by default &lt;DataFolder&gt;/modules/&lt;ModuleName&gt;/data.
/// A \\server\share folder on Windows is connected with the "CsvUncUsername" and "CsvUncPassword"
/// settings.
/// </remarks>
public class Service : IActivityFactory
{
	private IServiceSettings _serviceSettings;
	private ISecureStore _secureStore;
	private ICommonServiceIDs _serviceIds;
	private ServerTcpStream? _serverStream;
	private StatusProviderService? _statusProviderService;
	private DataSinkService? _dataSinkService;
	private IWindowsUncShare? _uncShare;
	private ServiceEndpoints _serviceEndpoints;
	private ILogger _logger;
	private JobService _jobService;
	private ConnectorTelemetry? _telemetry;

	/// <summary>
	/// Set first in Stop so the child-process exit handler can tell an expected shutdown from an
	/// unexpected exit and only warn about the latter.
	/// </summary>
	private Boolean _stopped = false;

	public Service(ICommonServiceIDs serviceIds, ISecureStore secureStore, IServiceSettings settings)
	{
		_serviceIds = serviceIds;
		_secureStore = secureStore;
		_serviceSettings = settings;
	}

	public void Initialize()
	{
		// Must run before any ApplicationDbContext is created, since the seeding step below
		// constructs one with no arguments.
		ApplicationDbContext.InitStatic(_serviceSettings.DataFolder, _serviceIds.ModuleName);

		_telemetry = new ConnectorTelemetry(_serviceSettings.DataFolder, _serviceIds.ModuleName, _serviceSettings.ShortModuleName, _serviceIds.ConnectorServiceName, _serviceIds.ConnectorLoggerName, CommonCSV.GetLogFolder(_serviceSettings.DataFolder, _serviceIds.ModuleName, _serviceIds.ConnectorServiceName), true, _secureStore);
		_logger = _telemetry.MainLogger;

		_logger.LogInfo("Started");

		_serviceEndpoints = new ServiceEndpoints(_serviceSettings.DataFolder, _logger);
		// Clears endpoint entries that may be left over from an earlier run.
		_serviceEndpoints.TryRemove(_serviceIds.ConnectorServiceId);
		_serviceEndpoints.TryRemove(_serviceIds.ConnectorWebServiceId);

		// A seeding failure is logged but not rethrown, as in the other connectors.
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

		var csvConfiguration = new CsvConfiguration
		{
			CsvDataFolder = _serviceSettings.GetSetting("CsvDataFolder") ?? Path.Combine(_serviceSettings.DataFolder, "modules", _serviceIds.ModuleName, "data"),
			UncUsername = _serviceSettings.GetSetting("CsvUncUsername"),
			UncPassword = _serviceSettings.GetSetting("CsvUncPassword")
		};
		_logger.LogInfo("CSV data folder: {0}", csvConfiguration.CsvDataFolder);

		// Elsewhere the folder is local or mounted by the OS, and no share is connected.
		if (OperatingSystem.IsWindows() && csvConfiguration.CsvDataFolder.StartsWith(@"\\") && !string.IsNullOrEmpty(csvConfiguration.UncUsername))
		{
			_uncShare = new WindowsUncShare(csvConfiguration.CsvDataFolder, csvConfiguration.UncUsername, csvConfiguration.UncPassword, _logger);
		}

		_jobService = new JobService(false);

		_statusProviderService = new StatusProviderService(_serviceIds.ConnectorStatusServiceId, _serviceIds.ConnectorStatusServiceName, false, 0, _serviceEndpoints, _logger, _telemetry.MainLoggerCallback);

		var topicService = new TopicService(unitOfWorkFactory, _serviceIds.ModuleName, _logger);
		var settingsService = new SettingsService(csvConfiguration.CsvDataFolder, _logger);
		var storageService = new StorageService(csvConfiguration, _logger);
		_dataSinkService = new DataSinkService(unitOfWorkFactory, topicService, _serviceIds.ModuleName, csvConfiguration, _logger, _telemetry, _uncShare);
		var dataTerminalService = new DataTerminalService(unitOfWorkFactory, _dataSinkService, topicService, _logger, _telemetry);
		var projectService = new ProjectService(unitOfWorkFactory, _serviceIds, _dataSinkService);

		var connectorDispatch = new IPC.Server.TargetDispatch(
			new SettingsServiceDispatch(settingsService),
			new TopicServiceDispatch(topicService),
			new StorageServiceDispatch(storageService),
			new DataTerminalDispatch(dataTerminalService),
			new DataSinkDispatch(_dataSinkService, this),
			new ProjectServiceDispatch(projectService),
			_logger);

		_serverStream = new ServerTcpStream(_serviceEndpoints, _serviceIds.ConnectorServiceId, _serviceIds.ConnectorServiceName, 0, connectorDispatch, _logger);
	}

	public void Run()
	{
		StartApiService();
		_statusProviderService!.Start();
		_serverStream!.Run();
	}

	public void Start()
	{
		StartApiService();
		_statusProviderService!.Start();
		_serverStream!.Start();
	}

	public void Stop()
	{
		_stopped = true;

		_logger.LogInfo("Stopped");
		_jobService.Shutdown();

		_statusProviderService!.Stop();
		_serverStream!.Stop();
		// Ends the open receive sessions, which closes their files.
		_dataSinkService!.Dispose();
		(_uncShare as IDisposable)?.Dispose();

		var tries = 0;
		while(!_serviceEndpoints.TryRemove(_serviceIds.ConnectorWebServiceId))
		{
			Thread.Sleep(1000);
			if(++tries >= 10)
				break;
		}

		_telemetry!.Dispose();
	}

	private void OnApiServiceJobExit(object? sender, EventArgs args)
	{
		if(!_stopped)
		{
			_logger.LogWarning("API service job has exited");
		}
	}

	private void StartApiService()
	{
		if(!_serviceSettings.LaunchApi)
			return;

		// The entry assembly (X.Service.dll) names this executable, also when started as "dotnet X.dll".
		var path = Path.ChangeExtension(Assembly.GetEntryAssembly()!.Location, ".exe");
		// X.Service.exe becomes X.Api.Service.exe (X.Api.Service off Windows, where the apphost has
		// no extension), looked up in a sibling "api" folder one level up.
		var name = Path.GetFileName(path).Replace(".Service.exe", OperatingSystem.IsWindows() ? ".Api.Service.exe" : ".Api.Service");
		var apiPath = Path.Combine(Path.GetDirectoryName(path)!, "..", "api", name);

		try
		{
			if(!File.Exists(apiPath))
			{
				_logger.LogError($"API service executable not found: {apiPath}");
			}
			else
			{
				var processHandle = _jobService.CreateProcess(apiPath, null, OnApiServiceJobExit, this);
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

	/// <summary>
	/// Returns null until Initialize has created the telemetry object.
	/// </summary>
	public Activity? StartClientActivity(string name)
	{
		return _telemetry?.StartActivity(name, ActivityKind.Client);
	}

	public Activity? StartServerActivity(string name, string? traceParentId, string? traceStateString)
	{
		return _telemetry?.StartActivity(name, traceParentId, traceStateString, ActivityKind.Server);
	}
}
