// Stand-in for the data-provider service: hosts IRequest over BasicHttpBinding and serves
// devices and real-time values read from a plain data file.

using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using Framework.Interfaces.ProviderEngine;

namespace DataProvider
{
    /// <summary>
    /// Usage: DataProvider.exe [CONFIGFILE [DATAFILE]]. Runs until a signal ends it.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var configFile = args.Length > 0 ? args[0] : null;
            var dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices.txt");

            var server = ReadSetting(configFile, "DataProviderServer") ?? "localhost";
            ushort port;
            if (!ushort.TryParse(ReadSetting(configFile, "DataProviderPort"), out port))
            {
                port = 23102;
            }
            var handler = ReadSetting(configFile, "DataProviderHandler") ?? "CoreServiceHost/Data/RequestHandler";
            var address = string.Format("http://{0}:{1}/{2}", server, port, handler);

            var host = new ServiceHost(new RequestService(Path.GetFullPath(dataFile)));
            host.AddServiceEndpoint(typeof(IRequest), new BasicHttpBinding(), address);
            host.Open();
            Console.WriteLine("DataProvider listening on {0} (data file {1})", address, Path.GetFullPath(dataFile));

            // The process runs until a signal (SIGTERM, SIGINT) ends it; stdin is not read.
            Thread.Sleep(Timeout.Infinite);
        }

        private static string ReadSetting(string configFile, string key)
        {
            if (configFile == null || !File.Exists(configFile))
            {
                return null;
            }
            return XDocument.Load(configFile).Descendants("appSettings").Elements("add")
                .Where(add => (string)add.Attribute("key") == key)
                .Select(add => (string)add.Attribute("value"))
                .FirstOrDefault();
        }
    }
}
