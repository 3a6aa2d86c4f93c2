using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using Akka.Actor;
using Akka.Actor.Setup;
using Akka.DependencyInjection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using TalneRia.Client;
using TalneRia.Client.Actors;
using TalneRia.Client.CommandActors.CommonActors;
using TalneRia.Client.CommandActors.DriverlessActors;
using TalneRia.Client.Commands;
using static TalneRia.Client.Actors.ActorMessages.CommandSupervisorMessages;

namespace TalneRia.Tests.Client;

/// <summary>
/// The command supervisor and the printer commands, on the CUPS printer "PDF" that test.sh sets up.
/// </summary>
public class ClientActorTests : Akka.TestKit.Xunit2.TestKit
{
    /// <summary>
    /// Finds the real actors, except that a PrintCommand runs in a silent actor that never answers.
    /// </summary>
    public class SilentPrinting : ICommandActorCreator
    {
        /// <summary>
        /// Only PrintCommand is redirected, so every other command still runs in its real actor; a
        /// print then stays running until the supervisor gives up on it.
        /// </summary>
        public Type? FindActorType(CommandBase command, string? deviceDriver = null, Assembly? assembly = null) =>
            command is PrintCommand ? typeof(SilentActor) : new CommandActorCreator().FindActorType(command, deviceDriver, assembly);
    }

    public class SilentActor : ReceiveActor, ICommandActor<PrintCommand>
    {
        /// <summary>
        /// The actor takes the PrintCommand and never replies, so the command stays active. Any
        /// cancel sent to it goes unhandled.
        /// </summary>
        public SilentActor() => Receive<PrintCommand>(_ => { });
    }

    /// <summary>
    /// Stands at an actor path (such as /user/winWeighDriver) and forwards everything to a probe.
    /// </summary>
    public class Forward(IActorRef probe) : ReceiveActor
    {
        /// <summary>
        /// With no Receive handlers, every message lands here. Forward keeps the original sender,
        /// so a probe's Reply reaches the actor that sent the message.
        /// </summary>
        protected override void Unhandled(object message) => probe.Forward(message);
    }

    public static ActorSystemSetup Setup(Action<IServiceCollection>? configure = null)
    {
        // With an interval of an hour, no timed health check fires during a test; the tests send
        // HealthCheckRequest themselves.
        var services = new ServiceCollection().AddHttpClient().AddSingleton<ICommandActorCreator, SilentPrinting>()
            .Configure<GatewayClientOptions>(options => options.HealthCheckIntervalSeconds = 3600);
        // This runs after the defaults, so a later registration here (such as NoActors in
        // HtmxTests) is the one a single ICommandActorCreator resolves to.
        configure?.Invoke(services);
        return BootstrapSetup.Create().WithConfig(ClientHost.ActorConfig).And(DependencyResolverSetup.Create(services.BuildServiceProvider()));
    }

    public ClientActorTests() : base(Setup()) { }

    private (IActorRef Supervisor, Akka.TestKit.TestProbe SignalR) StartSupervisor()
    {
        // The name matters because other actors reach the supervisor at /user/commandSupervisor.
        var supervisor = Sys.ActorOf(DependencyResolver.For(Sys).Props<CommandSupervisor>(), "commandSupervisor");
        var signalR = CreateTestProbe();
        // From here on, CommandFinished and HealthCheck messages go to this probe, not to the test
        // actor.
        supervisor.Tell(new RegisterSignalRActor(signalR));
        return (supervisor, signalR);
    }

    [Fact]
    public void ListPrinters_reaches_the_SignalR_actor_with_the_CUPS_printer()
    {
        var (supervisor, signalR) = StartSupervisor();
        supervisor.Tell(new ExecuteCommand(1, "{\"type\": \"ListPrintersCommand\"}"));
        var finished = signalR.ExpectMsg<CommandFinished>(TimeSpan.FromSeconds(10));
        Assert.Equal(1, finished.MessageId);
        // "PDF" is the CUPS printer that test.sh sets up.
        Assert.Contains("PDF", Assert.IsType<ListPrintersResult>(finished.Result).Printers);
    }

    [Theory]
    [InlineData("not json", "Invalid command: ")]
    [InlineData("{\"type\": \"NoSuchCommand\"}", "Invalid command: Unknown command type 'NoSuchCommand'")]
    public void Bad_messages_finish_with_a_failure(string message, string error)
    {
        var (supervisor, signalR) = StartSupervisor();
        supervisor.Tell(new ExecuteCommand(2, message));
        // StartsWith, because for "not json" the parser's own message follows the prefix.
        Assert.StartsWith(error, Assert.IsType<FailedCommandResponse>(signalR.ExpectMsg<CommandFinished>().Result).Error);
    }

