/*
 * Editor for PolynomialFunction that shows the polynomial as draggable sample points. The
 * constructor places one point per coefficient, taken from ToPoints. CreateFromArguments refits a
 * polynomial through the current point positions with FromPoints. Points can be added or removed,
 * so the point count sets the degree: n points give degree n - 1.
 */
using System.Linq;
using Eto.Forms;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard
{
  [IoId("00000000-4b8b-4fff-91c5-5c5137ee2468")]
  internal sealed class PolynomialFunctionUi : FunctionUi<PolynomialFunction>
  {
    public PolynomialFunctionUi(PolynomialFunction function) : base(function, AbstractIcon.FromName("PolynomialFunction"))
    {
      var n = new Nomen("Sample", "A sample coordinate for the polynomial.");
      var c = function.ToPoints();
      for (int i = 0; i < c.Length; i++)
      {
        // Argument index i holds sample i, at x = i.
        Arguments.AddVector(i, n, c[i]);
      }
    }

    public PolynomialFunctionUi(IReader reader) : base(reader)
    {
    }
    protected override PolynomialFunction CreateFromArguments()
    {
      return PolynomialFunction.FromPoints(
        Arguments.AllVectors.ToArray().Convert(static v => v.Location));
    }

    protected override bool VariableArguments => true;
    protected override bool CanRemoveVector(VectorArgument vector)
    {
      // At least one sample must remain, so a fit always has data. One sample gives a constant.
      return Arguments.VectorCount > 1;
    }

    #region menu
    public override void PopulateMenu(ContextMenu menu, Point2d coordinate, Argument parameter)
    {
      var notation = Cmd.Create("Notation", "Write polynomial notation to the Rhino command history.", NotationClickHandler);
      // Inserted at position 0, so the command appears first in the context menu.
      menu.Items.Add(notation, 0);
    }
    private void NotationClickHandler(object sender, System.EventArgs eventArgs)
    {
      RhinoApp.WriteLine("Polynomial: " + Func.Notation);
    }
    #endregion
  }
}
