/*
 * Gives each test a fresh context name, a free loopback port with a running HttpListener, and
 * helpers to write and read that context's registry settings and to fire call events at the event
 * connector. A background task records the raw URL of each request in Requests, and NextRequest
 * takes them out in arrival order. Dispose closes the listener and deletes the context's registry
 * subtree. Test parallelization is turned off for the whole assembly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

using Microsoft.Win32;
using PluginBase;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PluginSystem.Tests
{
    /// <summary>
    /// Does the host client's part for one test: loads the plug-in folder laid out beside the tests,
    /// owns a context with its settings key, and records the requests that reach its own
    /// HttpListener on 127.0.0.1.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        public const string EventPluginId = "935FB7B9-DB92-4B86-BDC2-329D005F6D68";
        public readonly PluginManager Manager = new PluginManager("TestCo", "TestProduct");
        /// <summary>
        /// A new GUID for each Host keeps every test's registry key separate from the others'.
        /// </summary>
        public readonly string Context = "test-" + Guid.NewGuid().ToString("N");
        public readonly string BaseUrl;
        public readonly BlockingCollection<string> Requests = new BlockingCollection<string>();
        private readonly HttpListener _listener = new HttpListener();

        public Host()
        {
            Manager.LoadPlugins(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins"));
            // Binding to port 0 lets the operating system pick a free port. The port is read and
            // the socket is released so the HttpListener can take it.
            var freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            BaseUrl = $"http://127.0.0.1:{((IPEndPoint)freePort.LocalEndpoint).Port}/";
            freePort.Stop();
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            Task.Run(async () =>
            {
                // The loop keeps accepting requests until Dispose closes the listener.
                while (_listener.IsListening)
                {
                    var request = await _listener.GetContextAsync();
                    Requests.Add(request.Request.RawUrl);
                    // Closing the response sends an empty reply, which completes the module's
                    // request.
                    request.Response.Close();
                }
            });
        }

        public EventPluginManager Events => Manager.EventPluginManager;

        /// <summary>
        /// The key under HKEY_CURRENT_USER that the tests write and read as this context's
        /// settings.
        /// </summary>
        public string RegistryPath => @"Software\TestCo\SilentUrlEventConnector\" + Context;

        /// <summary>
        /// The arguments alternate name and value, for example ("incoming", url, "minimumDuration",
        /// "5"). Each pair is stored as a string value, and the key is created if it does not exist
        /// yet.
        /// </summary>
        public void WriteSettings(params string[] namesAndValues)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(RegistryPath))
                for (int i = 0; i < namesAndValues.Length; i += 2)
                    key.SetValue(namesAndValues[i], namesAndValues[i + 1]);
        }

        public object ReadSetting(string name)
        {
            // Returns null when either the key or the value does not exist.
            using (var key = Registry.CurrentUser.OpenSubKey(RegistryPath))
                return key?.GetValue(name);
        }

        /// <summary>
        /// A null config is replaced with an empty dictionary.
        /// </summary>
        public void Init(Dictionary<string, object> config = null) => Events.Init(EventPluginId, Context, config ?? new Dictionary<string, object>());

        /// <summary>
        /// The next request that reached the listener, or null when none came within the time.
        /// </summary>
        public string NextRequest(int milliseconds = 10000) => Requests.TryTake(out var request, milliseconds) ? request : null;

        public Task Fire(string eventName, EventConnectorCallInfo info)
        {
            switch (eventName)
            {
                case "incoming": return Events.OnIncomingCallAsync(EventPluginId, Context, info);
                case "outgoing": return Events.OnOutgoingCallAsync(EventPluginId, Context, info);
                case "established": return Events.OnEstablishedCallAsync(EventPluginId, Context, info);
                case "cleared": return Events.OnClearedCallAsync(EventPluginId, Context, info);
                // Any other name, "missed" included, fires the cancelled-ringing event.
                default: return Events.OnCancelledRingingAsync(EventPluginId, Context, info);
            }
        }

        public void Dispose()
        {
            _listener.Close();
            // Passing false means no error is raised when the key was never created.
            Registry.CurrentUser.DeleteSubKeyTree(RegistryPath, false);
        }
    }
}
