/*
 * Samples a field at one point and returns the vector found there. It attaches the sampling point
 * as the vector's display anchor, so the result is drawn where it was measured. Without inputs it
 * samples a constant world-Z field at the origin.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Fields;

using Rhino.Geometry;

using static Grasshopper2.Data.Meta.StandardNames.Display;

namespace VectorComponents.Vectors
{
  /// <summary>
  /// This component extracts vectors from steady state vector fields.
  /// </summary>
  [IoId("00000000-f5b9-4eb5-8899-222a7400a991")]
  [Author("AlexK")]
  public sealed class VectorFromField : Grasshopper2.Components.Component
  {
    public VectorFromField() : base(
      new Nomen("Vector From Field", "Create a vector by evaluating a field.", "Vector", "Vector", 0, Grasshopper2.UI.Rank.Important)
    )
    {}

    /// <inheritdoc />
    public VectorFromField(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default is Vector3d.ZAxis turned into a Field, which gives the same vector at every
      // point.
      inputs.AddField("Field", "Fl", "Vector field to evaluate.", Access.Item, Requirement.MustExist)
        .Set(new Field[] { Vector3d.ZAxis });
      inputs.AddPoint("Point", "Pt", "Sampling location.", Access.Item, Requirement.MustExist)
        .Set(new Point3d[] { Point3d.Origin });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddVector("Vector", "Vc", "Vector at sampling location.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      Field vectorField; access.GetItem(0, out vectorField);
      Point3d point; access.GetItem(1, out point);

      // The anchor is the sampling point itself, not the field origin. Vectors sampled at several
      // points are therefore shown at their own locations.
      MetaData metaData = MetaData.Empty.Add(Anchor, point);
      Pear<Vector3d> vector = Pear<Vector3d>.Create(vectorField.VectorAt(point), metaData);
      access.SetPear(0, vector);
    }
  }
}
