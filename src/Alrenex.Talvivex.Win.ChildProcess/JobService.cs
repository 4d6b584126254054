using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Alrenex.Talvivex.Win.ChildProcess
{
    /// <summary>
    /// Starts child processes as one job: Shutdown ends all of them, and with
    /// terminateChildProcessesOnExit they also end when this process exits. Off Windows a .exe is
    /// run through mono. Each child runs in its executable's folder.
    /// </summary>
    public class JobService
    {
        private readonly List<Process> _processes = new List<Process>();

        public JobService(bool terminateChildProcessesOnExit)
        {
            if (terminateChildProcessesOnExit)
                AppDomain.CurrentDomain.ProcessExit += (s, e) => Shutdown();
        }

        /// <summary>
        /// Returns the process handle, or IntPtr.Zero when the process could not be started.
        /// </summary>
        public IntPtr CreateProcess(string path, string arguments, EventHandler onExit, object sender)
        {
            var startInfo = new ProcessStartInfo(path, arguments ?? "")
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(path))
            };
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                startInfo.FileName = "mono";
                startInfo.Arguments = $"\"{Path.GetFullPath(path)}\" {arguments}".TrimEnd();
            }

            var process = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
            if (onExit != null)
                process.Exited += (s, e) => onExit(sender, e);
            if (!process.Start())
                return IntPtr.Zero;
            lock (_processes)
                _processes.Add(process);
            return process.Handle;
        }

        public void Shutdown()
        {
            lock (_processes)
            {
                foreach (var process in _processes)
                {
                    try
                    {
                        if (!process.HasExited)
                            process.Kill(true);
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
                _processes.Clear();
            }
        }
    }
}
