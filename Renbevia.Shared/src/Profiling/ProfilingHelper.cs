/*
 * Times nested sections of work with a stack of stopwatches and reports each elapsed time, in
 * whole milliseconds, to the subclass's Trace. Start labels a new stopwatch with the current label
 * and its own description joined by " / ". Stop pops the newest one and reports it, e.g.
 * Start("load"), Start("parse") and then Stop reports "load / parse". Calls must therefore pair in
 * last-in-first-out order.
 */
using System.Collections.Concurrent;

namespace Renbevia.Shared.Profiling;

public abstract class ProfilingHelper
{
    private readonly ConcurrentStack<(string Description, System.Diagnostics.Stopwatch Stopwatch)> _stopwatches;

    protected ProfilingHelper()
    {
        _stopwatches = new ConcurrentStack<(string, System.Diagnostics.Stopwatch)>();
    }

    protected abstract void Trace(string description, int timeMs);

    private void Trace(string description, System.Diagnostics.Stopwatch stopwatch)
    {
        Trace(description, (int) stopwatch.ElapsedMilliseconds);
    }

    internal void Start(string description)
    {
        if (_stopwatches.TryPeek(out var context))
            description = context.Description + " / " + description;

        _stopwatches.Push((description, System.Diagnostics.Stopwatch.StartNew()));
    }

    internal void Stop()
    {
        // Stop on an empty stack does nothing.
        if (_stopwatches.TryPop(out var context))
            Trace(context.Description, context.Stopwatch);
    }
}
