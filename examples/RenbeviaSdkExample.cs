using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using Renbevia.Sdk;
using Renbevia.Sdk.Auth;
using Renbevia.Sdk.Data;

/// <summary>
/// Renbevia.Sdk: `sdk &lt;server url&gt; &lt;attribute&gt; &lt;value&gt;` signs in with the API key
/// in RENBEVIA_API_KEY (the stand-in's demo-api-key by default), creates two orders and queries
/// them with DataFilter.Equals(attribute, value).
/// </summary>
static class RenbeviaSdkExample
{
    public static async Task<int> Sdk(string[] args)
    {
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: sdk <server url> <attribute> <value>");
            return 2;
        }

        // Both services share the IHttpClientFactory from AddHttpClient. The first argument
        // becomes ApiDomain.
        var services = new ServiceCollection().AddHttpClient()
            .Configure<SdkApiOptions>(options => options.ApiDomain = args[0])
            .BuildServiceProvider();
        var options = services.GetRequiredService<IOptions<SdkApiOptions>>();
        var httpClientFactory = services.GetRequiredService<IHttpClientFactory>();

        var auth = await new RenbeviaLoginService(options, httpClientFactory)
            .ApiKeyLogin(Environment.GetEnvironmentVariable("RENBEVIA_API_KEY") ?? "demo-api-key");
        // The pattern also rejects a null result.
        if (auth is not { Success: true })
        {
            Console.WriteLine($"sign-in failed: {auth}");
            return 1;
        }
        var login = new RenbeviaLoginMethod.BearerToken(auth.Token);

        var data = new RenbeviaDataInterface(options, httpClientFactory);
        // Each run creates two more orders, so repeated runs return more matches.
        foreach (var order in new[] { new { name = "order-a", qty = 3 }, new { name = "order-b", qty = 7 } })
        {
            Console.WriteLine(await data.CreateEntity<object, JObject>(login, "order", order));
        }

        // A numeric value is sent as an int, so "3" matches qty 3 rather than the string "3".
        var filter = DataFilter.Equals(args[1], int.TryParse(args[2], out var number) ? (object)number : args[2]);
        Console.WriteLine($"filter: {filter}");
        var result = await data.GetAllEntities<JObject>(login, "order", filter);
        // Any other result, such as an error, is printed and exits with 1.
        if (result is RenbeviaPageResult<JObject>.SuccessRenbeviaPageResult page)
        {
            page.Entities.ForEach(entity => Console.WriteLine(entity.ToString(Newtonsoft.Json.Formatting.None)));
            return 0;
        }
        Console.WriteLine(result);
        return 1;
    }
}
