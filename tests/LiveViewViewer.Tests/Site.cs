/*
 * Sets up one running copy of the web application for an xUnit test collection and tears it down
 * again. The constructor walks up from the test binaries to the directory holding start.sh, copies
 * src into a scratch directory and clears its templates, views and leftover files. It then writes
 * fresh templates and the device file, patches Web.config with a freshly picked provider port and
 * launches start.sh. It blocks until the help page answers 200 and something accepts connections
 * on the provider port. Tests may stop and restart the data provider in between, and Dispose kills
 * every process whose command line mentions the site or its run directory before deleting the
 * files. Finding processes relies on a /proc filesystem.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;
using LiveViewViewer.DataClasses;
using Xunit;

namespace LiveViewViewer.Tests
{
    /// <summary>
    /// One site for all tests, started by start.sh on a copy of src/ with the tests' own templates,
    /// device file and free ports; stopped with SIGTERM when the tests end.
    /// </summary>
    public sealed class Site : IDisposable
    {
        /// <summary>
        /// One device per line: a numeric id, a name, then NAME=value readings, all separated by
        /// '|'. Values mix whole numbers, decimals and NaN, and devices carry different readings;
        /// for example, 2004 has only FREQUENCY.
        /// </summary>
        public const string Devices =
            "2001|Alpha|VOLTAGE_A=118.5|VOLTAGE_C=122|CURRENT_A=NaN|LAST_RESET=86400|FREQUENCY=60\n" +
            "2002|Beta|VOLTAGE_A=120|VOLTAGE_C=121|CURRENT_A=5\n" +
            "2003|Delta|VOLTAGE_A=119|CURRENT_A=7|FREQUENCY=59.9\n" +
            "2004|Omega|FREQUENCY=50\n";

        /// <summary>
        /// The bash process running start.sh; Dispose sends it SIGTERM and waits up to 30 seconds
        /// for it.
        /// </summary>
        private readonly Process _start;
        /// <summary>
        /// Set only by StartProvider and null until then; Dispose kills it if it is still running.
        /// </summary>
        private Process _provider;

        public Site()
        {
            Root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(Root, "start.sh")))
            {
                // TrimEnd('/') makes GetDirectoryName drop the last path component rather than
                // just a trailing slash, so each pass moves one directory up.
                Root = Path.GetDirectoryName(Root.TrimEnd('/'));
            }
            // LVV_TESTS_TMP chooses the scratch directory; otherwise a unique one under the temp
            // path is used. Dispose deletes Work recursively either way.
            Work = Environment.GetEnvironmentVariable("LVV_TESTS_TMP") ?? Path.Combine(Path.GetTempPath(), "lvv-tests-" + Guid.NewGuid().ToString("N"));
            SiteDir = Path.Combine(Work, "site");
            DeviceFile = Path.Combine(Work, "devices.txt");
            // File.Copy does not overwrite, so copying fails if SiteDir already holds files of the
            // same names.
            Copy(Path.Combine(Root, "src"), SiteDir);
            var leftovers = new[] { "App_Data/EventLog.txt", "TemplateEditor.lock" }.Select(name => Path.Combine(SiteDir, name));
            // Where(File.Exists) skips leftovers that are absent, so only templates and views the
            // tests write below remain.
            foreach (var file in Directory.GetFiles(TemplatesDir).Concat(Directory.GetFiles(ViewsDir)).Concat(leftovers).Where(File.Exists))
            {
                File.Delete(file);
            }
            Template.Multi(Path.Combine(TemplatesDir, "Multi.xlsx"));
            Template.Single(Path.Combine(TemplatesDir, "Single.xlsx"));
            File.WriteAllText(DeviceFile, Devices);

            // Must run before Web.config is edited, because ProviderPort is written into it.
            PickPorts();
            var config = Path.Combine(SiteDir, "Web.config");
            var text = File.ReadAllText(config);
            foreach (var setting in new[] { "DataProviderPort=" + ProviderPort, "DataProviderWaitInterval=1000" })
            {
                var pair = setting.Split('=');
                var pattern = "(key=\"" + pair[0] + "\" value=\")[^\"]*";
                // Fails at once if a key is absent from Web.config, instead of leaving the setting
                // unchanged.
                Assert.Matches(pattern, text);
                // The pattern captures `key="DataProviderPort" value="` and everything up to the
                // closing quote is replaced. "${1}" is needed because "$1" followed by a port such
                // as 18080 would read as group 118080.
                text = Regex.Replace(text, pattern, "${1}" + pair[1]);
            }
            File.WriteAllText(config, text);
            File.WriteAllText(Path.Combine(Work, "port"), Port.ToString());

            // Quote wraps each path so that spaces or quotes in it still reach start.sh as a
            // single argument.
            _start = Run("bash", Quote(Path.Combine(Root, "start.sh")) + " " + Port + " " + Quote(SiteDir) + " " + Quote(DeviceFile));
            BaseUrl = "http://127.0.0.1:" + Port;
            try
            {
                // Status returns 0 while nothing answers, so the loop keeps polling until both the
                // page and the provider port respond.
                WaitFor(() => Status("/Help/LiveViewViewer.htm") == 200 && !IsFree(ProviderPort), "the site to start");
                // The first page request compiles the pages.
                new Browser(this).Get("/");
            }
            catch
            {
                // The constructor threw, so no fixture exists for xUnit to dispose; cleaning up
                // here stops processes and scratch files from outliving the failed start.
                Dispose();
                throw;
            }
        }

        public string Root { get; private set; }

        public string Work { get; private set; }

        public string SiteDir { get; private set; }

        public string DeviceFile { get; private set; }

        public string BaseUrl { get; private set; }

        public int Port { get; private set; }

        public int ProviderPort { get; private set; }

        public string TemplatesDir
        {
            get { return Path.Combine(SiteDir, "Tables", "Templates"); }
        }

        public string ViewsDir
        {
            get { return Path.Combine(SiteDir, "Tables", "Views"); }
        }

        /// <summary>Stops whichever data provider serves the site and waits until its port is closed.</summary>
        public void StopProvider()
        {
            // Matching on SiteDir catches both the provider started by StartProvider, whose
            // arguments include the Web.config inside SiteDir, and any other provider naming this
            // site, while leaving providers of other sites alone.
            foreach (var pid in Pids("DataProvider.exe").Where(pid => CommandLine(pid).Contains(SiteDir)))
            {
                Run("kill", "-TERM " + pid).WaitForExit();
            }
            WaitFor(() => IsFree(ProviderPort), "the data provider to stop");
        }

        /// <summary>Starts a data provider for the site (stopped again in Dispose) and waits for its port.</summary>
        public void StartProvider()
        {
            // Passes the patched Web.config, which carries ProviderPort, and the same device file
            // the site uses.
            _provider = Run("mono", Quote(Path.Combine(Root, "stubs/DataProvider/bin/DataProvider.exe")) + " " + Quote(Path.Combine(SiteDir, "Web.config")) + " " + Quote(DeviceFile));
            WaitFor(() => !IsFree(ProviderPort), "the data provider to start");
        }

        /// <summary>
        /// Serializes a ViewInfo to Views/name.xml, replacing any existing file, and returns the
        /// path; ReadView reads such a file back.
        /// </summary>
        public string WriteView(string name, string template, string devices)
        {
            var file = Path.Combine(ViewsDir, name + ".xml");
            using (var stream = File.Create(file))
            {
                new XmlSerializer(typeof(ViewInfo)).Serialize(stream, new ViewInfo { ViewName = name, TemplateFileName = template, SelectedDevices = devices });
            }
            return file;
        }

        public static ViewInfo ReadView(string file)
        {
            using (var stream = File.OpenRead(file))
            {
                return (ViewInfo)new XmlSerializer(typeof(ViewInfo)).Deserialize(stream);
            }
        }

        public void Dispose()
        {
            Run("kill", "-TERM " + _start.Id).WaitForExit();
            // A timeout here is not treated as failure; the SIGKILL sweep below handles anything
            // left.
            _start.WaitForExit(30000);
            if (_provider != null && !_provider.HasExited)
            {
                _provider.Kill();
            }
            var run = Path.Combine(Root, "run", Port.ToString());
            // The trailing slash on the run directory keeps port 8080 from matching a directory
            // such as run/80801.
            foreach (var pid in Pids(SiteDir).Concat(Pids(run + "/")))
            {
                Run("kill", "-KILL " + pid).WaitForExit();
            }
            Thread.Sleep(500);
            Directory.Delete(Work, true);
            // The run directory may never have been created, for example if start.sh failed early.
            if (Directory.Exists(run))
            {
                Directory.Delete(run, true);
            }
        }

        /// <summary>
        /// Returns the HTTP status code even for error responses, which arrive inside a
        /// WebException, and 0 when there is no response at all, such as a refused connection.
        /// </summary>
        public int Status(string path)
        {
            try
            {
                using (var response = (HttpWebResponse)WebRequest.Create(BaseUrl + path).GetResponse())
                {
                    return (int)response.StatusCode;
                }
            }
            catch (WebException exception)
            {
                var response = exception.Response as HttpWebResponse;
                return response == null ? 0 : (int)response.StatusCode;
            }
        }

        /// <summary>
        /// Polls every 250 ms and throws TimeoutException naming what was awaited after 120 s; an
        /// exception from the condition ends the wait at once.
        /// </summary>
        private static void WaitFor(Func<bool> condition, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(120))
                {
                    throw new TimeoutException("Timed out waiting for " + what);
                }
                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Both output streams are redirected and drained with empty handlers, so a child that
        /// writes a lot never blocks on a full pipe. The caller owns the returned Process.
        /// </summary>
        private static Process Run(string file, string arguments)
        {
            var info = new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            var process = Process.Start(info);
            process.OutputDataReceived += (sender, e) => { };
            process.ErrorDataReceived += (sender, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private static string Quote(string text)
        {
            // POSIX single-quote escaping: each ' becomes '\'' (close, escaped quote, reopen), so
            // it's turns into 'it'\''s'.
            return "'" + text.Replace("'", "'\\''") + "'";
        }

        private static int[] Pids(string needle)
        {
            var own = Process.GetCurrentProcess().Id;
            // Excludes this test process, whose own command line could contain the needle, and
            // matches the needle as a plain substring.
            return Directory.GetDirectories("/proc")
                .Select(dir => Path.GetFileName(dir))
                .Where(name => name.All(char.IsDigit) && int.Parse(name) != own)
                .Select(int.Parse)
                .Where(pid => CommandLine(pid).Contains(needle))
                .ToArray();
        }

        private static string CommandLine(int pid)
        {
            try
            {
                // Arguments in cmdline are separated by NUL bytes; turning them into spaces lets a
                // needle match across them. Processes that vanish or cannot be read give "" and
                // never match.
                return File.ReadAllText("/proc/" + pid + "/cmdline").Replace('\0', ' ');
            }
            catch (IOException)
            {
                return "";
            }
            catch (UnauthorizedAccessException)
            {
                return "";
            }
        }

        /// <summary>Picks the nginx port (FastCGI takes the next one) and the provider port, held open together so that all three differ.</summary>
        private void PickPorts()
        {
            while (true)
            {
                var listeners = new List<TcpListener> { Listen(0) };
                try
                {
                    Port = ((IPEndPoint)listeners[0].LocalEndpoint).Port;
                    // If the OS hands out 40000, then 40001 must also be free for FastCGI, or the
                    // SocketException restarts the loop with a new port.
                    listeners.Add(Listen(Port + 1));
                    // Port and Port+1 are still held open here, so the provider port is guaranteed
                    // to differ from both.
                    listeners.Add(Listen(0));
                    ProviderPort = ((IPEndPoint)listeners[2].LocalEndpoint).Port;
                    return;
                }
                catch (SocketException)
                {
                }
                finally
                {
                    // Runs on success too, so the ports are released before start.sh and the
                    // provider bind them.
                    listeners.ForEach(listener => listener.Stop());
                }
            }
        }

        private static TcpListener Listen(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            return listener;
        }

        /// <summary>
        /// A port counts as free when a loopback connect fails with SocketException, meaning
        /// nothing is listening there.
        /// </summary>
        private static bool IsFree(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    return false;
                }
            }
            catch (SocketException)
            {
                return true;
            }
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (var dir in Directory.GetDirectories(from))
            {
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
            }
        }
    }

    /// <summary>
    /// Every test class marked [Collection("Site")] shares one Site instance, created before its
    /// first test and disposed after its last.
    /// </summary>
    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<Site>
    {
    }
}
