/*
 * Builds a Cartesian field from three functions, one per world axis, plus a Boolean that picks how
 * they combine. Process forwards the functions and the flag to the library XyzFunctionField type.
 * That type is fully qualified because this component shares its name. According to the Scalar
 * input's description, true adds the three results into a scalar field, while false treats them as
 * the x, y and z of a vector.
 */
using Grasshopper2.Components;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI;

namespace VectorComponents.Fields;

/// <summary>
/// Create a cartesian field out of three number functions.
/// </summary>
[IoId("00000000-be3f-43db-97fc-b619f4916738")]
[Author("JaneD")]
public sealed class XyzFunctionField : Component
{
  /// <summary>
  /// Create a cartesian field out of three number functions.
  /// </summary>
  public XyzFunctionField() : base(
    new Nomen("Field From Functions", "Create a field out of x, y, and z coordinate functions.", "Vector", "Field", 6, Rank.Obscure))
  {
  }

  /// <inheritdoc />
  public XyzFunctionField(GrasshopperIO.IReader reader) : base(reader)
  {
  }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // The defaults give X a linear function and give Y and Z constant functions converted from
    // integers.
    inputs.AddFunction("X Function", "Fx", "Vector field component in the world X direction.")
      .Set(new LinearFunction(1.0, 0.0));
    inputs.AddFunction("Y Function", "Fy", "Vector field component in the world Y direction.")
      .Set((Function)1);
    inputs.AddFunction("Z Function", "Fz", "Vector field component in the world Z direction.")
      .Set((Function)0);
    inputs.AddBoolean("Scalar", "Sc", "If true, the component functions are added together to yield" +
      " a scalar field. If false, the component functions encode the $(x,y,z)$ values of a vector field.",
      ("Scalar", "Create a scalar field from functions."),
      ("Vector", "Create a vector field from functions."))
      .Set(false);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddField("Field", "Fl", "Cartesian function field.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    // Read inputs.
    access.GetItem(0, out Function fx);
    access.GetItem(1, out Function fy);
    access.GetItem(2, out Function fz);
    // The flag is read last and defaults to false, so an unwired component outputs a vector field.
    access.GetItem(3, out bool isScalar);

    // Set output.
    access.SetItem(0, new Grasshopper2.Types.Fields.Standard.XyzFunctionField(fx, fy, fz, isScalar));
  }
}
