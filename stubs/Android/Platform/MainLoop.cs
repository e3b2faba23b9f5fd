// Stands in for Android's main (UI) thread and its Looper: one thread that runs posted work in order,
// as the SynchronizationContext of everything it runs, and knows whether work it started (tasks on the
// thread pool, HTTP calls) is still under way.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Runs posted callbacks one at a time, in order, on one background thread that is also its own
    /// SynchronizationContext, and after each one runs AfterWork unless the loop has stopped.
    /// PumpUntilIdle judges that work has settled from several signals: an AsyncLocal set on the
    /// loop thread makes background count the other threads whose context currently carries this
    /// loop; HTTP requests are counted from the handler's diagnostic start and stop events; the
    /// queue must be empty, no item running and no thread-pool item pending, four checks in a row 5
    /// ms apart. Stop disposes the timers, closes the queue and waits up to 5 s for the thread.
    /// </summary>
    internal sealed class MainLoop : SynchronizationContext
    {
        static readonly TimeSpan IdleBound = TimeSpan.FromSeconds(10);

        // Set on the loop thread, so it flows into everything the loop starts; counts the threads that are
        // running such work right now.
        static readonly AsyncLocal<MainLoop> origin = new AsyncLocal<MainLoop>(OnOriginChanged);
        static int pendingHttp;
        static readonly object httpSetup = new object();
        static bool httpObserved;

        readonly BlockingCollection<(SendOrPostCallback callback, object state)> queue =
            new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;
        readonly List<ExceptionDispatchInfo> errors = new List<ExceptionDispatchInfo>();
        readonly List<Timer> timers = new List<Timer>();
        int background;
        volatile bool busy;
        volatile bool stopped;

        /// <summary>Runs on the loop after each piece of work (the platform updates the screen).</summary>
        internal Action AfterWork;

        internal MainLoop()
        {
            ObserveHttp();
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        internal bool IsCurrent => Thread.CurrentThread == thread;

        internal bool IsStopped => stopped;

        public override void Post(SendOrPostCallback d, object state)
        {
            if (stopped)
                return;
            try
            {
                queue.Add((d, state));
            }
            catch (InvalidOperationException)
            {
                // stopped meanwhile
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                ExceptionDispatchInfo error = null;
                Post(s =>
                {
                    try
                    {
                        d(s);
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                }, state);
                while (!done.Wait(100) && !stopped)
                {
                }
                error?.Throw();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        void Run()
        {
            SetSynchronizationContext(this);
            origin.Value = this;
            while (!stopped)
            {
                if (queue.TryTake(out var item, 50))
                    RunItem(item);
            }
        }

        void RunItem((SendOrPostCallback callback, object state) item)
        {
            busy = true;
            try
            {
                try
                {
                    item.callback(item.state);
                }
                catch (Exception e)
                {
                    // A throwing callback does not end the loop, unlike Android, where an uncaught
                    // exception on the main thread crashes the app; it is kept until ThrowErrors
                    // rethrows it.
                    AddError(e);
                }
                if (!stopped)
                {
                    try
                    {
                        AfterWork?.Invoke();
                    }
                    catch (Exception e)
                    {
                        AddError(e);
                    }
                }
            }
            finally
            {
                busy = false;
            }
        }

        internal void AddError(Exception e)
        {
            lock (errors)
                errors.Add(ExceptionDispatchInfo.Capture(e));
        }

        /// <summary>Throws what went wrong in the loop's work since the last call (the first error; an
        /// AggregateException when there were several).</summary>
        internal void ThrowErrors()
        {
            List<ExceptionDispatchInfo> found;
            lock (errors)
            {
                if (errors.Count == 0)
                    return;
                found = new List<ExceptionDispatchInfo>(errors);
                errors.Clear();
            }
            if (found.Count == 1)
                found[0].Throw();
            throw new AggregateException(found.ConvertAll(e => e.SourceException));
        }

        /// <summary>Runs callback on the loop after delay, and again every delay while it returns true.</summary>
        internal void StartTimer(TimeSpan delay, Func<bool> callback)
        {
            if (delay < TimeSpan.Zero)
                delay = TimeSpan.Zero;
            Timer timer = null;
            using (ExecutionContext.SuppressFlow())
            {
                timer = new Timer(_ => Post(s =>
                {
                    if (!callback())
                    {
                        lock (timers)
                            timers.Remove(timer);
                        timer.Dispose();
                    }
                    else
                    {
                        timer.Change(Due(delay), Timeout.InfiniteTimeSpan);
                    }
                }, null));
            }
            lock (timers)
                timers.Add(timer);
            timer.Change(Due(delay), Timeout.InfiniteTimeSpan);
        }

        // A timer waits at most ~49 days; a longer wait simply fires at that bound.
        static TimeSpan Due(TimeSpan delay)
        {
            var max = TimeSpan.FromMilliseconds(uint.MaxValue - 1);
            return delay > max ? max : delay;
        }

        bool IsIdleNow()
        {
            return queue.Count == 0 && !busy && Volatile.Read(ref background) == 0 && Volatile.Read(ref pendingHttp) == 0
                && ThreadPool.PendingWorkItemCount == 0;
        }

        /// <summary>Waits (or, on the loop thread, runs work) until nothing is queued and nothing the loop
        /// started is still running, for at most about 10 s.</summary>
        internal void PumpUntilIdle()
        {
            var deadline = DateTime.UtcNow + IdleBound;
            int quiet = 0;
            while (!stopped && DateTime.UtcNow < deadline)
            {
                if (IsCurrent)
                {
                    if (queue.TryTake(out var item))
                    {
                        quiet = 0;
                        RunItem(item);
                        continue;
                    }
                }
                if (IsIdleNow() || (IsCurrent && queue.Count == 0 && Volatile.Read(ref background) == 0 && Volatile.Read(ref pendingHttp) == 0 && ThreadPool.PendingWorkItemCount == 0))
                {
                    if (++quiet >= 4)
                        return;
                }
                else
                {
                    quiet = 0;
                }
                Thread.Sleep(5);
            }
        }

        /// <summary>Lets t of real time pass with the loop running.</summary>
        internal void Wait(TimeSpan t)
        {
            var end = DateTime.UtcNow + t;
            if (!IsCurrent)
            {
                while (!stopped && DateTime.UtcNow < end)
                    Thread.Sleep(TimeSpan.FromMilliseconds(Math.Min(50, Math.Max(1, (end - DateTime.UtcNow).TotalMilliseconds))));
                return;
            }
            while (!stopped && DateTime.UtcNow < end)
            {
                if (queue.TryTake(out var item, 10))
                    RunItem(item);
            }
        }

        internal void Stop()
        {
            stopped = true;
            lock (timers)
            {
                foreach (var timer in timers)
                    timer.Dispose();
                timers.Clear();
            }
            queue.CompleteAdding();
            if (!IsCurrent)
                thread.Join(TimeSpan.FromSeconds(5));
        }

        static void OnOriginChanged(AsyncLocalValueChangedArgs<MainLoop> args)
        {
            if (!args.ThreadContextChanged)
                return;
            var previous = args.PreviousValue;
            var current = args.CurrentValue;
            if (previous == current)
                return;
            if (previous != null && !previous.IsCurrent)
                Interlocked.Decrement(ref previous.background);
            if (current != null && !current.IsCurrent)
                Interlocked.Increment(ref current.background);
        }

        // HTTP calls wait on the network without holding a thread, so they are counted from the HTTP
        // stack's diagnostic events.
        static void ObserveHttp()
        {
            lock (httpSetup)
            {
                if (httpObserved)
                    return;
                httpObserved = true;
            }
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                            Interlocked.Increment(ref pendingHttp);
                        else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                            Interlocked.Decrement(ref pendingHttp);
                    }), (name, a, b) => true);
                }
            }));
        }

        sealed class Observer<T> : IObserver<T>
        {
            readonly Action<T> next;

            internal Observer(Action<T> next)
            {
                this.next = next;
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }

            public void OnNext(T value) => next(value);
        }
    }
}
