using Eto.Drawing;

namespace Grasshopper2.Extensions;

/// <summary>Extending the Eto Pen to do things more easily that aren't possible by default.</summary>
public static class PenExtensionMethods
{
  /// <summary>Helper method to set a Pen to a given variable sized dash style.</summary>
  public static void SetDash(this Pen pen, params float[] pattern) => pen.DashStyle = new DashStyle(0.0f, pattern);
}
