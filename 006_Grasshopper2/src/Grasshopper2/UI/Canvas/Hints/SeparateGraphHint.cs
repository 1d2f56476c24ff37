/*
 * Floating hint for quick graph objects saying every input is graphed separately. It adds no logic
 * of its own.
 */
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;

namespace Grasshopper2.UI.Canvas.Hints;

internal sealed class SeparateGraphHint : Hint<QuickGraphObject> {

  public SeparateGraphHint()
   : base("All inputs are displayed¶as separate graphs, even¶if their data are normally¶merged.",
          Kind.Floating) { }
}