    [Fact]
    public void Health_checks_list_running_commands_and_cancel_stops_one_that_ignores_it()
    {
        var (supervisor, signalR) = StartSupervisor();
        // SilentActor gets this, so command 7 is still active when the health check is taken.
        supervisor.Tell(new ExecuteCommand(7, "{\"type\": \"PrintCommand\"}"));
        supervisor.Tell(new HealthCheckRequest());
        Assert.Equal(new[] { 7 }, signalR.ExpectMsg<HealthCheck>().ActiveCommandIds);

        // After this response, command 7 finishes as cancelled even though its actor ignores the
        // cancel.
        supervisor.Tell(new HealthCheckResponse([7]));
        var cancelled = signalR.ExpectMsg<CommandFinished>();
        Assert.Equal((7, "Command was cancelled"), (cancelled.MessageId, ((FailedCommandResponse)cancelled.Result).Error));
        // Dropping the command from the active set may lag behind CommandFinished, so this check
        // is retried until it passes.
        AwaitAssert(() =>
        {
            supervisor.Tell(new HealthCheckRequest());
            Assert.Empty(signalR.ExpectMsg<HealthCheck>().ActiveCommandIds);
        });

        // An id that is not running is still acknowledged to the sender, here the test actor.
        supervisor.Tell(new CancelCommand(99));
        ExpectMsg<CancelFinishedCommand>(msg => msg.MessageId == 99);
    }

    [Fact]
    public async Task Print_fits_a_downloaded_image_on_the_page_of_a_PDF()
    {
        using var image = new Bitmap(300, 100);
        using (var graphics = Graphics.FromImage(image)) graphics.Clear(Color.DarkBlue);
        var png = new MemoryStream();
        image.Save(png, ImageFormat.Png);
        // Port 0 picks a free port; web.Urls gives the real one once the app has started.
        var web = WebApplication.Create(["--urls", "http://127.0.0.1:0"]);
        web.MapGet("/image.png", () => Results.Bytes(png.ToArray(), "image/png"));
        await web.StartAsync();
        var pdfs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
        // Going back one second allows for file timestamps that are coarser than the clock.
        var started = DateTime.UtcNow.AddSeconds(-1);

        var printer = Sys.ActorOf(DependencyResolver.For(Sys).Props<PrintActor>());
        printer.Tell(new PrintCommand { MessageId = 3, ImageUrl = web.Urls.First() + "/image.png", Printer = "PDF" });
        Assert.IsType<EmptyResultCommandResponse>(ExpectMsg<CommandFinished>(TimeSpan.FromSeconds(20)).Result);
        // CUPS writes the PDF on its own after the command finishes, so the test waits for a new
        // file in ~/PDF.
        AwaitCondition(() => Directory.Exists(pdfs) && Directory.GetFiles(pdfs).Any(f => File.GetLastWriteTimeUtc(f) >= started), TimeSpan.FromSeconds(20));

        printer = Sys.ActorOf(DependencyResolver.For(Sys).Props<PrintActor>());
        // The server answers 404 here.
        printer.Tell(new PrintCommand { MessageId = 4, ImageUrl = web.Urls.First() + "/missing.png", Printer = "PDF" });
        Assert.Equal("Could not download image", Assert.IsType<FailedCommandResponse>(ExpectMsg<CommandFinished>().Result).Error);
        printer = Sys.ActorOf(DependencyResolver.For(Sys).Props<PrintActor>());
        // Nothing listens on port 1, so the connection fails, and this gives the same error as a
        // 404.
        printer.Tell(new PrintCommand { MessageId = 5, ImageUrl = "http://127.0.0.1:1/image.png", Printer = "PDF" });
        Assert.Equal("Could not download image", Assert.IsType<FailedCommandResponse>(ExpectMsg<CommandFinished>().Result).Error);
        await web.DisposeAsync();
    }

    [Fact]
    public void CalculateTopLeftPosition_fits_and_centres()
    {
        using var wide = new Bitmap(2000, 1000);
        // 2000x1000 into 800x600: the scale is min(0.4, 0.6) = 0.4, giving 800x400 centred at y =
        // (600-400)/2 = 100.
        Assert.Equal((0f, 100f, 800f, 400f), PrintActor.CalculateTopLeftPosition(wide, new RectangleF(0, 0, 800, 600)));
        using var small = new Bitmap(100, 200);
        // 100x200 is scaled up by min(8, 3) = 3 to 300x600, centred at x = (800-300)/2 = 250.
        Assert.Equal((250f, 0f, 300f, 600f), PrintActor.CalculateTopLeftPosition(small, new RectangleF(0, 0, 800, 600)));
    }
}
