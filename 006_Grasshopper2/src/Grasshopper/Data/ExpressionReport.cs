/*
 * Tallies successes, failures and nulls created or removed, and collects warning and error
 * messages with duplicates dropped. Merge adds another report's counts and messages into this one,
 * so several reports can be combined into one total.
 */
using System.Collections.Generic;

namespace Grasshopper.Data
{
  public sealed class ExpressionReport : IExpressionReport
  {
    /// <summary>
    /// Sets keep each message once, so a repeated message does not raise WarningCount or
    /// ErrorCount.
    /// </summary>
    readonly HashSet<string> _errors = new HashSet<string>();
    readonly HashSet<string> _warnings = new HashSet<string>();

    int _successes;
    int _failures;
    int _nullsCreated;
    int _nullsRemoved;

    public int Successes => _successes;
    public int Failures => _failures;

    public int NullsCreated => _nullsCreated;
    public int NullsRemoved => _nullsRemoved;

    public int WarningCount => _warnings.Count;
    public int ErrorCount => _errors.Count;

    public IEnumerable<string> Warnings
    {
      get
      {
        // Yields from the set lazily rather than exposing it, so callers cannot add to it through
        // this property.
        foreach (string message in _warnings)
          yield return message;
      }
    }

    public IEnumerable<string> Errors
    {
      get
      {
        foreach (string message in _errors)
          yield return message;
      }
    }

    public void AddSuccess()
    {
      _successes++;
    }

    public void AddFailure()
    {
      _failures++;
    }

    public void AddNullCreated()
    {
      _nullsCreated++;
    }

    public void AddNullRemoved()
    {
      _nullsRemoved++;
    }

    public bool AddWarning(string message)
    {
      // Returns false when the same message was already recorded.
      return _warnings.Add(message);
    }

    public bool AddError(string message)
    {
      return _errors.Add(message);
    }

    public void Merge(IExpressionReport report)
    {
      // A null report is ignored and leaves this one unchanged.
      if (report is null)
        return;

      _successes += report.Successes;
      _failures += report.Failures;

      _nullsCreated += report.NullsCreated;
      _nullsRemoved += report.NullsRemoved;

      foreach (string message in report.Warnings)
        _warnings.Add(message);

      foreach (string message in report.Errors)
        _errors.Add(message);
    }
  }
}
