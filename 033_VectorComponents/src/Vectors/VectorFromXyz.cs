/*
 * Builds a vector directly from its three numeric components, with no scaling or normalising.
 * Every component defaults to 0, so the component gives the zero vector until a value is supplied.
 */
using Grasshopper2.Components;
using Grasshopper2.Parameters;

using Rhino.Geometry;

namespace VectorComponents.Vectors
{
  /// <summary>
  /// This component creates a vector using x, y and z components.
  /// </summary>
  [IoId("00000000-2a71-4e16-b773-cd8282ff692d")]
  [Author("AlexK")]
  public sealed class VectorFromXyz : Grasshopper2.Components.Component
  {
    public VectorFromXyz() : base(
      new Nomen("Vector XYZ", "Create a vector from three numeric components.", "Vector", "Vector",0, Grasshopper2.UI.Rank.Obscure)
    )
    {}

    /// <inheritdoc />
    public VectorFromXyz(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddNumber("X Component", "X", "Vector x component.", Access.Item, Requirement.MustExist)
        .Set(new double[] {0});
      inputs.AddNumber("Y Component", "Y", "Vector y component.", Access.Item, Requirement.MustExist)
        .Set(new double[] {0});
      inputs.AddNumber("Z Component", "Z", "Vector z component.", Access.Item, Requirement.MustExist)
        .Set(new double[] {0});
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddVector("Vector", "Vc", "Vector with $(x,y,z)$ components.", Access.Item);
    }

    protected override void Process(IDataAccess DA)
    {
      double x; DA.GetItem(0, out x);
      double y; DA.GetItem(1, out y);
      double z; DA.GetItem(2, out z);

      // The values are used exactly as given. For example, 1, 2 and 3 produce the vector (1, 2,
      // 3), whose length is about 3.742.
      Vector3d vector = new Vector3d(x, y, z);
      DA.SetItem(0, vector);
    }
  }
}
