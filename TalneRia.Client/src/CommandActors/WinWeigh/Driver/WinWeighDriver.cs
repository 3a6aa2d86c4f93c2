using System.Net.Sockets;
using Akka.Actor;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using TalneRia.Client.CommandActors.WinWeigh.ActorMessages.CommandHandlingMessages;
using TalneRia.Client.CommandActors.WinWeigh.ActorMessages.CommandMessages;

namespace TalneRia.Client.CommandActors.WinWeigh.Driver;

/// <summary>
/// /user/winWeighDriver: talks to the WinWeigh terminal at GatewayClientOptions.WinWeighAddress
/// (host:port), one request at a time, so its priority mailbox decides what goes next. The
/// terminal reads one JSON line per request, {"id": n, "command": {...}} (with "async": true for
/// an asynchronous command) or {"id": n, "poll": eventId}, and answers a line with the same id
/// and "result", "eventId", "pending" or "error".
/// </summary>
public class WinWeighDriver : ReceiveActor, IWithTimers
{
    /// <summary>
    /// Must match the mailbox key in ClientHost.ActorConfig.
    /// </summary>
    public const string MailboxName = "winweigh-mailbox";
    public static readonly TimeSpan ReconnectDelay = TimeSpan.FromSeconds(5);

    private readonly string _address;
    private TcpClient? _client;
    private StreamReader? _reader;
    private StreamWriter? _writer;
    /// <summary>
    /// Ids increase with every request. A line whose id is not the latest, such as a late answer to
    /// an abandoned request, is skipped.
    /// </summary>
    private long _lastRequestId;
    /// <summary>
    /// Subscription reads that arrived while disconnected. They are replayed with their original
    /// sender after a connect.
    /// </summary>
    private readonly List<(SyncCommand Command, IActorRef Sender)> _waiting = new();

    public ITimerScheduler Timers { get; set; } = null!;

    public WinWeighDriver(IOptions<GatewayClientOptions> options)
    {
        _address = options.Value.WinWeighAddress;

        // With ReceiveAsync, the actor takes no further message until the handler's task ends.
        // Requests therefore never overlap on the stream.
        ReceiveAsync<InitializeDriverMessage>(_ => Connect());
        ReceiveAsync<SyncCommand>(async msg =>
        {
            // A null Expiry makes the comparison false, so a command without an expiry never
            // expires.
            if (msg.Expiry < DateTime.UtcNow)
            {
                Sender.Tell(new CommandSkipped("Command expired before it was sent"));
            }
            else if (_client is null && msg is { ThrowIfNotConnected: false, Expiry: null })
            {
                // A subscription's read waits for the connection; skipping it would end its polling.
                _waiting.Add((msg, Sender));
            }
            else if (_client is null)
            {
                // ThrowIfNotConnected decides between a failure and a skip.
                Sender.Tell(msg.ThrowIfNotConnected
                    ? new CommandSubmissionFailed("WinWeigh terminal is not connected")
                    : new CommandSkipped("WinWeigh terminal is not connected"));
            }
            else
            {
                // A null reply from a broken connection falls through to the failure arm, with
                // Error's default text.
                Sender.Tell(await Request(new JObject { ["command"] = msg.Command }) switch
                {
                    { } reply when reply["result"] is { } result => new CommandCompleted((string)result!),
                    var reply => new CommandSubmissionFailed(Error(reply))
                });
            }
        });
        ReceiveAsync<AsyncCommand>(async msg =>
        {
            if (msg.Expiry < DateTime.UtcNow)
            {
                Sender.Tell(new CommandSkipped("Command expired before it was sent"));
            }
            else if (_client is null)
            {
                Sender.Tell(new CommandSubmissionFailed("WinWeigh terminal is not connected"));
            }
            else
            {
                Sender.Tell(await Request(new JObject { ["async"] = true, ["command"] = msg.Command }) switch
                {
                    { } reply when reply["eventId"] is { } eventId => new CommandSubmitted((int)eventId),
                    var reply => new CommandSubmissionFailed(Error(reply))
                });
            }
        });
        ReceiveAsync<Poll>(async msg =>
        {
            if (_client is null)
            {
                Sender.Tell(new PollFailed("WinWeigh terminal is not connected"));
                return;
            }

            // "pending" is checked first, so a reply that has both "pending" and "result" counts
            // as not ready. The Sequence is passed back so the poller can match the answer.
            Sender.Tell(await Request(new JObject { ["poll"] = msg.EventId }) switch
            {
                { } reply when reply["pending"] is not null => new PollNoResultYet(msg.Sequence),
                { } reply when reply["result"] is { } result => new CommandCompleted((string)result!),
                var reply => new PollFailed(Error(reply))
            });
        });
    }

    /// <summary>
    /// Falls back to a fixed text when there is no reply or the reply has no "error".
    /// </summary>
    private static string Error(JObject? reply) => (string?)reply?["error"] ?? "No answer from the WinWeigh terminal";

    private async Task Connect()
    {
        try
        {
            // The last colon splits host from port, so "::1:9000" gives host "::1" and port 9000.
            // An address without a colon or port throws here; that is caught and retried every 5
            // s.
            var (host, port) = (_address[.._address.LastIndexOf(':')], int.Parse(_address[(_address.LastIndexOf(':') + 1)..]));
            var client = new TcpClient();
            await client.ConnectAsync(host, port);
            // The client is set only after the connect succeeded, so _client not null means the
            // reader and writer are usable.
            _client = client;
            _reader = new StreamReader(client.GetStream());
            // AutoFlush sends each line at once. NewLine is "\n" on every platform.
            _writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
            Log.Information("Connected to the WinWeigh terminal at {Address}", _address);
            // Replayed through the mailbox with the original sender, so the subscriber gets the
            // reply. They run after this handler ends.
            _waiting.ForEach(waiting => Self.Tell(waiting.Command, waiting.Sender));
            _waiting.Clear();
        }
        catch (Exception e)
        {
            Log.Warning("Connecting to the WinWeigh terminal at {Address} failed: {Error}", _address, e.Message);
            Timers.StartSingleTimer("connect", new InitializeDriverMessage(), ReconnectDelay);
        }
    }

    /// <summary>
    /// Sends one request and reads its reply; a broken connection gives null and a reconnect.
    /// </summary>
    private async Task<JObject?> Request(JObject request)
    {
        // Stamped before sending, so the reply loop waits for exactly this id.
        request["id"] = ++_lastRequestId;
        try
        {
            await _writer!.WriteLineAsync(request.ToString(Formatting.None));
            // Lines with another id are skipped. End of stream gives null and ends the loop as a
            // broken connection.
            while (await _reader!.ReadLineAsync() is { } line)
            {
                // A line that is not JSON throws, which is handled like a broken connection.
                var reply = JObject.Parse(line);
                if ((long?)reply["id"] == _lastRequestId) return reply;
            }
        }
        catch (Exception e)
        {
            Log.Warning("The WinWeigh terminal connection failed: {Error}", e.Message);
        }

        // Reader and writer stay, but the next Connect replaces them. _client null blocks every
        // request until then.
        _client?.Dispose();
        _client = null;
        Timers.StartSingleTimer("connect", new InitializeDriverMessage(), ReconnectDelay);
        return null;
    }

    protected override void PostStop() => _client?.Dispose();
}
