using System;
using System.Threading.Tasks;

namespace Grasshopper.Extensions
{
  /// <summary>
  /// Helpers for finding specific exception types inside aggregates and for recognising
  /// cancellation.
  /// </summary>
  public static class ExceptionExtensionMethods
  {
    /// <summary>
    /// Check whether the <see cref="AggregateException"/> contains an exception of the given type
    /// </summary>
    /// <typeparam name="T">The <see cref="Exception"/> to check for</typeparam>
    /// <returns><see langword="true"/> if <paramref name="aggregate"/> contains <typeparamref name="T"/>.</returns>
    public static bool Contains<T>(this AggregateException aggregate)
      where T : Exception
    {
      return aggregate.Contains<T>(out _);
    }

    /// <summary>
    /// Check whether the <see cref="AggregateException"/> contains an exception of the given type
    /// </summary>
    /// <typeparam name="T">The <see cref="Exception"/> to check for</typeparam>
    /// <param name="exception">When successful, the cast <typeparamref name="T"/> object</param>
    /// <returns><see langword="true"/> if <paramref name="aggregate"/> contains <typeparamref name="T"/>.</returns>
    public static bool Contains<T>(this AggregateException aggregate, out T exception)
      where T : Exception
    {
      // Exception is always assigned, so it is null whenever false is returned.
      exception = default;
      if (aggregate == null)
        return false;
      // Flatten unwraps nested AggregateExceptions, so matches at any depth are found.
      aggregate = aggregate.Flatten();
      foreach (var inner in aggregate.InnerExceptions)
      {
        // This returns the first match in flattened order, and subclasses of T also match.
        if (inner is T match)
        {
          exception = match;
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Check if the exception is a task cancellation token or operation cancelled exception
    /// </summary>
    /// <param name="exception">The thrown exception.</param>
    /// <returns><see langword="true"/> if the exception is a task or operation cancellation.</returns>
    public static bool IsCancellationException(this Exception exception)
    {
      if (exception == null)
        return false;
      // TaskCanceledException derives from OperationCanceledException, so the next check covers it
      // too.
      if (exception is TaskCanceledException)
        return true;
      if (exception is OperationCanceledException)
        return true;
      // Only aggregates are searched for wrapped cancellations; other exceptions' InnerException
      // chains are not inspected.
      if (exception is AggregateException aggregate)
      {
        if (aggregate.Contains<TaskCanceledException>())
          return true;
        if (aggregate.Contains<OperationCanceledException>())
          return true;
      }
      return false;
    }
  }
}
