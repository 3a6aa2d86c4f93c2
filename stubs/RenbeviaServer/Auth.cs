// Stand-in for the Renbevia server's sign-in (see README, "Stand-ins"): no real identity. API keys
// and users come from renbeviaserver.json; tokens are random and kept in memory.
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;

namespace RenbeviaServer;

public class Accounts(StandInSettings settings)
{
    private readonly ConcurrentDictionary<string, StandInUser> _tokens = new();

    public StandInUser? ByApiKey(string? key) =>
        key is not null && settings.ApiKeys.TryGetValue(key, out var userId) ? ById(userId) : null;

    public StandInUser? ById(string? userId) => settings.Users.FirstOrDefault(u => u.Id == userId);

    public StandInUser? ByToken(string? token) => token is not null && _tokens.TryGetValue(token, out var user) ? user : null;

    public string IssueToken(StandInUser user)
    {
        var token = Guid.NewGuid().ToString("N");
        _tokens[token] = user;
        return token;
    }

    /// <summary>
    /// The user behind an Authorization header as RenbeviaLoginMethod writes it: ApiKey, Bearer
    /// or Basic; null for anything unknown.
    /// </summary>
    public StandInUser? Authenticate(HttpRequest request)
    {
        if (!AuthenticationHeaderValue.TryParse(request.Headers.Authorization, out var header))
        {
            return null;
        }

        switch (header.Scheme)
        {
            case "ApiKey":
                return ByApiKey(header.Parameter);
            case "Bearer":
                return ByToken(header.Parameter);
            case "Basic":
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Parameter ?? "")).Split(':', 2);
                return settings.Users.FirstOrDefault(u => pair.Length == 2 && u.Email == pair[0] && u.Password == pair[1]);
            default:
                return null;
        }
    }

    public object AuthenticateResult(StandInUser user, string token) => new
    {
        userId = user.Id, applicationId = user.ApplicationId, applicationRoleId = user.ApplicationRoleId, role = user.Role,
        displayName = user.DisplayName, primaryLocale = user.PrimaryLocale, success = true, token
    };
}

public static class AuthRoutes
{
    /// <summary>
    /// Answers 401 to a request whose Authorization header names no known user.
    /// </summary>
    public static RouteGroupBuilder RequireStandInUser(this RouteGroupBuilder group)
    {
        group.AddEndpointFilter(async (context, next) =>
            context.HttpContext.RequestServices.GetRequiredService<Accounts>().Authenticate(context.HttpContext.Request) is null
                ? Results.Unauthorized()
                : await next(context));
        return group;
    }

    private static IResult Failed(string error) => StandIn.Json(new { success = false, error }, 400);

    public static void MapAuthRoutes(this WebApplication app)
    {
        app.MapPost("/api/user-access/authenticate-key", async (HttpRequest request, Accounts accounts) =>
        {
            var user = accounts.ByApiKey((string?)(await request.ReadJson())["apiKey"]);
            return user is null ? Failed("Invalid API key") : StandIn.Json(accounts.AuthenticateResult(user, accounts.IssueToken(user)));
        });

        app.MapGet("/api/user-access/get-info", (HttpRequest request, Accounts accounts) =>
        {
            var token = AuthenticationHeaderValue.TryParse(request.Headers.Authorization, out var header) && header.Scheme == "Bearer"
                ? header.Parameter : null;
            var user = accounts.ByToken(token);
            return user is null ? Failed("Invalid token") : StandIn.Json(accounts.AuthenticateResult(user, token!));
        });

        app.MapPost("/api/user-access/impersonate", async (HttpRequest request, Accounts accounts) =>
        {
            var body = await request.ReadJson();
            var userId = (string?)body["userId"];
            if (accounts.ByToken((string?)body["token"]) is null)
            {
                return Failed("Invalid token");
            }

            var user = accounts.ById(userId);
            if (user is null || ((int?)body["applicationRoleId"] is { } roleId && roleId != user.ApplicationRoleId))
            {
                return StandIn.Json(new { success = false, userId, error = "Unknown user or role" }, 400);
            }

            return StandIn.Json(new
            {
                applicationId = user.ApplicationId, applicationRoleId = user.ApplicationRoleId, userId = user.Id, email = user.Email,
                role = user.Role, displayName = user.DisplayName, primaryLocale = user.PrimaryLocale, success = true,
                token = accounts.IssueToken(user)
            });
        });

        app.MapGet("/api/user-access/users", (HttpRequest request, Accounts accounts, StandInSettings settings) =>
        {
            if (accounts.Authenticate(request) is null)
            {
                return Results.Unauthorized();
            }

            var users = settings.Users
                .Where(u => u.Role == request.Query["applicationRoleName"])
                .Select(u => JObject.FromObject(new
                {
                    id = u.Id, firstName = u.FirstName, lastName = u.LastName, profiles = u.Profiles, status = u.Status,
                    logins = new[] { new { type = "password", emailAddress = u.Email, loginStatus = u.Status } }
                }));
            var filtered = DataStore.Filter(users, request.Query["filter"]);
            return filtered.Match(matches => StandIn.Json(matches), error => StandIn.Error(400, error));
        });
    }
}
