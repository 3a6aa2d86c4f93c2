using TalneRia.Shared;

namespace TalneRia.Tests.TalneRiaShared;

public class ClientVersionSupportTests
{
    /// <summary>
    /// A version needs at least two dot-separated parts with the first two numeric; a third part is
    /// allowed.
    /// </summary>
    [Theory]
    [InlineData("2.5", true)]
    [InlineData("1.0.3", true)]
    [InlineData("3", false)]
    [InlineData("a.1", false)]
    [InlineData("1.b", false)]
    public void ValidateVersionString_needs_two_numeric_parts(string version, bool valid)
    {
        Assert.Equal(valid, ClientVersionSupport.ValidateVersionString(version));
    }

    [Fact]
    public void Major_one_gets_string_and_status_only_others_json_and_full()
    {
        var v1 = ClientVersionSupport.FromVersion("1.9");
        Assert.Equal(MessageFormat.String, v1.MessageFormat);
        Assert.Equal(SubmitCommandResultResponseFormat.StatusOnly, v1.SubmitCommandResultResponseFormat);

        // Major 0 and 2 both get the JSON and Full formats, so only major 1 is treated as legacy.
        foreach (var version in new[] { "0.1", "2.0" })
        {
            var other = ClientVersionSupport.FromVersion(version);
            Assert.Equal(MessageFormat.Json, other.MessageFormat);
            Assert.Equal(SubmitCommandResultResponseFormat.Full, other.SubmitCommandResultResponseFormat);
        }
    }
}
