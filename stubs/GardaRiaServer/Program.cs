// Stand-in for the GardaRia API and web app, which can't be had here. It serves the paths the
// app's ApiClient calls (001_GardaRia/src/Networking/ApiClient.cs) and the web app's pages, with
// state kept in memory and seeded from an optional data file (Store.cs):
//   dotnet run --project stubs/GardaRiaServer -- --urls http://127.0.0.1:5080 [--data FILE] [--min-version X]
// API requests carry "Authorization: Bearer <token>" and "X-App-Version"; a version below
// --min-version answers 417, a bad or missing token 401. Tests start it with StartAsync.
using System.Text.RegularExpressions;

namespace GardaRiaServer;

public record LoginRequest(string Username, string Password);
public record SignUpRequest(string Password, string Timezone, string Email, string FirstName, string LastName);
public record SocialRequest(string FacebookToken, string IdentityToken, string Timezone, string Email);
public record PushKeyRequest(string DeviceKey, string DeviceType, string Version, string OSVersion);
public record ReceiptRequest(string ReceiptData, string PurchaseToken);
public record UploadRequest(string ContentType, long Size);

public static class ServerProgram
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>
    /// Builds and starts the server on the given URL (e.g. http://localhost:5123).
    /// </summary>
    public static async Task<WebApplication> StartAsync(string url, string dataFile = null, string minVersion = null)
    {
        var args = new List<string> { "--urls", url, "--Logging:LogLevel:Default", "Warning" };
        if (dataFile != null)
        {
            args.AddRange(new[] { "--data", dataFile });
        }

        if (minVersion != null)
        {
            args.AddRange(new[] { "--min-version", minVersion });
        }

        var app = Build(args.ToArray());
        await app.StartAsync();
        return app;
    }

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        builder.Services.AddSingleton(new Store(builder.Configuration["data"]));
        var app = builder.Build();
        var store = app.Services.GetRequiredService<Store>();
        var minVersion = ParseVersion(app.Configuration["min-version"]);

        // The version gate of the API.
        app.Use(async (context, next) =>
        {
            if (minVersion != null && context.Request.Path.StartsWithSegments("/api")
                && ParseVersion(context.Request.Headers["X-App-Version"]) is { } version && version < minVersion)
            {
                context.Response.StatusCode = StatusCodes.Status417ExpectationFailed;
                return;
            }

            await next();
        });

        MapApi(app, store);
        Pages.Map(app, store);
        return app;
    }

    /// <summary>
    /// "2" reads as 2.0; null when there is no version.
    /// </summary>
    private static Version ParseVersion(string value) =>
        Version.TryParse(value?.Contains('.') == true ? value : value + ".0", out var version) ? version : null;

    public static string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}";

    private static IResult Errors(params string[] errors) => Results.BadRequest(new { Errors = errors });

    private static IResult InputErrors(params (string Name, string Error)[] inputs) =>
        Results.BadRequest(new { Inputs = inputs.Select(i => new { i.Name, Errors = new[] { i.Error } }) });

    private static IResult SignedIn(Account account, HttpRequest request) => Results.Ok(new { tkn = account.Token, url = BaseUrl(request) + "/" });

    private static void MapApi(WebApplication app, Store store)
    {
        var api = app.MapGroup("/api");

        // Calls of a signed-in user: the handler gets the account of the bearer token.
        void MapAuth(string method, string pattern, Func<HttpContext, Account, Task<IResult>> handler) =>
            api.MapMethods(pattern, new[] { method }, async (HttpContext context) =>
            {
                var header = context.Request.Headers.Authorization.ToString();
                Account account;
                lock (store.Sync)
                {
                    account = store.FindByToken(header.StartsWith("Bearer ") ? header.Substring(7) : null);
                }

                return account == null ? Results.Unauthorized() : await handler(context, account);
            });

        api.MapMethods("/", new[] { "HEAD" }, () => Results.Ok());

        api.MapGet("/signup", () => Results.Ok(new
        {
            store.Data.TimeZones,
            Trial = new { Days = store.Data.TrialDays },
            store.Data.Industries,
        }));

        api.MapPost("/login", (LoginRequest body, HttpRequest request) =>
        {
            if (string.IsNullOrWhiteSpace(body.Username) || string.IsNullOrEmpty(body.Password))
            {
                return InputErrors(new[] { ("Username", body.Username), ("Password", body.Password) }
                    .Where(i => string.IsNullOrWhiteSpace(i.Item2)).Select(i => (i.Item1, $"The {i.Item1} field is required.")).ToArray());
            }

            lock (store.Sync)
            {
                var account = store.FindByName(body.Username.Trim());
                return account != null && account.Password == body.Password
                    ? SignedIn(account, request)
                    : Errors("The username or password is incorrect.");
            }
        });

        api.MapPost("/signup", (SignUpRequest body, HttpRequest request) =>
        {
            var inputs = new List<(string, string)>();
            if (string.IsNullOrWhiteSpace(body.FirstName)) inputs.Add(("FirstName", "The First Name field is required."));
            if (string.IsNullOrWhiteSpace(body.LastName)) inputs.Add(("LastName", "The Last Name field is required."));
            if (body.Email == null || !Regex.IsMatch(body.Email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) inputs.Add(("Email", "The Email field is not a valid e-mail address."));
            if (body.Password == null || body.Password.Length < 6) inputs.Add(("Password", "The Password must be at least 6 characters long."));
            if (!store.Data.TimeZones.Any(t => t.Id == body.Timezone)) inputs.Add(("Timezone", "The Timezone field is not a valid time zone."));
            if (inputs.Count > 0)
            {
                return InputErrors(inputs.ToArray());
            }

            lock (store.Sync)
            {
                if (store.FindByName(body.Email) != null)
                {
                    return Errors("An account with this email already exists.");
                }

                var account = new Account
                {
                    Username = body.Email, Email = body.Email, Password = body.Password, FirstName = body.FirstName,
                    LastName = body.LastName, TimeZone = body.Timezone, Token = Store.NewToken(),
                };
                store.Data.Accounts.Add(account);
                return SignedIn(account, request);
            }
        });

        // Sign-in and sign-up with a Facebook or Apple token.
        foreach (var provider in new[] { "Facebook", "Apple" })
        {
            string TokenOf(SocialRequest body) => provider == "Facebook" ? body.FacebookToken : body.IdentityToken;
            bool IsKnown(string token) => token != null && store.Data.Identities.TryGetValue(provider, out var tokens) && tokens.Contains(token);
            Account Linked(string token) => token == null ? null : store.Data.Accounts.FirstOrDefault(a => a.Identities.TryGetValue(provider, out var t) && t == token);

            api.MapPost($"/login/{provider.ToLowerInvariant()}", (SocialRequest body, HttpRequest request) =>
            {
                lock (store.Sync)
                {
                    var token = TokenOf(body);
                    return Linked(token) is { } account ? SignedIn(account, request)
                        : IsKnown(token) ? Results.StatusCode(StatusCodes.Status403Forbidden)
                        : Errors($"{provider} authorization failed.");
                }
            });

            api.MapPost($"/signup/{provider.ToLowerInvariant()}", (SocialRequest body, HttpRequest request) =>
            {
                lock (store.Sync)
                {
                    var token = TokenOf(body);
                    if (Linked(token) != null)
                    {
                        return Errors($"An account already uses this {provider} user. Please log in.");
                    }

                    if (!IsKnown(token))
                    {
                        return Errors($"{provider} authorization failed.");
                    }

                    if (!store.Data.TimeZones.Any(t => t.Id == body.Timezone))
                    {
                        return InputErrors(("Timezone", "The Timezone field is not a valid time zone."));
                    }

                    var account = new Account
                    {
                        Username = body.Email ?? $"{provider}-{Store.NewToken()}", Email = body.Email, TimeZone = body.Timezone,
                        Token = Store.NewToken(), Identities = { [provider] = token },
                    };
                    store.Data.Accounts.Add(account);
                    return SignedIn(account, request);
                }
            });
        }

        MapAuth("GET", "/posts", (context, account) =>
        {
            lock (store.Sync)
            {
                return Task.FromResult(Results.Ok(store.PostsResponse(account, BaseUrl(context.Request))));
            }
        });

        foreach (var status in new[] { "posted", "cancelled" })
        {
            MapAuth("POST", "/posts/{postId:guid}/networks/{networkId:guid}/" + status, (context, account) =>
            {
                var postId = Guid.Parse((string)context.Request.RouteValues["postId"]);
                var networkId = Guid.Parse((string)context.Request.RouteValues["networkId"]);
                lock (store.Sync)
                {
                    var post = account.Posts.FirstOrDefault(p => p.Id == postId);
                    var network = post?.Networks.FirstOrDefault(n => n.NetworkId == networkId);
                    if (network == null)
                    {
                        return Task.FromResult(Results.NotFound());
                    }

                    if (status == "posted")
                    {
                        network.IsPosted = true;
                    }
                    else if (post.Networks.Remove(network) && post.Networks.Count == 0)
                    {
                        account.Posts.Remove(post);
                    }

                    return Task.FromResult(Results.Ok(store.PostsResponse(account, BaseUrl(context.Request))));
                }
            });
        }

        MapAuth("POST", "/push", async (context, account) =>
        {
            var body = await context.Request.ReadFromJsonAsync<PushKeyRequest>();
            if (string.IsNullOrEmpty(body?.DeviceKey))
            {
                return InputErrors(("DeviceKey", "The DeviceKey field is required."));
            }

            lock (store.Sync)
            {
                account.PushKeys[body.DeviceKey] = body;
            }

            return Results.Ok();
        });

        MapAuth("POST", "/push/delete", async (context, account) =>
        {
            var body = await context.Request.ReadFromJsonAsync<PushKeyRequest>();
            lock (store.Sync)
            {
                account.PushKeys.Remove(body?.DeviceKey ?? string.Empty);
            }

            return Results.Ok();
        });

        MapAuth("POST", "/receipts", async (context, account) =>
        {
            var body = await context.Request.ReadFromJsonAsync<ReceiptRequest>();
            var receipt = body?.PurchaseToken ?? body?.ReceiptData;
            lock (store.Sync)
            {
                if (receipt == null || !store.Data.PurchaseTokens.Contains(receipt))
                {
                    return Errors("The purchase could not be validated.");
                }

                account.Receipts.Add(receipt);
            }

            return Results.Ok(new { });
        });

        MapAuth("POST", "/uploads", async (context, account) =>
        {
            var body = await context.Request.ReadFromJsonAsync<UploadRequest>();
            if (string.IsNullOrEmpty(body?.ContentType) || body.Size <= 0)
            {
                return InputErrors(("ContentType", "A content type and a size are required."));
            }

            var id = Guid.NewGuid();
            lock (store.Sync)
            {
                store.Uploads[id] = new Upload { ContentType = body.ContentType, Size = body.Size };
            }

            return Results.Ok(new { UploadUrl = $"{BaseUrl(context.Request)}/uploads/{id:N}" });
        });

        // The upload URL takes the file once and then answers it back.
        app.MapPut("/uploads/{id:guid}", async (Guid id, HttpRequest request) =>
        {
            var memory = new MemoryStream();
            await request.Body.CopyToAsync(memory);
            lock (store.Sync)
            {
                if (!store.Uploads.TryGetValue(id, out var upload) || upload.Bytes != null)
                {
                    return Results.NotFound();
                }

                if (memory.Length != upload.Size)
                {
                    return Results.BadRequest();
                }

                upload.Bytes = memory.ToArray();
                return Results.Ok();
            }
        });

        app.MapGet("/uploads/{id:guid}", (Guid id) =>
        {
            lock (store.Sync)
            {
                return store.Uploads.TryGetValue(id, out var upload) && upload.Bytes != null
                    ? Results.File(upload.Bytes, upload.ContentType, enableRangeProcessing: true)
                    : Results.NotFound();
            }
        });

        app.MapGet("/images/{name}", (string name) =>
        {
            (Image Image, string MimeType)? found;
            lock (store.Sync)
            {
                found = Guid.TryParse(Path.GetFileNameWithoutExtension(name), out var id) ? store.FindImage(id) : null;
            }

            var file = found == null ? null : Path.Combine(store.DataFolder, found.Value.Image.File ?? string.Empty);
            return file != null && File.Exists(file)
                ? Results.File(File.ReadAllBytes(file), found.Value.MimeType, enableRangeProcessing: true)
                : Results.NotFound();
        });
    }
}
