/*
 * Runs a work item again and again on a thread-pool timer that fires once each time it is armed
 * and is re-armed at the end of each run, so runs never overlap. Start arms it once for an
 * immediate first run. Stop sets a flag under the same lock that each run holds, so once Stop
 * returns no run is active and none will start. Any exception from the work item ends polling,
 * disarms the timer and is reported through the Broadcast.
 */
using System;
using System.Threading;
using App.Resources;
using JALDATIX;

namespace Acquisition
{
    internal class PollingTimer
    {
        private readonly object lockObject = new object();

        private readonly int pollingIntervalInMilliseconds;
        private bool startToStartTiming;
        private bool isRunning;
        private bool isStopped;
        /// <summary>
        /// True whenever Stop has not taken effect, including before Start.
        /// </summary>
        public bool IsRunning() => !isStopped;
        private Timer pollingTimer;
        private IWorkItem pollingTask;
        private Broadcast broadcast;

        internal PollingTimer(IWorkItem pollingTask, int pollingIntervalInMilliseconds, bool startToStartTiming, Broadcast broadcast)
        {
            this.pollingTask = pollingTask;
            this.broadcast = broadcast;
            this.pollingIntervalInMilliseconds = pollingIntervalInMilliseconds;
            this.startToStartTiming = startToStartTiming;
            // Created disarmed (due time -1) so nothing runs before Start; the callback ignores
            // its state argument.
            pollingTimer = new Timer(_DoPolling, 0, -1, -1);
        }

        private DateTime startTime;
        private int iterationCount = 0;
        internal void Start()
        {
            // An instance can be started only once; after Stop or a failure a new instance is
            // needed.
            if (isRunning || isStopped) throw new Exception(ResourceStrings.Text093());
            isRunning = true;
            startTime = DateTime.Now;
            pollingTimer.Change(0, -1);
        }

        internal void Stop()
        {
            // Stop before Start does nothing, so a later Start still works.
            if (!isRunning) return;
            lock (lockObject)
            {
                isStopped = true;
            }
        }

        /// <summary>
        /// A Safe, automatic timing task/polling loop
        /// </summary>
        private void _DoPolling(object state)
        {
            try
            {
                lock (lockObject)
                {
                    // Returning here without re-arming the timer is what ends the loop.
                    if (isStopped) return;

                    pollingTask.Execute();

                    // use Elapsed Time
                    var nextTime = startTime.AddMilliseconds(iterationCount * pollingIntervalInMilliseconds);
                    // Schedules against start time, not the last run. With a 1000 ms interval, the
                    // 4th run ending 250 ms late waits 750 ms; the wait is never below 0. Without
                    // startToStartTiming the wait is a fixed interval.
                    var diffToNow = DateTime.Now - nextTime;
                    // increment counter
                    iterationCount++;
                    // Calculate timeToNextPolling
                    var timeToNextPolling = startToStartTiming
                   ? (int)Math.Max(0, pollingIntervalInMilliseconds - diffToNow.TotalMilliseconds)
                   : pollingIntervalInMilliseconds;

                    pollingTimer.Change(timeToNextPolling, -1);
                }
            }
            catch (DevicePollingStoppedException ex)
            {
                // Device-stop failures go to RaiseCriticalDeviceMessage and any other exception
                // goes to RaiseCriticalMessage; both paths mark the timer stopped and disarm it.
                isStopped = true;
                pollingTimer.Change(Timeout.Infinite, Timeout.Infinite);
                broadcast.RaiseCriticalDeviceMessage(ex);
            }
            catch (Exception ex)
            {
                isStopped = true;
                pollingTimer.Change(Timeout.Infinite, Timeout.Infinite);
                broadcast.RaiseCriticalMessage(ex);
            }
        }
    }
}
