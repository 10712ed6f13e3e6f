// Stand-in for the host application: framework helpers, command line, dispatcher and timer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NationalInstruments.Core;

public static class AsyncHelpers
{
    public static Task CompletedTask => Task.CompletedTask;

    // Async void: a fault is posted to the dispatcher, which reports it.
    public static async void IgnoreAwait(Task task, string name) => await task;
}

public static class Verifier
{
    public static void VerifyArgumentIsNotNull(object argument, string name) => _ = argument ?? throw new ArgumentNullException(name);
}

public static class DelegateHelpers
{
    public static void InvokeIfNotNull(Action action) => action?.Invoke();
}

public sealed class CommandLineArguments
{
    private readonly IList<string> _arguments;

    public CommandLineArguments(IList<string> arguments) => _arguments = arguments;

    // "--name value" gives value; "--name" before another option or at the end gives string.Empty.
    public bool TryGetArgument(string name, out string value)
    {
        var index = _arguments.IndexOf("--" + name);
        var next = index >= 0 && index + 1 < _arguments.Count ? _arguments[index + 1] : "--";
        value = index < 0 ? null : next.StartsWith("--") ? string.Empty : next;
        return index >= 0;
    }
}

public sealed class PlatformDispatcherTimer
{
    public TimeSpan Interval { get; set; }

    public event EventHandler Tick;

    internal DateTime Due { get; private set; }

    public bool IsEnabled
    {
        get => Dispatcher.Instance.Timers.Contains(this);
        set
        {
            Dispatcher.Instance.Timers.Remove(this);
            if (value)
            {
                Due = DateTime.UtcNow + Interval;
                Dispatcher.Instance.Timers.Add(this);
            }
        }
    }

    public void Start() => IsEnabled = true;

    public void Stop() => IsEnabled = false;

    internal void OnTick()
    {
        Due += Interval;
        Tick?.Invoke(this, EventArgs.Empty);
    }
}

// The host's UI thread: runs posted work in order and ticks started timers, while either is left or
// an async void operation runs. What that work throws is reported, and the loop goes on.
public sealed class Dispatcher : SynchronizationContext
{
    private readonly Queue<Action> _work = new Queue<Action>();
    private int _operations;

    public static Dispatcher Instance { get; } = new Dispatcher();

    internal List<PlatformDispatcherTimer> Timers { get; } = new List<PlatformDispatcherTimer>();

    public override void Post(SendOrPostCallback callback, object state) => _work.Enqueue(() => callback(state));

    public override void OperationStarted() => _operations++;

    public override void OperationCompleted() => _operations--;

    public void Run()
    {
        while (_work.Count > 0 || Timers.Any() || _operations > 0)
        {
            try
            {
                if (_work.Count > 0)
                {
                    _work.Dequeue()();
                }
                else if (Timers.Any())
                {
                    var timer = Timers.OrderBy(started => started.Due).First();
                    Thread.Sleep(Math.Max(0, (int)(timer.Due - DateTime.UtcNow).TotalMilliseconds));
                    timer.OnTick();
                }
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("Unhandled exception: " + exception.Message);
            }
        }
    }
}
