/*
 * Creates a vector along the world Z axis whose Z component equals the magnitude input. A negative
 * magnitude points the vector downward: −2 gives (0, 0, −2). Zero gives the zero vector.
 */
using Grasshopper2.Components;
using Grasshopper2.Parameters;

using Rhino.Geometry;

namespace VectorComponents.Vectors
{
  /// <summary>
  /// This component creates vectors in the world Z direction.
  /// </summary>
  [IoId("00000000-6a5e-44e1-b37f-fa3e473bb951")]
  [Author("AlexK")]
  public sealed class VectorWorldZ : Grasshopper2.Components.Component
  {
    public VectorWorldZ() : base(
      new Nomen("World Z", "Create a vector in the world Z direction.", "Vector", "Vector", 0, Grasshopper2.UI.Rank.Important)
    )
    {}

    /// <inheritdoc />
    public VectorWorldZ(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default of 1 gives the unit world Z vector.
      inputs.AddNumber("Magnitude", "M", "Vector magnitude.", Access.Item, Requirement.MustExist)
        .Set(new double[] {1.0});
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddVector("Vector", "Vc", "Vector in the world Z direction with the specified magnitude.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      double magnitude; access.GetItem(0, out magnitude);

      Vector3d vector = new Vector3d(0, 0, magnitude);
      access.SetItem(0, vector);
    }
  }
}
