// The web app's pages: plain HTML with real links, signed in by the tkn cookie (the API token).
// Links to the app's commands use its command URL format, gardaria://<command>?name=value
// (001_GardaRia/src/Networking/IncommingPushHandler.cs).
using System.Net;

namespace GardaRiaServer;

public static class Pages
{
    private const string CookieName = "tkn";

    private static readonly string Menu = string.Concat(
        new[] { ("/", "Home"), ("/Post/Scheduler", "Scheduler"), ("/Networks", "Networks"), ("/TextClips", "Text Clips"), ("/Library", "Library"), ("/Help", "Help") }
            .Select(m => Link(m.Item1, m.Item2)));

    private static string E(string text) => WebUtility.HtmlEncode(text ?? string.Empty);

    private static string Link(string href, string text) => $"<a href=\"{E(href)}\">{E(text)}</a> ";

    private static string Command(string command, params (string Name, string Value)[] parameters) =>
        $"gardaria://{command}" + (parameters.Length == 0 ? string.Empty
            : "?" + string.Join("&", parameters.Select(p => $"{p.Name}={Uri.EscapeDataString(p.Value ?? string.Empty)}")));

    private static IResult Page(string title, string body) => Results.Content(
        $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{E(title)}</title></head><body><nav>{Menu}</nav><h1>{E(title)}</h1>{body}</body></html>",
        "text/html");

    private static string List(IEnumerable<string> items) => "<ul>" + string.Concat(items.Select(i => $"<li>{i}</li>")) + "</ul>";

    public static void Map(WebApplication app, Store store)
    {
        Account Current(HttpRequest request)
        {
            lock (store.Sync)
            {
                return store.FindByToken(request.Cookies[CookieName]);
            }
        }

        // A page of the signed-in user; signed out, it sends to the login form.
        void MapMenuPage(string path, string title, Func<Account, string, string> body) =>
            app.MapGet(path, (HttpRequest request) =>
            {
                var account = Current(request);
                if (account == null)
                {
                    return Results.Redirect("/Login");
                }

                lock (store.Sync)
                {
                    return Page(title, body(account, ServerProgram.BaseUrl(request)));
                }
            });

        app.MapGet("/", (HttpRequest request) => Current(request) is { } account
            ? Page("GardaRia", $"<p>Signed in as {E(account.Username)}.</p>"
                + (account.Receipts.Count > 0 ? "<p>Subscribed.</p>" : "<p>" + Link(Command("subscriptions"), "Subscribe") + "</p>")
                + "<p>" + Link(Command("logout"), "Log out of the app") + Link("/Logout", "Log out") + "</p>")
            : Page("GardaRia", "<p>Not signed in.</p><p>" + Link("/Login", "Log in") + "</p>"));

        MapMenuPage("/Post/Scheduler", "Scheduler", (account, _) => List(account.Posts.OrderBy(p => p.DateTimeUtc).Select(p =>
            $"{p.DateTimeUtc:u} {E(p.Caption)}: " + string.Join(", ", p.Networks.Select(n =>
                E(account.Networks.FirstOrDefault(a => a.Id == n.NetworkId)?.Name) + (n.IsPosted ? " (posted)" : " (to post)"))))));

        MapMenuPage("/Networks", "Networks", (account, _) => List(account.Networks.Select(n =>
            $"{E(n.Name)} ({(n.Type == 7 ? "Instagram" : n.Type == 13 ? "Facebook" : "other")})")));

        MapMenuPage("/TextClips", "Text Clips", (account, _) => "<p>No text clips yet.</p>");

        MapMenuPage("/Library", "Library", (account, baseUrl) => List(account.Posts.SelectMany(p => p.Images.Select(i =>
            {
                var url = store.ImageUrl(baseUrl, i);
                return $"{E(p.Caption)} " + Link(url, "View")
                    + Link(Command("saveimage", ("id", i.Id.ToString()), ("url", url)), "Save")
                    + Link(Command("shareimage", ("id", i.Id.ToString()), ("url", url), ("caption", p.Caption)), "Share");
            })))
            + "<p>" + Link(Command("cleanupimages"), "Clean up images") + "</p>");

        MapMenuPage("/Help", "Help", (account, baseUrl) => List(new[]
        {
            Link(Command("diagnostics"), "Diagnostics"),
            Link(Command("pushregister"), "Register for notifications"),
            Link(Command("subscriptions"), "Subscription"),
            Link(Command("facebooknativeauth", ("next", baseUrl + "/Help")), "Connect Facebook"),
            Link(Command("launchbrowser", ("url", baseUrl + "/TrialInfo")), "Trial information in the browser"),
            Link("mailto:support@localhost?subject=Help", "Email support"),
            Link(Command("logout"), "Log out of the app"),
        }));

        app.MapGet("/Login", (HttpRequest request, HttpResponse response) =>
        {
            string username = request.Query["username"], password = request.Query["password"], error = string.Empty;
            if (username != null)
            {
                Account account;
                lock (store.Sync)
                {
                    account = store.FindByName(username.Trim());
                }

                if (account != null && account.Password == password)
                {
                    response.Cookies.Append(CookieName, account.Token, new CookieOptions { Path = "/" });
                    return Results.Redirect("/");
                }

                error = "<p>The username or password is incorrect.</p>";
            }

            return Page("Log in", error + "<form method=\"get\" action=\"/Login\">"
                + $"<label>Username <input name=\"username\" value=\"{E(username)}\"></label> "
                + "<label>Password <input name=\"password\" type=\"password\"></label> <button type=\"submit\">Log in</button></form>");
        });

        app.MapGet("/Logout", (HttpResponse response) =>
        {
            response.Cookies.Delete(CookieName, new CookieOptions { Path = "/" });
            return Results.Redirect("/");
        });

        app.MapGet("/Terms", () => Page("Terms of Service", "<p>Use GardaRia kindly.</p>"));
        app.MapGet("/Privacy", () => Page("Privacy Policy", "<p>GardaRia keeps your posts to publish them.</p>"));
        app.MapGet("/TrialInfo", () => Page("Trial", $"<p>All new accounts come with a {store.Data.TrialDays} day trial.</p>"));
    }
}
