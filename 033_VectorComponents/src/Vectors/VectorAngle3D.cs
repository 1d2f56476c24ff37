/*
 * Measures the angle between two vectors and reports it both as the smaller angle and as the angle
 * that completes the full turn. Both inputs go through VerifyUnitVector first.
 * Vector3d.VectorAngle then gives the primary angle in radians, and the reflex angle is 2π minus
 * it.
 */
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Numeric;

using Rhino.Geometry;

namespace VectorComponents.Vectors
{
  /// <summary>
  /// This component measures the angle between vectors in 3D.
  /// </summary>
  [IoId("00000000-cbdf-45df-8769-d015dcf6db92")]
  [Author("AlexK")]
  public sealed class VectorAngle3D : Grasshopper2.Components.Component
  {
    public VectorAngle3D() : base(
      new Nomen("Vector Angle 3D", "Measure the angle between vectors in 3D.", "Vector", "Vector",5,Grasshopper2.UI.Rank.Normal)
    )
    {}

    /// <inheritdoc />
    public VectorAngle3D(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddVector("First Vector", "Va", "First vector for angle measurement.", Access.Item, Requirement.MustExist);
      inputs.AddVector("Second Vector", "Vb", "Second vector for angle measurement.",Access.Item, Requirement.MustExist);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddAngle("Primary Angle", "Ap", "Primary, or smallest, angle between vectors.",Access.Item);
      outputs.AddAngle("Reflex Angle", "Ar", "Reflex, or largest, angle between vectors.", Access.Item);
    }

    protected override void Process(IDataAccess DA)
    {
      Vector3d vectorA; DA.GetItem(0, out vectorA);
      Vector3d vectorB; DA.GetItem(1, out vectorB);

      // Each vector is passed by reference with a label naming which input it is, before any
      // measuring.
      DA.VerifyUnitVector(ref vectorA,"first");
      DA.VerifyUnitVector(ref vectorB, "second");

      double angle = Rhino.Geometry.Vector3d.VectorAngle(vectorA, vectorB);

      DA.SetItem(0, Angle.FromRadians(angle));
      // The reflex angle completes the full turn. A primary angle of 90° gives 270°, and parallel
      // vectors give 0° and 360°.
      DA.SetItem(1, Angle.FromRadians(Rhino.RhinoMath.TwoPI - angle));
    }
  }
}
