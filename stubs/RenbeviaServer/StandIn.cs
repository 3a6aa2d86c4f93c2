// Stand-in for the Renbevia server (see README, "Stand-ins"): builds the web application and the
// helpers its routes share.
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenbeviaServer;

public static class StandIn
{
    /// <summary>
    /// Builds the stand-in; settings come from renbeviaserver.json beside the program, then the
    /// usual command line (--urls).
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Configuration.AddJsonFile(Path.Combine(AppContext.BaseDirectory, "renbeviaserver.json"));
        builder.Configuration.AddCommandLine(args);
        builder.Services.AddSingleton(builder.Configuration.GetSection("StandIn").Get<StandInSettings>() ?? new StandInSettings());
        builder.Services.AddSingleton<Accounts>();
        builder.Services.AddSingleton<DataStore>();
        builder.Services.AddSingleton<GatewayStore>();
        builder.Services.AddSignalR();

        var app = builder.Build();
        app.MapAuthRoutes();
        app.MapDataRoutes();
        app.MapEmailRoutes();
        app.MapGatewayRoutes();
        return app;
    }

    public static async Task<JToken> ReadJson(this HttpRequest request)
    {
        using var reader = new StreamReader(request.Body, Encoding.UTF8);
        return JToken.Parse(await reader.ReadToEndAsync());
    }

    public static IResult Error(int statusCode, string message) => Results.Text(message, statusCode: statusCode);

    public static IResult Json(object value, int statusCode = 200) =>
        Results.Content(JsonConvert.SerializeObject(value), "application/json", Encoding.UTF8, statusCode);
}

public class StandInSettings
{
    public Dictionary<string, string> ApiKeys { get; set; } = new();
    public List<StandInUser> Users { get; set; } = new();
    public Dictionary<string, string> Templates { get; set; } = new();
}

public class StandInUser
{
    public string Id { get; set; } = "";
    public string Email { get; set; } = "";
    public string Password { get; set; } = "";
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public int ApplicationId { get; set; }
    public int ApplicationRoleId { get; set; }
    public string Role { get; set; } = "";
    public string PrimaryLocale { get; set; } = "";
    public string Status { get; set; } = "";
    public Dictionary<string, Dictionary<string, string>> Profiles { get; set; } = new();
}
