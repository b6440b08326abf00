// The server's state, kept in memory and seeded from the optional data file (--data FILE), whose
// shape is DataFile below (JSON, property names in any case).
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GardaRiaServer;

public class DataFile
{
    public List<Account> Accounts { get; set; } = new();

    /// <summary>
    /// Purchase tokens (or iOS receipts) the store would confirm.
    /// </summary>
    public List<string> PurchaseTokens { get; set; } = new();

    /// <summary>
    /// Per provider ("Facebook", "Apple"), tokens of users the provider knows who have no account
    /// yet; they can sign up.
    /// </summary>
    public Dictionary<string, List<string>> Identities { get; set; } = new();

    public List<TimeZoneItem> TimeZones { get; set; }
    public int? TrialDays { get; set; }
    public List<Industry> Industries { get; set; }
}

public class Account
{
    public string Username { get; set; }
    public string Password { get; set; }
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string TimeZone { get; set; }

    /// <summary>
    /// The session token of the API and of the web app's tkn cookie; made up when not given.
    /// </summary>
    public string Token { get; set; }

    /// <summary>
    /// Per provider ("Facebook", "Apple"), the token that signs this account in.
    /// </summary>
    public Dictionary<string, string> Identities { get; set; } = new();
    public List<Network> Networks { get; set; } = new();
    public List<Post> Posts { get; set; } = new();
    public List<ConfigItem> Config { get; set; } = new();

    [JsonIgnore] public Dictionary<string, object> PushKeys { get; } = new();
    [JsonIgnore] public List<string> Receipts { get; } = new();
}

public record ConfigItem(string Name, string Value);
public record Network(Guid Id, string Name, string ImageUrl, int Type);
public record TimeZoneItem(string Id, string Name, TimeSpan UtcOffset);
public record Industry(short Id, string Name);

public class PostNetwork
{
    public Guid NetworkId { get; set; }
    public bool IsPosted { get; set; }
}

public class Post
{
    public Guid Id { get; set; }

    /// <summary>
    /// Either a time, or DueInMinutes from the server's start (negative: overdue).
    /// </summary>
    public DateTime? DateTimeUtc { get; set; }
    public double? DueInMinutes { get; set; }
    public string Caption { get; set; }
    public string Url { get; set; }
    public List<PostNetwork> Networks { get; set; } = new();
    public List<Image> Images { get; set; } = new();
}

public class Image
{
    public Guid Id { get; set; }

    /// <summary>
    /// The image file, relative to the data file.
    /// </summary>
    public string File { get; set; }

    /// <summary>
    /// The app's SharingAttachmentType: 1 Jpeg, 2 Png, 3 Gif, 4 Mp4, 5 QuickTime.
    /// </summary>
    public int ImageType { get; set; }
}

public class Upload
{
    public string ContentType { get; init; }
    public long Size { get; init; }
    public byte[] Bytes { get; set; }
}

public class Store
{
    private static readonly string[] MimeTypes = { "application/octet-stream", "image/jpeg", "image/png", "image/gif", "video/mp4", "video/quicktime" };

    public readonly object Sync = new();
    public DataFile Data { get; }
    public string DataFolder { get; }
    public Dictionary<Guid, Upload> Uploads { get; } = new();

    public Store(string dataFile)
    {
        DataFolder = Path.GetDirectoryName(Path.GetFullPath(dataFile ?? "."));
        Data = dataFile == null ? new DataFile() : JsonSerializer.Deserialize<DataFile>(System.IO.File.ReadAllText(dataFile), new JsonSerializerOptions(JsonSerializerDefaults.Web));
        Data.TimeZones ??= new()
        {
            new("Hawaiian Standard Time", "(UTC-10:00) Hawaii", TimeSpan.FromHours(-10)),
            new("Alaskan Standard Time", "(UTC-09:00) Alaska", TimeSpan.FromHours(-9)),
            new("Pacific Standard Time", "(UTC-08:00) Pacific Time (US & Canada)", TimeSpan.FromHours(-8)),
            new("Mountain Standard Time", "(UTC-07:00) Mountain Time (US & Canada)", TimeSpan.FromHours(-7)),
            new("Central Standard Time", "(UTC-06:00) Central Time (US & Canada)", TimeSpan.FromHours(-6)),
            new("US Eastern Standard Time", "(UTC-05:00) Indiana (East)", TimeSpan.FromHours(-5)),
            new("GMT Standard Time", "(UTC+00:00) Dublin, Edinburgh, Lisbon, London", TimeSpan.Zero),
            new("W. Europe Standard Time", "(UTC+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna", TimeSpan.FromHours(1)),
        };
        Data.TrialDays ??= 14;
        Data.Industries ??= new() { new(1, "Retail"), new(2, "Hospitality"), new(3, "Real Estate"), new(4, "Other") };

        var start = DateTime.UtcNow;
        foreach (var account in Data.Accounts)
        {
            account.Token ??= NewToken();
            foreach (var post in account.Posts)
            {
                post.DateTimeUtc ??= start.AddMinutes(post.DueInMinutes ?? 0);
            }
        }
    }

    public static string NewToken() => Guid.NewGuid().ToString("N");

    public Account FindByToken(string token) => token == null ? null : Data.Accounts.FirstOrDefault(a => a.Token == token);

    public Account FindByName(string name) => Data.Accounts.FirstOrDefault(a =>
        string.Equals(a.Username, name, StringComparison.OrdinalIgnoreCase) || string.Equals(a.Email, name, StringComparison.OrdinalIgnoreCase));

    public (Image Image, string MimeType)? FindImage(Guid id) => Data.Accounts
        .SelectMany(a => a.Posts).SelectMany(p => p.Images).Where(i => i.Id == id)
        .Select(i => ((Image Image, string MimeType)?)(i, MimeType(i)))
        .FirstOrDefault();

    public string ImageUrl(string baseUrl, Image image) => $"{baseUrl}/images/{image.Id:N}{Path.GetExtension(image.File)}";

    private static string MimeType(Image image) => image.ImageType > 0 && image.ImageType < MimeTypes.Length
        ? MimeTypes[image.ImageType]
        : MimeTypes[0];

    /// <summary>
    /// The posts response: the account's config items after its UserId, and the Instagram section
    /// with every post and network of the account.
    /// </summary>
    public object PostsResponse(Account account, string baseUrl) => new
    {
        Config = new[] { new ConfigItem("UserId", account.Username) }.Concat(account.Config),
        Instagram = new
        {
            Posts = account.Posts.Select(p => new
            {
                p.Id,
                DateTimeUtc = DateTime.SpecifyKind(p.DateTimeUtc.Value, DateTimeKind.Utc),
                p.Caption,
                p.Url,
                p.Networks,
                Images = p.Images.Select(i => new { i.Id, Url = ImageUrl(baseUrl, i), ThumbnailUrl = ImageUrl(baseUrl, i), i.ImageType }),
            }),
            account.Networks,
        },
    };
}
