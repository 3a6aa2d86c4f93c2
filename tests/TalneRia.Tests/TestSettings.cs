using Microsoft.Extensions.Configuration;

namespace TalneRia.Tests;

/// <summary>
/// The tests' settings: testsettings.json, overridden by environment variables (for example
/// BlobOptions__BlobConnectionString).
/// </summary>
public static class TestSettings
{
    public static readonly IConfiguration Configuration = new ConfigurationBuilder()
        .SetBasePath(AppContext.BaseDirectory)
        .AddJsonFile("testsettings.json")
        .AddEnvironmentVariables()
        .Build();
}
