/*
 * Counts and messages from applying an expression. Merge takes another report and returns nothing,
 * so it acts on the current instance.
 */
using System.Collections.Generic;

namespace Grasshopper2.Data;

public interface IExpressionReport
{
  int Successes { get; }
  int Failures { get; }
  int NullsCreated { get; }
  int NullsRemoved { get; }
  int WarningCount { get; }
  int ErrorCount { get; }
  IEnumerable<string> Warnings { get; }
  IEnumerable<string> Errors { get; }

  void Merge(IExpressionReport report);
}
