// Stand-in for the operator's two servers, which cannot be had here: the identity server
// (/connect, /external, /api/v1.0/bundle) and the middle API (/content, /account, /feedback).
// One ASP.NET Core program on loopback doing the work on the in-memory Store loaded from seed.json.
// Start: dotnet run --project stubs/MiddleApi [--urls http://127.0.0.1:5080] [--TokenLifetime 3600] [--Seed file]
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MiddleApi;

public record PasswordChange(string Login, string CurrentPassword, string NewPassword);
public record BundleRequest(string MsisdnMain, string MsisdnAdditional, string PassAdditional, string NameAccountAdditional);
public record FeedbackRequest(string PhoneNumber, string Email, string Name, string Theme, string Message);
public record ValueRequest(int Value);
public record PlanRequest(long ExternalPlanId);
public record ToggleRequest(bool State);
public record StatusRequest(int Status);
public record BillingRequest(string Email, string Start, string End);

public static class Program
{
    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var urls = builder.Configuration["urls"] ?? "http://127.0.0.1:5080";
        if (urls.Split(';').Any(x => !new Uri(x.Replace("*", "any").Replace("+", "any")).IsLoopback))
        {
            throw new ArgumentException("The stand-in listens on loopback only: " + urls);
        }
        builder.WebHost.UseUrls(urls);
        var store = Store.Load(builder.Configuration["Seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
        builder.Services.AddSingleton(store);
        var app = builder.Build();
        store.TokenLifetime = TimeSpan.FromSeconds(builder.Configuration.GetValue("TokenLifetime", 3600));

        // One request at a time: the store is plain collections.
        var gate = new SemaphoreSlim(1, 1);
        app.Use(async (context, next) =>
        {
            await gate.WaitAsync();
            try { await next(context); } finally { gate.Release(); }
        });

        MapIdentity(app, store);
        MapContent(app, store);
        MapAccount(app, store);
        return app;
    }

    #region Helpers

    static IResult OAuthError(string error, string message) =>
        Results.Json(new Dictionary<string, string> { ["error"] = error, ["error_description"] = message, ["message"] = message }, statusCode: 400);

    static IResult Reason(string reason, int status = 400) => Results.Json(new { reason }, statusCode: status);

    static IResult Failed(string header, int status = 400) => Results.Json(new { header, message = header }, statusCode: status);

    static readonly JsonSerializerOptions Readable = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    static IResult Json(JsonNode node) => Results.Text(node.ToJsonString(Readable), "application/json");

    static string Origin(HttpContext context) => $"{context.Request.Scheme}://{context.Request.Host}";

    static Subscriber Current(HttpContext context) => (Subscriber)context.Items["subscriber"];

    static async Task<IFormCollection> FormAsync(HttpRequest request) => request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;

    /// <summary>
    /// Answers with an ETag of the body, or 304 when the client already holds that body.
    /// </summary>
    static IResult Tagged(HttpContext context, JsonNode body)
    {
        var json = body.ToJsonString(Readable);
        var tag = "\"" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(json)))[..16] + "\"";
        context.Response.Headers.ETag = tag;
        return context.Request.Headers.IfNoneMatch == tag ? Results.StatusCode(304) : Results.Text(json, "application/json");
    }

    static JsonObject List(IEnumerable<JsonNode> items) { var list = items.ToList(); return Store.List(list, 1, list.Count); }

    #endregion

    #region Identity server

    static void MapIdentity(WebApplication app, Store store)
    {
        app.MapPost("/connect/token", async (HttpRequest request) =>
        {
            var form = await FormAsync(request);
            if (form["client_id"] != Store.ClientId)
            {
                return OAuthError("invalid_client", "Неизвестное приложение");
            }
            Subscriber subscriber;
            switch ((string)form["grant_type"])
            {
                case "password":
                    subscriber = store.Find(form["username"]);
                    if (subscriber == null || subscriber.Password != form["password"])
                    {
                        return OAuthError("invalid_grant", "Неверный номер телефона или пароль");
                    }
                    break;
                case "refresh_token":
                    subscriber = store.SpendRefreshToken(form["username"], form["refresh_token"]);
                    if (subscriber == null)
                    {
                        return OAuthError("invalid_grant", "Сеанс завершён, войдите снова");
                    }
                    break;
                default:
                    return OAuthError("unsupported_grant_type", "Неподдерживаемый способ входа");
            }
            return Results.Json(store.IssueTokens(subscriber));
        });

        app.MapPost("/connect/revocation", async (HttpRequest request) =>
        {
            var form = await FormAsync(request);
            if (form["client_id"] != Store.ClientId)
            {
                return OAuthError("invalid_client", "Неизвестное приложение");
            }
            store.Revoke(form["token"]);
            return Results.Ok();
        });

        // The app allows one request a minute; the server holds the same rule.
        app.MapGet("/external/sendnewpassword", (string login) =>
        {
            var subscriber = store.Find(login);
            if (subscriber == null)
            {
                return Reason("Этот номер не обслуживается в нашей сети");
            }
            if (DateTime.UtcNow - subscriber.PasswordSentAt < TimeSpan.FromMinutes(1))
            {
                return Reason("Пароль уже отправлен, новый можно запросить через минуту");
            }
            subscriber.Password = Random.Shared.Next(100000, 1000000).ToString();
            subscriber.PasswordSentAt = DateTime.UtcNow;
            Console.WriteLine($"SMS to {subscriber.Number}: Ваш новый пароль {subscriber.Password}");
            return Results.Ok();
        });

        app.MapPost("/external/updatepassword", (PasswordChange body) =>
        {
            var subscriber = store.Find(body.Login);
            if (subscriber == null || subscriber.Password != body.CurrentPassword)
            {
                return OAuthError("invalid_grant", "Неверный текущий пароль");
            }
            if (string.IsNullOrWhiteSpace(body.NewPassword))
            {
                return OAuthError("invalid_request", "Новый пароль не задан");
            }
            subscriber.Password = body.NewPassword;
            return Results.Ok();
        });

        var bundle = app.MapGroup("/api/v1.0/bundle").AddEndpointFilter(async (context, next) =>
        {
            var owner = store.Owner(context.HttpContext.Request.Headers.Authorization);
            if (owner == null)
            {
                return Results.Unauthorized();
            }
            context.HttpContext.Items["subscriber"] = store.Find(owner);
            return await next(context);
        });

        bundle.MapGet("/get-list-bundle/{u}", (string u, HttpContext context) =>
        {
            var main = Current(context);
            if (u != main.Number)
            {
                return Failed("Список доступен только владельцу основного номера", 403);
            }
            return Results.Json(new
            {
                phoneNumber = main.Number,
                accountName = main.AccountName,
                accounts = main.Linked.Select(x => new { accountId = store.Find(x.Number).AccountId, phoneAdditional = x.Number, nameAccountAdditional = x.Name })
            });
        });

        bundle.MapPost("/set-bundle-account", (BundleRequest body, HttpContext context) =>
        {
            var main = Current(context);
            var added = store.Find(body.MsisdnAdditional);
            if (body.MsisdnMain != main.Number)
            {
                return Failed("Номер можно добавить только к своему аккаунту", 403);
            }
            if (added == null || added.Password != body.PassAdditional)
            {
                return Failed("Неверный номер телефона или пароль");
            }
            if (added == main || main.Linked.Any(x => x.Number == added.Number))
            {
                return Failed("Этот номер уже есть в списке");
            }
            main.Linked.Add(new LinkedNumber { Number = added.Number, Name = added.AccountName });
            return Results.Json(new { header = (string)null, message = "Номер добавлен" });
        });

        bundle.MapPost("/update-name-account", (BundleRequest body, HttpContext context) =>
        {
            var main = Current(context);
            if (body.MsisdnMain != main.Number)
            {
                return Failed("Переименовать можно только номера своего аккаунта", 403);
            }
            if (body.MsisdnAdditional == main.Number)
            {
                main.AccountName = body.NameAccountAdditional;
            }
            else if (main.Linked.FirstOrDefault(x => x.Number == body.MsisdnAdditional) is LinkedNumber linked)
            {
                linked.Name = body.NameAccountAdditional;
            }
            else
            {
                return Failed("Номер не найден в списке");
            }
            return Results.Json(new { header = (string)null, message = "Имя сохранено" });
        });

        bundle.MapPost("/delete-bundle-account", (BundleRequest body, HttpContext context) =>
        {
            var main = Current(context);
            if (body.MsisdnMain != main.Number)
            {
                return Failed("Удалить можно только номера своего аккаунта", 403);
            }
            if (main.Linked.RemoveAll(x => x.Number == body.MsisdnAdditional) == 0)
            {
                return Failed("Номер не найден в списке");
            }
            return Results.Json(new { header = (string)null, message = "Номер удалён" });
        });
    }

    #endregion

    #region Middle API: content and feedback

    static void MapContent(WebApplication app, Store store)
    {
        IResult NotFound() => Reason("Не найдено", 404);

        app.MapGet("/content/{route}", (string route, HttpContext context) =>
        {
            if (!store.Content.TryGetValue(route, out var items))
            {
                return NotFound();
            }
            var (page, number, total) = Store.Query(items, context.Request.Query);
            return Tagged(context, Store.List(page.Select(x => Store.Shape(x, context.Request.Query, Origin(context), true)), number, total));
        });

        app.MapGet("/content/{route}/single", (string route, HttpContext context) =>
            store.Content.TryGetValue(route, out var items) && items.Count > 0 ? Tagged(context, Store.Shape(items[0], context.Request.Query, Origin(context), false)) : NotFound());

        app.MapGet("/content/{route}/{id:long}", (string route, long id, HttpContext context) =>
            store.Content.GetValueOrDefault(route)?.FirstOrDefault(x => (long)x["id"] == id) is JsonNode item ? Tagged(context, Store.Shape(item, context.Request.Query, Origin(context), false)) : NotFound());

        app.MapGet("/content/{route}/external/{externalId:long}", (string route, long externalId, HttpContext context) =>
            store.Content.GetValueOrDefault(route)?.FirstOrDefault(x => (long?)x["externalId"] == externalId) is JsonNode item ? Tagged(context, Store.Shape(item, context.Request.Query, Origin(context), false)) : NotFound());

        app.MapPost("/feedback", (FeedbackRequest body) =>
        {
            if (string.IsNullOrWhiteSpace(body.Message))
            {
                return Results.Json(new { success = false, message = "Напишите сообщение" }, statusCode: 400);
            }
            store.Feedback.Add(body);
            return Results.Json(new { success = true, message = $"Обращение №{store.Feedback.Count} принято" });
        });
    }

    #endregion

    #region Middle API: subscriber's account

    static void MapAccount(WebApplication app, Store store)
    {
        // Bearer token required (401); the number must be the owner's or one it has linked (403).
        var account = app.MapGroup("/account/{u}").AddEndpointFilter(async (context, next) =>
        {
            var owner = store.Owner(context.HttpContext.Request.Headers.Authorization);
            if (owner == null)
            {
                return Results.Unauthorized();
            }
            var number = (string)context.HttpContext.Request.RouteValues["u"];
            if (!store.MayUse(owner, number) || store.Find(number) is not Subscriber subscriber)
            {
                return Reason("Номер не привязан к вашему аккаунту", 403);
            }
            context.HttpContext.Items["subscriber"] = subscriber;
            return await next(context);
        });

        // The sections named in infoContent decide which parts of the profile are sent.
        JsonObject Info(Subscriber subscriber, string infoContent)
        {
            var sections = (infoContent ?? "subscriber,discounts,conversions").Split(',');
            var info = new JsonObject();
            if (sections.Contains("subscriber"))
            {
                info["telephoneNumber"] = subscriber.Number;
                info["personalName"] = subscriber.Name;
                info["tariff"] = (string)store.Plan(subscriber.Tariff)?["title"] ?? "Тариф " + subscriber.Tariff;
                info["balance"] = Math.Round(subscriber.Balance, 2);
            }
            if (sections.Contains("discounts"))
            {
                info["prepaidPackages"] = subscriber.PrepaidPackages.DeepClone();
                info["resourceBalances"] = subscriber.ResourceBalances.DeepClone();
            }
            if (sections.Contains("conversions"))
            {
                info["resourceBalancesConversions"] = store.ConversionsFor(subscriber);
            }
            return info;
        }

        account.MapGet("/profile", (HttpContext context) =>
        {
            var subscriber = Current(context);
            var content = new JsonObject { ["id"] = subscriber.AccountId, ["externalId"] = subscriber.AccountId, ["title"] = subscriber.Name };
            if (Store.Flag(context.Request.Query, "includeMetadata", true))
            {
                content["metadata"] = new JsonObject { ["subscriberInfo"] = Info(subscriber, context.Request.Query["infoContent"]) };
            }
            return Json(content);
        });

        account.MapGet("/profiles", (HttpContext context) =>
        {
            var subscriber = Current(context);
            var numbers = new[] { subscriber.Number }.Concat(subscriber.Linked.Select(x => x.Number));
            return Json(new JsonObject { ["profiles"] = new JsonArray(numbers.Select(x => (JsonNode)Info(store.Find(x), context.Request.Query["infoContent"])).ToArray()) });
        });

        // A button is offered while its plan is not the subscriber's, or its service is not on and can be.
        account.MapGet("/promote-buttons", (HttpContext context) =>
        {
            var subscriber = Current(context);
            var query = new QueryCollection();
            var buttons = store.PromoteButtons
                .Where(x => x["tariff"] != null ? (long)x["tariff"] != subscriber.Tariff
                    : !subscriber.Services.Contains((long)x["service"]) && store.ServiceAvailable(subscriber, store.Service((long)x["service"])))
                .Select((x, i) => (JsonNode)new JsonObject
                {
                    ["id"] = i + 1,
                    ["title"] = (string)x["label"],
                    ["metadata"] = new JsonObject
                    {
                        ["label"] = (string)x["label"],
                        ["promote"] = new JsonObject
                        {
                            ["tariff"] = x["tariff"] != null ? Store.Shape(store.Plan((long)x["tariff"]), query, Origin(context), false) : null,
                            ["service"] = x["service"] != null ? store.UserService(subscriber, store.Service((long)x["service"]), query, Origin(context), false) : null
                        }
                    }
                });
            return Json(List(buttons));
        });

        account.MapPost("/conversions/minutes", (ValueRequest body, HttpContext context) =>
            store.Convert(Current(context), 1, body.Value) is string reason ? Reason(reason) : Results.Ok());

        account.MapPost("/conversions/traffic", (ValueRequest body, HttpContext context) =>
            store.Convert(Current(context), 2, body.Value) is string reason ? Reason(reason) : Results.Ok());

        account.MapGet("/plan", (HttpContext context) => Json(store.UserPlan(Current(context), context.Request.Query, Origin(context))));

        account.MapGet("/plans", (HttpContext context) =>
        {
            var subscriber = Current(context);
            return Json(List(store.Content["tariffs"]
                .Where(x => (bool?)Store.Field(x, "active") != false && (long)x["externalId"] != subscriber.Tariff)
                .Select(x => Store.Shape(x, context.Request.Query, Origin(context), true))));
        });

        // One plan as the account sees it: with its status (3 the subscriber's, 0 open to switch
        // to, 1 archived), as the app's ActivationStatus counts them.
        JsonObject WithStatus(JsonObject plan, int status)
        {
            if (plan["metadata"] is JsonObject metadata)
            {
                metadata["activationStatus"] = status;
            }
            return plan;
        }

        account.MapGet("/plans/{id:long}", (long id, HttpContext context) =>
        {
            var subscriber = Current(context);
            var userPlan = store.UserPlan(subscriber, context.Request.Query, Origin(context));
            if (id == 0 || id == (long)userPlan["id"])
            {
                return Json(WithStatus(userPlan, 3));
            }
            return store.Content["tariffs"].FirstOrDefault(x => (long)x["id"] == id) is JsonNode plan
                ? Json(WithStatus(Store.Shape(plan, context.Request.Query, Origin(context), false), (bool?)Store.Field(plan, "active") == false ? 1 : 0))
                : Reason("Тариф не найден", 404);
        });

        // Changing the plan costs its activation price, resets the criteria and switches off the
        // services the new plan does not allow.
        account.MapPost("/plan", (PlanRequest body, HttpContext context) =>
        {
            var subscriber = Current(context);
            var plan = store.Plan(body.ExternalPlanId);
            if (body.ExternalPlanId == subscriber.Tariff)
            {
                return Reason("Этот тариф уже подключён");
            }
            if (plan == null || (bool?)Store.Field(plan, "active") == false)
            {
                return Reason("Переход на этот тариф недоступен");
            }
            if (subscriber.Balance < Store.Price(plan))
            {
                return Reason($"Недостаточно средств: переход стоит {Store.Price(plan)} ₽");
            }
            subscriber.Balance -= Store.Price(plan);
            subscriber.Tariff = body.ExternalPlanId;
            subscriber.Criteria.Clear();
            subscriber.Services.RemoveAll(x => !store.ServiceAvailable(subscriber, store.Service(x)));
            return Results.Ok();
        });

        // Body: criterion id → value id; one result per criterion, 0 when it was applied.
        account.MapPost("/plan/criteria", (Dictionary<int, int> body, HttpContext context) =>
        {
            var subscriber = Current(context);
            var values = Store.Field(store.Plan(subscriber.Tariff), "tariffCriteriaValues") as JsonArray;
            var results = new JsonArray();
            foreach (var (criterion, value) in body)
            {
                var match = values?.FirstOrDefault(x => (int)x["tariffCriterionId"] == criterion && (int)x["tariffCriterionValueId"] == value);
                if (match != null)
                {
                    subscriber.Criteria[criterion] = value;
                }
                results.Add(new JsonObject
                {
                    ["resultCode"] = match != null ? 0 : 1,
                    ["resultMessage"] = match != null ? $"{match["tariffCriterionName"]}: изменено" : "Это значение недоступно на вашем тарифе"
                });
            }
            return Json(results);
        });

        account.MapGet("/services/active", (HttpContext context) =>
        {
            var subscriber = Current(context);
            return Json(List(subscriber.Services.Select(store.Service).Where(x => x != null)
                .Select(x => store.UserService(subscriber, x, context.Request.Query, Origin(context), true))));
        });

        account.MapGet("/services/available", (HttpContext context) =>
        {
            var subscriber = Current(context);
            return Json(List(store.Content["services"].Select(x => store.UserService(subscriber, x, context.Request.Query, Origin(context), true))));
        });

        account.MapGet("/services/{id:long}", (long id, HttpContext context) =>
            store.Content["services"].FirstOrDefault(x => (long)x["id"] == id) is JsonNode service
                ? Json(store.UserService(Current(context), service, context.Request.Query, Origin(context), false)) : Reason("Услуга не найдена", 404));

        account.MapGet("/services/external/{externalId:long}", (long externalId, HttpContext context) =>
            store.Service(externalId) is JsonNode service
                ? Json(store.UserService(Current(context), service, context.Request.Query, Origin(context), false)) : Reason("Услуга не найдена", 404));

        account.MapPost("/services/{externalId:long}/toggle", (long externalId, ToggleRequest body, HttpContext context) =>
        {
            var subscriber = Current(context);
            var service = store.Service(externalId);
            if (service == null)
            {
                return Reason("Услуга не найдена", 404);
            }
            if ((bool?)Store.Field(service, "isActivatable") != true)
            {
                return Reason("Эту услугу нельзя подключить или отключить самостоятельно");
            }
            if (!body.State)
            {
                return subscriber.Services.Remove(externalId) ? Results.Ok() : Reason("Услуга не подключена");
            }
            if (subscriber.Services.Contains(externalId))
            {
                return Reason("Услуга уже подключена");
            }
            if (!store.ServiceAvailable(subscriber, service))
            {
                return Reason("Услуга недоступна на вашем тарифе");
            }
            if (subscriber.Balance < Store.Price(service))
            {
                return Reason($"Недостаточно средств: подключение стоит {Store.Price(service)} ₽");
            }
            subscriber.Balance -= Store.Price(service);
            subscriber.Services.Add(externalId);
            return Results.Ok();
        });

        account.MapPost("/status", (StatusRequest body, HttpContext context) =>
        {
            Current(context).Status = body.Status;
            return Results.Ok();
        });

        account.MapPost("/billing", (BillingRequest body, HttpContext context) =>
        {
            if (body.Email?.Contains('@') != true)
            {
                return Reason("Укажите адрес электронной почты");
            }
            if (!Store.TryDate(body.Start, out var start) || !Store.TryDate(body.End, out var end) || start > end)
            {
                return Reason("Неверный период");
            }
            store.BillingRequests.Add(new JsonObject { ["number"] = Current(context).Number, ["email"] = body.Email, ["start"] = start, ["end"] = end });
            Console.WriteLine($"Billing report for {Current(context).Number} {start:d}–{end:d} sent to {body.Email}");
            return Results.Ok();
        });

        account.MapGet("/bill", (string date, HttpContext context) =>
            Store.TryDate(date, out var day) ? Json(store.Bill(Current(context), day)) : Reason("Неверная дата"));
    }

    #endregion
}
