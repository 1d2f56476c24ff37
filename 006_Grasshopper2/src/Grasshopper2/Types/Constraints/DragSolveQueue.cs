/*
 * Runs drag solves on background tasks while keeping at most two alive. Slot _a holds the oldest
 * running solve and _b the newest request. Request fills or replaces these slots. Each task's
 * completion comes back through the post delegate into Complete, which raises Solved or Failed and
 * shifts the slots. Finish stops new requests and stores a callback for when the last solve ends.
 * Settle then blocks on that solve, or cancels everything if Finish was not called, and Abandon
 * drops all state.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Grasshopper2.Types.Constraints;

// Computes at most two solves: the one in progress and the latest one requested.
internal sealed class DragSolveQueue<T>
{
    /// <summary>
    /// Every task completion reaches Complete only through this delegate, so slot updates run
    /// wherever post runs them.
    /// </summary>
    private readonly Action<Action> _post;
    /// <summary>
    /// Once the running solve is older than this, a new request displaces it instead of the pending
    /// one, so a long solve is given up for fresher input.
    /// </summary>
    private readonly TimeSpan _maximumAge;

    private Job? _a;
    private Job? _b;
    /// <summary>
    /// Non-null means Finish was called. Request then ignores new solves, and Complete calls this
    /// once no solve remains.
    /// </summary>
    private Action? _finished;

    public DragSolveQueue(Action<Action> post, TimeSpan maximumAge)
    {
        _post = post ?? throw new ArgumentNullException(nameof(post));
        _maximumAge = maximumAge;
    }

    public event Action<T>? Solved;
    public event Action<Exception>? Failed;

    public bool IsBusy => _a is not null;

    public void Request(Func<CancellationToken, T> solve)
    {
        if (_finished is not null)
            return;

        if (_a is null)
            _a = Start(solve);
        else if (_b is null)
            _b = Start(solve);
        else if (_a.Age > _maximumAge)
        {
            _a.Cancel();
            _a = _b;
            _b = Start(solve);
        }
        else
        {
            _b.Cancel();
            _b = Start(solve);
        }
    }

    public void Finish(Action? finished)
    {
        if (_b is not null)
        {
            // Only the latest request matters when finishing, so the older solve is cancelled and
            // _b moves up.
            _a!.Cancel();
            _a = _b;
            _b = null;
        }

        if (_a is null)
            finished?.Invoke();
        else
            _finished = finished ?? (() => { });
    }

    public void Settle()
    {
        if (_finished is null)
        {
            _a?.Cancel();
            _b?.Cancel();
            _a = _b = null;
            return;
        }

        Job? job = _a;
        if (job is null)
            return;

        try
        {
            // Wait rethrows faults and cancellations as AggregateException, and Complete reads the
            // outcome from the task instead. The later posted Complete for this job finds it in
            // neither slot and returns.
            job.Task.Wait();
        }
        catch (AggregateException) { }

        Complete(job);
    }

    public void Abandon()
    {
        _a?.Cancel();
        _b?.Cancel();
        _a = _b = null;
        _finished = null;
    }

    private Job Start(Func<CancellationToken, T> solve)
    {
        Job job = new();
        CancellationToken token = job.Source.Token;

        job.Task = Task.Run(() => solve(token), token);
        // Runs whatever the outcome, including cancellation, and hands the job to Complete through
        // _post.
        job.Task.ContinueWith(
            _ => _post(() => Complete(job)),
            TaskScheduler.Default);

        return job;
    }

    private void Complete(Job job)
    {
        // When _a finishes, the pending _b becomes the running solve. When _b finishes first its
        // result is newer, so _a is cancelled and both slots clear. A job in neither slot was
        // superseded, and its result is dropped.
        if (job == _a)
        {
            _a = _b;
            _b = null;
        }
        else if (job == _b)
        {
            _a!.Cancel();
            _a = null;
            _b = null;
        }
        else
            return;

        Task<T> task = job.Task;
        // Cancelled tasks raise neither event.
        if (task.Status == TaskStatus.RanToCompletion)
            Solved?.Invoke(task.Result);
        else if (task.IsFaulted)
            Failed?.Invoke(task.Exception!.InnerException ?? task.Exception);

        if (_a is null && _finished is not null)
        {
            Action finished = _finished;
            _finished = null;
            finished();
        }
    }

    private sealed class Job
    {
        private readonly Stopwatch _clock = Stopwatch.StartNew();

        public CancellationTokenSource Source { get; } = new();
        public Task<T> Task { get; set; } = null!;
        public TimeSpan Age => _clock.Elapsed;

        public void Cancel() => Source.Cancel();
    }
}
