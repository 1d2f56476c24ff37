using GrasshopperIO;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Parsing;
using Grasshopper2.Extensions;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// The <see cref="ConstantVectorField"/> is a vector field that is the same anywhere.
  /// </summary>
  [IoId("00000000-410C-437A-8A3D-262AC9BF3701")]
  public class ConstantVectorField : VectorField
  {
    /// <summary>
    /// Construct a <see cref="ConstantVectorField"/>.
    /// </summary>
    public ConstantVectorField(Vector3d vector)
    {
      // The vector is kept as given and is not normalised, so its length is part of the field.
      Constant = vector;
    }

    /// <summary>
    /// Get the vector.
    /// </summary>
    public Vector3d Constant { get; }

    /// <inheritdoc/>
    public override Vector3d VectorAt(Point3d point)
    {
      // The point is ignored, since the vector is the same everywhere.
      return Constant;
    }

    /// <inheritdoc/>
    public override string Name => "Constant Vector";

    /// <inheritdoc/>
    public override string Format() => TypeAssistantServer.Find<Vector3d>().Format(Constant);

    #region IO

    /// <summary>
    /// Encode <see cref="ConstantVectorField"/> into a file.
    /// </summary>
    public override void Store(IWriter writer)
    {
      // The key "Constant" must match the decoding constructor; changing either side breaks
      // reading of stored files.
      writer.Vector3d("Constant", Constant);
    }

    /// <summary>
    /// Decode <see cref="ConstantVectorField"/> from a file.
    /// </summary>
    public ConstantVectorField(IReader reader)
    {
      // Reads the same key written by Store.
      Constant = reader.Vector3d("Constant");
    }
    #endregion
  }
}
