/*
 * Turns an input vector into a vector perpendicular to it, using the CreatePerpendicular extension
 * from Grasshopper2.Extensions. The default input is the world Z axis, carrying an anchor at the
 * origin.
 */
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Extensions;

using Rhino.Geometry;

namespace VectorComponents.Vectors
{
  /// <summary>
  /// This component constructs a perpendicular vector to an input vector.
  /// </summary>
  [IoId("00000000-558e-4bb0-8146-5eb14618fab3")]
  [Author("AlexK")]
  public sealed class VectorPerpendicular : Grasshopper2.Components.Component
  {
    public VectorPerpendicular() : base(
      new Nomen("Perpendicular Vector", "Construct the perpendicular to a vector.", "Vector", "Vector", 1, Grasshopper2.UI.Rank.Important)
    )
    {}

    /// <inheritdoc />
    public VectorPerpendicular(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // This metadata belongs only to the default value set below. Vectors supplied from outside
      // keep whatever metadata they arrive with.
      MetaData metaData = MetaData.Empty.Add(StandardNames.Display.Anchor, Rhino.Geometry.Point3d.Origin);
      inputs.AddVector("Vector", "Vc", "Input Vector.", Access.Item, Requirement.MustExist)
        .Set(new Grasshopper2.Data.Pear<Vector3d>[] { Grasshopper2.Data.Pear<Vector3d>.Create(Vector3d.ZAxis,metaData) });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddVector("Vector", "Pr", "Vector perpendicular to the input vector.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      Vector3d vector; access.GetItem(0, out vector);
      // The result comes entirely from the CreatePerpendicular extension; only the vector value of
      // the input is passed to it.
      access.SetItem(0, vector.CreatePerpendicular());
    }
  }
}
