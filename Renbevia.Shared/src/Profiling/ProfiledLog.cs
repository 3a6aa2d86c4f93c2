/*
 * Times one operation from creation to LogEnd and writes start and finish messages through
 * Serilog's static Log, optionally showing how the thread-pool thread count changed. Instances
 * come only from LogStart, which starts the stopwatch; LogEnd stops it and logs elapsed
 * milliseconds.
 */
using Serilog;
using System.Diagnostics;

namespace Renbevia.Shared.Profiling;

public class ProfiledLog
{
    private readonly string _operation;
    private readonly bool _shouldLog;
    private readonly bool _logThreadPool;
    private readonly Stopwatch _stopwatch;
    /// <summary>
    /// Set only when thread-pool logging is on; otherwise it stays 0 and is never read.
    /// </summary>
    private int _workerThreadsBefore;

    public static ProfiledLog LogStart(bool shouldLog, string operation, bool logThreadPool = false)
    {
        return new ProfiledLog(shouldLog, operation, logThreadPool);
    }

    private ProfiledLog(bool shouldLog, string operation, bool logThreadPool)
    {
        _stopwatch = Stopwatch.StartNew();
        _operation = operation;
        _shouldLog = shouldLog;
        _logThreadPool = logThreadPool;

        if (logThreadPool)
        {
            _workerThreadsBefore = System.Threading.ThreadPool.ThreadCount;
        }

        if (shouldLog)
        {
            Log.Information("{Operation} start", operation);
        }
    }

    public void LogEnd()
    {
        // Stopped before the flag check, so timing ends here even when nothing is logged.
        _stopwatch.Stop();
        if (_shouldLog)
        {
            if (_logThreadPool)
            {
                int workerThreadsAfter = System.Threading.ThreadPool.ThreadCount;
                // For example, 8 threads at start and 12 now gives "8→12 worker threads".
                Log.Information("{Operation} done in {ElapsedMs}ms (ThreadPool: {WorkerBefore}→{WorkerAfter} worker threads)",
                    _operation, _stopwatch.ElapsedMilliseconds, _workerThreadsBefore, workerThreadsAfter);
            }
            else
            {
                Log.Information("{Operation} done in {ElapsedMs}ms", _operation, _stopwatch.ElapsedMilliseconds);
            }
        }
    }
}
