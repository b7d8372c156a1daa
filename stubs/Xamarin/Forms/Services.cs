// Stand-in for Xamarin.Forms on this machine: Command, MessagingCenter, Device and the one UI thread.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class Command : ICommand
    {
        readonly Action<object> _execute;

        public Command(Action<object> execute) { _execute = execute ?? throw new ArgumentNullException(nameof(execute)); }

        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => _execute(parameter);
        /// <summary>
        /// Handlers are dropped, so CanExecuteChanged never fires and there is no ChangeCanExecute,
        /// unlike Xamarin.Forms, whose Command keeps the handlers and raises the event from
        /// ChangeCanExecute.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }
    }

    /// <summary>Nothing on this phone sends a message, so a subscription is never called.</summary>
    public class MessagingCenter
    {
        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class { }
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";

        /// <summary>
        /// This stub always reports Android, unlike Xamarin.Forms, which reports the platform the
        /// app actually runs on.
        /// </summary>
        public static string RuntimePlatform => Android;
        public static bool IsInvokeRequired => !UiLoop.IsUiThread;

        public static void BeginInvokeOnMainThread(Action action) => UiLoop.Post(action);

        public static Task InvokeOnMainThreadAsync(Action action)
            => InvokeOnMainThreadAsync(() => { action(); return (object)null; });

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            if (UiLoop.IsUiThread)
            {
                try { return Task.FromResult(func()); }
                catch (Exception e) { return Task.FromException<T>(e); }
            }
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            UiLoop.Post(() =>
            {
                try { tcs.SetResult(func()); }
                catch (Exception e) { tcs.SetException(e); }
            });
            return tcs.Task;
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => InvokeOnMainThreadAsync<object>(async () => { await funcTask(); return null; });

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            async void Run()
            {
                try { tcs.SetResult(await funcTask()); }
                catch (Exception e) { tcs.SetException(e); }
            }
            if (UiLoop.IsUiThread) Run(); else UiLoop.Post(Run);
            return tcs.Task;
        }

        /// <summary>
        /// These are fixed sizes, and targetElement is ignored. In Xamarin.Forms the size comes
        /// from the platform's services and can differ by platform and by element type.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Element targetElement)
            => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small => 14,
                NamedSize.Medium => 17,
                NamedSize.Large => 22,
                NamedSize.Body => 16,
                NamedSize.Header => 96,
                NamedSize.Title => 24,
                NamedSize.Subtitle => 16,
                NamedSize.Caption => 12,
                _ => 14,
            };

    }


}

namespace Xamarin.Forms.Internals
{
    /// <summary>
    /// The phone's one UI thread: a dedicated thread with its own SynchronizationContext that runs, in order,
    /// everything posted to the main thread. Started on first use.
    /// </summary>
    public static class UiLoop
    {
        sealed class Ctx : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => UiLoop.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsUiThread) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Exception error = null;
                UiLoop.Post(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
                if (error != null) throw error;
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        static readonly object StartLock = new object();
        static Thread _thread;
        static int _busy;
        static long _lastActivity = Environment.TickCount64;

        public static SynchronizationContext Context { get; } = new Ctx();

        /// <summary>Exceptions thrown by posted work that nobody caught; the text screen prints them.</summary>
        public static event Action<Exception> UnhandledException;

        public static bool IsUiThread => Thread.CurrentThread == _thread;
        internal static bool IsUiThreadOrNone => _thread == null || IsUiThread;

        public static void Start()
        {
            lock (StartLock)
            {
                if (_thread != null) return;
                _thread = new Thread(Run) { IsBackground = true, Name = "UI thread" };
                _thread.Start();
            }
        }

        public static void Post(Action action)
        {
            if (action == null) return;
            Start();
            Interlocked.Exchange(ref _lastActivity, Environment.TickCount64);
            Queue.Add(action);
        }

        static void Run()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            foreach (var a in Queue.GetConsumingEnumerable())
            {
                Interlocked.Increment(ref _busy);
                try { a(); }
                catch (Exception e) { Report(e); }
                finally
                {
                    Interlocked.Decrement(ref _busy);
                    Interlocked.Exchange(ref _lastActivity, Environment.TickCount64);
                }
            }
        }

        internal static void Report(Exception e)
        {
            var h = UnhandledException;
            if (h != null) h(e);
            else Console.Error.WriteLine("Unhandled exception on the UI thread: " + e);
        }

        /// <summary>Runs the function on the UI thread and waits for it from another thread.</summary>
        public static T Invoke<T>(Func<T> f)
        {
            if (IsUiThread) return f();
            T result = default;
            Context.Send(_ => result = f(), null);
            return result;
        }

        public static void Invoke(Action a) => Invoke<object>(() => { a(); return null; });

        /// <summary>Waits until the UI thread has had nothing to do for <paramref name="quiet"/>, or until <paramref name="max"/> passed.</summary>
        public static void WaitIdle(TimeSpan quiet, TimeSpan max)
        {
            var end = Environment.TickCount64 + (long)max.TotalMilliseconds;
            while (Environment.TickCount64 < end)
            {
                if (Queue.Count == 0 && Volatile.Read(ref _busy) == 0
                    && Environment.TickCount64 - Interlocked.Read(ref _lastActivity) >= quiet.TotalMilliseconds)
                    return;
                Thread.Sleep(10);
            }
        }
    }
}
