using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using Akka.Actor;
using Akka.DependencyInjection;
using Akka.Event;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using TalneRia.Client;
using TalneRia.Client.Actors;
using TalneRia.Client.CommandActors.Htmx.ActorMessages.DisplayMarkupMessages;
using TalneRia.Client.CommandActors.Htmx.ActorMessages.DriverMessages;
using TalneRia.Client.CommandActors.Htmx.ActorMessages.UserInteractionMessages;
using TalneRia.Client.CommandActors.Htmx.CommandActors;
using TalneRia.Client.CommandActors.Htmx.Driver;
using TalneRia.Client.Commands;
using static TalneRia.Client.Actors.ActorMessages.CommandSupervisorMessages;

namespace TalneRia.Tests.Client;

/// <summary>
/// The htmx driver with the shipped example display ("scale", frame "live-weight"), browsers on
/// websockets, DisplayLiveWeightActor, and the display and message routes of the started client.
/// </summary>
public class HtmxTests() : Akka.TestKit.Xunit2.TestKit(ClientActorTests.Setup(services => services
    .AddSingleton<ICommandActorCreator, NoActors>()
    .AddSingleton(new Templates(Path.Combine(AppContext.BaseDirectory, "displays/displays.json")))))
{
    /// <summary>
    /// Finds no actor for a command, so the driver starts no initial actors; a subscription runs in
    /// an actor that does nothing.
    /// </summary>
    public class NoActors : ICommandActorCreator
    {
        /// <summary>
        /// Typed commands get an Idle actor; all others get none.
        /// </summary>
        public Type? FindActorType(CommandBase command, string? deviceDriver = null, Assembly? assembly = null) =>
            command is TypedCommandBase ? typeof(Idle) : null;
    }

    /// <summary>
    /// With no handlers, every message to Idle is published as an UnhandledMessage.
    /// </summary>
    public class Idle : ReceiveActor;

    /// <summary>
    /// A server websocket for the driver and the browser's end of it, over a loopback connection.
    /// </summary>
    private static async Task<(WebSocket Server, WebSocket Browser)> Sockets()
    {
        // Port 0 takes a free port. The listener stops after one accept, since only one connection
        // is needed.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new TcpClient();
        await client.ConnectAsync(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        var server = await listener.AcceptTcpClientAsync();
        listener.Stop();
        // The two ends must differ in IsServer, because WebSocket frames are masked only from
        // client to server.
        return (WebSocket.CreateFromStream(server.GetStream(), new WebSocketCreationOptions { IsServer = true }),
            WebSocket.CreateFromStream(client.GetStream(), new WebSocketCreationOptions()));
    }

    private static async Task<string> Receive(WebSocket browser)
    {
        // One ReceiveAsync returns at most one frame of up to 4096 bytes, so each message is
        // assumed to fit.
        var buffer = new byte[4096];
        // A missing message fails after 5 seconds instead of hanging the test.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        var result = await browser.ReceiveAsync(buffer, timeout.Token);
        return Encoding.UTF8.GetString(buffer, 0, result.Count);
    }

    /// <summary>
    /// Frame actors reach the driver by the path /user/htmxDriver, so the name must stay.
    /// </summary>
    private IActorRef HtmxDriver() => Sys.ActorOf(DependencyResolver.For(Sys).Props<Driver>(), "htmxDriver");

    [Fact]
    public async Task Frames_reach_the_page_and_connected_browsers()
    {
        var supervisor = CreateTestProbe();
        // Stands in for the supervisor so the CancelCommand the driver sends can be checked.
        Sys.ActorOf(Props.Create(() => new ClientActorTests.Forward(supervisor)), "commandSupervisor");
        var driver = HtmxDriver();
        var (server, browser) = await Sockets();
        driver.Tell(new RegisterWebSocketMessage("scale", "c1", server));
        // A new browser is sent the frame's current content at once, empty before any frame actor
        // registers.
        Assert.Equal("<div id=\"frame-live-weight\" hx-swap-oob=\"true\"></div>", await Receive(browser));

        driver.Tell(new RegisterFrameActor(1, "live-weight", "<b>a</b>"));
        Assert.Equal("<div id=\"frame-live-weight\" hx-swap-oob=\"true\"><b>a</b></div>", await Receive(browser));
        // With an out-of-band fragment, only that fragment is pushed, but the frame's content
        // still becomes <b>b</b>.
        driver.Tell(new PatchFrame("live-weight", "<b>b</b>", "<i id=\"x\" hx-swap-oob=\"true\">b</i>"));
        Assert.Equal("<i id=\"x\" hx-swap-oob=\"true\">b</i>", await Receive(browser));
        driver.Tell(new PatchFrame("live-weight", "<b>c</b>", null));
        Assert.Equal("<div id=\"frame-live-weight\" hx-swap-oob=\"true\"><b>c</b></div>", await Receive(browser));
        driver.Tell(new GetMarkupForDisplay("scale"));
        // The page markup carries the frame without hx-swap-oob.
        Assert.Contains("<div id=\"frame-live-weight\"><b>c</b></div>", ExpectMsg<ReplyMarkupForDisplay>().Html);

        var other = CreateTestProbe();
        // This patch comes from an actor that does not own the frame, so nothing is pushed; the
        // next message seen is <b>d</b>.
        driver.Tell(new PatchFrame("live-weight", "<b>not yours</b>", null), other);
        // A second actor taking the frame makes the driver cancel the first owner's command, id 1.
        driver.Tell(new RegisterFrameActor(2, "live-weight", "<b>d</b>"), other);
        Assert.Equal(1, supervisor.ExpectMsg<CancelCommand>().MessageId);
        Assert.Equal("<div id=\"frame-live-weight\" hx-swap-oob=\"true\"><b>d</b></div>", await Receive(browser));
        driver.Tell(new DeregisterFrameActor("live-weight"), other);
        Assert.Equal("<div id=\"frame-live-weight\" hx-swap-oob=\"true\"></div>", await Receive(browser));

        // After deregistering, the socket gets no more pushes.
        driver.Tell(new DeregisterWebSocketMessage("scale", "c1"));
        driver.Tell(new GetMarkupForDisplay("nope"));
        Assert.Contains("No display named 'nope'", ExpectMsg<ReplyMarkupForDisplay>().Html);
    }

    [Fact]
    public void DisplayLiveWeight_waits_then_shows_weights_and_the_error()
    {
        var driver = CreateTestProbe();
        Sys.ActorOf(Props.Create(() => new ClientActorTests.Forward(driver)), "htmxDriver");
        var display = Sys.ActorOf(DependencyResolver.For(Sys).Props<DisplayLiveWeightActor>());
        display.Tell(new DisplayLiveWeightCommand { MessageId = 3, FrameName = "live-weight", SubscribeCommand = new TalneRia.Client.CommandActors.WinWeigh.CommandActors.WinWeighSubscribeCommand() });
        Assert.Equal("<b>Waiting for weight</b>", driver.ExpectMsg<RegisterFrameActor>().InitialHtml);

        display.Tell(new StreamResult(3, new JValue(1234L)));
        // Integers are shown with a thousands separator: 1234 gives "1,234".
        Assert.Equal("<h1>1,234 kg</h1>", driver.ExpectMsg<PatchFrame>().InitialHtml);
        display.Tell(new StreamResult(3, new JValue("a<b")));
        // Text is HTML-escaped before it is shown.
        Assert.Equal("<h1>a&lt;b</h1>", driver.ExpectMsg<PatchFrame>().InitialHtml);
        display.Tell(new CommandFinished(3, new FailedCommandResponse("Could not convert UNKNOWN to Integer")));
        // A failure shows the response serialised to JSON, escaped as well.
        Assert.Equal("<h1>Error: {&quot;Error&quot;:&quot;Could not convert UNKNOWN to Integer&quot;}</h1>", driver.ExpectMsg<PatchFrame>().InitialHtml);
    }

    [Fact]
    public async Task Display_and_message_routes_of_the_client()
    {
        // Port 1 has no listener, so the client starts without reaching a gateway or a terminal.
        await using var client = ClientHost.Create(["--urls", "http://127.0.0.1:0", "--GatewayClient:ServerUrl=http://127.0.0.1:1/", "--GatewayClient:WinWeighAddress=127.0.0.1:1"]);
        await client.StartAsync();
        using var http = new HttpClient { BaseAddress = new Uri(client.Urls.First()) };
        var system = client.Services.GetRequiredService<ActorSystem>();

        Assert.Contains("<div id=\"frame-live-weight\"><b>Waiting for weight</b></div>", await http.GetStringAsync("/display/scale"));
        Assert.Contains("No display named 'other'", await http.GetStringAsync("/display/other"));
        Assert.Contains("htmx", await http.GetStringAsync("/htmx/ws.js"));

        var unhandled = CreateTestProbe();
        // The actor for command 42 does not handle InteractionReceived, so its delivery is visible
        // only as an UnhandledMessage.
        system.EventStream.Subscribe(unhandled, typeof(UnhandledMessage));
        system.ActorSelection("/user/commandSupervisor").Tell(new ExecuteCommand(42, "{\"type\": \"WinWeighSubscribeCommand\"}"));
        // Gives the supervisor time to create command-42 before the POST reaches it.
        await Task.Delay(200);
        Assert.True((await http.PostAsync("/message/42", new StringContent("clicked"))).IsSuccessStatusCode);
        var received = unhandled.FishForMessage<UnhandledMessage>(msg => msg.Message is InteractionReceived, TimeSpan.FromSeconds(5));
        Assert.Equal(("command-42", "clicked"), (received.Recipient.Path.Name, ((InteractionReceived)received.Message).Body));
        // An id that is not a number fails the route with 500.
        Assert.Equal(HttpStatusCode.InternalServerError, (await http.PostAsync("/message/abc", new StringContent(""))).StatusCode);
        await client.StopAsync();
    }
}
