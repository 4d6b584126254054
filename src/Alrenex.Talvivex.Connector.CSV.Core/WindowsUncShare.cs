using System;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Connector.CSV.Ops;

namespace Alrenex.Talvivex.Connector.CSV.Core;

/// <summary>
/// Class that connects to a Windows UNC network share on construction and disconnects on disposal.
/// </summary>
/// <remarks>
/// Initialize the class with pathname, username, password and a logger.
/// 
/// Note that the username and password used for authentication are removed
/// after initialisation.
/// </remarks>
internal class WindowsUncShare : IWindowsUncShare, IDisposable
{
    private bool disposedValue;
    private object _lock = new object();

    private string _username;
    private string _password;
    private string _pathname;
    private ILogger _logger;

    private volatile bool _hasShareAllocated = false;
    private volatile bool _reusingExisting = false;

    /// <inheritdocs />
    public WindowsUncShare(string pathname, string username, string password, ILogger logger)
    {
        _pathname = pathname;
        _username = username;
        _password = password;
        _logger = logger;

        TryAllocate();
    }

    /// <inheritdoc />
    public void TryAllocate ()
    {
        // Checked once without the lock so later calls skip locking; the volatile field makes the
        // flag visible across threads.
        if (_hasShareAllocated)
        {
            return;
        }

        try
        {
            lock(_lock)
            {
                // Checked again under the lock, so two threads racing past the first check connect
                // only once.
                if (_hasShareAllocated)
                {
                    return;
                }

                // If this throws, the flag stays false and the credentials are kept, so a later
                // TryAllocate can retry.
                var result = WindowsUncSharePlatform.ConnectToShare(_pathname, _username, _password);

                _hasShareAllocated = true;
                // A result of 1219 marks the share as reused rather than opened here, which also
                // stops Dispose from disconnecting it.
                _reusingExisting = result == WindowsUncSharePlatform.ErrorSessionCredentialConflict;

                // Credentials are cleared only after a connection attempt returns.
                _username = "";
                _password = "";
            }

            if (_reusingExisting)
            {
                _logger.LogWarning("Re-using existing UNC connection to {0}. If access fails, then ensure that the UNC network connection is unique for this machine.", _pathname);
            }
        }
        catch (Exception e)
        {
            _logger.LogError("Connection to {0} failed, please check network path and check credentials. {1}", _pathname, e.Message);
        }
    }

    /// <inheritdoc />
    public bool IsAllocated
    {
        get
        {
            return _hasShareAllocated;
        }
    }

    /// <summary>
    /// Dispose of the class.
    /// </summary>
    /// <param name="disposing">True if class is being disposed out of a specific request to do so, false if called from the finalizer.</param>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (_hasShareAllocated)
            {
                try
                {
                    // Reused connections are left open because this instance did not open them.
                    if (!_reusingExisting)
                    {
                        WindowsUncSharePlatform.DisconnectFromShare(_pathname);
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError("Disconnect from {0} failed, please check network path and check credentials. {1}", _pathname, e.Message);
                }
            }
            
            // Set even when disconnecting fails, so the disconnect is never retried.
            disposedValue = true;
        }
    }

    /// <summary>
    /// Call finalizer.
    /// </summary>
    ~WindowsUncShare()
    {
        Dispose(disposing: false);
    }

    /// <summary>
    /// Dispose of the class.
    /// </summary>
    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
