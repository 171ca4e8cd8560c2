using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Backend;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace trackingapp_appxam.Tests
{
    /// <summary>
    /// The program as it is joined: the backend stand-in in-process on a free port, and the device
    /// (stubs/device) running the app on a fresh data folder with its proxy pointing there.
    /// </summary>
    public sealed class Harness : IDisposable
    {
        readonly WebApplication backend;
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "device-test-" + Guid.NewGuid().ToString("N"));
        readonly string proxy;
        readonly string experimentsFile;
        Process device;

        public Harness()
        {
            Directory.CreateDirectory(dataDir);
            experimentsFile = Path.Combine(dataDir, "experiments.json");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "experiments.json"), experimentsFile);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            proxy = "http://127.0.0.1:" + port;
            backend = Server.Create(new[] { "--urls", proxy, "--experiments", experimentsFile }, out var store);
            Store = store;
            backend.StartAsync().Wait();
            Screen = Start();
        }

        public Store Store { get; }

        /// <summary>Edits the experiments file the backend was started with, as a user would.</summary>
        public void ChangeExperiments(Action<JsonArray> change)
        {
            var experiments = JsonNode.Parse(File.ReadAllText(experimentsFile)).AsArray();
            change(experiments);
            File.WriteAllText(experimentsFile, experiments.ToJsonString());
        }

        /// <summary>The last screen the device printed.</summary>
        public string Screen { get; private set; }

        string Start()
        {
            var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            var root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", ".."));
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            info.ArgumentList.Add(Path.Combine(root, "stubs", "device", "bin", configuration, "net10.0", "device.dll"));
            foreach (var arg in new[] { "--data", dataDir, "--proxy", proxy }) { info.ArgumentList.Add(arg); }
            device = Process.Start(info);
            device.ErrorDataReceived += (s, e) => { };
            device.BeginErrorReadLine();
            return ReadScreen();
        }

        string ReadScreen()
        {
            var lines = new List<string>();
            string line;
            while ((line = device.StandardOutput.ReadLine()) != null && line != "--")
            {
                lines.Add(line);
            }
            Screen = string.Join("\n", lines);
            return Screen;
        }

        /// <summary>Types one command into the device and returns the screen it prints.</summary>
        public string Do(string command)
        {
            device.StandardInput.WriteLine(command);
            device.StandardInput.Flush();
            return ReadScreen();
        }

        /// <summary>Quits the device and starts it again on the same data.</summary>
        public string Restart()
        {
            Quit();
            return Start();
        }

        /// <summary>Allows the permissions and joins the experiment of that code.</summary>
        public string Join(string code)
        {
            Do("allow");
            Do("type Experiment code " + code);
            return Do("tap Join");
        }

        /// <summary>Waits until the condition holds (what the app sends may still be on its way), at most ten seconds.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(10)) { return false; }
                System.Threading.Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>The data values the backend kept for a source.</summary>
        public List<JsonObject> ValuesOf(long sourceId)
        {
            lock (Store) { return Store.DataValues.Where(v => (long)v["dataCollectionSourceId"] == sourceId).ToList(); }
        }

        void Quit()
        {
            if (device == null) { return; }
            try
            {
                device.StandardInput.WriteLine("quit");
                device.StandardInput.Close();
                if (!device.WaitForExit(20000)) { device.Kill(true); }
            }
            catch (Exception)
            {
            }
            device = null;
        }

        public void Dispose()
        {
            Quit();
            backend.StopAsync().Wait();
            Directory.Delete(dataDir, true);
        }
    }
}
