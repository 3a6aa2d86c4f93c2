using Akka.Actor;
using Akka.DependencyInjection;
using Akka.TestKit;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using TalneRia.Client;
using TalneRia.Client.CommandActors.WinWeigh.ActorMessages.CommandHandlingMessages;
using TalneRia.Client.CommandActors.WinWeigh.ActorMessages.CommandMessages;
using TalneRia.Client.CommandActors.WinWeigh.CommandActors;
using TalneRia.Client.CommandActors.WinWeigh.Driver;
using TalneRia.Client.Commands;
using static TalneRia.Client.Actors.ActorMessages.CommandSupervisorMessages;

namespace TalneRia.Tests.Client;

/// <summary>
/// WinWeigh commands through the driver and the terminal stand-in, and the bases' rules with a
/// probe in the driver's place.
/// </summary>
public class WinWeighTests : Akka.TestKit.Xunit2.TestKit
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own terminal and port.
    /// </summary>
    private readonly WinWeigh.Terminal _terminal = WinWeigh.Terminal.Start();

    /// <summary>
    /// Heartbeats arrive at any time, so they are dropped to keep ExpectMsg deterministic.
    /// </summary>
    public WinWeighTests() : base(ClientActorTests.Setup()) => IgnoreMessages<CommandHeartbeat>();

    /// <summary>
    /// The command actors reach the driver at /user/winWeighDriver. The mailbox gives the priority
    /// order tested in Mailbox_puts_setup_first_and_reads_without_expiry_last.
    /// </summary>
    private IActorRef Driver(string address) =>
        Sys.ActorOf(Props.Create(() => new WinWeighDriver(Microsoft.Extensions.Options.Options.Create(new GatewayClientOptions { WinWeighAddress = address })))
            .WithMailbox(WinWeighDriver.MailboxName), "winWeighDriver");

    private IActorRef Start<TActor>(bool disableChars = false) where TActor : ActorBase =>
        Sys.ActorOf(DependencyResolver.For(Sys).Props<TActor>(Microsoft.Extensions.Options.Options.Create(new GatewayClientOptions { DisableCharsOptimization = disableChars })));

    private TestProbe ProbeDriver()
    {
        var probe = CreateTestProbe();
        Sys.ActorOf(Props.Create(() => new ClientActorTests.Forward(probe)), "winWeighDriver");
        return probe;
    }

    private static JObject Get(string item) => new() { ["GET"] = new JArray(item) };

    [Fact]
    public void Each_command_kind_runs_through_the_driver_and_terminal()
    {
        _terminal.Items["SGCT.Value"] = "1200";
        Driver($"127.0.0.1:{_terminal.Port}").Tell(new InitializeDriverMessage());

        // Set before anything reads it, so the first sync read returns "1200".
        Sys.ActorOf(Props.Create<WinWeighSyncActor>()).Tell(new WinWeighSyncCommand { MessageId = 1, Command = Get("SGCT.Value") });
        Assert.Equal(new WinWeighResult("1200"), ExpectMsg<CommandFinished>(TimeSpan.FromSeconds(5)).Result);

        Start<WinWeighAsyncActor>().Tell(new WinWeighAsyncCommand { MessageId = 2, Command = new JObject { ["SET"] = new JArray("DISPLAY", "Hi") } });
        Assert.Equal(new WinWeighResult("OK"), ExpectMsg<CommandFinished>(TimeSpan.FromSeconds(5)).Result);
        Assert.Equal("Hi", _terminal.Items["DISPLAY"]);

        var subscription = Sys.ActorOf(Props.Create<WinWeighSubscribeActor>());
        subscription.Tell(new WinWeighSubscribeCommand { MessageId = 3, DataType = JTokenType.Integer, PollingInterval = 50 });
        // An Integer subscription streams the value as a long.
        Assert.Equal(1200L, ExpectMsg<StreamResult>(TimeSpan.FromSeconds(5)).Result.Value);
        _terminal.Items["SGCT.Value"] = "1500";
        // Fishing, because older 1200 values can still arrive after the change.
        FishForMessage<StreamResult>(msg => msg.Result.Value is 1500L, TimeSpan.FromSeconds(5));
        // A missing item reads as UNKNOWN, which fails conversion and ends the subscription.
        _terminal.Items.TryRemove("SGCT.Value", out _);
        var ended = FishForMessage<CommandFinished>(_ => true, TimeSpan.FromSeconds(5));
        Assert.Equal("Could not convert UNKNOWN to Integer", ((FailedCommandResponse)ended.Result).Error);
    }

    [Fact]
    public void Driver_skips_expired_commands_and_answers_when_not_connected()
    {
        // Only the port is kept, so the driver never connects.
        _terminal.Stop();
        var driver = Driver($"127.0.0.1:{_terminal.Port}");
        driver.Tell(new InitializeDriverMessage());

        // Expiry is checked before the connection, so an expired command is skipped even with
        // throwIfNotConnected.
        driver.Tell(new SyncCommand(Get("x"), DateTime.UtcNow.AddSeconds(-1), throwIfNotConnected: true));
        ExpectMsg<CommandSkipped>(msg => msg.Reason == "Command expired before it was sent");
        driver.Tell(new AsyncCommand(Get("x"), DateTime.UtcNow.AddSeconds(-1), 1));
        ExpectMsg<CommandSkipped>();
        // No deadline plus throwIfNotConnected gives a failure instead of a skip.
        driver.Tell(new SyncCommand(Get("x"), throwIfNotConnected: true));
        ExpectMsg<CommandSubmissionFailed>(msg => msg.Error == "WinWeigh terminal is not connected");
        // A live deadline without throwIfNotConnected gives a skip that names the missing
        // connection.
        driver.Tell(new SyncCommand(Get("x"), DateTime.UtcNow.AddSeconds(10)));
        ExpectMsg<CommandSkipped>(msg => msg.Reason == "WinWeigh terminal is not connected");
        driver.Tell(new AsyncCommand(Get("x"), DateTime.UtcNow.AddSeconds(10), 1));
        ExpectMsg<CommandSubmissionFailed>();
        driver.Tell(new Poll(1, DateTime.UtcNow.AddSeconds(10), 1));
        ExpectMsg<PollFailed>();
    }

    [Fact]
    public void Subscription_started_before_the_terminal_listens_streams_once_it_does()
    {
        // Kept so the terminal can be restarted on the same port the driver retries.
        var port = _terminal.Port;
        _terminal.Stop();
        Driver($"127.0.0.1:{port}").Tell(new InitializeDriverMessage());
        Sys.ActorOf(Props.Create<WinWeighSubscribeActor>())
            .Tell(new WinWeighSubscribeCommand { MessageId = 4, DataType = JTokenType.Integer, PollingInterval = 50 });
        // While the terminal is down, the subscription neither streams nor fails.
        ExpectNoMsg(TimeSpan.FromMilliseconds(500));

        var terminal = WinWeigh.Terminal.Start(port);
        terminal.Items["SGCT.Value"] = "2500";
        // Two reconnect delays leave room for one full retry after the terminal starts.
        Assert.Equal(2500L, ExpectMsg<StreamResult>(WinWeighDriver.ReconnectDelay * 2).Result.Value);
        terminal.Stop();
    }

    [Fact]
    public void Mailbox_puts_setup_first_and_reads_without_expiry_last()
    {
        var (started, gate) = (new ManualResetEventSlim(), new ManualResetEventSlim());
        var order = new List<object>();
        // A Recorder on the driver's mailbox shows the mailbox order without the driver's own
        // handling.
        var actor = Sys.ActorOf(Props.Create(() => new Recorder(started, gate, order)).WithMailbox(WinWeighDriver.MailboxName));
        // Holds the actor on "block" so that all later messages queue up and get sorted.
        actor.Tell("block");
        started.Wait(TimeSpan.FromSeconds(5));
        var read = new SyncCommand(Get("a"), false);
        var sync = new SyncCommand(Get("b"), DateTime.UtcNow.AddMinutes(1));
        var async = new AsyncCommand(Get("c"), DateTime.UtcNow.AddMinutes(1), 1);
        var poll = new Poll(1, DateTime.UtcNow.AddMinutes(1), 1);
        var init = new InitializeDriverMessage();
        foreach (var msg in new object[] { read, poll, "other", sync, async, init }) actor.Tell(msg);
        gate.Set();
        // Seven is "block" plus the six queued messages.
        AwaitCondition(() => { lock (order) return order.Count == 7; });
        // Sent as read, poll, other, sync, async, init. Dequeued as init, then commands with a
        // deadline, then polls, then other messages, then reads without expiry.
        Assert.Equal(new object[] { "block", init, sync, async, poll, "other", read }, order);
    }

    private class Recorder : ReceiveActor
    {
        public Recorder(ManualResetEventSlim started, ManualResetEventSlim gate, List<object> order) => ReceiveAny(msg =>
        {
            if (msg is "block")
            {
                started.Set();
                // Blocks the actor's thread until the test has queued everything.
                gate.Wait();
            }
            // Locked, because the test thread reads the list while the actor writes it.
            lock (order) order.Add(msg);
        });
    }

    [Fact]
    public void Async_polling_ignores_stale_replies_and_repolls_after_the_safety_timeout()
    {
        var driver = ProbeDriver();
        Start<WinWeighAsyncActor>().Tell(new WinWeighAsyncCommand { MessageId = 5, Command = Get("x") });
        driver.ExpectMsg<AsyncCommand>();
        driver.Reply(new CommandSubmitted(9));
        var poll = driver.ExpectMsg<Poll>(msg => msg.EventId == 9);
        // A reply with an older sequence is ignored, so no poll follows it.
        driver.Reply(new PollNoResultYet(poll.Sequence - 1));
        driver.ExpectNoMsg(TimeSpan.FromSeconds(1));
        // With no usable reply, a poll with a new, higher sequence follows within the safety
        // timeout.
        var repoll = driver.ExpectMsg<Poll>(TimeSpan.FromSeconds(12));
        Assert.True(repoll.Sequence > poll.Sequence);
        driver.Reply(new PollNoResultYet(repoll.Sequence));
        // A reply with the current sequence is answered by the next poll at once.
        driver.ExpectMsg<Poll>(TimeSpan.FromSeconds(2));
        driver.Reply(new CommandCompleted("done"));
        Assert.Equal(new WinWeighResult("done"), ExpectMsg<CommandFinished>().Result);
    }

    [Fact]
    public void Cancel_before_the_event_id_acknowledges_after_its_retries_and_after_it_sends_CANCEL()
    {
        var driver = ProbeDriver();
        var early = Start<WinWeighAsyncActor>();
        early.Tell(new WinWeighAsyncCommand { MessageId = 6, Command = Get("x") });
        driver.ExpectMsg<AsyncCommand>();
        // Before an event id exists there is nothing to send CANCEL for. The acknowledgement comes
        // after the two retries, not at once.
        early.Tell(new CancelCommand(6, NrRetries: 2));
        ExpectNoMsg(TimeSpan.FromMilliseconds(300));
        ExpectMsg<CancelFinishedCommand>(msg => msg.MessageId == 6, TimeSpan.FromSeconds(2));
        Assert.Equal("Command was cancelled", ((FailedCommandResponse)ExpectMsg<CommandFinished>().Result).Error);

        var late = Start<WinWeighAsyncActor>();
        late.Tell(new WinWeighAsyncCommand { MessageId = 7, Command = Get("x") });
        driver.ExpectMsg<AsyncCommand>();
        driver.Reply(new CommandSubmitted(11));
        // Once event 11 is known, cancelling sends CANCEL for it through the driver.
        late.Tell(new CancelCommand(7));
        Assert.Equal("{\"CANCEL\":[11]}", driver.ExpectMsg<SyncCommand>().Command.ToString(Newtonsoft.Json.Formatting.None));
        ExpectMsg<CancelFinishedCommand>();
        Assert.Equal("Command was cancelled", ((FailedCommandResponse)ExpectMsg<CommandFinished>().Result).Error);
    }

    [Theory]
    [InlineData(false, "PARAMETER", "SET")]
    [InlineData(true, "SET", null)]
    public void ShowMessage_sets_CHARS_before_the_text_unless_disabled(bool disableChars, string first, string? second)
    {
        var driver = ProbeDriver();
        (disableChars ? Start<WinWeighAsyncActor>(true) : Start<WinWeighAsyncActor>())
            .Tell(new WinWeighAsyncCommand { MessageId = 8, Command = Get("x"), DisplayItem = "DISPLAY", Message = "Weighed 12 kg" });
        driver.ExpectMsg<AsyncCommand>();
        driver.Reply(new CommandSubmitted(1));
        driver.ExpectMsg<Poll>();
        driver.Reply(new CommandCompleted("done"));
        var shown = driver.ExpectMsg<SyncCommand>().Command;
        Assert.Equal(first, shown.Properties().Single().Name);
        if (second is null) driver.ExpectNoMsg(TimeSpan.FromMilliseconds(200));
        else
        {
            // 13 is the length of "Weighed 12 kg"; the samples in
            // ConvertResult_per_data_type_and_CHARS_values keep 12 as 12.
            Assert.Equal("[\"DISPLAY\",\"CHARS\",13]", shown["PARAMETER"]!.ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal("[\"DISPLAY\",\"Weighed 12 kg\"]", driver.ExpectMsg<SyncCommand>().Command[second]!.ToString(Newtonsoft.Json.Formatting.None));
        }
    }

    [Fact]
    public void ConvertResult_per_data_type_and_CHARS_values()
    {
        // Surrounding blanks are trimmed, and integers come back as long.
        Assert.Equal(1234L, ResponseUtil.ConvertResult(JTokenType.Integer, " 1234 ").RightToList().Single().Value);
        Assert.Equal(2.5, ResponseUtil.ConvertResult(JTokenType.Float, "2.5").RightToList().Single().Value);
        // "1" counts as true.
        Assert.Equal(true, ResponseUtil.ConvertResult(JTokenType.Boolean, "1").RightToList().Single().Value);
        Assert.Equal(false, ResponseUtil.ConvertResult(JTokenType.Boolean, "False").RightToList().Single().Value);
        Assert.Equal("abc", ResponseUtil.ConvertResult(JTokenType.String, "abc").RightToList().Single().Value);
        Assert.Equal("Could not convert 12a to Integer", ResponseUtil.ConvertResult(JTokenType.Integer, "12a").LeftToList().Single());
        // UNKNOWN is a failure even for String.
        Assert.Equal("Could not convert UNKNOWN to String", ResponseUtil.ConvertResult(JTokenType.String, "UNKNOWN").LeftToList().Single());

        // "ab" gives 10 and 5, 12 characters give 12 and 12, and 99 give 40 and 20.
        Assert.Equal((10, 5), (WinWeighActorUtil.GetCharsParameterValueSmall("ab"), WinWeighActorUtil.GetCharsParameterValueBig("ab")));
        Assert.Equal((12, 12), (WinWeighActorUtil.GetCharsParameterValueSmall(new string('x', 12)), WinWeighActorUtil.GetCharsParameterValueBig(new string('x', 12))));
        Assert.Equal((40, 20), (WinWeighActorUtil.GetCharsParameterValueSmall(new string('x', 99)), WinWeighActorUtil.GetCharsParameterValueBig(new string('x', 99))));
    }

    protected override void AfterAll()
    {
        // The terminal is stopped when the test kit shuts down, since each test may leave it
        // running.
        _terminal.Stop();
        base.AfterAll();
    }
}
