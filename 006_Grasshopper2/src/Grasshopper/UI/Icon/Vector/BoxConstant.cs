/*
 * Fixed rectangle with no inputs, so Update changes nothing and Value stays as constructed or
 * read. Construct passes the whole rectangle to Box.Make, while BuildArguments emits left, top,
 * right and bottom, so Build produces a four-number Box call.
 */
using Eto.Drawing;
using Grasshopper.Expressions;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector
{
  /// <summary>
  /// Defines a rectangular shape as defined by left/right and top/bottom coordinates.
  /// </summary>
  [IoIdAttribute("00000000-4397-448a-820a-0db7b56db949")]
  class BoxConstant : Box
  {
    public BoxConstant(RectangleF rectangle) : base(rectangle) { }
    public BoxConstant(IReader reader) : base(reader) { }

    public override void Update(string name, double value) { }

    public override string Construct {
      get { return "Box.Make(" + CodeBuilder.Cs(Value) + ")"; }
    }

    protected override string BuildArguments {
      get
      {
        var x0 = CodeBuilder.Cs(Value.Left);
        var x1 = CodeBuilder.Cs(Value.Right);
        var y0 = CodeBuilder.Cs(Value.Top);
        var y1 = CodeBuilder.Cs(Value.Bottom);
        return $"{x0}, {y0}, {x1}, {y1}";
      }
    }
  }
}
