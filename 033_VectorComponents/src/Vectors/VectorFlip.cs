/*
 * Reverses a vector by negating each of its components. For example, (1, -2, 3) becomes (-1, 2,
 * -3). A zero vector stays zero.
 */
using Grasshopper2.Components;
using Grasshopper2.Parameters;

using Rhino.Geometry;

namespace VectorComponents.Vectors
{
  /// <summary>
  /// This component flips a vector to its opposite side.
  /// </summary>
  [IoId("00000000-1dff-45db-866d-8081830136cd")]
  [Author("AlexK")]
  public sealed class VectorFlip : Grasshopper2.Components.Component
  {
    public VectorFlip() : base(
      new Nomen("Flip Vector","Reverse the direction of a vector.", "Vector", "Vector",1,Grasshopper2.UI.Rank.Normal)
    )
    {}

    /// <inheritdoc />
    public VectorFlip(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddVector("Vector", "Vc", "Vector to flip.", Access.Item, Requirement.MustExist);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddVector("Vector", "Vc", "Flipped vector.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      Vector3d vector; access.GetItem(0, out vector);
      // Only the vector is negated; no other data read from the input is carried into the output.
      access.SetItem(0, -vector);
    }
  }
}
