/*
 * Builds the one test fixture that the "app" collection shares. It makes a new temp folder, fills
 * it from the test output's db, txt and bg files, and makes it the current directory. It then
 * starts DubServer on a loopback port and points both service hosts in the settings at that port.
 * xUnit creates the fixture before the collection's first test and disposes it after the last one.
 * Parallel test runs are turned off because all tests share one current directory, one database
 * file and one server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace elteNia.Tests
{
    /// <summary>
    /// A working folder laid out like the program's output folder (db, txt, bg, temp, bin with
    /// ffmpeg.exe), made the current directory, and stubs/DubServer on a free port with ApiHost and
    /// SpeechHost pointing at it.
    /// </summary>
    public class AppFolder : IDisposable
    {
        /// <summary>
        /// A Guid in the name gives each run its own folder, so leftovers from an earlier run
        /// cannot collide with it.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "elteNia" + Guid.NewGuid().ToString("N"));
        public readonly string ServerDir = AppDomain.CurrentDomain.BaseDirectory;
        private readonly Process server;

        public AppFolder()
        {
            string output = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string folder in new[] { "db", "txt", "bg", "temp", "bin" })
            {
                Directory.CreateDirectory(Path.Combine(Dir, folder));
            }
            foreach (string folder in new[] { "db", "txt", "bg" })
            {
                foreach (string file in Directory.GetFiles(Path.Combine(output, folder)))
                {
                    File.Copy(file, Path.Combine(Dir, folder, Path.GetFileName(file)));
                }
            }
            // The run's mydb.db starts as a copy of the copied base.db, so test writes never
            // change base.db.
            File.Copy(Path.Combine(Dir, "db", "base.db"), Path.Combine(Dir, "db", "mydb.db"));
            // ffmpeg.exe is a symbolic link to /usr/bin/ffmpeg, so code that runs bin/ffmpeg.exe
            // gets the system ffmpeg; this needs ln and ffmpeg on the host.
            Process.Start("ln", "-s /usr/bin/ffmpeg " + Path.Combine(Dir, "bin", "ffmpeg.exe")).WaitForExit();
            Environment.CurrentDirectory = Dir;

            // Binding to port 0 makes the OS choose a free loopback port; the port is read back
            // and the listener released so DubServer can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(output, "DubServer.exe") + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until DubServer writes its first line, so no test sends a request before the
            // server is up.
            server.StandardOutput.ReadLine();
            Properties.Settings.Default.ApiHost = "http://127.0.0.1:" + port;
            Properties.Settings.Default.SpeechHost = "http://127.0.0.1:" + port;
        }

        public void Dispose()
        {
            server.Kill();
            // The current directory moves out of Dir first, because Dir is the current directory
            // and is about to be deleted.
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// Test classes marked [Collection("app")] get this one AppFolder through their constructor
    /// instead of a new one each.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFolder>
    {
    }
}
