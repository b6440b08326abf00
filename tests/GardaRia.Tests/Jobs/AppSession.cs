using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using AndroidHost;
using GardaRiaServer;
using Microsoft.Extensions.DependencyInjection;

namespace GardaRia.Tests.Jobs
{
    /// <summary>
    /// The app as a user meets it: MainApplication and MainActivity on the phone stand-in, against the server
    /// stand-in (one for all phone tests, seeded from server-data.json) on a free loopback port. Each session is
    /// a new phone whose settings asset points at that server.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        private static readonly Lazy<string> ServerDomain = new Lazy<string>(StartServer);
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "gardaria-test-" + Guid.NewGuid().ToString("N"));

        public AppSession(params string[] deviceSettings)
            : this(Domain, deviceSettings)
        {
        }

        /// <summary>
        /// A phone whose settings point at another server ("host:port").
        /// </summary>
        public AppSession(string domain, string[] deviceSettings)
        {
            var assets = Directory.CreateDirectory(Path.Combine(_dir, "assets")).FullName;
            var settings = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", "settings.json"));
            File.WriteAllText(Path.Combine(assets, "settings.json"), settings.Replace("localhost:5080", domain));

            Host = new PhoneHost(Path.Combine(_dir, "device"), assets);

            foreach (var setting in deviceSettings)
            {
                Host.SetDevice(setting);
            }

            Screen = Host.Start();
        }

        public static string Domain => ServerDomain.Value;

        /// <summary>
        /// The server's state, once Domain has started it.
        /// </summary>
        public static Store Store { get; private set; }

        public PhoneHost Host { get; }

        /// <summary>
        /// The screen after the last command.
        /// </summary>
        public string Screen { get; private set; }

        public string Do(string command) => Screen = Host.Execute(command);

        /// <summary>
        /// From the intro screen through the login form.
        /// </summary>
        public string SignIn(string username, string password)
        {
            Do("tap Log in");
            Do("type Username = " + username);
            Do("type Password = " + password);
            return Do("tap Login");
        }

        public void Dispose()
        {
            Host.Dispose();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// The tests' server data file.
        /// </summary>
        public static string ServerData => Path.Combine(AppContext.BaseDirectory, "Jobs", "server-data.json");

        /// <summary>
        /// "localhost:PORT" with a loopback port that is free now.
        /// </summary>
        public static string FreeDomain()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var domain = "localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return domain;
        }

        private static string StartServer()
        {
            var domain = FreeDomain();
            var server = ServerProgram.StartAsync("http://" + domain, ServerData, "1.0").GetAwaiter().GetResult();
            Store = server.Services.GetRequiredService<Store>();
            return domain;
        }
    }
}
