// Stand-in for Xamarin.Forms on this machine: Command, MessagingCenter, Device, gesture recognizers and the one UI thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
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
        readonly Func<object, bool> _canExecute;

        public Command(Action<object> execute) { _execute = execute ?? throw new ArgumentNullException(nameof(execute)); }
        public Command(Action execute) : this(o => execute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute) { _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute)); }
        public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute()) { }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);
        public void Execute(object parameter) => _execute(parameter);
        public event EventHandler CanExecuteChanged;
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => execute(Cast(o))) { }
        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute(Cast(o)), o => canExecute(Cast(o))) { }
        static T Cast(object o) => o == null ? default : o is T t ? t : (T)TypeConversion.Convert(o, typeof(T));
    }

    public interface IMessagingCenter
    {
        void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class;
        void Send<TSender>(TSender sender, string message) where TSender : class;
        void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class;
        void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class;
        void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class;
        void Unsubscribe<TSender>(object subscriber, string message) where TSender : class;
    }

    public class MessagingCenter : IMessagingCenter
    {
        public static IMessagingCenter Instance { get; } = new MessagingCenter();

        sealed class Sub
        {
            public WeakReference Subscriber;
            public object Source;
            public Action<object, object> Callback;
        }

        readonly Dictionary<(string, Type, Type), List<Sub>> _subs = new Dictionary<(string, Type, Type), List<Sub>>();

        void Add(object subscriber, string message, Type sender, Type args, object source, Action<object, object> cb)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            lock (_subs)
            {
                var key = (message, sender, args);
                if (!_subs.TryGetValue(key, out var list)) _subs[key] = list = new List<Sub>();
                list.Add(new Sub { Subscriber = new WeakReference(subscriber), Source = source, Callback = cb });
            }
        }

        void Remove(object subscriber, string message, Type sender, Type args)
        {
            lock (_subs)
                if (_subs.TryGetValue((message, sender, args), out var list))
                    list.RemoveAll(s => !s.Subscriber.IsAlive || s.Subscriber.Target == subscriber);
        }

        void Raise(string message, Type senderType, Type args, object sender, object arg)
        {
            List<Sub> copy;
            lock (_subs)
            {
                if (!_subs.TryGetValue((message, senderType, args), out var list)) return;
                list.RemoveAll(s => !s.Subscriber.IsAlive);
                copy = list.ToList();
            }
            foreach (var s in copy)
                if (s.Subscriber.IsAlive && (s.Source == null || ReferenceEquals(s.Source, sender)))
                    s.Callback(sender, arg);
        }

        void IMessagingCenter.Send<TSender, TArgs>(TSender sender, string message, TArgs args) => Raise(message, typeof(TSender), typeof(TArgs), sender, args);
        void IMessagingCenter.Send<TSender>(TSender sender, string message) => Raise(message, typeof(TSender), null, sender, null);
        void IMessagingCenter.Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source)
            => Add(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));
        void IMessagingCenter.Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source)
            => Add(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));
        void IMessagingCenter.Unsubscribe<TSender, TArgs>(object subscriber, string message) => Remove(subscriber, message, typeof(TSender), typeof(TArgs));
        void IMessagingCenter.Unsubscribe<TSender>(object subscriber, string message) => Remove(subscriber, message, typeof(TSender), null);

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class => Instance.Send(sender, message, args);
        public static void Send<TSender>(TSender sender, string message) where TSender : class => Instance.Send(sender, message);
        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
            => Instance.Subscribe(subscriber, message, callback, source);
        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
            => Instance.Subscribe(subscriber, message, callback, source);
        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class => Instance.Unsubscribe<TSender, TArgs>(subscriber, message);
        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class => Instance.Unsubscribe<TSender>(subscriber, message);
    }

    public interface IDispatcher
    {
        void BeginInvokeOnMainThread(Action action);
        bool IsInvokeRequired { get; }
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";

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

        public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => GetNamedSize(size, targetElementType);
        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());
        public static double GetNamedSize(NamedSize size, Type targetElementType)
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

    public interface IGestureRecognizer : System.ComponentModel.INotifyPropertyChanged { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public event EventHandler Tapped;

        public void SendTapped(View sender)
        {
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) { Parameter = parameter; }
        public object Parameter { get; }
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

        sealed class Disp : IDispatcher
        {
            public void BeginInvokeOnMainThread(Action action) => Post(action);
            public bool IsInvokeRequired => !IsUiThread;
        }

        static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        static readonly object StartLock = new object();
        static Thread _thread;
        static int _busy;
        static long _lastActivity = Environment.TickCount64;

        public static SynchronizationContext Context { get; } = new Ctx();
        internal static IDispatcher Dispatcher { get; } = new Disp();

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
