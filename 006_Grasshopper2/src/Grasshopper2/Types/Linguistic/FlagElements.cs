using Eto.Drawing;

namespace Grasshopper2.Types.Linguistic
{
  public static partial class LanguageExtensionMethods
  {
    /// <summary>
    /// One part of a flag drawing: a band, a cross, a dot or a shape.
    /// </summary>
    internal interface IFlagElement { }

    internal readonly partial struct FlagDot
    {
      /// <summary>
      /// A null colour leaves that part out; it becomes transparent and is not drawn.
      /// </summary>
      public FlagDot(int x, int y, int r, int t, Color? fill, Color? edge)
      {
        X = x;
        Y = y;
        R = r;
        T = t;
        Fill = fill ?? Colors.Transparent;
        Edge = edge ?? Colors.Transparent;
      }
    }
  }
}
