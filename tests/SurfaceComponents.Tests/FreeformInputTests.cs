/*
 * Checks that freeform surface components report unusable input as a message rather than faulting,
 * and that Patch Edges warns when no boundary matches. Each test sets inputs through Set, solves
 * in a document, then reads the component's messages.
 */
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;
using SurfaceComponents.Freeform;
using static SurfaceComponentsTests.Solve;

#pragma warning disable CS0612 // the obsolete sweeps still solve the documents that hold them

namespace SurfaceComponentsTests
{
  /// <summary>Freeform surfaces given inputs they cannot use.</summary>
  public class FreeformInputTests
  {
    /// <summary>
    /// The cast to the untyped Parameter lets values of any type, such as a partial annulus, line
    /// or rectangle, be set on an input.
    /// </summary>
    static void Set(IParameter p, params object[] values) => ((Parameter)p).Set(values);

    [Fact]
    public void ObsoleteSweepReportsARailThatIsNoCurve()
    {
      // A partial annulus without area has no Rhino curve.
      var rail = new PartialAnnulus(Plane.WorldXY, 1, 1, 0.5);
      var line = new Line(0, 0, 0, 0, 0, 1);
      foreach (var sweep in new Component[] { new SweepFromRail_OBSOLETE(), new SweepFromRails_OBSOLETE() })
      {
        // Only input 1 gets the annulus as its rail; every other input gets the line, so only
        // input 1's message is expected.
        for (int i = 0; i < sweep.Parameters.InputCount; i++)
          Set(sweep.Parameters.Input(i), i == 1 ? rail : line);
        Document(sweep);
        Assert.Null(sweep.State.FaultException);
        Assert.Contains($"The '{sweep.Parameters.Input(1).DisplayName}' input contains the wrong data.", Messages(sweep));
      }
    }

    [Fact]
    public void PatchEdgesWarnsWhenNoBoundaryTakesTheDefaultTangency()
    {
      var patch = new PatchEdges();
      // The rectangle lies at height 5 while the surface's corners lie at height 0, so no surface
      // edge can coincide with it.
      Set(patch.Parameters.Input(0), new Rectangle3d(new Plane(new Point3d(0, 0, 5), Vector3d.ZAxis), 1, 1));
      Set(patch.Parameters.Input(1), Rhino.Geometry.NurbsSurface.CreateFromCorners(new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0), new Point3d(0, 1, 0)));
      Document(patch);
      Assert.Contains("No Edges Matched", Messages(patch));
    }
  }
}
