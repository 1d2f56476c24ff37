/*
 * Builds a MagnitudeField from a vector field and a guide field, which may be a vector or a scalar
 * field. No sampling happens here: Process only reads both inputs and wraps them in the new field
 * object, which becomes the single output.
 */
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions.Standard;
namespace VectorComponents.Fields;

/// <summary>
/// Component that adjusts the magnitude of a field.
/// </summary>
[IoId("00000000-8a28-4068-87e4-0f00a3e40e73")]
[Author("ObleDor")]
public sealed class FieldMagnitude : Component {
  public FieldMagnitude() : base(new Nomen("Field Magnitude", "Adjust the magnitude of a vector field " +
      "to match another field.", "Vector", "Field", 3)) {
  }
  public FieldMagnitude(IReader reader) : base(reader) {
  }
  protected override void AddInputs(InputAdder inputs) {
    // The defaults are a simplex vector field on the world XY plane and a distance field around
    // the origin shaped by a Gaussian function. With these, the component yields a field even with
    // no inputs connected.
    var rotational = new SimplexVectorField(Plane.WorldXY, 1, 1.0, 0.5, 4.0, 0.5);
    var distance = new Grasshopper2.Types.Fields.Standard.DistanceField(new GaussianFunction(0.0, 5.0, 3.0), true, new IPear[] { Garden.Pear(Point3d.Origin) });
    inputs.AddField("Field", "Fl", "Vector field whose magnitude to adjust.").Set(rotational);
    inputs.AddField("Guide", "Gd", "Guide field whose magnitude " +
        "to mimic, can be either a vector or a scalar field.")
      .Set(distance);
  }
  protected override void AddOutputs(OutputAdder outputs) {
    outputs.AddField("Magnitude Field", "Fl", "Vector field with adjusted magnitude.");
  }
  protected override void Process(IDataAccess access) {
    access.GetItem(0, out Field field);
    access.GetItem(1, out Field guide);
    access.SetItem(0, new MagnitudeField(field, guide));
  }
}
