using Grasshopper2.Parameters;
using Grasshopper2.UI.Canvas;

namespace MathsComponents;

/// <summary>
/// Hint telling users that all binary operators are available from the logic gate's pop up.
/// </summary>
public sealed class GateHint : Hint<LogicGateComponent>
{
  /// <summary>
  /// Create the logic gate hint.
  /// </summary>
  public GateHint()
    : base("All binary logic operators¶are available from¶the component pop up.", Kind.Floating)
  { }
}
