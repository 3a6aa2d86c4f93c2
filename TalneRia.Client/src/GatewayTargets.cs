using Microsoft.Extensions.Configuration;

namespace TalneRia.Client;

/// <summary>
/// A gateway server the client can talk to, resolved from configuration.
/// </summary>
public sealed record GatewayTarget(string EnvironmentName, string ProjectName, string ServerUrl, string ApiKey);

/// <summary>
/// Thrown when a gateway target cannot be resolved from the configured targets.
/// </summary>
public class GatewayTargetException(string message) : Exception(message)
{
}

/// <summary>
/// The per developer gateway targets, kept in .NET user secrets:
/// <code>
/// GatewayTargets:&lt;environment-name&gt;:&lt;project-name&gt;:ServerUrl
/// GatewayTargets:&lt;environment-name&gt;:&lt;project-name&gt;:ApiKey
/// </code>
/// e.g.
/// <code>
/// dotnet user-secrets set "GatewayTargets:testing:demo-project:ServerUrl" "https://example.com/api/"
/// dotnet user-secrets set "GatewayTargets:testing:demo-project:ApiKey" "xxx-xxx-xxx-xxx"
/// </code>
/// </summary>
public static class GatewayTargets
{
    public const string SectionName = "GatewayTargets";

    /// <summary>
    /// Only reads <c>GatewayTargets</c> from user secrets,
    /// so an ambient environment variable can never clash with an environment/project selector.
    /// </summary>
    public static IConfiguration LoadFromUserSecrets()
    {
        var configuration = new ConfigurationBuilder()
            .AddUserSecrets(typeof(GatewayTargets).Assembly, optional: true)
            .Build();
        // Returning the section rather than the root makes its children the environment names that
        // Resolve walks.
        return configuration.GetSection(SectionName);
    }

    /// <summary>
    /// Resolves the target for the given (and optional) environment/project pair.
    /// Returns <c>null</c> when neither an environment nor a project is given.
    /// </summary>
    public static GatewayTarget? Resolve(IConfiguration targets, string? environment, string? project)
    {
        if (string.IsNullOrWhiteSpace(environment) && string.IsNullOrWhiteSpace(project))
        {
            return null;
        }

        // Flattens the two key levels into one row per environment/project pair. An environment
        // with no project children contributes no rows.
        var all = targets
            .GetChildren()
            .SelectMany(environmentSection => environmentSection.GetChildren(),
                (environmentSection, projectSection) => (Environment: environmentSection.Key, Project: projectSection.Key, Section: projectSection))
            .ToList();
        // Reached only when at least one selector is given. Missing user secrets also end up here,
        // because loading is optional and gives an empty section.
        if (all.Count == 0)
        {
            throw new GatewayTargetException(
                $"No gateway targets are configured, so {Describe(environment, project)} cannot be resolved. Add one with: " +
                $"dotnet user-secrets set \"{SectionName}:testing:demo-project:ServerUrl\" \"https://example.com/api/\"");
        }

        // A blank selector matches every key, so giving only an environment matches all its
        // projects. For example, "Testing" with testing:demo-project and testing:other gives two
        // matches.
        var matching = all
            .Where(target => Matches(target.Environment, environment) && Matches(target.Project, project))
            .ToList();
        if (matching.Count == 0)
        {
            throw new GatewayTargetException(
                $"No gateway target matches {Describe(environment, project)}." +
                Environment.NewLine +
                FormatAvailable(all));
        }

        // The ambiguity message lists only the matching targets, not every configured one.
        if (matching.Count > 1)
        {
            throw new GatewayTargetException(
                $"{Describe(environment, project)} matches {matching.Count} gateway targets, please be more specific." +
                Environment.NewLine +
                FormatAvailable(matching));
        }

        // The returned names come from the configuration keys, not from the selectors, so they
        // keep the stored casing.
        var (environmentName, projectName, section) = matching[0];
        var serverUrl = section["ServerUrl"];
        var apiKey = section["ApiKey"];
        // Whitespace-only values count as missing, the same as an absent key.
        if (string.IsNullOrWhiteSpace(serverUrl) || string.IsNullOrWhiteSpace(apiKey))
        {
            throw new GatewayTargetException(
                $"The gateway target {FormatOptions(environmentName, projectName)} is incomplete, it needs both a ServerUrl and an ApiKey. " +
                $"Set them with: dotnet user-secrets set \"{section.Path}:ApiKey\" \"xxx-xxx-xxx-xxx\"");
        }

        return new GatewayTarget(environmentName, projectName, serverUrl, apiKey);
    }

    /// <summary>
    /// Keys are compared case insensitively, so "-e Testing" picks up a "testing" target.
    /// An empty selection matches everything.
    /// </summary>
    private static bool Matches(string key, string? selected) =>
        string.IsNullOrWhiteSpace(selected) || string.Equals(key, selected.Trim(), StringComparison.OrdinalIgnoreCase);

    private static string Describe(string? environment, string? project)
    {
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(environment))
        {
            parts.Add($"environment '{environment}'");
        }

        if (!string.IsNullOrWhiteSpace(project))
        {
            parts.Add($"project '{project}'");
        }

        // Resolve's early return guarantees at least one part, so this is never empty there.
        return string.Join(" and ", parts);
    }

    private static string FormatAvailable(IEnumerable<(string Environment, string Project, IConfigurationSection Section)> targets)
    {
        var lines = new System.Text.StringBuilder("Available gateway targets:");
        foreach (var target in targets)
        {
            lines.Append(Environment.NewLine)
                .Append("  ")
                .Append(FormatOptions(target.Environment, target.Project));
        }

        return lines.ToString();
    }

    private static string FormatOptions(string environment, string project) => $"--environment {environment} --project {project}";
}
