/*
 * Builds a module's runtime settings from an optional appsettings.json next to the executing
 * assembly. If "--pod" is among the arguments, fixed defaults and the command line override that
 * file; otherwise the file is read as it stands. Both constructors go through Initialize, which
 * records the module identity, loads the configuration and applies the vendor and product
 * overrides before ReadConfig derives the folders, the database provider and the connection
 * string. ReadConfig writes its derived values back into the shared configuration root, so
 * GetSetting later returns them as well. In pod mode the data directories are created, and
 * non-core modules get their module.manifest copied into the data folder.
 */
namespace Alrenex.Talvivex.Common.ServiceHost
{
    using Microsoft.Extensions.Configuration;
    using Alrenex.Talvivex.Common.Interfaces;
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;

    /// <summary>
    /// Every value is fixed during construction and exposed through read-only properties, so a
    /// misconfiguration surfaces as an exception from the constructor.
    /// </summary>
    public class ServiceSettings : IServiceSettings
    {
        /// <summary>
        /// With no vendor or product given here, both must come from appsettings.json or the pod
        /// defaults, or ReadConfig throws.
        /// </summary>
        public ServiceSettings(string[] args, string moduleName, string shortModuleName, int defaultPodServicePort, int defaultPodStatusServicePort, bool isCore)
        {
            Initialize(args, null, null, moduleName, shortModuleName, defaultPodServicePort, defaultPodStatusServicePort, isCore);
        }

        public ServiceSettings(string[] args, string vendorName, string productName, string moduleName, string shortModuleName, int defaultPodServicePort, int defaultPodStatusServicePort, bool isCore)
        {
            Initialize(args, vendorName, productName, moduleName, shortModuleName, defaultPodServicePort, defaultPodStatusServicePort, isCore);
        }

        private void Initialize(string[] args, string vendorName, string productName, string moduleName, string shortModuleName, int defaultPodServicePort, int defaultPodStatusServicePort, bool isCore)
        {
            _moduleName = moduleName;
            _shortModuleName = shortModuleName;
            // The compact name keeps only lowercased letters and digits, for example "My-Module 2"
            // becomes "mymodule2". It is later used to fill the database placeholder in pod mode.
            _compactModuleName = MakeCompactName(shortModuleName);
            _isCore = isCore;
            // Core modules have no parent folder, so their paths are built under "core" instead of
            // "modules/<moduleName>".
            _moduleParentFolder = isCore ? null : "modules";

            if (args == null)
            {
                // Replacing null with an empty array lets the pod check and RunFromPodArgs iterate
                // without null checks.
                args = new string[0];
            }

            if (args.Length > 0)
            {
                foreach (var arg in args)
                {
                    // This is an exact, case-sensitive match; outside pod mode every other
                    // argument is ignored.
                    if (arg == "--pod")
                    {
                        _runAsPod = true;
                        break;
                    }
                }
            }

            // Because the JSON file is optional, a missing file yields an empty configuration
            // instead of an exception.
            var builder = new ConfigurationBuilder()
                .SetBasePath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location))
                .AddJsonFile("appsettings.json", optional: true);
            _config = builder.Build();

            // These in-memory writes must precede ReadConfig, which reads Vendor and Product back.
            // In pod mode RunFromPodArgs overwrites both with its fixed values.
            if (vendorName != null)
            {
                _config["Vendor"] = vendorName;
            }

            if (productName != null)
            {
                _config["Product"] = productName;
            }

