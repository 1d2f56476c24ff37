/*
 * Makes a surface from three or four corner points using RhinoCommon's
 * NurbsSurface.CreateFromCorners. Whether the optional fourth point can be read decides between
 * the four-point and three-point overloads.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform;

[Author("ObleDor")]
[IoId("00000000-bde0-43e0-8dbb-fd45d857402c")]
public sealed class SurfaceFromCorners : Component
{
  public SurfaceFromCorners()
    : base(new Nomen("Surface From Corners", "Create a surface from three or four corner points.", "Surface", "Freeform", 1, Rank.Vital))
  {
  }

  public SurfaceFromCorners(IReader reader)
    : base(reader)
  {
  }

  /// <summary>
  /// The casts expose Set, which stores default points. The defaults are the unit square corners,
  /// except the fourth, which is raised to z = 1, so the default surface is not planar.
  /// </summary>
  protected override void AddInputs(InputAdder inputs)
  {
    ((Parameter<Point3d>)inputs.AddPoint("First Corner", "C1", "First corner of surface.", Access.Item, Requirement.MustExist)).Set(new[] { new Point3d(0.0, 0.0, 0.0) });
    ((Parameter<Point3d>)inputs.AddPoint("Second Corner", "C2", "Second corner of surface.", Access.Item, Requirement.MustExist)).Set(new[] { new Point3d(1.0, 0.0, 0.0) });
    ((Parameter<Point3d>)inputs.AddPoint("Third Corner", "C3", "Third corner of surface.", Access.Item, Requirement.MustExist)).Set(new[] { new Point3d(1.0, 1.0, 0.0) });
    ((Parameter<Point3d>)inputs.AddPoint("Fourth Corner", "C4", "Optional fourth corner of surface.", Access.Item, Requirement.MayBeMissing)).Set(new[] { new Point3d(0.0, 1.0, 1.0) });
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddSurface("Surface", "Sf", "Surface with specified corners.", Access.Item);
  }

  protected override void Process(IDataAccess access)
  {
    // The first three reads go unchecked because those inputs are MustExist.
    access.GetItem<Point3d>(0, out var corner1);
    access.GetItem<Point3d>(1, out var corner2);
    access.GetItem<Point3d>(2, out var corner3);
    // The boolean returned for C4 alone picks the overload.
    if (access.GetItem<Point3d>(3, out var corner4))
      access.SetItem(0, Rhino.Geometry.NurbsSurface.CreateFromCorners(corner1, corner2, corner3, corner4));
    else
      access.SetItem(0, Rhino.Geometry.NurbsSurface.CreateFromCorners(corner1, corner2, corner3));
  }
}
