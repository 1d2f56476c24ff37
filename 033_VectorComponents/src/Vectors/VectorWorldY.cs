/*
 * Creates a vector along the world Y axis whose Y component equals the magnitude input. A negative
 * magnitude points the vector the other way: −2 gives (0, −2, 0). Zero gives the zero vector.
 */
using Grasshopper2.Components;
using Grasshopper2.Parameters;

using Rhino.Geometry;

namespace VectorComponents.Vectors
{
  /// <summary>
  /// This component creates vectors in the world Y direction.
  /// </summary>
  [IoId("00000000-704f-48c6-a251-78576e507179")]
  [Author("AlexK")]
  public sealed class VectorWorldY : Grasshopper2.Components.Component
  {
    public VectorWorldY() : base(
      new Nomen("World Y", "Create a vector in the world Y direction.", "Vector", "Vector", 0, Grasshopper2.UI.Rank.Important)
    )
    {}

    /// <inheritdoc />
    public VectorWorldY(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default of 1 gives the unit world Y vector.
      inputs.AddNumber("Magnitude", "M", "Vector magnitude.", Access.Item, Requirement.MustExist)
        .Set(new double[] {1.0});
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddVector("Vector", "Vc", "Vector in the world Y direction with the specified magnitude.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      double magnitude; access.GetItem(0, out magnitude);

      Vector3d vector = new Vector3d(0, magnitude, 0);
      access.SetItem(0, vector);
    }
  }
}
