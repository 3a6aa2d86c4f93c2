using Microsoft.Extensions.Configuration;
using TalneRia.Client;

namespace TalneRia.Tests.Client;

public class GatewayTargetsTests
{
    /// <summary>
    /// Keys are environment:project:setting. An empty list gives a section with no targets.
    /// </summary>
    public static IConfiguration Targets(params (string Key, string Value)[] values) =>
        new ConfigurationBuilder().AddInMemoryCollection(values.Select(v => KeyValuePair.Create("GatewayTargets:" + v.Key, (string?)v.Value)))
            .Build().GetSection(GatewayTargets.SectionName);

    /// <summary>
    /// Two targets under "testing"; "production:half" has no ApiKey, so it is incomplete.
    /// </summary>
    private static readonly IConfiguration Two = Targets(
        ("testing:demo-project:ServerUrl", "http://demo/"), ("testing:demo-project:ApiKey", "k1"),
        ("testing:other:ServerUrl", "http://other/"), ("production:half:ServerUrl", "http://half/"));

    [Fact]
    public void Resolves_one_target_case_insensitively()
    {
        // Case and surrounding blanks are ignored for both environment and project.
        Assert.Equal(new GatewayTarget("testing", "demo-project", "http://demo/", "k1"), GatewayTargets.Resolve(Two, "Testing", " DEMO-project"));
        // With no environment and a blank project, nothing is selected, and the result is null
        // rather than an error.
        Assert.Null(GatewayTargets.Resolve(Two, null, " "));
    }

    [Theory]
    [InlineData("testing", null, "environment 'testing' matches 2 gateway targets")]
    [InlineData("staging", null, "No gateway target matches environment 'staging'.")]
    [InlineData(null, "half", "The gateway target --environment production --project half is incomplete")]
    public void Unresolvable_selections_say_why(string? environment, string? project, string message)
    {
        Assert.StartsWith(message, Assert.Throws<GatewayTargetException>(() => GatewayTargets.Resolve(Two, environment, project)).Message);
    }

    [Fact]
    public void No_targets_at_all()
    {
        var ex = Assert.Throws<GatewayTargetException>(() => GatewayTargets.Resolve(Targets(), "testing", "demo-project"));
        Assert.StartsWith("No gateway targets are configured, so environment 'testing' and project 'demo-project' cannot be resolved.", ex.Message);
        // ClientHost.Create resolves its target at creation, so a bad selection fails there.
        Assert.Throws<GatewayTargetException>(() => ClientHost.Create(["-e", "testing"], Targets()));
    }
}
