// Stand-in for the synchronization context a platform's UI thread has (WPF's dispatcher context, the macOS main loop):
// on the headless UI thread, work posted to it (await continuations, TaskScheduler.FromCurrentSynchronizationContext)
// runs on that thread, in order, through the same queue as Application.AsyncInvoke.
using System.Threading;

namespace Eto.Headless
{
  sealed class UISynchronizationContext : SynchronizationContext
  {
    public override void Post(SendOrPostCallback d, object state) => Platform.UIQueue.Add(() => d(state));

    public override void Send(SendOrPostCallback d, object state)
    {
      if (Current == this)
      {
        d(state);
        return;
      }
      using (var done = new ManualResetEventSlim())
      {
        Platform.UIQueue.Add(() =>
        {
          try { d(state); }
          finally { done.Set(); }
        });
        done.Wait();
      }
    }

    public override SynchronizationContext CreateCopy() => this;
  }
}
