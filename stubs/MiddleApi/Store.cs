// Stand-in for the operator's identity server and middle API: the in-memory state (subscribers,
// sessions, content) that Program.cs serves, loaded from seed.json and changed by the requests.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace MiddleApi;

public class LinkedNumber
{
    public string Number { get; set; }
    public string Name { get; set; }
}

public class Subscriber
{
    public long AccountId { get; set; }
    public string Number { get; set; }
    public string Password { get; set; }
    public string Name { get; set; }
    public string AccountName { get; set; }
    public long Tariff { get; set; }
    public double Balance { get; set; }
    public int Status { get; set; }
    public List<LinkedNumber> Linked { get; set; } = new();
    public List<long> Services { get; set; } = new();
    public Dictionary<int, int> Criteria { get; set; } = new();
    public JsonArray PrepaidPackages { get; set; } = new();
    public JsonArray ResourceBalances { get; set; } = new();
    public List<JsonObject> Usage { get; set; } = new();
    public DateTime PasswordSentAt { get; set; }
    public DateTime Connected { get; set; }
}

public class Store
{
    public const string ClientId = "mobile-app.client";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

    public Dictionary<string, JsonArray> Content { get; set; } = new();
    public List<Subscriber> Subscribers { get; set; } = new();
    public List<JsonObject> Conversions { get; set; } = new();
    public int MegabytesPerMinute { get; set; } = 10;
    public List<JsonObject> PromoteButtons { get; set; } = new();
    public List<object> Feedback { get; } = new();
    public List<JsonObject> BillingRequests { get; } = new();
    public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);

    readonly Dictionary<string, (string User, DateTime Expires, string Refresh)> _accessTokens = new();
    readonly Dictionary<string, string> _refreshTokens = new();

    /// <summary>
    /// Dates in the seed are written relative to the day the server starts: "{today+2 19:00}" is a
    /// local date and time, "{now-3}" a UTC time so many hours away.
    /// </summary>
    public static Store Load(string path)
    {
        var text = Regex.Replace(File.ReadAllText(path), @"\{(today|now)([+-]\d+)?(?: (\d?\d:\d\d))?\}", m =>
        {
            int n = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0;
            return m.Groups[1].Value == "now"
                ? DateTime.UtcNow.AddHours(n).ToString("yyyy-MM-ddTHH:mm:ssZ", Inv)
                : DateTime.Today.AddDays(n).Add(m.Groups[3].Success ? TimeSpan.Parse(m.Groups[3].Value, Inv) : TimeSpan.Zero).ToString("yyyy-MM-ddTHH:mm:ss", Inv);
        });
        return JsonSerializer.Deserialize<Store>(text, Options);
    }

    #region Sessions

    public Subscriber Find(string number) => Subscribers.FirstOrDefault(x => x.Number == number);

    public Dictionary<string, object> IssueTokens(Subscriber subscriber)
    {
        string access = NewToken(), refresh = NewToken();
        _accessTokens[access] = (subscriber.Number, DateTime.UtcNow + TokenLifetime, refresh);
        _refreshTokens[refresh] = subscriber.Number;
        return new Dictionary<string, object>
        {
            ["access_token"] = access,
            ["token_type"] = "Bearer",
            ["expires_in"] = (int)TokenLifetime.TotalSeconds,
            ["refresh_token"] = refresh,
            ["scope"] = "api offline_access"
        };
    }

    /// <summary>
    /// A refresh token is used once: it is spent here whether or not it belonged to the number.
    /// </summary>
    public Subscriber SpendRefreshToken(string number, string refreshToken)
    {
        return refreshToken != null && _refreshTokens.Remove(refreshToken, out var owner) && owner == number ? Find(owner) : null;
    }

    public void Revoke(string token)
    {
        _refreshTokens.Remove(token ?? "");
        foreach (var access in _accessTokens.Where(x => x.Value.Refresh == token || x.Key == token).Select(x => x.Key).ToList())
        {
            _accessTokens.Remove(access);
        }
    }

    /// <summary>
    /// The number whose unexpired access token the Authorization header carries, or null.
    /// </summary>
    public string Owner(string authorizationHeader)
    {
        var token = authorizationHeader?.StartsWith("Bearer ") == true ? authorizationHeader[7..] : null;
        return token != null && _accessTokens.TryGetValue(token, out var entry) && entry.Expires > DateTime.UtcNow ? entry.User : null;
    }

    /// <summary>
    /// The token's owner may act for its own number and for the numbers it has linked.
    /// </summary>
    public bool MayUse(string owner, string number) => owner == number || Find(owner)?.Linked.Any(x => x.Number == number) == true;

    /// <summary>
    /// Reads the dates the app may send: ISO or Russian day-first.
    /// </summary>
    public static bool TryDate(string text, out DateTime date) =>
        DateTime.TryParseExact(text, new[] { "yyyy-MM-dd", "yyyy-MM", "yyyy-MM-ddTHH:mm:ss", "dd.MM.yyyy", "dd.MM.yyyy H:mm:ss" }, Inv, DateTimeStyles.None, out date)
        || DateTime.TryParse(text, Inv, DateTimeStyles.None, out date);

    static string NewToken() => System.Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

    #endregion

    #region Content queries

    /// <summary>
    /// A field of an item, looked up on the item first and then in its metadata, ignoring case.
    /// </summary>
    public static JsonNode Field(JsonNode item, string name) => Get(item, name) ?? Get(item?["metadata"], name);

    static JsonNode Get(JsonNode node, string name) =>
        node is JsonObject o ? o.FirstOrDefault(x => string.Equals(x.Key, name, StringComparison.OrdinalIgnoreCase)).Value : null;

    static string Text(JsonNode node) => node is JsonValue v && v.TryGetValue(out string s) ? s : node?.ToJsonString();

    /// <summary>
    /// Compares numbers as numbers and dates as dates (by day when the other side is a bare date),
    /// everything else as text.
    /// </summary>
    static int Compare(JsonNode node, string value)
    {
        var text = Text(node);
        if (double.TryParse(text, NumberStyles.Float, Inv, out var x) && double.TryParse(value, NumberStyles.Float, Inv, out var y))
        {
            return x.CompareTo(y);
        }
        if (DateTime.TryParse(text, Inv, DateTimeStyles.RoundtripKind, out var a) && DateTime.TryParse(value, Inv, DateTimeStyles.RoundtripKind, out var b))
        {
            return (value.Length == 10 ? a.Date : a).CompareTo(b);
        }
        return string.Compare(text, value, Inv, CompareOptions.IgnoreCase);
    }

    static readonly Comparer<JsonNode> NodeComparer = Comparer<JsonNode>.Create((a, b) => a == null ? (b == null ? 0 : -1) : b == null ? 1 : Compare(a, Text(b)));

    /// <summary>
    /// Filters ("field.op=value", op one of eq, ne, gt, ge, lt, le; activeOnly), orders
    /// ("orderBy=field" or "field&amp;desc") and pages (1-based page, count) a list of items.
    /// </summary>
    public static (List<JsonNode> Items, int Page, long Total) Query(IEnumerable<JsonNode> items, IQueryCollection query)
    {
        var list = items.ToList();
        if (Flag(query, "activeOnly", false))
        {
            list = list.Where(x => Field(x, "active")?.GetValue<bool>() != false).ToList();
        }
        foreach (var parameter in query.Where(x => x.Key.Contains('.')))
        {
            var dot = parameter.Key.LastIndexOf('.');
            var (field, op, value) = (parameter.Key[..dot], parameter.Key[(dot + 1)..], (string)parameter.Value);
            list = list.Where(x => Field(x, field) is JsonNode node && Compare(node, value) is var c && op switch
            {
                "eq" => c == 0, "ne" => c != 0, "gt" => c > 0, "ge" => c >= 0, "lt" => c < 0, "le" => c <= 0, _ => true
            }).ToList();
        }
        var order = ((string)query["orderBy"] ?? "").Split('&');
        if (order[0].Length > 0)
        {
            var descending = order.Contains("desc") || query.ContainsKey("desc") || !Flag(query, "ascending", true);
            list = (descending ? list.OrderByDescending(x => Field(x, order[0]), NodeComparer) : list.OrderBy(x => Field(x, order[0]), NodeComparer)).ToList();
        }
        int page = int.TryParse(query["page"], out var p) && p > 0 ? p : 1;
        int count = int.TryParse(query["count"], out var n) && n > 0 ? n : Math.Max(list.Count, 1);
        return (list.Skip((page - 1) * count).Take(count).ToList(), page, list.Count);
    }

    /// <summary>
    /// A copy of an item as it is sent: without its description in lists unless asked (or withAll), without
    /// metadata when not asked, without the excluded and the server's own ("_") metadata fields,
    /// and with a site-relative image made absolute.
    /// </summary>
    public static JsonObject Shape(JsonNode item, IQueryCollection query, string origin, bool inList)
    {
        var copy = item.DeepClone().AsObject();
        if (inList && !Flag(query, "includeDescription", false) && !Flag(query, "withAll", false))
        {
            copy.Remove("description");
        }
        if (!Flag(query, "includeMetadata", true))
        {
            copy.Remove("metadata");
        }
        if (copy["metadata"] is JsonObject metadata)
        {
            var excluded = ((string)query["excludeMetadata"] ?? "").Split(',');
            foreach (var key in metadata.Select(x => x.Key).Where(x => x.StartsWith('_') || excluded.Contains(x, StringComparer.OrdinalIgnoreCase)).ToList())
            {
                metadata.Remove(key);
            }
        }
        if (Text(copy["imageUrl"]) is string image && image.StartsWith('/'))
        {
            copy["imageUrl"] = origin + image;
        }
        return copy;
    }

    public static bool Flag(IQueryCollection query, string name, bool otherwise) =>
        bool.TryParse(query[name], out var flag) ? flag : otherwise;

    public static JsonObject List(IEnumerable<JsonNode> items, int page, long total) =>
        new() { ["list"] = new JsonArray(items.ToArray()), ["page"] = page, ["total"] = total };

    #endregion

    #region Subscribers

    public JsonNode Plan(long externalId) => Content["tariffs"].FirstOrDefault(x => Text(x["externalId"]) == externalId.ToString(Inv));

    public JsonNode Service(long externalId) => Content["services"].FirstOrDefault(x => Text(x["externalId"]) == externalId.ToString(Inv));

    public static double Price(JsonNode item) =>
        double.TryParse(Regex.Match(Text(Field(item, "activationPrice")) ?? "", @"\d+([.,]\d+)?").Value.Replace(',', '.'), NumberStyles.Float, Inv, out var price) ? price : 0;

    /// <summary>
    /// The subscriber's plan with the criteria values the subscriber has chosen marked as set; a
    /// plan without a content record comes back with id 0 and no metadata.
    /// </summary>
    public JsonObject UserPlan(Subscriber subscriber, IQueryCollection query, string origin)
    {
        var plan = Plan(subscriber.Tariff);
        if (plan == null)
        {
            return new JsonObject { ["id"] = 0, ["externalId"] = subscriber.Tariff, ["title"] = "Тариф " + subscriber.Tariff };
        }
        var copy = Shape(plan, query, origin, false);
        foreach (var value in (copy["metadata"]?["tariffCriteriaValues"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
        {
            if (subscriber.Criteria.TryGetValue((int)value["tariffCriterionId"], out var chosen))
            {
                value["tariffCriterionSet"] = (int)value["tariffCriterionValueId"] == chosen;
            }
        }
        return copy;
    }

    public bool ServiceAvailable(Subscriber subscriber, JsonNode service) =>
        Field(service, "_tariffs") is not JsonArray tariffs || tariffs.Any(x => (long)x == subscriber.Tariff);

    public JsonObject UserService(Subscriber subscriber, JsonNode service, IQueryCollection query, string origin, bool inList)
    {
        var copy = service.DeepClone();
        copy["metadata"]["tariffAvailability"] = ServiceAvailable(subscriber, service);
        if (!inList)
        {
            // One service is answered with its status for the subscriber (ActivationStatus: 0 can be
            // switched on, 1 cannot, 2 not on this plan, 3 on); lists leave it to the app.
            var on = subscriber.Services.Contains((long)service["externalId"]);
            copy["metadata"]["activationStatus"] = on ? 3 : (bool?)Field(service, "isActivatable") != true ? 1 : ServiceAvailable(subscriber, service) ? 0 : 2;
        }
        return Shape(copy, query, origin, inList);
    }

    public JsonNode Resource(Subscriber subscriber, int unitType) =>
        subscriber.ResourceBalances.FirstOrDefault(x => (int)x["metadata"]["unitType"] == unitType)?["metadata"];

    /// <summary>
    /// Conversion offers: mode 1 gives minutes away for traffic, mode 2 traffic for minutes, at the
    /// seed's rate; a mode's offers are enabled while the balance it takes from covers each of them
    /// (the app reads one mode's offers as enabled or disabled together).
    /// </summary>
    public JsonArray ConversionsFor(Subscriber subscriber)
    {
        var result = new JsonArray();
        foreach (var offer in Conversions)
        {
            int mode = (int)offer["mode"], value = (int)offer["value"];
            var enough = (double?)Resource(subscriber, mode == 1 ? 1 : 3)?["value"] >= Conversions.Where(x => (int)x["mode"] == mode).Max(x => (int)x["value"]);
            var text = mode == 1 ? $"{value} мин → {value * MegabytesPerMinute} МБ" : $"{value} МБ → {value / MegabytesPerMinute} мин";
            result.Add(new JsonObject
            {
                ["id"] = result.Count + 1,
                ["title"] = text,
                ["metadata"] = new JsonObject
                {
                    ["mode"] = mode,
                    ["value"] = value,
                    ["enabled"] = enough ? 1 : 0,
                    ["textValue"] = enough ? text : mode == 1 ? "Недостаточно минут для обмена" : "Недостаточно трафика для обмена"
                }
            });
        }
        return result;
    }

    /// <summary>
    /// Applies a conversion offer; returns the reason when it cannot be applied.
    /// </summary>
    public string Convert(Subscriber subscriber, int mode, int value)
    {
        if (!Conversions.Any(x => (int)x["mode"] == mode && (int)x["value"] == value))
        {
            return "Такого варианта обмена нет";
        }
        var minutes = Resource(subscriber, 1);
        var traffic = Resource(subscriber, 3);
        var (from, to, gain) = mode == 1 ? (minutes, traffic, value * MegabytesPerMinute) : (traffic, minutes, value / MegabytesPerMinute);
        if (from == null || to == null || (double)from["value"] < value)
        {
            return mode == 1 ? "Недостаточно минут для обмена" : "Недостаточно трафика для обмена";
        }
        from["value"] = (double)from["value"] - value;
        to["value"] = (double)to["value"] + gain;
        return null;
    }

    /// <summary>
    /// The subscriber's charges for the month of the given date: the plan's monthly fee on the 1st,
    /// each active service's monthly fee, and the usage lines of the seed repeated every month,
    /// none of them before the subscriber was connected or later than now.
    /// </summary>
    public JsonObject Bill(Subscriber subscriber, DateTime date)
    {
        var month = new DateTime(date.Year, date.Month, 1);
        var lines = new List<(int Category, string CategoryName, long Id, string Name, DateTime At, double Sum)>();
        var plan = Plan(subscriber.Tariff);
        lines.Add((1, "Абонентская плата", subscriber.Tariff, Text(plan?["title"]) ?? "Тариф", month, (double?)Field(plan, "_monthlyFee") ?? 0));
        foreach (var service in subscriber.Services.Select(Service).Where(x => (double?)Field(x, "_monthlyFee") > 0))
        {
            lines.Add((3, "Полезные услуги", (long)service["externalId"], Text(service["title"]), month.AddHours(3), (double)Field(service, "_monthlyFee")));
        }
        foreach (var usage in subscriber.Usage)
        {
            lines.Add(((int)usage["category"], Text(usage["categoryName"]), (long)usage["id"], Text(usage["name"]),
                month.AddDays((int)usage["day"] - 1).Add(TimeSpan.Parse(Text(usage["time"]), Inv)), (double)usage["sum"]));
        }
        var categories = lines.Where(x => x.At <= DateTime.Now && x.At >= subscriber.Connected && x.At.Month == month.Month).GroupBy(x => (x.Category, x.CategoryName)).OrderBy(x => x.Key.Category).Select(x => new JsonObject
        {
            ["idCategory"] = x.Key.Category,
            ["nameCategory"] = x.Key.CategoryName,
            ["sumCharges"] = Math.Round(x.Sum(y => y.Sum), 2),
            ["detailsServiceList"] = new JsonArray(x.OrderBy(y => y.At).Select(y => (JsonNode)new JsonObject
            {
                ["idService"] = y.Id,
                ["nameService"] = y.Name,
                ["sumCharge"] = y.Sum,
                ["dateCharge"] = y.At.ToString("yyyy-MM-dd H:mm:ss", Inv)
            }).ToArray())
        }).ToList();
        return new JsonObject
        {
            ["sumCharges"] = Math.Round(categories.Sum(x => (double)x["sumCharges"]), 2),
            ["detailsCategoryList"] = new JsonArray(categories.ToArray())
        };
    }

    #endregion
}
