/*
 * xUnit tests that run UtilityClass's activation and update checks against a local HTTP server
 * process. ServerStandIn picks a free loopback port, starts ActivationServer.exe on it (through
 * mono when running under Mono), and waits for the server's first output line. It then points
 * WebRequest.DefaultWebProxy at that port, and on Dispose it restores the old proxy and kills the
 * process. Each test instance zips Installer.exe into a fresh temp folder and clears
 * HKEY_LOCAL_MACHINE\SOFTWARE\ZalriLix before and after the test. The request paths the server
 * echoes to Output let the tests check which URLs were called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Ionic.Zip;
using Microsoft.Win32;
using Xunit;

namespace ZalriLix.Tests
{
    /// <summary>
    /// Starts the server stand-in on a free port of this machine and points the proxy at it.
    /// </summary>
    sealed class ServerStandIn : IDisposable
    {
        readonly Process _process;
        /// <summary>
        /// Captured at construction so that Dispose can put back the process-wide proxy.
        /// </summary>
        readonly IWebProxy _oldProxy = WebRequest.DefaultWebProxy;
        /// <summary>
        /// Filled from the server's standard output on another thread, so every reader locks on the
        /// list itself.
        /// </summary>
        public readonly List<string> Output = new List<string>();

        public ServerStandIn(string latestVersion, string zipPath)
        {
            // Binding to port 0 lets the OS pick a free port; the listener is stopped at once so
            // the server can bind that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ActivationServer.exe");
            // The zip path is quoted because the temp folder may contain spaces.
            string args = string.Format("{0} {1} \"{2}\"", port, latestVersion, zipPath);
            // The Mono.Runtime type exists only under Mono; there the exe path goes to mono as its
            // first argument.
            bool onMono = Type.GetType("Mono.Runtime") != null;
            _process = Process.Start(new ProcessStartInfo(onMono ? "mono" : exe, onMono ? "\"" + exe + "\" " + args : args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The handler is attached before BeginOutputReadLine so that no early line is missed.
            _process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (Output) Output.Add(e.Data); };
            _process.BeginOutputReadLine();
            // The server prints its "listening" line only after Start, so a first line means the
            // port is open. The wait lasts at most 30 seconds.
            Assert.True(SpinWait.SpinUntil(() => { lock (Output) return Output.Count > 0; }, 30000), "the server stand-in did not start");
            // Requests that use the default proxy now reach the server in proxy form, which it
            // accepts.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = _oldProxy;
            // The server loops on accept forever, so it has to be killed.
            _process.Kill();
        }
    }

    public class ActivationTests : IDisposable
    {
        /// <summary>
        /// TheSameVersionIsNoUpdate hands this version to the server as the latest one.
        /// </summary>
        static readonly string Version = typeof(UtilityClass).Assembly.GetName().Version.ToString();
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own folder.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "zalrilix-test-" + Guid.NewGuid().ToString("N"));
        readonly string _zip;

        public ActivationTests()
        {
            Directory.CreateDirectory(_dir);
            _zip = Path.Combine(_dir, "installer.zip");
            using (var zip = new ZipFile())
            {
                // The empty directory name puts Installer.exe at the root of the zip.
                zip.AddFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Installer.exe"), "");
                zip.Save(_zip);
            }
            // Windows has HKEY_LOCAL_MACHINE\SOFTWARE; Mono's registry may lack it.
            Registry.LocalMachine.CreateSubKey("SOFTWARE").Close();
            // With false, the call does not throw when the key is absent, so leftovers from an
            // earlier run are cleared.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\ZalriLix", false);
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\ZalriLix", false);
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ActivationIsRefusedAndTheEmailIsKept()
        {
            using (var server = new ServerStandIn("9.9.9.9", _zip))
            {
                var utility = new UtilityClass();
                // The server always answers {"activate":"no"}.
                utility.IsProgActivated("user@example.com");

                Assert.False(utility.IsActivated);
                Assert.True(string.IsNullOrEmpty(utility.License));
                // The server prints PathAndQuery, so the email must arrive as the first query
                // parameter, followed by more parameters.
                lock (server.Output) Assert.Contains(server.Output, line => line.StartsWith("/activate.php?usr=user@example.com&"));
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ZalriLix"))
                {
                    Assert.Equal("user@example.com", key.GetValue("email"));
                }
                // A fresh UtilityClass reads the stored email back.
                Assert.Equal("user@example.com", new UtilityClass().Email);
            }
        }

        [Fact]
        public async Task ANewerVersionIsDownloadedAndItsInstallerRun()
        {
            string record = Path.Combine(Path.GetTempPath(), "zalrilix", "installed.txt");
            // Clears the record of an earlier run so that only this run's installer can satisfy
            // the wait below.
            File.Delete(record);
            var settings = new ZalriLix.DataClasses.Settings();
            settings.Data.CheckForUpdates = false;
            // Saved before UtilityClass is constructed so that the new instance sees update checks
            // turned off.
            settings.Save();
            using (new ServerStandIn("9.9.9.9", _zip))
            {
                var utility = new UtilityClass();
                // With update checks turned off, only the user's own check finds the update.
                Assert.False(utility.IsUpdateAvailable);
                await utility.CheckForUpdateAsync();
                Assert.True(utility.IsUpdateAvailable);

                Assert.True(utility.InstallUpdate());
                // The installer runs as its own process, so the record is polled for up to 30
                // seconds.
                Assert.True(SpinWait.SpinUntil(() => File.Exists(record), 30000), "the installer did not run");
            }
        }

        [Fact]
        public async Task TheSameVersionIsNoUpdate()
        {
            // The server reports the test's own version as the latest, so no update should be
            // found.
            using (var server = new ServerStandIn(Version, _zip))
            {
                var utility = new UtilityClass();
                await utility.CheckForUpdateAsync();

                Assert.False(utility.IsUpdateAvailable);
                // With no update available, InstallUpdate returns false.
                Assert.False(utility.InstallUpdate());
                lock (server.Output) Assert.Contains(server.Output, line => line.StartsWith("/update.php?"));
            }
        }
    }
}
