using System;

namespace AlriRo
{
    /// <summary>
    /// Intended for a using block. The start line is written by the constructor and the stop line
    /// by Dispose.
    /// </summary>
    public class LoggingTimer: IDisposable
    {
        private readonly string _id;
        private bool _disposed = false;
        
        // The LoggingTimer ctor takes an id param that can be used to semantically mark start/stop pairs.

        public LoggingTimer(string id)
        {
            _id = id;
            Logger.LogTimingStart(id);
        }
        
        ~LoggingTimer()
        {
            // If the timer is finalized without having been disposed, an Error is logged from the
            // finalizer thread.
            if (!_disposed)
            {
                Logger.LogMessage(LoggingLevels.Error, string.Format("Logging Timer \"{0}\" still running.", _id));
            }
        }

        public void Dispose()
        {
            // Calling Dispose twice logs two stop lines. GC.SuppressFinalize is not called, so the
            // finalizer still runs, but it does nothing once _disposed is set.
            Logger.LogTimingStop(_id);
            _disposed = true;
        }
    }
}
