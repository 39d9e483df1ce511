using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The program keeps its state in statics (settings, parameters, logs, the workspace).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PublishingManager5.Tests
{
    /// <summary>
    /// A temporary folder, the free loopback ports and the servers that the tests start.
    /// </summary>
    internal static class TestEnvironment
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pm5-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string RepositoryFolder()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(folder, "stubs")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            return folder;
        }

        /// <summary>
        /// Starts a Python 3 server (Debian's, where its packages live) and waits for its port.
        /// </summary>
        public static Process StartPython(string arguments, int port)
        {
            Process process = Process.Start(new ProcessStartInfo("/usr/bin/python3", arguments) { UseShellExecute = false });
            for (int attempt = 0; attempt < 100; attempt++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return process;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            process.Kill();
            throw new InvalidOperationException("Server did not start: " + arguments);
        }

        /// <summary>
        /// Runs the process from a thread with a synchronization context, so that it runs on a
        /// worker thread and can be paused and cancelled, as on the upload page.
        /// </summary>
        public static void RunOnWorker(ParallelProcess process)
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            try
            {
                process.Run();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(null);
            }
        }

        /// <summary>
        /// Points the logs at two files of the folder and returns the error log's path.
        /// </summary>
        public static string UseLogs(string folder)
        {
            Tool.LogTool.SetLogFilePath(Path.Combine(folder, "full.log"));
            Tool.LogTool.SetErrorLogFilePath(Path.Combine(folder, "error.log"));
            return Path.Combine(folder, "error.log");
        }
    }
}
