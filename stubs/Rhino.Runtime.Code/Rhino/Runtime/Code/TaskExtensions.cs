// Stand-in for the host scripting core (Rhino.Runtime.Code): helpers of tasks.

namespace Rhino.Runtime.Code;

public static class TaskExtensions
{
  /// <summary>Runs an asynchronous function to its end on the thread pool and answers its result.</summary>
  public static T RunSync<T>(Func<Task<T>> function) => Task.Run(function).GetAwaiter().GetResult();

  /// <summary>Waits for the task to end; a cancelled task ends the wait without an error.</summary>
  public static async Task AwaitCancel(this Task task)
  {
    try
    {
      await task.ConfigureAwait(false);
    }
    catch (OperationCanceledException)
    {
    }
  }
}
