/*
 * Finds local services through port files kept in a shared data folder. That folder is static
 * state for the whole process, set once by the constructor or InitStatic, and ServiceEndpoint
 * builds each path from it as DataFolder/core/services/<serviceId>.ep. GetPort accepts a file only
 * when its first and third lines hold the same token, and then returns the second line as the
 * port. TryRemove and TryRemoveAll delete these files and swallow any failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Alrenex.Talvivex.Common.Interfaces;

namespace Alrenex.Talvivex.Common.IPC
{
    /// <summary>Class for managing service endpoints</summary>
    public class ServiceEndpoints : IServiceEndpoints
    {
        /// <summary>
        /// Data folder
        /// </summary>
        public static string DataFolder { get; private set; } = null;

        private ILogger _logger;

        /// <summary>
        /// Constructor
        /// </summary>
        public ServiceEndpoints(string dataFolder, ILogger logger)
        {
            // A repeat construction with the same folder is allowed, so several instances can
            // share the static folder, but a different folder throws.
            if (DataFolder != null && DataFolder != dataFolder)
            {
                throw new InvalidOperationException("Cannot change service endpoints data folder once it has been set.");
            }
            DataFolder = dataFolder;
            _logger = logger;
        }

        /// <summary>
        /// Static initalize
        /// </summary>
        public static void InitStatic(string dataFolder)
        {
            // Unlike the constructor, this throws even when the same folder is passed again.
            if (DataFolder != null)
            {
                throw new InvalidOperationException("ServiceEndpoints Initialize already called");
            }
            DataFolder = dataFolder;
        }

        /// <inheritdoc/>
        public bool IsKubernetes
        {
            get => false;
        }

        /// <inheritdoc/>
        public int GetPort(Guid serviceId)
        {
            // A result of 0 means there is no usable port: the file is missing, the tokens differ,
            // or reading or parsing failed.
            var returnedPort = 0;
            try
            {
                var lockFileName = ServiceEndpoint.GetServicePortFileName(serviceId);
                if (File.Exists(lockFileName))
                {
                    // FileShare.ReadWrite is needed because the owning endpoint keeps the file
                    // open for writing.
                    using (var lockFile = new FileStream(lockFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        var bytes = new byte[lockFile.Length];
                        lockFile.Read(bytes, 0, bytes.Length);
                        var text = Encoding.ASCII.GetString(bytes);
                        var lines = text.Split('\n');
                        if (lines.Count() >= 3 && lines.ElementAt(0) == lines.ElementAt(2))
                        {
                            returnedPort = int.Parse(lines.ElementAt(1));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("{0}: Get service endpoint failed. {1}", serviceId, ex.Message);
                _logger.LogDebug(ex.ToString());
            }
            return returnedPort;
        }

        /// <inheritdoc/>
        public string GetApiServiceUrl(Guid apiServiceId)
        {
            var apiPort = GetPort(apiServiceId);
            if (apiPort != 0)
            {
                return $"http://127.0.0.1:{apiPort}";
            }
            return null;
        }

        /// <inheritdoc/>
        public bool TryRemove(Guid serviceId)
        {
            var path = ServiceEndpoint.GetServicePortFileName(serviceId);
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }
                catch
                {
                    // The result is false only when an existing file could not be deleted, and a
                    // missing file counts as removed.
                    return false;
                }
            }
            return true;
        }

        /// <inheritdoc/>
        public void TryRemoveAll()
        {
            try
            {
                // GetServicePortsFolder creates the folder if it is missing and throws when
                // DataFolder is unset, and the outer catch swallows that as well.
                var files = Directory.GetFiles(ServiceEndpoint.GetServicePortsFolder());
                foreach (var file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                        // nevermind, will be removed later
                    }
                }
            }
            catch { }
        }

        /// <inheritdoc/>
        public IServiceEndpoint CreateServiceEndpoint(string name, Guid serviceId, int port, ILogger logger)
        {
            return new ServiceEndpoint(name, serviceId, port, logger);
        }
    }
}
