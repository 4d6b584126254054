/*
 * Describes what a connector service process reads at start. GetSetting looks up a value by key,
 * and the properties expose fixed folders, product and module names, database, network and pod
 * options.
 */
namespace Alrenex.Talvivex.Common.Interfaces
{
    /// <summary>
    /// Settings of a connector service process.
    /// </summary>
    public interface IServiceSettings
    {
        /// <summary>
        /// Nested in the interface. SQLite is its only member, so DatabaseProvider has a single
        /// named value.
        /// </summary>
        enum DatabaseProviderType
        {
            SQLite
        }

        string GetSetting(string key);
        bool LaunchApi { get; }
        string DataFolder { get; }
        string SecretFolder { get; }
        string ModuleParentFolder { get; }
        string VendorName { get; }
        string ProductName { get; }
        string ModuleName { get; }
        string ShortModuleName { get; }
        string CompactModuleName { get; }
        DatabaseProviderType DatabaseProvider { get; }
        string DatabaseConnectionString { get; }
        string ListenIpAddress { get; }
        int ServicePort { get; }
        int StatusPort { get; }
        bool RunAsPod { get; }
        string[] PodModules { get; }
    }
}
