/*
 * Exercises ApiClient over HTTP against a ServerProgram started once for the whole class, and
 * tests ConfigurationProvider and IncommingPushHandler on their own. The Server fixture writes a
 * one-account data file and starts the server on a free domain. Every client is built from the
 * app's settings.json with ApiDomain overridden to that domain. Fakes plays the token store, app
 * info, browser and HTTP handler source for the factories. Tests set its Token or Version before a
 * call, and read the URLs it recorded in Opened afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GardaRia.Adapters;
using GardaRia.Models.API;
using GardaRia.Networking;
using GardaRia.Services.Authorization;
using GardaRia.Services.Configurations;
using GardaRia.Tests.Jobs;
using GardaRiaServer;
using Microsoft.AspNetCore.Builder;
using Xamarin.Essentials.Interfaces;
using Xunit;

namespace GardaRia.Tests
{
    /// <summary>
    /// ApiClient with the real request factory, client factory and configuration, against the
    /// server stand-in on a free loopback port; the configuration and the push handler alone.
    /// </summary>
    public class SharedServicesTests : IClassFixture<SharedServicesTests.Server>
    {
        /// <summary>
        /// Ids written into the server's data and used again when marking the post as posted.
        /// </summary>
        private static readonly Guid PostId = Guid.Parse("22222222-2222-2222-2222-222222222222");
        private static readonly Guid NetworkId = Guid.Parse("11111111-1111-1111-1111-111111111111");

        /// <summary>
        /// CallerFilePath fills in this source file's path at compile time, so the settings file is
        /// found relative to the source tree whatever directory the tests run from.
        /// </summary>
        private static string SettingsFile([CallerFilePath] string file = null)
            => Path.Combine(Path.GetDirectoryName(file), "../../002_GardaRiaDroid/Assets/settings.json");

        public class Server : IAsyncLifetime
        {
            public string Domain { get; private set; }
            private WebApplication _app;

            public async Task InitializeAsync()
            {
                var data = Path.GetTempFileName();
                // One account with one network and one post due five minutes earlier on that
                // network.
                File.WriteAllText(data, $@"{{ ""Accounts"": [ {{ ""Username"": ""demo"", ""Password"": ""demo1234"",
                    ""Networks"": [ {{ ""Id"": ""{NetworkId}"", ""Name"": ""Insta"", ""Type"": 7 }} ],
                    ""Posts"": [ {{ ""Id"": ""{PostId}"", ""DueInMinutes"": -5, ""Networks"": [ {{ ""NetworkId"": ""{NetworkId}"" }} ] }} ] }} ] }}");
                Domain = AppSession.FreeDomain();
                _app = await ServerProgram.StartAsync("http://" + Domain, data, "2.0");
            }

            public Task DisposeAsync() => _app.DisposeAsync().AsTask();
        }

        private class Fakes : IAuthTokenProvider, IAppInfoAdapter, IWebBrowserAdapter, IHttpClientAdapter
        {
            public string Token;
            public readonly List<string> Opened = new List<string>();
            public string Version { get; set; } = "3.0";
            public string VersionCode => "1";
            public System.Version FullVersion => System.Version.Parse(Version);
            public Task<string> FindAuthTokenAsync() => Task.FromResult(Token);
            /// <summary>
            /// Keeps the token the client hands over, so the next FindAuthTokenAsync returns it.
            /// </summary>
            public Task ProcessAuthTokenAsync(string authToken) => Task.FromResult(Token = authToken);
            public Task OpenUrlAsync(string url)
            {
                Opened.Add(url);
                return Task.CompletedTask;
            }

            /// <summary>
            /// The callback is ignored; only the URL is recorded.
            /// </summary>
            public Task OpenUrlAsync(string url, Action action) => OpenUrlAsync(url);
            /// <summary>
            /// The timeout is ignored and a plain handler is returned.
            /// </summary>
            public HttpMessageHandler GetPlatformHandler(TimeSpan timeout) => new HttpClientHandler();
        }

        private readonly Server _server;

        public SharedServicesTests(Server server) => _server = server;

        private ApiClient Client(Fakes fakes)
        {
            var config = new ConfigurationProvider(File.OpenRead(SettingsFile()));
            config.SetSource(new[] { new UserConfigurationItemModel("ApiDomain", _server.Domain) });
            // One Fakes object fills four roles; the last dependency is null.
            return new ApiClient(new HttpClientFactory(fakes, config), new ApiRequestFactory(config, fakes, new DeviceInfoImplementation()), config, fakes, null);
        }

        [Theory]
        [InlineData("demo1234", null)]
        [InlineData("wrong", ApiError.BadRequest)]
        public async Task LogIn_ChecksThePassword(string password, ApiError? error)
        {
            var response = await Client(new Fakes()).LogInAsync(new LoginRequestModel { Username = "demo", Password = password });

            Assert.Equal(error, response.Error);
            // Success means a token and no errors; failure means the reverse. Errors?.Length > 0
            // is false when Errors is null.
            Assert.Equal((error == null, error != null), (response.Data.Token != null, response.Data.Errors?.Length > 0));
        }

        [Theory]
        [InlineData("3.0", ApiError.UserUnauthorized)]
        [InlineData("1.0", ApiError.ExpectationFailed)]
        public async Task FailedCalls_RaiseErrorReceived(string appVersion, ApiError expected)
        {
            // The token is never valid; only the app version decides which error comes back.
            var client = Client(new Fakes { Token = "not-a-token", Version = appVersion });
            var received = new List<ApiError>();
            client.ErrorReceived += (s, e) => received.Add(e);

            var response = await client.GetManualPostsAsync();

            Assert.Equal(expected, response.Error);
            // The event must fire exactly once, with the same error as the response.
            Assert.Equal(new[] { expected }, received);
        }

        [Fact]
        public async Task PostsResponses_RaiseDataReceived()
        {
            var fakes = new Fakes();
            var client = Client(fakes);
            // A real token from the server, so the following calls are authorized.
            fakes.Token = (await client.LogInAsync(new LoginRequestModel { Username = "demo", Password = "demo1234" })).Data.Token;
            var received = new List<ManualPostsResponseModel>();
            client.DataReceived += (s, e) => received.Add(e);

            await client.GetManualPostsAsync();
            await client.MarkAsPostedAsync(PostId, NetworkId);

            // Both calls raise DataReceived: the first snapshot shows the post not yet posted on
            // the network, the second shows it posted.
            Assert.Equal(new[] { false, true }, received.Select(r => r.Instagram.Posts.Single().IsPosted(NetworkId)));
        }

        [Fact]
        public void Configuration_ServerItemsOverrideTheFileUntilReset()
        {
            var config = new ConfigurationProvider(File.OpenRead(SettingsFile()));

            config.SetSource(new[] { new UserConfigurationItemModel("ApiDomain", "api.example.test"), new UserConfigurationItemModel("HttpShorterTimeout", "soon") });
            // "soon" is not a time span, so HttpShorterTimeout is expected to stay at 30 seconds
            // while ApiDomain takes the override.
            Assert.Equal(("api.example.test", TimeSpan.FromSeconds(30)), (config.ApiDomain, config.HttpShorterTimeout));

            // A null source drops the overrides, and the file's domain comes back.
            config.SetSource(null);
            Assert.Equal("localhost:5080", config.ApiDomain);
        }

        [Theory]
        [InlineData("gardaria://logout", GardaRiaCommandType.Logout, true)]
        [InlineData("gardaria://SaveImage?url=x", GardaRiaCommandType.SaveImage, true)]
        [InlineData("gardaria://subscriptions", GardaRiaCommandType.Subscriptions, true)]
        [InlineData("gardaria://other", GardaRiaCommandType.Unknown, true)]
        [InlineData("mailto:support@example.test", GardaRiaCommandType.Unknown, true)]
        [InlineData("http://localhost:5080/Help", GardaRiaCommandType.Unknown, false)]
        public void PushHandler_TellsCommandsAndTechnicalUrls(string url, GardaRiaCommandType type, bool technical)
        {
            // Classifying a URL needs no dependency, so all are null.
            var handler = new IncommingPushHandler(null, null, null, null, null, null, null, null);

            Assert.Equal((type, technical), (handler.GetGardaRiaCommandType(url), handler.IsTechnicalUrl(url)));
        }

        [Fact]
        public async Task PushHandler_RunsTheCommandWithItsParameters()
        {
            var fakes = new Fakes();
            // Fakes in the sixth position is where the launched URLs are recorded.
            var handler = new IncommingPushHandler(null, null, null, null, null, fakes, null, null);

            // The url parameter is percent-encoded here and must arrive decoded.
            await handler.ProcessGardaRiaCommandAsync("gardaria://launchbrowser?url=http%3A%2F%2Fexample.test%2Fa%3Fb%3D1");
            await handler.ProcessDataCommandAsync("launchbrowser", new Dictionary<string, string> { ["url"] = "http://example.test/b" });

            // A command URL and a data command both open the browser, in call order.
            Assert.Equal(new[] { "http://example.test/a?b=1", "http://example.test/b" }, fakes.Opened);
        }
    }
}
