/*
 * Collects running timing statistics per description in a shared Holder and writes a sorted
 * summary of every collected entry to the Serilog static logger. Each Trace call merges one
 * measurement into the dictionary, then logs the whole table unless the description contains " /
 * ".
 */
using System.Collections.Concurrent;
using Serilog;

namespace Renbevia.Shared.Profiling;

/// <summary>
/// Profiling helper with implementation that logs actions within runner.
/// </summary>
public class LoggingProfilingHelper : ProfilingHelper
{
    /// <summary>
    /// Data holder. Register it as a singleton.
    /// </summary>
    public class Holder
    {
        /// <summary>
        /// Shared by every helper built with the same Holder, so totals accumulate across those
        /// instances.
        /// </summary>
        internal readonly ConcurrentDictionary<string, Timing> Data = new();
    }

    public record Timing
    {
        public string Description { get; init; }
        public long TotalDuration { get; init; }
        public long Count { get; init; }
        public DateTime LastTime { get; init; }
        public TimeSpan TotalExecutionInterval { get; init; }
        /// <summary>
        /// Count starts at 1 and only grows, so the division is defined: durations 10 and 30 ms
        /// give 40 / 2 = 20.
        /// </summary>
        public long AverageDuration => TotalDuration / Count;
        /// <summary>
        /// Calls at 0, 100 and 300 ms give a total interval of 300 over 2 gaps, so 150. Max with 1
        /// keeps the first call from dividing by zero.
        /// </summary>
        public long AverageExecutionInterval => (long)TotalExecutionInterval.TotalMilliseconds / long.Max(Count - 1, 1);
    }
    
    private Holder _holder;

    public LoggingProfilingHelper(Holder holder)
    {
        _holder = holder;
    }

    protected override void Trace(string description, int timeMs)
    {
        var data = _holder.Data;
        var time = DateTime.Now;
        // A first call creates an entry with no interval. Later calls replace the record with a
        // copy that adds the gap since LastTime.
        data.AddOrUpdate(
            description,
            _ => new Timing
            {
                Description = description,
                TotalDuration = timeMs,
                Count = 1,
                LastTime = time,
                TotalExecutionInterval = TimeSpan.Zero
            },
            (_, value) => value with
            {
                TotalDuration = value.TotalDuration + timeMs,
                Count = value.Count + 1,
                LastTime = time,
                TotalExecutionInterval = value.TotalExecutionInterval + (time - value.LastTime)
            });

        // We always skip results for calls.
        if (!description.Contains(" / "))
        {
            // Logs all entries, not only the one just updated.
            foreach (var timing in data.Values.OrderBy(x => x.Description))
            {
                Log.Information($"{timing.Description,-100}: count {timing.Count,10}, duration {timing.AverageDuration,10} ms, interval {timing.AverageExecutionInterval,10} ms");
            }

            Log.Information("");
         } 
    }
}
