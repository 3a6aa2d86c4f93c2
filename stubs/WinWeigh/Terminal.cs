// Stand-in for the WinWeigh weighing terminal (see README, "Stand-ins"): it keeps named items
// (SGCT.Value is the weight in kg, DISPLAY the display's text) with their parameters, and
// answers one JSON line per request on loopback TCP:
//   {"id": 1, "command": {"GET": ["SGCT.Value"]}}                 -> {"id": 1, "result": "1234"}
//   {"id": 2, "command": {"SET": ["DISPLAY", "Hello"]}}           -> {"id": 2, "result": "OK"}
//   {"id": 3, "command": {"PARAMETER": ["DISPLAY", "CHARS", 12]}} -> {"id": 3, "result": "OK"}
//   {"id": 4, "async": true, "command": {...}}                    -> {"id": 4, "eventId": 1}
//   {"id": 5, "poll": 1}                   -> {"id": 5, "pending": true}, later {"id": 5, "result": ...}
//   {"id": 6, "command": {"CANCEL": [1]}}                         -> {"id": 6, "result": "OK"}
// An item it does not have, or a command it does not know, answers UNKNOWN. Anyone may SET
// SGCT.Value, which is how a test or a user changes the weight.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WinWeigh;

public class Terminal
{
    private const string Unknown = "UNKNOWN";

    private readonly TcpListener _listener;
    private readonly ConcurrentDictionary<int, (DateTime ReadyAt, JObject Command)> _events = new();
    private int _lastEventId;

    public readonly ConcurrentDictionary<string, string> Items = new() { ["SGCT.Value"] = "0", ["DISPLAY"] = "" };
    public readonly ConcurrentDictionary<string, string> Parameters = new();
    public TimeSpan AsyncDelay { get; set; } = TimeSpan.FromMilliseconds(300);
    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    private Terminal(int port)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
    }

    public static Terminal Start(int port = 0)
    {
        var terminal = new Terminal(port);
        terminal._listener.Start();
        _ = terminal.Accept();
        return terminal;
    }

    public void Stop() => _listener.Stop();

    private async Task Accept()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync();
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            _ = Serve(client);
        }
    }

    private async Task Serve(TcpClient client)
    {
        using (client)
        {
            var reader = new StreamReader(client.GetStream());
            var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
            try
            {
                while (await reader.ReadLineAsync() is { } line)
                {
                    var request = JObject.Parse(line);
                    var reply = Answer(request);
                    reply["id"] = request["id"];
                    await writer.WriteLineAsync(reply.ToString(Formatting.None));
                }
            }
            catch (IOException)
            {
            }
        }
    }

    private JObject Answer(JObject request)
    {
        if (request["poll"] is { } polled)
        {
            var eventId = (int)polled;
            if (!_events.TryGetValue(eventId, out var pending)) return new JObject { ["error"] = $"{Unknown} event {eventId}" };
            if (pending.ReadyAt > DateTime.UtcNow) return new JObject { ["pending"] = true };
            _events.TryRemove(eventId, out _);
            return new JObject { ["result"] = Run(pending.Command) };
        }

        var command = (JObject)request["command"]!;
        if ((bool?)request["async"] == true)
        {
            var eventId = Interlocked.Increment(ref _lastEventId);
            _events[eventId] = (DateTime.UtcNow + AsyncDelay, command);
            return new JObject { ["eventId"] = eventId };
        }
        return new JObject { ["result"] = Run(command) };
    }

    private string Run(JObject command)
    {
        var (name, args) = command.Properties().Select(p => (p.Name, p.Value as JArray ?? [])).FirstOrDefault();
        var item = args.Count > 0 ? (string?)args[0] : null;
        switch (name)
        {
            case "GET" when item is not null && Items.TryGetValue(item, out var value):
                return value;
            case "SET" when item is not null && args.Count > 1 && Items.ContainsKey(item):
                Items[item] = (string)args[1]!;
                return "OK";
            case "PARAMETER" when item is not null && args.Count > 2 && Items.ContainsKey(item):
                Parameters[$"{item}.{args[1]}"] = args[2].ToString();
                return "OK";
            case "CANCEL" when args.Count > 0:
                return _events.TryRemove((int)args[0], out _) ? "OK" : Unknown;
            default:
                return Unknown;
        }
    }
}
