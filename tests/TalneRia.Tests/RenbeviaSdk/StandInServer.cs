using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Renbevia.Sdk;
using Renbevia.Sdk.Auth;
using Renbevia.Sdk.Data;
using Renbevia.Sdk.Emails;
using Renbevia.Sdk.Gateway;
using Renbevia.Sdk.Sync;
using Renbevia.Sdk.UserManagement;

namespace TalneRia.Tests.RenbeviaSdk;

/// <summary>
/// The Renbevia server stand-in, started in process on a loopback port, and the SDK pointed at it
/// through its settings.
/// </summary>
public sealed class StandInServer : IAsyncLifetime
{
    public WebApplication App { get; private set; } = null!;
    public string Url { get; private set; } = null!;
    public ServiceProvider Services { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        // Port 0 lets the OS pick a free port. The actual URL is only known after StartAsync.
        App = RenbeviaServer.StandIn.Create(["--urls", "http://127.0.0.1:0"]);
        await App.StartAsync();
        Url = App.Urls.First();

        var settings = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Sdk:ApiDomain"] = Url, ["Sdk:ClientDomain"] = "https://client.example", ["Urls:RenbeviaIntegrateBaseUrl"] = Url,
        }).Build();
        // AddHttpClient supplies the IHttpClientFactory the SDK classes take. Each Get returns a
        // new transient instance.
        Services = new ServiceCollection()
            .AddHttpClient()
            .AddRenbeviaSdk(settings.GetSection("Sdk"))
            .Configure<RenbeviaUrlOptions>(settings.GetSection("Urls"))
            .AddTransient<RenbeviaLoginService>().AddTransient<RenbeviaDataInterface>().AddTransient<RenbeviaEmailInterface>()
            .AddTransient<TalneRiaInterface>().AddTransient<RenbeviaQueueSyncInterface>()
            .AddTransient<RenbeviaUserManagementInterface>().AddTransient<RenbeviaWebUrlGenerator>()
            .BuildServiceProvider();
    }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public static readonly RenbeviaLoginMethod ApiKey = new RenbeviaLoginMethod.ApiKey("demo-api-key");

    public async Task DisposeAsync()
    {
        // The SDK services are disposed first, then the server they call is stopped.
        await Services.DisposeAsync();
        await App.DisposeAsync();
    }
}

/// <summary>
/// xUnit creates one StandInServer for every test class in this collection and runs those classes
/// one after another.
/// </summary>
[CollectionDefinition(nameof(StandInServer))]
public class StandInServerCollection : ICollectionFixture<StandInServer>;
