/*
 * Creates the vector pointing from a start point to an end point and tags it with the start point.
 * For example, A = (1, 0, 0) and B = (4, 4, 0) give (3, 4, 0). Equal points give the zero vector.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;

using Rhino.Geometry;

using static Grasshopper2.Data.Meta.StandardNames.Display;

namespace VectorComponents.Vectors
{
  /// <summary>
  /// This component creates a vector using 2 points.
  /// </summary>
  [IoId("00000000-2EC6-43C7-9E84-EE09549D5111")]
  [Author("AlexK")]
  public sealed class VectorFrom2Points : Grasshopper2.Components.Component
  {
    public VectorFrom2Points() : base(
      new Nomen("Vector From 2 Points", "Create a vector between two points.", "Vector", "Vector",0, Grasshopper2.UI.Rank.Obscure)
    )
    {}

    /// <inheritdoc />
    public VectorFrom2Points(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPoint("Start Point", "A", "Vector start point.", Access.Item,Requirement.MustExist);
      inputs.AddPoint("End Point", "B", "Vector end point.", Access.Item, Requirement.MustExist);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddVector("Vector", "Vc", "Vector from A to B.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      Point3d pointA; access.GetItem(0, out pointA);
      Point3d pointB; access.GetItem(1, out pointB);

      // The start point is stored under the display anchor key and goes out with the vector as a
      // Pear. The vector therefore carries where it begins, not only its direction and length.
      MetaData metaData = MetaData.Empty.Add(Anchor, pointA);
      Pear<Vector3d> vector = Pear<Vector3d>.Create(pointB - pointA, metaData);
      access.SetPear(0, vector);
    }
  }
}