            if (_runAsPod)
            {
                RunFromPodArgs(args, _config, defaultPodServicePort, defaultPodStatusServicePort);
            }
            else
            {
                ReadConfig(_config);
            }
        }

        /// <summary>
        /// Unknown keys return null. Values derived during construction, such as UacFolder or
        /// DatabaseConnectionString, are readable here too.
        /// </summary>
        public string GetSetting(string key)
        {
            return _config[key];
        }

        /// <summary>
        /// The defaults are written first, then the arguments are applied in order, so a later
        /// duplicate wins. For example, --serviceport="8080" is unquoted to "8080" and sets
        /// ServicePort to 8080. A non-numeric port makes int.Parse throw.
        /// </summary>
        private void RunFromPodArgs(string[] args, IConfigurationRoot config, int defaultServicePort, int defaultStatusServicePort)
        {
            _listenIpAddress = "0.0.0.0";
            _servicePort = defaultServicePort;
            _statusPort = defaultStatusServicePort;

            config["ListenIpAddress"] = _listenIpAddress;
            config["ServicePort"] = defaultServicePort.ToString();
            config["StatusPort"] = defaultStatusServicePort.ToString();
            config["DataFolder"] = "/dataristix-data";
            config["SecretFolder"] = "/dataristix-secret";
            config["Vendor"] = "Alrenex";
            config["Product"] = "Dataristix";

            foreach (var arg in args)
            {
                if (arg.StartsWith("--datafolder=", StringComparison.InvariantCultureIgnoreCase))
                {
                    config["DataFolder"] = GetArgWithoutQuotationMarks(arg.Substring("--datafolder=".Length));
                }
                else if (arg.StartsWith("--listenipaddress=", StringComparison.InvariantCultureIgnoreCase))
                {
                    _listenIpAddress = GetArgWithoutQuotationMarks(arg.Substring("--listenipaddress=".Length));
                    config["ListenIpAddress"] = _listenIpAddress;
                }
                else if (arg.StartsWith("--serviceport=", StringComparison.InvariantCultureIgnoreCase))
                {
                    var portString = GetArgWithoutQuotationMarks(arg.Substring("--serviceport=".Length));
                    _servicePort = int.Parse(portString);
                    config["ServicePort"] = portString;
                }
                else if (arg.StartsWith("--statusport=", StringComparison.InvariantCultureIgnoreCase))
                {
                    var portString = GetArgWithoutQuotationMarks(arg.Substring("--statusport=".Length));
                    _statusPort = int.Parse(portString);
                    config["StatusPort"] = portString;
                }
                else if (arg.StartsWith("--databaseprovider=", StringComparison.InvariantCultureIgnoreCase))
                {
                    config["DatabaseProvider"] = GetArgWithoutQuotationMarks(arg.Substring("--databaseprovider=".Length));
                }
                else if (arg.StartsWith("--secretfolder=", StringComparison.InvariantCultureIgnoreCase))
                {
                    config["SecretFolder"] = GetArgWithoutQuotationMarks(arg.Substring("--secretfolder=".Length));
                }
                else if (arg.StartsWith("--modules=", StringComparison.InvariantCultureIgnoreCase))
                {
                    var modulesString = GetArgWithoutQuotationMarks(arg.Substring("--modules=".Length));
                    // For example, "a, b" becomes ["a", "b"], since each entry is trimmed.
                    _podModules = modulesString.Split(',').Select(p => p.Trim()).ToArray();
                    config["Modules"] = modulesString;
                }
                else
                {
                    // Any other key=value argument is stored verbatim, without unquoting.
                    // Arguments with no '=' or a leading '=', such as "--pod", are skipped.
                    int index = arg.IndexOf('=');
                    if (index > 0)
                    {
                        var key = arg.Substring(0, index);
                        var value = arg.Substring(index + 1);
                        config[key] = value;
                    }
                }
            }

            // Use a database connectionstring when the setting is defined
            var secretDatabaseFile = Path.Combine(config["SecretFolder"], "databaseconnectionstring");

            // The placeholder is replaced with "dx" plus the compact name, so "mymodule2" yields
            // database "dxmymodule2". ReadConfig uses this string only for non-SQLite providers.
            if (File.Exists(secretDatabaseFile))
            {
                var connectionString = File.ReadAllText(secretDatabaseFile);
                config["DatabaseConnectionString"] = connectionString.Replace("<dxdatabase>", "dx" + _compactModuleName);
            }

            // The shared modules folder is created even for core, while per-module subfolders are
            // created only for non-core modules.
            var moduleDataFolder = Path.Combine(config["DataFolder"], "modules");

            if (!Directory.Exists(moduleDataFolder))
            {
                Directory.CreateDirectory(moduleDataFolder);
            }

            if (!_isCore)
            {
                var moduleDataFolderSubDir = Path.Combine(moduleDataFolder, _moduleName);

                if (!Directory.Exists(moduleDataFolderSubDir))
                {
                    Directory.CreateDirectory(moduleDataFolderSubDir);
                }
            }

            // ReadConfig runs after all pod values are in the configuration, so argument overrides
            // take effect.
            ReadConfig(config);

            if (!_isCore)
            {
                // The manifest copy needs _dataFolder, which ReadConfig has just set.
                CopyModuleManifestToDataFolder();
            }
        }

        /// <summary>
        /// ReadConfig throws when Vendor or Product is missing. LaunchAPI is true unless its value
        /// equals "false" in any casing, and it is written back as "True" or "False".
        /// </summary>
        private void ReadConfig(IConfiguration config)
        {
            _vendorName = config["Vendor"];
            _productName = config["Product"];
            if (_vendorName == null || _productName == null)
            {
                throw new Exception("Vendor or product name not defined");
            }

            string launchApiString = config["LaunchAPI"];
            _launchApi = launchApiString == null || launchApiString.ToLower() != "false";
            config["LaunchAPI"] = _launchApi.ToString();

            _dataFolder = config["DataFolder"];
            _secretFolder = config["SecretFolder"];

            if (_dataFolder == null)
            {
                // With no configured data folder, the fallback is
                // CommonApplicationData/<vendor>/<product>, which needs both names to be
                // non-empty.
                if (string.IsNullOrEmpty(_vendorName) || string.IsNullOrEmpty(_productName))
                {
                    throw new Exception("Invalid app settings");
                }

                var commonDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                _dataFolder = Path.Combine(commonDataFolder, _vendorName, _productName);
                config["DataFolder"] = _dataFolder;
            }

            string uacFolder;

            // With a secret folder the path is <SecretFolder>/Core/uac; otherwise it is
            // <DataFolder>/core/uac. The folder is created if absent and published as UacFolder.
            if (_secretFolder != null)
            {
                uacFolder = Path.Combine(SecretFolder, "Core", "uac");
            }
            else
            {
                uacFolder = Path.Combine(_dataFolder, "core", "uac");
            }

            if (!Directory.Exists(uacFolder))
            {
                Directory.CreateDirectory(uacFolder);
            }

            config["UacFolder"] = uacFolder;

            // Database provider
            try
            {
                // A missing provider defaults to SQLite. Enum.Parse is case-sensitive and rejects
                // unknown names, and any failure in this block becomes the generic "Invalid
                // database configuration" exception.
                if (config["DatabaseProvider"] == null)
                {
                    _databaseProvider = IServiceSettings.DatabaseProviderType.SQLite;
                }
                else
                {
                    _databaseProvider = (IServiceSettings.DatabaseProviderType)Enum.Parse(typeof(IServiceSettings.DatabaseProviderType), config["DatabaseProvider"]);
                }

                config["DatabaseProvider"] = _databaseProvider.ToString();

                if (_databaseProvider == IServiceSettings.DatabaseProviderType.SQLite)
                {
                    if (_isCore)
                    {
                        // SQLite paths are derived from the data folder, for example
                        // <DataFolder>/modules/<moduleName>/dx2.db for a non-core module.
                        _databaseConnectionString = "Data Source=" + Path.Combine(_dataFolder, "core", "dx2.db");
                    }
                    else
                    {
                        _databaseConnectionString = "Data Source=" + Path.Combine(_dataFolder, _moduleParentFolder, _moduleName, "dx2.db");
                    }
                }
                else
                {
                    // Non-SQLite providers take the configured string as is, which may be null if
                    // none was supplied.
                    _databaseConnectionString = config["DatabaseConnectionString"];
                }

                config["DatabaseConnectionString"] = _databaseConnectionString;
            }
            catch
            {
                throw new Exception("Invalid database configuration");
            }
        }

        /// <summary>
        /// A value starting with a quote has its first and last characters dropped, for example
        /// "\"/data\"" becomes "/data". Unquoted values pass through unchanged.
        /// </summary>
        private string GetArgWithoutQuotationMarks(string arg)
        {
            if (arg.StartsWith('\"'))
            {
                return arg.Substring(1, arg.Length - 2);
            }
            else
            {
                return arg;
            }
        }

        /// <summary>
        /// The manifest is copied from the assembly directory and overwrites any existing copy;
        /// File.Copy throws if the source file is missing.
        /// </summary>
        private void CopyModuleManifestToDataFolder()
        {
            var moduleDataFolder = Path.Combine(_dataFolder, _moduleParentFolder, _moduleName);

            if (!Directory.Exists(moduleDataFolder))
            {
                Directory.CreateDirectory(moduleDataFolder);
            }

            var destinationFile = Path.Combine(moduleDataFolder, "module.manifest");
            File.Copy(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "module.manifest"), destinationFile, overwrite: true);
        }

        /// <summary>
        /// Lowercasing uses the current culture, and char.IsLetterOrDigit keeps Unicode letters and
        /// digits too, so only punctuation, spaces and symbols are removed.
        /// </summary>
        public static string MakeCompactName(string name)
        {
            StringBuilder sb = new StringBuilder();
            name = name.ToLower();

            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];

                if (char.IsLetterOrDigit(c))
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        public bool LaunchApi => _launchApi;
        public string DataFolder => _dataFolder;
        public string SecretFolder => _secretFolder;
        public string ModuleParentFolder => _moduleParentFolder;
        public string VendorName => _vendorName;
        public string ProductName => _productName;
        public string ModuleName => _moduleName;
        public string ShortModuleName => _shortModuleName;
        public string CompactModuleName => _compactModuleName;
        public IServiceSettings.DatabaseProviderType DatabaseProvider => _databaseProvider;
        public string DatabaseConnectionString => _databaseConnectionString;
        /// <summary>
        /// ListenIpAddress stays null and both ports stay 0 outside pod mode. PodModules is null
        /// unless --modules was supplied.
        /// </summary>
        public string ListenIpAddress => _listenIpAddress;
        public int ServicePort => _servicePort;
        public int StatusPort => _statusPort;
        public bool RunAsPod => _runAsPod;
        public string[] PodModules => _podModules;

        private bool _launchApi;
        private string _dataFolder;
        private string _secretFolder;
        private string _vendorName;
        private string _productName;
        private IServiceSettings.DatabaseProviderType _databaseProvider;
        private string _databaseConnectionString;
        private string _listenIpAddress;
        private int _servicePort;
        private int _statusPort;
        private string _moduleName;
        private string _shortModuleName;
        private string _compactModuleName;
        private bool _isCore;
        private string _moduleParentFolder;
        private bool _runAsPod;
        private string[] _podModules;
        /// <summary>
        /// This is the configuration root shared by Initialize, RunFromPodArgs and ReadConfig, each
        /// of which writes derived values into it.
        /// </summary>
        private IConfigurationRoot _config;
    }
}
