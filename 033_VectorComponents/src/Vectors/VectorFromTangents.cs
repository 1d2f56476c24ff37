/*
 * Builds a unit vector from two slope ratios. The XY ratio sets the horizontal direction as the
 * rise in Y over a run of 1 in X. The Z ratio is then the rise above that unit-length horizontal
 * direction. For finite inputs the X component is always positive.
 */
using System;

using Grasshopper2.Components;
using Grasshopper2.Parameters;

using Rhino.Geometry;

using static System.Math;

namespace VectorComponents.Vectors
{
  /// <summary>
  /// This component creates a unit vector using two tangent ratios.
  /// </summary>
  [IoId("00000000-80da-4daa-8363-ffe84f55c51d")]
  [Author("AlexK")]
  public sealed class VectorFromTangents : Grasshopper2.Components.Component
  {
    public VectorFromTangents() : base(
      new Nomen("Vector From Tangents", "Create a unit vector out of two tangent ratios.", "Vector", "Vector",0, Grasshopper2.UI.Rank.Important)
    )
    {}

    /// <inheritdoc />
    public VectorFromTangents(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddNumber("XY Ratio", "XY", "Tangent ratio within the world XY plane.", Access.Item, Requirement.MustExist)
        .Set(new double[] {0});
      inputs.AddNumber("Z Ratio", "Z", "Tangent ratio perpendicular to the world XY plane.", Access.Item, Requirement.MustExist)
        .Set(new double[] {0});
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddVector("Vector", "Vc", "Unit vector out of both tangent ratios.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      double xyRatio; access.GetItem(0, out xyRatio);
      double zRatio; access.GetItem(1, out zRatio);

      // Unitizing before setting Z makes the Z ratio the tangent of the elevation. With XY = 1 and
      // Z = 0 the result is (0.707, 0.707, 0); with XY = 0 and Z = 1 it is (0.707, 0, 0.707),
      // which is 45° up.
      Vector3d vector = new Vector3d(1,xyRatio,0);
      vector.Unitize();
      vector.Z = zRatio;
      vector.Unitize();

      access.SetItem(0, vector);
    }
  }
}
