using Akka.Actor;
using Akka.DependencyInjection;
using Serilog;
using System.Net.WebSockets;
using Akka.Configuration;
using Microsoft.Extensions.FileProviders;
using TalneRia.Client.CommandActors.Htmx.ActorMessages.DriverMessages;
using TalneRia.Client.CommandActors.Htmx.Driver;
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
    /// <summary>
    /// Registers the mailbox type under MailboxName, which WithMailbox uses below. With $$, only
    /// double braces interpolate.
    /// </summary>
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
        // -e and -p are taken out of args, so only the remaining arguments reach WebApplication.
        string? environment = null, project = null;
        var rest = new List<string>();
        for (var i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                // ++i consumes the value. A flag given last without a value fails the guard and
                // passes through unchanged, e.g. "x -e" keeps both.
                case "-e" or "--environment" when i + 1 < args.Length: environment = args[++i]; break;
                case "-p" or "--project" when i + 1 < args.Length: project = args[++i]; break;
                default: rest.Add(args[i]); break;
            }
        }

        // The content root is the binary's folder, so appsettings.json is found whatever the
        // working directory is.
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = rest.ToArray(), ContentRootPath = AppContext.BaseDirectory });
        var options = builder.Configuration.GetSection(GatewayClientOptions.SectionName);
        var settings = options.Get<GatewayClientOptions>() ?? new GatewayClientOptions();
        // When Resolve gives null, the appsettings ServerUrl and ApiKey are used.
        var target = GatewayTargets.Resolve(gatewayTargets ?? GatewayTargets.LoadFromUserSecrets(), environment, project)
                     ?? new GatewayTarget("", "", settings.ServerUrl, settings.ApiKey);

        builder.Services.AddSerilog(config => config.ReadFrom.Configuration(builder.Configuration).WriteTo.Console());
        builder.Services.Configure<GatewayClientOptions>(options);
        builder.Services.AddHttpClient();
        builder.Services.AddFileTransferHttpClient();
        builder.Services.AddSingleton<ICommandActorCreator, CommandActorCreator>();
        builder.Services.AddSingleton(new Templates(Path.Combine(AppContext.BaseDirectory, settings.DisplaysFile)));
        builder.Services.AddSingleton<GetDisplayHandler>().AddSingleton<PostToMessageHandler>();
        // The container is passed to the actor system so DependencyResolver can build actors with
        // their services.
        builder.Services.AddSingleton(services => ActorSystem.Create("talneria-client",
            BootstrapSetup.Create().WithConfig(ActorConfig).And(DependencyResolverSetup.Create(services))));

        var app = builder.Build();
        var system = app.Services.GetRequiredService<ActorSystem>();
        // The supervisor is created first because the SignalR actor needs its reference.
        var supervisor = system.ActorOf(DependencyResolver.For(system).Props<CommandSupervisor>(), "commandSupervisor");
        system.ActorOf(Props.Create(() => new SignalRActor(target, supervisor)), "signalR");
        // The WinWeigh driver uses the mailbox configured in ActorConfig. InitializeDriverMessage
        // starts its first connection attempt.
        system.ActorOf(DependencyResolver.For(system).Props<WinWeighDriver>().WithMailbox(WinWeighDriver.MailboxName), "winWeighDriver")
            .Tell(new InitializeDriverMessage());
        var htmxDriver = system.ActorOf(DependencyResolver.For(system).Props<Driver>(), "htmxDriver");
        // Blocks shutdown until all actors have stopped, before the host disposes the services
        // they use.
        app.Lifetime.ApplicationStopping.Register(() => system.Terminate().Wait());

        // PhysicalFileProvider throws for a missing folder, so the folder is created, even when
        // empty.
        var scripts = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "htmx")).FullName;
        app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(scripts), RequestPath = "/htmx" });
        app.UseWebSockets();
        app.MapGet("/display/{name}", (HttpContext context, string name, GetDisplayHandler handler) =>
        {
            context.Response.ContentType = "text/html; charset=utf-8";
            return handler.HandleRequestAsync(context, name);
        });
        // Map accepts any method, which covers the GET of an HTTP/1.1 upgrade and the CONNECT of
        // HTTP/2.
        app.Map("/display/{name}/ws", async (HttpContext context, string name) =>
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }

            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            // Tells apart several browsers that show the same display.
            var connectionId = Guid.NewGuid().ToString("N");
            htmxDriver.Tell(new RegisterWebSocketMessage(name, connectionId, socket));
            try
            {
                // Browsers send nothing the client reads; this holds the connection until it closes.
                var buffer = new byte[1024];
                // Received data is discarded; the loop ends on a close frame.
                while ((await socket.ReceiveAsync(buffer, context.RequestAborted)).MessageType != WebSocketMessageType.Close) { }
            }
            catch (Exception e) when (e is WebSocketException or OperationCanceledException)
            {
            }
            // Runs after a close, an abort or a WebSocket error.
            htmxDriver.Tell(new DeregisterWebSocketMessage(name, connectionId));
        });
        app.MapPost("/message/{id}", (HttpContext context, PostToMessageHandler handler) => handler.HandleRequestAsync(context));
        return app;
    }
}
