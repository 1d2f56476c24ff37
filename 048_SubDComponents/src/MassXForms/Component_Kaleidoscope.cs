/*
 * Builds a kaleidoscope pattern by rotating geometry in equal steps about the plane's Z axis and
 * also mirroring every odd step, so neighbouring copies face each other. SolveInstance validates
 * the plane and the segment count, and uses a point when no geometry is given. It then emits one
 * combined transform and one transformed duplicate per segment, in matching order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Types.Transforms;
using XformComponents.Properties;

// ReSharper disable once CheckNamespace
namespace MassXForms
{
  public class Component_Kaleidoscope : GH_Component
  {
    public Component_Kaleidoscope()
      : base("Kaleidoscope", "KScope", "Apply a kaleidoscope transformation to an object.",
        "Transform", "Array")
    { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddGeometryParameter("Geometry", "G", "Base geometry", GH_ParamAccess.item);
      pManager.AddPlaneParameter("Plane", "P", "Kaleidoscope plane", GH_ParamAccess.item, Plane.WorldXY);
      pManager.AddIntegerParameter("Segments", "S", "Kaleidoscope segments.", GH_ParamAccess.item, 10);
      pManager[0].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGeometryParameter("Geometry", "G", "Mirrored geometry", GH_ParamAccess.list);
      pManager.AddTransformParameter("Transform", "X", "Transformation data", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      IGH_GeometricGoo geometry = null;
      DA.GetData(0, ref geometry);

      Plane plane = Plane.Unset;
      if (!DA.GetData(1, ref plane)) return;
      if (!plane.IsValid) return;

      int segments = 0;
      if (!DA.GetData(2, ref segments)) return;
      // Zero or negative counts are rejected before the step angle 2π/segments is computed.
      if (segments <= 0)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Segment count must be larger than zero");
        return;
      }

      var xforms   = new List<GH_Transform>(segments);
      var geometry_list = new List<IGH_GeometricGoo>(segments);

      // With no geometry, a point 10 units along the plane's x-axis is arrayed instead, so
      // transforms are still produced and the mirror planes have a direction.
      if (geometry == null) geometry = new GH_Point(plane.PointAt(10.0, 0.0, 0.0));

      if (segments == 1)
      {
        // One segment means no rotation or mirror: the identity transform and the input geometry
        // itself, not a duplicate, are returned.
        xforms.Add(new GH_Transform(new Identity()));
        geometry_list.Add(geometry);

        DA.SetDataList(0, geometry_list);
        DA.SetDataList(1, xforms);
        return;
      }

      double  rad = (2.0 * Math.PI) / segments;

      // The mirror direction comes from the centre of the geometry's bounding box, projected onto
      // the plane.
      Point3d cen = geometry.Boundingbox.Center;
      cen = plane.ClosestPoint(cen);

      for (int i = 0; i < segments; i++)
      {
        Transform xrm = Transform.Rotation(i * rad, plane.ZAxis, plane.Origin);
        Transform mir = Transform.Identity;
        // Odd segments are mirrored across the plane through the origin that contains both the
        // rotated centre and the Z axis. For example, with 4 segments copy 1 is turned 90° and
        // then flipped across the vertical plane through its own rotated centre.
        if (i % 2 == 1)
        {
          Point3d pt = cen;
          pt.Transform(xrm);
          Vector3d vec = pt - plane.Origin;
          mir = Transform.Mirror(new Plane(plane.Origin, vec, plane.ZAxis));
        }

        // mir * xrm applies the rotation first and the mirror second; even segments keep mir as
        // the identity, so xall is the plain rotation.
        Transform xall = mir * xrm;
        xforms.Add(new GH_Transform(xall));
        var geo = geometry.DuplicateGeometry();
        geo = geo.Transform(xall);
        geometry_list.Add(geo);
      }

      DA.SetDataList(0, geometry_list);
      DA.SetDataList(1, xforms);
    }

    public override GH_Exposure Exposure => GH_Exposure.secondary | GH_Exposure.obscure;

    public override Guid ComponentGuid => new Guid("{B90EAA92-6E38-4054-A915-AFCF486224B3}");
    protected override Bitmap Icon => Resources.Kaleidoscope_24x24;
  }
}
