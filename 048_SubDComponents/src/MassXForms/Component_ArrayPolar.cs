/*
 * Copies one geometry item around the Z axis of a plane, producing one rotation transform per copy
 * and the rotated duplicates. BeforeSolveInstance reads the angle unit of the sweep input once per
 * solution. SolveInstance then reads the plane, count and sweep, converts the sweep to radians if
 * needed, and fills both output lists in step, one entry per index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Types.Transforms;
using XformComponents.Properties;

// ReSharper disable once CheckNamespace
namespace MassXForms
{
  public class Component_ArrayPolar : GH_Component
  {
    /// <summary>
    /// True when the sweep input is set to degrees; it is refreshed before each solution so every
    /// SolveInstance call sees the current unit.
    /// </summary>
    private bool m_degrees;
    
    public Component_ArrayPolar()
      : base("Polar Array", "ArrPolar", "Create a polar array of geometry.",
        "Transform", "Array")
    { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddGeometryParameter("Geometry", "G", "Base geometry", GH_ParamAccess.item);
      pManager.AddPlaneParameter("Plane", "P", "Polar array plane", GH_ParamAccess.item, Plane.WorldXY);
      pManager.AddIntegerParameter("Count", "N", "Number of elements in array.", GH_ParamAccess.item, 10);
      pManager.AddAngleParameter("Sweep", "A", "Sweep angle in radians (counter-clockwise, starting from plane x-axis)", GH_ParamAccess.item, 2.0 * Math.PI);
      // Geometry may be left out: the rotations are still output, with null entries in the
      // geometry list.
      pManager[0].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGeometryParameter("Geometry", "G", "Arrayed geometry", GH_ParamAccess.list);
      pManager.AddTransformParameter("Transform", "X", "Transformation data", GH_ParamAccess.list);
    }

    protected override void BeforeSolveInstance()
    {
      // Input 3 is registered as an angle parameter, so the cast to Param_Number reaches its
      // UseDegrees flag.
      m_degrees = (Params.Input[3] as Param_Number).UseDegrees;
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      IGH_GeometricGoo geometry = null;
      DA.GetData(0, ref geometry);

      Plane plane = Plane.Unset;
      if (!DA.GetData(1, ref plane)) return;
      if (!plane.IsValid) return;

      int count = 0;
      if (!DA.GetData(2, ref count)) return;

      double sweep = 0.0;
      if (!DA.GetData(3, ref sweep)) return;
      if (m_degrees) sweep = RhinoMath.ToRadians(sweep);

      var xforms   = new List<GH_Transform>(count);
      var geo_list = new List<IGH_GeometricGoo>(count);

      for (int i = 0; i < count; i++)
      {
        // Each angle is i/count of the sweep, so the last copy stops one step short of the sweep.
        // For example, count 4 with sweep 2π gives 0, π/2, π and 3π/2, and no copy lands on the
        // first. A count of 0 gives empty lists.
        double frac = ((double)i) / count;
        frac *= sweep;
        ITransform xrm = new Rotation(plane.Origin, plane.ZAxis, frac);

        xforms.Add(new GH_Transform(xrm));

        if (geometry != null)
        {
          // Each copy transforms a fresh duplicate, so the input geometry is left untouched.
          var geo = geometry.DuplicateGeometry();
          geo = geo.Transform(xrm.ToMatrix());
          geo_list.Add(geo);
        }
        else
        {
          // The null entry keeps geometry index i aligned with transform index i.
          geo_list.Add(null);
        }
      }

      DA.SetDataList(0, geo_list);
      DA.SetDataList(1, xforms);
    }

    public override GH_Exposure Exposure => GH_Exposure.primary;

    public override Guid ComponentGuid => new Guid("{FCA5AD7E-ECAC-401D-A357-EDDA0A251CBC}");

    protected override Bitmap Icon => Resources.PolarArray_24x24;
  }
}
