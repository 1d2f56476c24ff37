/*
 * Grasshopper components that build rotations and work with transformation data. Rotate Axis and
 * Rotate 3D read an angle and convert it from degrees when the angle input is set to degrees. They
 * build a rotation, output it, and apply it to a copy of the geometry if geometry was supplied.
 * Compound joins the fragments of several transforms into one, and Split breaks a compound into
 * single-fragment transforms. Transform applies a transform's matrix to a copy of the geometry,
 * and Inverse outputs the inverse of a transform. The hidden Rotate 3D variant takes a plain
 * radian number, requires geometry and outputs only geometry.
 */
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Types.Transforms;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace LinearXForms
{
  public class Component_RotateAxis : Grasshopper.Kernel.GH_Component
  {
    /// <summary>
    /// Whether the angle input is in degrees, captured once per solution in BeforeSolveInstance so
    /// every SolveInstance call in that solution converts the angle the same way.
    /// </summary>
    private bool m_degrees;

    public Component_RotateAxis()
      : base("Rotate Axis", "RotAx", "Rotate an object around an axis.", "Transform", "Euclidean")
    { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddGeometryParameter("Geometry", "G", "Base geometry", Grasshopper.Kernel.GH_ParamAccess.item);
      // The value is read as is and converted in SolveInstance only when the input is set to
      // degrees, so an input of 90 in degree mode becomes about 1.5708 radians.
      pManager.AddAngleParameter("Angle", "A", "Rotation angle in radians", Grasshopper.Kernel.GH_ParamAccess.item, Math.PI / 2);
      // Only the start point and unit direction of the line are used, so the default length of 10
      // does not change the rotation: the default spins about the world X axis through the origin.
      pManager.AddLineParameter("Axis", "X", "Rotation axis", Grasshopper.Kernel.GH_ParamAccess.item, new Line(Point3d.Origin, Point3d.Origin + 10.0 * Vector3d.XAxis));

      // Geometry is optional so the component can still output the rotation when nothing is
      // connected to the geometry input.
      pManager[0].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGeometryParameter("Geometry", "G", "Rotated geometry", Grasshopper.Kernel.GH_ParamAccess.item);
      pManager.AddTransformParameter("Transform", "X", "Transformation data", Grasshopper.Kernel.GH_ParamAccess.item);
    }

    protected override void BeforeSolveInstance()
    {
      // Index 1 is the angle input registered by AddAngleParameter above, so the two must stay in
      // the same order.
      m_degrees = (Params.Input[1] as Grasshopper.Kernel.Parameters.Param_Number).UseDegrees;
    }

    protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess DA)
    {
      IGH_GeometricGoo geo = null;
      // The result is ignored because geometry is optional; geo stays null when the input is
      // empty, which is checked only after the transform is output.
      DA.GetData(0, ref geo);
      
      double a = double.NaN;
      if (!DA.GetData(1, ref a))
        return;

      Line axis = Line.Unset;
      if (!DA.GetData(2, ref axis))
        return;

      // Rejects NaN and other invalid doubles before they reach the rotation.
      if (!RhinoMath.IsValidDouble(a))
        return;

      if (!axis.IsValid)
        return;

      // Example: 180 with degrees on gives RhinoMath.ToRadians(180), which is π, about 3.1416.
      if (m_degrees)
        a = RhinoMath.ToRadians(a);

      // The line's start is the centre and its unit tangent is the axis. The transform is output
      // before the geometry check, so it is produced even when no geometry is given.
      ITransform xform = new Rotation(axis.From, axis.UnitTangent, a);
      DA.SetData(1, xform);

      if (geo == null)
        return;

      // The copy is transformed rather than the input instance. The result of Transform is
      // reassigned because it returns the goo to output.
      IGH_GeometricGoo dup = geo.DuplicateGeometry();
      // ToMatrix turns the rotation into the 4x4 matrix that the goo's Transform call takes.
      dup = dup.Transform(xform.ToMatrix());
      DA.SetData(0, dup);
    }

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => XformComponents.Properties.Resources.RotateAxis_24x24;

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid => new Guid("{3AC8E589-37F5-477d-AA61-6699702C5728}");

    public override Grasshopper.Kernel.GH_Exposure Exposure => Grasshopper.Kernel.GH_Exposure.primary;
  }

  /// <summary>
  /// Hidden older Rotate 3D. Unlike the current one, its angle is a plain number always taken as
  /// radians, every input including geometry is required, and it outputs no transform.
  /// </summary>
  public class Component_Rotate3D_OBSOLETE : Grasshopper.Kernel.GH_Component
  {
    public Component_Rotate3D_OBSOLETE()
      : base("Rotate 3D", "Rot3D", "Rotate an object around a center point and an axis vector.", "Transform", "Euclidean")
    { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddGeometryParameter("Geometry", "G", "Base geometry", Grasshopper.Kernel.GH_ParamAccess.item);
      pManager.AddNumberParameter("Angle", "A", "Rotation angle in radians", Grasshopper.Kernel.GH_ParamAccess.item);
      pManager.AddPointParameter("Center", "C", "Center of rotation", Grasshopper.Kernel.GH_ParamAccess.item);
      pManager.AddVectorParameter("Axis", "X", "Axis of rotation", Grasshopper.Kernel.GH_ParamAccess.item, Vector3d.ZAxis);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGeometryParameter("Geometry", "G", "Rotated geometry", Grasshopper.Kernel.GH_ParamAccess.item);
    }

    protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess DA)
    {
      IGH_GeometricGoo geo = null;
      double a = double.NaN;
      Point3d cen = Point3d.Unset;
      Vector3d axis = Vector3d.Unset;

      // Geometry is required here; with no geometry nothing is computed or output.
      if (!DA.GetData(0, ref geo))
        return;

      if (!DA.GetData(1, ref a))
        return;

      if (!DA.GetData(2, ref cen))
        return;

      if (!DA.GetData(3, ref axis))
        return;

      if (!RhinoMath.IsValidDouble(a))
        return;

      if (!cen.IsValid)
        return;

      if (!axis.IsValid)
        return;

      // Rhino's Transform.Rotation takes the angle in radians, the axis vector and the centre
      // point, in that order.
      var xform = Transform.Rotation(a, axis, cen);

      IGH_GeometricGoo dup = geo.DuplicateGeometry();
      dup = dup.Transform(xform);
      DA.SetData(0, dup);
    }

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => XformComponents.Properties.Resources.Rotate3D_24x24;

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid => new Guid("{955D887B-C83B-4c61-BF35-DF5D4C4ABD9B}");

    /// <summary>
    /// Hidden exposure keeps this variant off the toolbar; its own Guid keeps it distinct from the
    /// current Rotate 3D, which shares its name.
    /// </summary>
    public override Grasshopper.Kernel.GH_Exposure Exposure => Grasshopper.Kernel.GH_Exposure.hidden;
  }

  public class Component_Rotate3D : Grasshopper.Kernel.GH_Component
  {
    private bool m_degrees;

    public Component_Rotate3D()
      : base("Rotate 3D", "Rot3D", "Rotate an object around a center point and an axis vector.", "Transform", "Euclidean")
    { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddGeometryParameter("Geometry", "G", "Base geometry", Grasshopper.Kernel.GH_ParamAccess.item);
      pManager.AddAngleParameter("Angle", "A", "Rotation angle in radians", Grasshopper.Kernel.GH_ParamAccess.item, Math.PI / 2);
      // With the centre defaulting to the origin and the axis to world Z, an unconnected component
      // rotates 90 degrees about the Z axis through the origin.
      pManager.AddPointParameter("Center", "C", "Center of rotation", Grasshopper.Kernel.GH_ParamAccess.item, Point3d.Origin);
      pManager.AddVectorParameter("Axis", "X", "Axis of rotation", Grasshopper.Kernel.GH_ParamAccess.item, Vector3d.ZAxis);
      pManager[0].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGeometryParameter("Geometry", "G", "Rotated geometry", Grasshopper.Kernel.GH_ParamAccess.item);
      pManager.AddTransformParameter("Transform", "X", "Transformation data", Grasshopper.Kernel.GH_ParamAccess.item);
    }

    protected override void BeforeSolveInstance()
    {
      m_degrees = (Params.Input[1] as Grasshopper.Kernel.Parameters.Param_Number).UseDegrees;
    }

    protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess DA)
    {
      IGH_GeometricGoo geo = null;
      DA.GetData(0, ref geo);
      
      double a = double.NaN;
      if (!DA.GetData(1, ref a))
        return;

      Point3d cen = Point3d.Unset;
      if (!DA.GetData(2, ref cen))
        return;

      Vector3d axis = Vector3d.Unset;
      if (!DA.GetData(3, ref axis))
        return;

      if (!RhinoMath.IsValidDouble(a))
        return;

      if (!cen.IsValid)
        return;

      if (!axis.IsValid)
        return;

      if (m_degrees)
        a = RhinoMath.ToRadians(a);

      // The axis vector is passed as given, whereas Rotate Axis passes the line's unit tangent.
      ITransform xform = new Rotation(cen, axis, a);
      DA.SetData(1, xform);

      if (geo == null)
        return;

      IGH_GeometricGoo dup = geo.DuplicateGeometry();
      dup = dup.Transform(xform.ToMatrix());
      DA.SetData(0, dup);
    }

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => XformComponents.Properties.Resources.Rotate3D_24x24;

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid => new Guid("{3DFB9A77-6E05-4016-9F20-94F78607D672}");

    public override Grasshopper.Kernel.GH_Exposure Exposure => Grasshopper.Kernel.GH_Exposure.primary;
  }

  public class Component_CompoundTransforms : Grasshopper.Kernel.GH_Component
  {
    public Component_CompoundTransforms()
      : base("Compound", "Comp", "Compound two transformations.", "Transform", "Util")
    { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddTransformParameter("Transforms", "T", "Transformations to compound", Grasshopper.Kernel.GH_ParamAccess.list);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddTransformParameter("Compound", "X", "Compound transformation", Grasshopper.Kernel.GH_ParamAccess.item);
    }

    protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess DA)
    {
      // Read input parameters
      List<GH_Transform> transforms = new List<GH_Transform>();

      // With no transforms at all, the component stops and outputs nothing.
      if (!DA.GetDataList(0, transforms))
        return;

      // Starts empty; fragments from every input are appended to this one transform.
      GH_Transform gh_transform = new GH_Transform();

      // Fragments keep input order: inputs A with fragments a1, a2 and B with b1 give the compound
      // a1, a2, b1. Null inputs and null fragments are skipped by the ?. checks.
      foreach (GH_Transform xform in transforms)
      {
        List<ITransform> fragments = xform?.CompoundTransforms;
        if (fragments != null)
        {
          foreach (ITransform fragment in fragments)
          {
            // Each fragment is duplicated so the output holds its own fragment instances rather
            // than the inputs' ones.
            ITransform frag = fragment?.Duplicate();
            if (frag != null)
              gh_transform.CompoundTransforms.Add(frag);
          }
        }
      }

      // Cached data on the goo is cleared after its fragment list was filled directly.
      gh_transform.ClearCaches();
      DA.SetData(0, gh_transform);
    }

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override System.Guid ComponentGuid => new Guid("{CA80054A-CDE0-4f69-A132-10502B24866D}");

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => XformComponents.Properties.Resources.CompoundTransformation_24x24;

    public override Grasshopper.Kernel.GH_Exposure Exposure => Grasshopper.Kernel.GH_Exposure.primary;
  }

  public class Component_SplitTransforms : Grasshopper.Kernel.GH_Component
  {
    public Component_SplitTransforms()
      : base("Split", "Split", "Split a compound transformation into fragments.", "Transform", "Util")
    { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddTransformParameter("Transform", "T", "Compound transformation", Grasshopper.Kernel.GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddTransformParameter("Fragments", "F", "Fragments making up the compound transformation", Grasshopper.Kernel.GH_ParamAccess.list);
    }

    protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess DA)
    {
      // Read input parameters
      GH_Transform gh_transform = null;

      if (!DA.GetData(0, ref gh_transform))
        return;

      List<GH_Transform> transforms = new List<GH_Transform>();

      // Each fragment becomes its own single-fragment transform, so the output count equals the
      // fragment count, and a transform with no fragments yields an empty list.
      foreach (ITransform transform in gh_transform.CompoundTransforms)
      {
        GH_Transform xform = new GH_Transform();

        // The duplicate keeps the output fragments separate from those held by the input
        // transform.
        xform.CompoundTransforms.Add(transform.Duplicate());
        xform.ClearCaches();
        transforms.Add(xform);
      }

      DA.SetDataList(0, transforms);
    }

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override System.Guid ComponentGuid => new Guid("{915F8F93-F5D1-4a7b-AECB-C327BAB88FFB}");

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => XformComponents.Properties.Resources.SplitTransformation_24x24;

    public override Grasshopper.Kernel.GH_Exposure Exposure => Grasshopper.Kernel.GH_Exposure.primary;
  }

  public class Component_ApplyTransform : Grasshopper.Kernel.GH_Component
  {
    public Component_ApplyTransform()
      : base("Transform", "Transform", "Transform an object.", "Transform", "Util")
    { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddGeometryParameter("Geometry", "G", "Base geometry", Grasshopper.Kernel.GH_ParamAccess.item);
      pManager.AddTransformParameter("Transform", "T", "Transformation", Grasshopper.Kernel.GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGeometryParameter("Geometry", "G", "Transformed geometry", Grasshopper.Kernel.GH_ParamAccess.item);
    }

    protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess DA)
    {
      IGH_GeometricGoo geo = null;

      if (!DA.GetData(0, ref geo))
        return;

      GH_Transform gh_transform = null;

      if (!DA.GetData(1, ref gh_transform))
        return;

      IGH_GeometricGoo dup = geo.DuplicateGeometry();
      // Value is the combined matrix of the transform; the input geometry itself is left as is
      // because only the copy is transformed.
      dup = dup.Transform(gh_transform.Value);
      DA.SetData(0, dup);
    }

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override System.Guid ComponentGuid => new Guid("{610E689B-5ADC-47b3-AF8F-E3A32B7EA341}");

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => XformComponents.Properties.Resources.ApplyTransform_24x24;

    public override Grasshopper.Kernel.GH_Exposure Exposure => Grasshopper.Kernel.GH_Exposure.secondary;
  }

  public class Component_InverseTransform : Grasshopper.Kernel.GH_Component
  {
    public Component_InverseTransform()
      : base("Inverse Transform", "Inverse", "Invert a transformation.", "Transform", "Util")
    { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddTransformParameter("Transform", "T", "Transformation to inverse", Grasshopper.Kernel.GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddTransformParameter("Transform", "T", "Inversed transformation", Grasshopper.Kernel.GH_ParamAccess.item);
    }

    protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess DA)
    {
      // Read input parameters
      GH_Transform gh_xform = null;

      if (!DA.GetData(0, ref gh_xform))
        return;

      // The inverse is computed entirely by GH_Transform.GetInverse; this component only passes
      // its result on.
      GH_Transform gh_inv = gh_xform.GetInverse();

      DA.SetData(0, gh_inv);
    }

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override System.Guid ComponentGuid => new Guid("{51F61166-7202-45aa-9126-3D83055B269E}");

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => XformComponents.Properties.Resources.InverseTransform_24x24;

    public override Grasshopper.Kernel.GH_Exposure Exposure => Grasshopper.Kernel.GH_Exposure.secondary;
  }
}
