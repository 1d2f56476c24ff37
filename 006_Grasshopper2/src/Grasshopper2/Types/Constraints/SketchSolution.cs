/*
 * Pairs a solve result with its problem and remark messages and an optional collapsed string, all
 * set once in the constructor.
 */
using Grasshopper2.Types.Constraints.Consol;
using System.Collections.Immutable;

namespace Grasshopper2.Types.Constraints
{
  internal sealed class SketchSolution
  {
    public SketchSolution(SolveResult result, ImmutableArray<string> problems, ImmutableArray<string> remarks, string? collapsed = null)
    {
      Result = result;
      Problems = problems;
      Remarks = remarks;
      Collapsed = collapsed;
    }

    public SolveResult Result { get; }
    /// <summary>
    /// Reads the sketch from Result on each access rather than storing a copy.
    /// </summary>
    public Sketch Sketch => Result.Sketch;

    public ImmutableArray<string> Problems { get; }
    public ImmutableArray<string> Remarks { get; }

    /// <summary>
    /// Null unless the constructor caller supplies a value.
    /// </summary>
    public string? Collapsed { get; }
  }
}
