/*
 * Runs a repeating timer whose wait between ticks comes from an IIntervalSequencer, and raises the
 * async DispatchAsync event on each tick. ScheduleInAsync starts or restarts the schedule through
 * StaticThreadPoolDeferredScheduler. Each tick then runs InternalDispatchAsync, which queues the
 * next tick itself. Ticks are sorted into "long" and ordinary intervals, measured from a window
 * start, and handlers are given a deadline for the next long run. ThisLock ties scheduling, the
 * sequencer's reset state and disposal together, and a cleared sequencer reference marks the timer
 * as disposed.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Tracing;

namespace Obrotro.Networking.WebSocket.Core
{
    public class SequencedTimer : IDisposable
    {
        private IIntervalSequencer m_intervalSequencer;
        /// <summary>
        /// Copy of the sequencer's MaxInterval taken in the constructor; it outlives disposal, is
        /// the fallback when reading the sequencer throws, and is the threshold that lets a
        /// handler's ResetDelay take effect.
        /// </summary>
        private readonly TimeSpan m_maxInterval;
        /// <summary>
        /// Start of the current long-interval window; set when the sequence is restarted and
        /// whenever a tick is classed as long.
        /// </summary>
        private System.DateTime m_longIntervalStart;
        /// <summary>
        /// Delay task for the pending tick; null until the first schedule, and the target of
        /// TryCancel when a tick that has not started must be dropped.
        /// </summary>
        private Task m_deferredSchedulerTask = null;
        /// <summary>
        /// Starts completed so the status check in ScheduleInAsync treats a new timer as idle;
        /// afterwards it holds the unwrapped chain of the pending or running tick.
        /// </summary>
        private Task m_dispatchTask = Task.CompletedTask;
        private readonly object ThisLock = new object();
        public event AsyncEventHandler<SequencedTimerEventArgs> DispatchAsync;
        readonly string m_tcms;

        public SequencedTimer(IIntervalSequencer intervalSequencer, string tcms = "")
        {
            if (intervalSequencer == null)
            {
                throw new ArgumentNullException("intervalSequencer");
            }

            m_maxInterval = intervalSequencer.MaxInterval;
            m_intervalSequencer = intervalSequencer;
            m_tcms = tcms ?? string.Empty;
        }

        protected virtual async Task OnDispatchAsync(SequencedTimerEventArgs eventArgs)
        {
            using (Log.Rpc.TraceEntryExit())
            {
                // Copied to a local so a concurrent Dispose clearing the event cannot null it
                // between the check and the invoke.
                var dispatchEvent = DispatchAsync;
                if (dispatchEvent == null)
                {
                    return;
                }
                try
                {
                    await dispatchEvent.InvokeAsync(eventArgs).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Handler exceptions are swallowed so the schedule keeps going; they are
                    // logged only while the timer is not disposed.
                    if (!IsDisposed)
                    {
                        Log.Rpc.TraceError("SequencedTimer.OnDispatchAsync - Error: {0}", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Cancel's current timer schedule and resets interval sequence with provided delay
        /// </summary>
        /// <param name="delayBy">Time to execute event in delayBy + next interval</param>
        public Task ScheduleInAsync(TimeSpan delayBy, bool restartIntervalSequence = true, bool runAgainIfCurrentlyRunning = true)
        {
            // Under the lock, either drops the pending tick or, if it cannot be cancelled and a
            // dispatch is still in progress, defers to that dispatch; otherwise it starts a new
            // delay whose continuation runs InternalDispatchAsync.
            lock (ThisLock)
            {
                if (IsDisposed)
                {
                    return Task.CompletedTask;
                }

                // If cancel failed then dispatcher is currently running
                if (!StaticThreadPoolDeferredScheduler.Instance.TryCancel(m_deferredSchedulerTask))
                {
                    if (m_dispatchTask.Status < TaskStatus.RanToCompletion) //Note: RanToCompletion = 5
                    {
                        // Currently executing, wait for current run to finish then reschedule
                        if (runAgainIfCurrentlyRunning)
                        {
                            // Chains a fresh ScheduleInAsync after the running dispatch ends,
                            // whatever its outcome; Unwrap makes the returned task finish only
                            // when that rescheduled chain does.
                            return m_dispatchTask.ContinueWith((task) =>
                            {
                                return ScheduleInAsync(delayBy, restartIntervalSequence, runAgainIfCurrentlyRunning);
                            }, CancellationToken.None, TaskContinuationOptions.AttachedToParent, TaskScheduler.Default).Unwrap();
                        }
                        else
                        {
                            return m_dispatchTask;
                        }
                    }
                }

                // A restart makes the next tick see IsReset, so it counts as long, and measures
                // the window from now.
                if (restartIntervalSequence)
                {
                    m_longIntervalStart = System.DateTime.Now;
                    m_intervalSequencer.Reset();
                }

                m_deferredSchedulerTask = StaticThreadPoolDeferredScheduler.Instance.Delay(delayBy);
                // NotOnCanceled means a delay cancelled by a later ScheduleInAsync or by Dispose
                // leaves this task cancelled instead of dispatching.
                m_dispatchTask = m_deferredSchedulerTask.ContinueWith((task) =>
                {
                    return InternalDispatchAsync();
                }, CancellationToken.None, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default).Unwrap();

                // The cast assumes the scheduler's delay tasks carry their work item as
                // AsyncState.
                IDeferredSchedulerWorkItem deferredSchedulerTask = (IDeferredSchedulerWorkItem)m_deferredSchedulerTask.AsyncState;
                Log.Core.TraceInformation("SequencedTimer.ScheduleInAsync - Next run in {0} (at: {1})", delayBy, deferredSchedulerTask.StartTime.ToLocalTime());

                return m_dispatchTask;
            }
        }

        /// <summary>
        /// One tick: takes the next interval, decides whether the tick is long, raises
        /// DispatchAsync, and in finally queues the next tick unless the timer is disposed, so the
        /// timer keeps running when a handler or the sequencer throws.
        /// </summary>
        private async Task InternalDispatchAsync()
        {
            using (Log.Core.TraceEntryExit())
            {
                TimeSpan nextInterval;
                try
                {
                    // Get next interval
                    nextInterval = m_intervalSequencer.MaxInterval;
                }
                catch (Exception ex)
                {
                    // After disposal this returns before the second try, so no next tick is
                    // queued.
                    if (IsDisposed)
                    {
                        return;
                    }
                    Log.Core.TraceError("SequencedTimer.InternalDispatchAsync - Error: {0}", ex);
                    nextInterval = m_maxInterval;
                }

                try
                {
                    bool isIntervalSequenceReset;
                    lock (ThisLock)
                    {
                        if (IsDisposed)
                        {
                            return;
                        }

                        // IsReset and GetNext are read together under the lock so a Reset from
                        // ScheduleInAsync cannot land between them.
                        isIntervalSequenceReset = m_intervalSequencer.IsReset;
                        nextInterval = m_intervalSequencer.GetNext();
                    }

                    DateTime longIntervalStart = m_longIntervalStart;
                    DateTime currentTime = System.DateTime.Now;

                    TimeSpan elapsed = currentTime - longIntervalStart;
                    // Long when the sequence was just reset, or when waiting nextInterval would
                    // reach MaxInterval past the window start: with MaxInterval 60s, elapsed 50s
                    // and next 15s, 65s ≥ 60s makes the tick long.
                    bool isLongInterval = isIntervalSequenceReset || ((elapsed + nextInterval) >= m_intervalSequencer.MaxInterval);
                    // Deadline is two MaxIntervals after the window start; in the same example
                    // 120s − 50s = 70s. On a long tick the window restarts now, and a value under
                    // MaxInterval (elapsed 70s gives 50s) is raised to 60s.
                    TimeSpan maxTimeToNextLongIntervalRun = (longIntervalStart + m_intervalSequencer.MaxInterval + m_intervalSequencer.MaxInterval) - currentTime;
                    if (isLongInterval)
                    {
                        m_longIntervalStart = currentTime;
                        if (maxTimeToNextLongIntervalRun < m_intervalSequencer.MaxInterval)
                        {
                            maxTimeToNextLongIntervalRun = m_intervalSequencer.MaxInterval;
                        }
                    }

                    // For example 69.2s becomes 70s; this runs after the clamp, so the clamped
                    // value is rounded as well.
                    maxTimeToNextLongIntervalRun = TimeSpan.FromSeconds(Math.Ceiling(maxTimeToNextLongIntervalRun.TotalSeconds)); //round up to the lowest second
                    Log.Core.TraceVerbose("SequencedTimer.InternalDispatchAsync - LongIntervalStart={0}, Elapsed={1}, NextInterval={2}, IsLongInterval={3}, MaxTimeToNextLongIntervalRun={4}", longIntervalStart, elapsed, nextInterval, isLongInterval, maxTimeToNextLongIntervalRun);
                    // Passes the window start as possibly just moved to now, while elapsed was
                    // measured from the earlier start.
                    SequencedTimerEventArgs eventArgs = new SequencedTimerEventArgs(this, m_longIntervalStart, elapsed, nextInterval, isLongInterval, maxTimeToNextLongIntervalRun);
                    await OnDispatchAsync(eventArgs).ConfigureAwait(false);

                    // A handler's ResetDelay applies only once the sequence has reached the
                    // constructor-time maximum; the sequence is reset and this return still runs
                    // finally, which queues the next tick after ResetDelay.
                    if (eventArgs.ResetDelay > TimeSpan.Zero && nextInterval >= m_maxInterval)
                    {
                        nextInterval = eventArgs.ResetDelay;
                        m_intervalSequencer.Reset();
                        Log.Core.TraceVerbose("SequencedTimer.InternalDispatchAsync - Delay reset sequence timer NextInterval={0}", nextInterval);
                        return;
                    }

                    if (isLongInterval)
                    {
                        // Handler time is taken off a long tick's wait so long runs keep their
                        // spacing: a 10s interval with 3s of handlers leaves 7s, and an overrun is
                        // clamped to zero.
                        TimeSpan consumed = System.DateTime.Now - currentTime;
                        nextInterval -= consumed;
                        if (nextInterval < TimeSpan.Zero)
                        {
                            nextInterval = TimeSpan.Zero;
                        }
                        Log.Core.TraceVerbose("SequencedTimer.InternalDispatchAsync - Adjusted NextInterval={0}", nextInterval);
                    }
                }
                catch (Exception ex)
                {
                    if (!IsDisposed)
                    {
                        Log.Core.TraceError("SequencedTimer.InternalDispatchAsync - Error: {0}", ex);
                    }
                }
                finally
                {
                    // Queued under the lock after the disposal check, so Dispose either runs first
                    // and prevents the tick or runs later and finds the new delay to cancel.
                    lock (ThisLock)
                    {
                        if (!IsDisposed)
                        {
                            // Schedule next run
                            m_deferredSchedulerTask = StaticThreadPoolDeferredScheduler.Instance.Delay(nextInterval);
                            m_dispatchTask = m_deferredSchedulerTask.ContinueWith((task1) =>
                            {
                                return InternalDispatchAsync();
                            }, CancellationToken.None, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default).Unwrap();

                            IDeferredSchedulerWorkItem deferredSchedulerTask = (IDeferredSchedulerWorkItem)m_deferredSchedulerTask.AsyncState;
                            Log.Core.TraceInformation("SequencedTimer.InternalDispatchAsync - Next run in {0} (at: {1})", nextInterval, deferredSchedulerTask.StartTime.ToLocalTime());
                        }
                    }
                }
            }
        }

        public virtual bool IsDisposed
        {
            // Disposal is marked only by the sequencer reference being cleared.
            get { return m_intervalSequencer == null; }
        }

        public void Dispose()
        {
            try
            {
                Dispose(true);
            }
            finally
            {
                GC.SuppressFinalize(this);
            }
        }

        ~SequencedTimer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Shared by Dispose and the finalizer. Clears the sequencer first so ticks in flight see
        /// IsDisposed and stop rescheduling, then cancels the pending delay, blocks on a dispatch
        /// whose status is Running, and drops all handlers; each step logs its own errors without
        /// stopping the next, and repeat calls skip the sequencer step.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (ThisLock)
            {
                if (m_intervalSequencer != null)
                {
                    IDisposable timerSequencerDisposable = m_intervalSequencer as IDisposable;
                    if (timerSequencerDisposable != null)
                    {
                        try
                        {
                            timerSequencerDisposable.Dispose();
                        }
                        catch (Exception ex)
                        {
                            Log.Rpc.TraceError("SequencedTimer.Dispose - Error: {0}", ex);
                        }
                    }
                    m_intervalSequencer = null;
                }

                try
                {
                    if (m_deferredSchedulerTask != null)
                    {
                        // Cancel current dispatch task if it's not running
                        StaticThreadPoolDeferredScheduler.Instance.TryCancel(m_deferredSchedulerTask);

                        // Wait for dispatch task if it's running
                        if (m_dispatchTask.Status == TaskStatus.Running)
                        {
                            try
                            {
                                // Blocks synchronously while ThisLock is held.
                                m_dispatchTask.ConfigureAwait(false).GetAwaiter().GetResult();
                            }
                            catch (Exception ex)
                            {
                                Log.Rpc.TraceError("SequencedTimer.Dispose - Error: {0}", ex);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Core.TraceError("SequencedTimer.Dispose - Error: {0}", ex);
                }

                try
                {
                    DispatchAsync = null; // Unregister all delegates
                }
                catch (Exception ex)
                {
                    Log.Core.TraceError("SequencedTimer.Dispose - Error: {0}", ex);
                }
            }
        }
    }
}
