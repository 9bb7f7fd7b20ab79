// A stand-in of the Android host: the main looper, one thread with a SynchronizationContext.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.Host
{
    /// <summary>
    /// The main thread: lifecycle calls, taps, RunOnUiThread, posts and the continuations of async
    /// methods started on it all run here, one at a time.
    /// </summary>
    public sealed class MainLooper : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback Callback, object State)> _queue = new();
        readonly Thread _thread;
        readonly object _lock = new();
        bool _running;
        bool _stopped;
        int _asyncOperations;
        long _lastActivity = Stopwatch.GetTimestamp();
        long _timers = Timer.ActiveCount;
        long _timersRose;
        Exception _crash;

        internal MainLooper()
        {
            HttpRequests.Listen();
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public bool IsCurrentThread => Thread.CurrentThread == _thread;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_lock)
            {
                _queue.Enqueue((d, state));
                _lastActivity = Stopwatch.GetTimestamp();
                Monitor.PulseAll(_lock);
            }
        }

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        // Async void methods started on this thread count as pending until they complete.
        public override void OperationStarted()
        {
            Interlocked.Increment(ref _asyncOperations);
            Touch();
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref _asyncOperations);
            Touch();
        }

        internal void Post(Action action) => Post(_ => action(), null);

        /// <summary>
        /// Runs the action on the main thread and waits for it; its exception is thrown here.
        /// </summary>
        public void Invoke(Action action)
        {
            if (IsCurrentThread)
            {
                action();
                return;
            }
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(_ =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            }, null);
            done.Wait();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public T Invoke<T>(Func<T> func)
        {
            T result = default;
            Invoke(() => { result = func(); });
            return result;
        }

        /// <summary>
        /// Waits until the app is idle, or throws after the timeout. Idle means: nothing queued or
        /// running on the main thread, no async void method (lifecycle override, event handler)
        /// still awaiting, no HTTP request in flight, no new timer pending (a Task.Delay; a timer
        /// that stays over a second, such as HttpClient's pool timer, is then taken as background),
        /// and nothing posted, completed or answered for the quiet period (this covers
        /// fire-and-forget tasks between two of their steps). An exception that escaped to the
        /// main thread (an app crash) is thrown here.
        /// </summary>
        public void RunUntilIdle(TimeSpan quietPeriod, TimeSpan timeout)
        {
            if (IsCurrentThread)
                throw new InvalidOperationException("RunUntilIdle waits for the main thread and can't run on it.");
            var deadline = Stopwatch.GetTimestamp() + (long)(timeout.TotalSeconds * Stopwatch.Frequency);
            var quiet = (long)(quietPeriod.TotalSeconds * Stopwatch.Frequency);
            while (true)
            {
                lock (_lock)
                {
                    if (_crash != null)
                    {
                        var crash = _crash;
                        _crash = null;
                        throw new InvalidOperationException("The app crashed: " + crash.Message, crash);
                    }
                    var now = Stopwatch.GetTimestamp();
                    var last = Math.Max(_lastActivity, HttpRequests.LastActivity);
                    var busy = _queue.Count > 0 || _running || _asyncOperations > 0 || HttpRequests.InFlight > 0 || TimerPending(now);
                    if (!busy && now - last >= quiet)
                        return;
                    if (now > deadline)
                        throw new TimeoutException("The app did not become idle.");
                    Monitor.Wait(_lock, 5);
                }
            }
        }

        bool TimerPending(long now)
        {
            var timers = Timer.ActiveCount;
            if (timers <= _timers || _timersRose != 0 && now - _timersRose > Stopwatch.Frequency)
            {
                _timers = timers;
                _timersRose = 0;
                return false;
            }
            if (_timersRose == 0)
                _timersRose = now;
            return true;
        }

        internal void Stop()
        {
            lock (_lock)
            {
                _stopped = true;
                Monitor.PulseAll(_lock);
            }
        }

        void Touch()
        {
            lock (_lock)
                _lastActivity = Stopwatch.GetTimestamp();
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                (SendOrPostCallback Callback, object State) item;
                lock (_lock)
                {
                    while (_queue.Count == 0 && !_stopped)
                        Monitor.Wait(_lock);
                    if (_stopped)
                        return;
                    item = _queue.Dequeue();
                    _running = true;
                }
                try
                {
                    item.Callback(item.State);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("E/AndroidRuntime: " + e);
                    lock (_lock)
                        _crash ??= e;
                }
                finally
                {
                    lock (_lock)
                    {
                        _running = false;
                        _lastActivity = Stopwatch.GetTimestamp();
                    }
                }
            }
        }

        /// <summary>
        /// Counts the HTTP requests in flight in this process, from the events of HttpClient's
        /// diagnostic listener.
        /// </summary>
        static class HttpRequests
        {
            static int _inFlight;
            static long _lastActivity;
            static int _listening;

            public static int InFlight => Volatile.Read(ref _inFlight);
            public static long LastActivity => Interlocked.Read(ref _lastActivity);

            public static void Listen()
            {
                if (Interlocked.Exchange(ref _listening, 1) == 0)
                    DiagnosticListener.AllListeners.Subscribe(new ListenerObserver());
            }

            sealed class ListenerObserver : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
            {
                public void OnNext(DiagnosticListener listener)
                {
                    if (listener.Name == "HttpHandlerDiagnosticListener")
                        listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut"));
                }

                public void OnNext(KeyValuePair<string, object> e)
                {
                    if (e.Key.EndsWith(".Start"))
                        Interlocked.Increment(ref _inFlight);
                    else if (e.Key.EndsWith(".Stop"))
                        Interlocked.Decrement(ref _inFlight);
                    Interlocked.Exchange(ref _lastActivity, Stopwatch.GetTimestamp());
                }

                public void OnCompleted() { }
                public void OnError(Exception error) { }
            }
        }
    }
}
