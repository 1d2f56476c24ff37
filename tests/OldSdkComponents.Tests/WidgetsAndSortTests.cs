/*
 * Checks three things. Sort list takes the strings it reorders from data stored on its parameter
 * as well as from a wire. The angular widget solves with all five inputs wired. The curve widget's
 * bounding box still covers the runs that stored a drag curve when one run in between returned
 * early.
 */
using System;
using System.Linq;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using MathComponents.ArrayComponents;
using Rhino;
using Rhino.Geometry;
using XformComponents.Widget;

namespace OldSdkComponents.Tests
{
  /// <summary>Parts 046 and 048: sort list, angular and curve widgets.</summary>
  public class WidgetsAndSortTests
  {
    [Fact]
    public void SortListSortsStoredValuesWithTheirKeys()
    {
      var component = new Component_SortList();
      ((Param_GenericObject)component.Params.Input[1]).SetPersistentData("L", "XS", "M");
      Solve.Run(component, (0, new[] { 25.0, 1.0, 10.0 }));

      Assert.Equal(new[] { "XS", "M", "L" }, component.Output(1).Select(x => x.ToString()));
    }

    [Fact]
    public void AngularWidgetWithAllInputsWiredSolves()
    {
      RhinoDoc.ActiveDoc = RhinoDoc.CreateHeadless(null);
      // The inputs are, by index, a plane, 2.0, the domain 0 to pi, 1.0 and a colour. The expected
      // output is pi / 2, the middle of that domain, to two decimals.
      var component = Solve.Run(new AngularWidgetComponent(), (0, Plane.WorldXY), (1, 2.0), (2, new Interval(0, Math.PI)), (3, 1.0), (4, System.Drawing.Color.Red));

      Assert.Equal(Math.PI / 2, ((GH_Number)component.Output(0).Single()).Value, 2);
    }

    [Fact]
    public void CurveWidgetBoundsSkipARunThatReturnedEarly()
    {
      RhinoDoc.ActiveDoc = RhinoDoc.CreateHeadless(null);
      var curve = new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0));
      // The middle domain is empty, so that run stores no drag curve.
      var component = Solve.Run(new CurveWidgetComponent(), (0, curve), (1, new[] { new Interval(0, 4), new Interval(1, 1), new Interval(0, 4) }));

      // The box must still reach x = 10, the end of the line, from the first and third runs.
      var box = component.GetBoundingBox(RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport, 1.0);
      Assert.Equal(new Point3d(10, 0, 0), box.Max);
    }
  }
}
