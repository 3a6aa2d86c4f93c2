/*
 * Lets callers profile through a helper that may be null; when it is null, every call does
 * nothing. Restart ends the current section and starts a sibling in its place.
 */
namespace Renbevia.Shared.Profiling;

public static class ProfilingHelperExtensions
{
    public static void Start(this ProfilingHelper profilingHelper, string description)
    {
        profilingHelper?.Start(description);
    }

    public static void Restart(this ProfilingHelper profilingHelper, string description)
    {
        profilingHelper?.Stop();
        profilingHelper?.Start(description);
    }

    public static void Stop(this ProfilingHelper profilingHelper)
    {
        profilingHelper?.Stop();
    }
}
