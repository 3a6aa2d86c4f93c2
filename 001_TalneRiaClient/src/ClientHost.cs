using Akka.Actor;
using Akka.DependencyInjection;
using Serilog;
using Akka.Configuration;
using TalneRia.Client.Actors;
using TalneRia.Client.CommandActors.WinWeigh.ActorMessages.CommandMessages;
using TalneRia.Client.CommandActors.WinWeigh.Driver;
using TalneRia.Client.Http;

namespace TalneRia.Client;

/// <summary>
/// Builds the client: its options, services, actor system and the actors that run the commands.
/// </summary>
public static class ClientHost
{
    public static readonly Config ActorConfig = ConfigurationFactory.ParseString($$"""
        {{WinWeighDriver.MailboxName}}.mailbox-type = "{{typeof(WinWeighDriverMailbox).AssemblyQualifiedName}}"
        """);

    /// <summary>
    /// Takes -e/--environment and -p/--project (a GatewayTargets entry from user secrets); without
    /// them the GatewayClient ServerUrl and ApiKey of appsettings.json are used. Throws
    /// GatewayTargetException when the options do not resolve to one complete target.
    /// </summary>
    public static WebApplication Create(string[] args, IConfiguration? gatewayTargets = null)
    {
        string? environment = null, project = null;
        var rest = new List<string>();
        for (var i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "-e" or "--environment" when i + 1 < args.Length: environment = args[++i]; break;
                case "-p" or "--project" when i + 1 < args.Length: project = args[++i]; break;
                default: rest.Add(args[i]); break;
            }
        }

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = rest.ToArray(), ContentRootPath = AppContext.BaseDirectory });
        var options = builder.Configuration.GetSection(GatewayClientOptions.SectionName);
        var target = GatewayTargets.Resolve(gatewayTargets ?? GatewayTargets.LoadFromUserSecrets(), environment, project)
                     ?? new GatewayTarget("", "", options["ServerUrl"] ?? "", options["ApiKey"] ?? "");

        builder.Services.AddSerilog(config => config.ReadFrom.Configuration(builder.Configuration).WriteTo.Console());
        builder.Services.Configure<GatewayClientOptions>(options);
        builder.Services.AddHttpClient();
        builder.Services.AddFileTransferHttpClient();
        builder.Services.AddSingleton<ICommandActorCreator, CommandActorCreator>();
        builder.Services.AddSingleton(services => ActorSystem.Create("talneria-client",
            BootstrapSetup.Create().WithConfig(ActorConfig).And(DependencyResolverSetup.Create(services))));

        var app = builder.Build();
        var system = app.Services.GetRequiredService<ActorSystem>();
        var supervisor = system.ActorOf(DependencyResolver.For(system).Props<CommandSupervisor>(), "commandSupervisor");
        system.ActorOf(Props.Create(() => new SignalRActor(target, supervisor)), "signalR");
        system.ActorOf(DependencyResolver.For(system).Props<WinWeighDriver>().WithMailbox(WinWeighDriver.MailboxName), "winWeighDriver")
            .Tell(new InitializeDriverMessage());
        app.Lifetime.ApplicationStopping.Register(() => system.Terminate().Wait());
        return app;
    }
}
