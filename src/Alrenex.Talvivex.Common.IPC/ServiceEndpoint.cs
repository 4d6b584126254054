using System;
using System.IO;
using System.Linq;
using System.Text;
using Alrenex.Talvivex.Common.Interfaces;

namespace Alrenex.Talvivex.Common.IPC
{
    /// <summary>Service endpoint</summary>
    public class ServiceEndpoint : IServiceEndpoint, IDisposable
    {
        #region Private members
        /// <summary>Name</summary>
        private string _name;
        /// <summary>Port</summary>
        private int _port;
        /// <summary>Logger</summary>
        private ILogger _logger;
        /// <summary>
        /// Stream to the exclusively locked file. The lock means that the service is running.
        /// Disposing this releases the lock and allows deleting the file.
        /// </summary>
        private FileStream _lockFile;
        /// <summary>Service Id</summary>
        private Guid _serviceId;
        /// <summary>Has the instance been disposed</summary>
        private bool disposedValue;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="serviceId">Service Id</param>
        /// <param name="port">Port</param>
        /// <param name="logger">Logger</param>
        public ServiceEndpoint(string name, Guid serviceId, int port, ILogger logger)
        {
            _serviceId = serviceId;
            _name = name;
            _port = port;
            _logger = logger;

            // lockfile is used to indicate that the service is running
            var lockFileName = GetServicePortFileName(serviceId);
            try
            {
                // FileMode.Create truncates any stale file left by an earlier run. FileShare.Read
                // lets GetPort read the file while it is held here, but blocks a second writer. A
                // duplicate endpoint for the same id therefore throws below.
                _lockFile = new FileStream(lockFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            }
            catch (Exception ex)
            {
                _logger.LogError("Service endpoint registration failed; the service process may not run. {0}", ex);
                // Rethrown so that no endpoint exists without a held file.
                throw;
            }

            var randomString = RandomString(8);
            // The layout is token, port, token, name, each ending in a newline, for example
            // "AB12CD34\n5000\nAB12CD34\nsvc\n". GetPort accepts the port only when the first and
            // third lines match, so a partly written file yields no port.
            var text = string.Format("{0}\n{1}\n{0}\n{2}\n", randomString, port, name);
            var bytes = Encoding.ASCII.GetBytes(text);
            _lockFile.Write(bytes, 0, bytes.Length);
            _lockFile.Flush();
        }

        /// <summary>
        /// Service ID
        /// </summary>
        public Guid ServiceId { get => _serviceId; }

        /// <summary>
        /// Creates a random ASCII string
        /// </summary>
        public string RandomString(int length)
        {
            // The token only has to match its own copy inside the same file.
            Random random = new Random();
            return new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789",length).Select(s=>s[random.Next(s.Length)]).ToArray());
        }

        /// <summary>
        /// Gets the service endpoint file name to use for a given service ID
        /// </summary>
        public static string GetServicePortFileName(Guid serviceId)
        {
            // For example, "<DataFolder>/core/services/<guid>.ep", with the id in default
            // hyphenated form.
            return Path.Combine(GetServicePortsFolder(), serviceId.ToString()) + ".ep";
        }

        /// <summary>
        /// Gets service ports data folder
        /// </summary>
        public static string GetServicePortsFolder()
        {
            // Either the ServiceEndpoints constructor or InitStatic must run before any endpoint
            // or lookup is used.
            if (ServiceEndpoints.DataFolder == null)
            {
                throw new Exception("Service endpoints data folder is not defined");
            }
            string path = Path.Combine(ServiceEndpoints.DataFolder, "core", "services");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        #region IDisposable Support
        /// <summary>
        /// Disposes the service endpoint, releasing the exclusive lock and deleting the lock file
        /// </summary>
        /// <param name="disposing">Is the instance being disposed</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The file is emptied first so that, if the delete below fails, readers find
                    // fewer than three lines and get port 0.
                    _lockFile.SetLength(0); // zero the file
                    _lockFile.Dispose(); // this releases the file lock allowing the file to be deleted
                    var lockFileName = GetServicePortFileName(_serviceId);
                    try
                    {
                        // Delete failures are ignored. The emptied file already reads as "not
                        // running".
                        File.Delete(lockFileName);
                    }
                    catch { }
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}
