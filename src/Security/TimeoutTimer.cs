namespace Ralsatra.ApplicationFramework.Foundation.Security
{
    using System;
    using System.Threading;

    using Ralsatra.ApplicationFramework.Foundation.Resources;

    /// <summary>
    /// Timer which covers the need of a logout timeout.
    /// </summary>
    public class TimeoutTimer : ITimeoutTimer
    {
        #region Fields

        /// <summary>
        /// This is both the tick length and the timeout resolution. A limit fires on the first tick
        /// at or past it, so 90 s fires at 120 s, and one day fires after 1440 ticks.
        /// </summary>
        private readonly TimeSpan intervalTimeout = TimeSpan.FromSeconds(60);

        private TimeSpan accumulatedTimeout;

        private Timer myTimer;

        private TimeSpan originalTimeout;

        private EventHandler<EventArgs> timeout;

        private bool disposed;

        private readonly object accumulatedTimeoutLock = new object();
        #endregion Fields

        #region ITimeoutTimer Members

        /// <summary>
        /// Starts the Timer.
        /// </summary>
        /// <param name="timeoutLimit">The timeout until the <see cref="Timeout"/> event is triggered</param>
        public void Start(TimeSpan timeoutLimit)
        {
            // Only one timer may run at a time. Callers must Stop before starting again.
            if (this.myTimer != null)
            {
                throw new InvalidOperationException(TechnicalMessages.TimeoutTimer_TimerAlreadyStartedException);
            }

            this.originalTimeout = timeoutLimit;
            // The first tick comes after one full interval, then one comes every interval.
            this.myTimer = new Timer(this.OnTimerInvterval, null, (int)this.intervalTimeout.TotalMilliseconds, (int)this.intervalTimeout.TotalMilliseconds);
        }

        /// <summary>
        /// Stops the running timer.
        /// </summary>
        public void Stop()
        {
            if (this.myTimer == null)
            {
                throw new InvalidOperationException(TechnicalMessages.TimeoutTimer_TimerNotStartedException);
            }

            this.myTimer.Dispose();
            this.myTimer = null;

            // Zeroes the count so a later Start begins from zero.
            this.Reset();
        }

        /// <summary>
        /// Resets the current timer back to the initial startup length.
        /// </summary>
        public void Reset()
        {
            lock (this.accumulatedTimeoutLock)
            {
                this.accumulatedTimeout = TimeSpan.Zero;
            }

            if (this.myTimer != null)
            {
                // Restarts the period so a full interval passes before the next tick. Otherwise
                // the part already elapsed would count as a whole tick.
                this.myTimer.Change((int)this.intervalTimeout.TotalMilliseconds, (int)this.intervalTimeout.TotalMilliseconds);
            }
        }

        private void OnTimerInvterval(object timerObject)
        {
            bool timedOut;
            // The lock keeps a Reset on another thread from being overwritten by the old count.
            lock (this.accumulatedTimeoutLock)
            {
                this.accumulatedTimeout += this.intervalTimeout;
                // A zero limit never fires. Once past the limit, every tick fires again until
                // Reset or Stop, because the count keeps growing.
                timedOut = this.originalTimeout != TimeSpan.Zero && this.accumulatedTimeout >= this.originalTimeout;
            }

            if (timedOut)
            {
                // Copied so that an unsubscribe between the check and the call cannot leave a null
                // handler.
                var handler = this.timeout;
                if (handler != null)
                {
                    // Runs on the timer's thread-pool thread, outside the lock.
                    handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Checks if the timer is running
        /// </summary>
        /// <returns>True if yes</returns>
        public bool IsTimerRunning() 
        {
            return this.myTimer != null;
        }

        /// <summary>
        /// Fired when the timeout is reached.
        /// </summary>
        public event EventHandler<EventArgs> Timeout
        {
            add { this.timeout += value; }
            remove { this.timeout -= value; }
        }
        #endregion ITimeoutTimer Members

        #region IDisposable Members

        /// <summary>
        /// Releases the current timer instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // Only the managed timer is released, and the finalizer path skips it.
                if (disposing && this.myTimer != null)
                {
                    this.myTimer.Dispose();
                    this.myTimer = null;
                }
                
                this.disposed = true;
            }
        }

        /// <summary>
        /// Destroys the current instance of the <see cref="TimeoutTimer"/> implementation.
        /// </summary>
        ~TimeoutTimer()
        {
            this.Dispose(false);
        }
        #endregion IDisposable Members
    }
}
