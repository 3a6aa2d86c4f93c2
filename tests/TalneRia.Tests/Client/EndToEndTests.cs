using Newtonsoft.Json.Linq;
using Renbevia.Sdk.Gateway;
using TalneRia.Client;
using TalneRia.Tests.RenbeviaSdk;

namespace TalneRia.Tests.Client;

/// <summary>
/// The stand-in server, the client started as its user (u-1 of demo-api-key) and the SDK sending
/// it commands.
/// </summary>
[Collection(nameof(StandInServer))]
public class EndToEndTests(StandInServer server)
{
    /// <summary>
    /// Polls up to 100 times, 200 ms apart, which is about 20 seconds, before giving up.
    /// </summary>
    public static async Task<JObject> Run(StandInServer server, JObject command)
    {
        var gateway = server.Get<TalneRiaInterface>();
        // "u-1" must be the user the client logs in as, or no client picks the message up.
        var sent = await gateway.SendMessage(StandInServer.ApiKey, "u-1", command);
        Assert.True(sent.Success, sent.Error);
        for (var i = 0; i < 100; i++)
        {
            var poll = await gateway.PollResult(StandInServer.ApiKey, sent.MessageId);
            if (poll.Success) return poll.Result;
            await Task.Delay(200);
        }
        throw new TimeoutException($"No result for message {sent.MessageId}");
    }

    [Fact]
    public async Task Client_runs_a_command_sent_through_the_gateway()
    {
        var targets = GatewayTargetsTests.Targets(("e2e:demo:ServerUrl", server.Url + "/api/"), ("e2e:demo:ApiKey", "demo-api-key"));
        // -e and -p pick the e2e/demo target configured above; port 0 avoids clashes.
        await using var client = ClientHost.Create(["-e", "e2e", "-p", "demo", "--urls", "http://127.0.0.1:0"], targets);
        await client.StartAsync();

        var result = await Run(server, new JObject { ["type"] = "ListPrintersCommand" });

        // "PDF" comes from the CUPS setup in test.sh.
        Assert.Contains("PDF", result["Printers"]!.Values<string>());
        await client.StopAsync();
    }
}
