namespace TalneRia.Client;

/// <summary>
/// The "GatewayClient" settings of appsettings.json.
/// </summary>
public class GatewayClientOptions
{
    public const string SectionName = "GatewayClient";

    /// <summary>
    /// The gateway server's base URL (its hub is ServerUrl + "gateway-hub") and the API key the
    /// client signs in with; a GatewayTargets entry chosen with -e/-p takes their place.
    /// </summary>
    public string ServerUrl { get; set; } = "";
    public string ApiKey { get; set; } = "";

    /// <summary>
    /// Seconds between the health checks that report the running commands.
    /// </summary>
    public int HealthCheckIntervalSeconds { get; set; } = 30;

    /// <summary>
    /// The WinWeigh terminal's host:port that /user/winWeighDriver connects to.
    /// </summary>
    public string WinWeighAddress { get; set; } = "127.0.0.1:5100";

    /// <summary>
    /// The htmx displays (see Templates), relative to the program's folder.
    /// </summary>
    public string DisplaysFile { get; set; } = "displays/displays.json";

    /// <summary>
    /// When set, ShowMessage leaves the display's CHARS parameter as it is.
    /// </summary>
    public bool DisableCharsOptimization { get; set; }
}
