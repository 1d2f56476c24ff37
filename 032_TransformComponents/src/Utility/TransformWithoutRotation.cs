using System;

using Grasshopper2.Components;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace TransformComponents.Utility
{
  /// <summary>
  /// Apply transformation to a shape, excluding shapes rotation from transformation.
  /// </summary>
  [IoId("00000000-a101-4d71-9f5e-452374391b16")]
  [Grasshopper2.Author("ObleDor")]
  public sealed class TransformWithoutRotation : Component
  {
    /// <summary>
    /// Initialise a new instance of the <see cref="TransformWithoutRotation"/> component.
    /// </summary>
    public TransformWithoutRotation()
      : base(new Nomen("Transform Without Rotate", "Transform a shape and its meta data with a given transformation, while retaining the original orientation.", "Transform", "Util", 0, Rank.Vital))
    {
    }
    /// <summary>
    /// Initialise a new instance of the <see cref="TransformWithoutRotation"/> component.
    /// </summary>
    /// <param name="reader">Data source.</param>
    public TransformWithoutRotation(IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Shape to transform.");
      inputs.AddTransform("Transformation", "Tr", "Transformation to apply.");
    }
    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Shape", "Sh", "Transformed shape.");
    }

    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
      access.GetIPearWithTypeAssistant(0, out var shape, out var assistant);
      access.GetTransform(1, out var transformation);

      // Scaling and translation are built around the bounding-box centre, so shapes without a
      // bounding box are passed through unchanged, with an error.
      if (!assistant.ZupportsBoundingBox)
      {
        access.AddError("Unsupported data.", "The '" + access.NameIn(0) + "' input contains a value without a known bounding box metric.");
        access.SetPear(0, shape);
        return;
      }

      var shapeBBoxCenter = assistant.BoundingBox(shape.Item).Center;
      
      if(!shapeBBoxCenter.IsValid)
      {
        access.AddError("Invalid data.", "The '" + access.NameIn(0) + "' input contains a value without a valid bounding box.");
        access.SetPear(0, shape);
        return;
      }

      // The centre and the six points one unit away along ±X, ±Y and ±Z are pushed through the
      // transform. Index 0 is the moved centre; pairs 1–2, 3–4 and 5–6 are the X, Y and Z arms.
      var control = TransformBase(transformation, shapeBBoxCenter);

      // Averaging the two arm distances per axis gives a scale for that axis that ignores
      // rotation. For example, arms of length 2 and 2 give uMean = 2, whatever the direction they
      // now point.
      var uMean = Grasshopper2.Maths.Mean(Grasshopper2.Maths.MeanKind.Arithmetic, [control[0].DistanceTo(control[1]), control[0].DistanceTo(control[2])]);
      var vMean = Grasshopper2.Maths.Mean(Grasshopper2.Maths.MeanKind.Arithmetic, [control[0].DistanceTo(control[3]), control[0].DistanceTo(control[4])]);
      var wMean = Grasshopper2.Maths.Mean(Grasshopper2.Maths.MeanKind.Arithmetic, [control[0].DistanceTo(control[5]), control[0].DistanceTo(control[6])]);

      // Values within 1e-8 of 1 are snapped to exactly 1 so that rounding noise does not introduce
      // a tiny scale.
      if (Math.Abs(uMean - 1.0) < 1e-8)
        uMean = 1.0;

      if (Math.Abs(vMean - 1.0) < 1e-8)
        vMean = 1.0;

      if (Math.Abs(wMean - 1.0) < 1e-8)
        wMean = 1.0;

      // The scale is taken in a world-aligned plane at the centre, so orientation is kept. The
      // combined transform zV * Z scales about the original centre first and then translates.
      var Z = Transform.Scale(new Plane(shapeBBoxCenter, Vector3d.XAxis, Vector3d.YAxis), uMean, vMean, wMean);
      var zV = Transform.Translation(control[0] - shapeBBoxCenter);

      transformation = zV * Z;

      access.SetPear(0, access.TryTransform(shape, transformation));
    }

    internal static Point3d[] TransformBase(Transform transform, Point3d pivot)
    {
      var TMesh = new Point3d[]
      {
        pivot,
        pivot - Vector3d.XAxis, pivot + Vector3d.XAxis,
        pivot - Vector3d.YAxis, pivot + Vector3d.YAxis,
        pivot - Vector3d.ZAxis, pivot + Vector3d.ZAxis
      };

      return transform.TransformList(TMesh);
    }
  }
}
