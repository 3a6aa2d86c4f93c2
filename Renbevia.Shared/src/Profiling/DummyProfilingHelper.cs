namespace Renbevia.Shared.Profiling;


/// <summary>
/// Profiling helper with dummy implementation - returns runner without any statistics.
/// </summary>
public class DummyProfilingHelper : ProfilingHelper
{
    /// <summary>
    /// Drops all timings, so profiled code runs with no logging.
    /// </summary>
    protected override void Trace(string description, int timeMs)
    {
    }
}
