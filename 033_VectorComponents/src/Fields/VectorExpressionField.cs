/*
 * Turns up to three expression strings into a vector field, one string per world axis. A blank or
 * missing string is left as a null expression rather than parsed. The others go through
 * Expression.TryCreate, which reports any problem through its out parameter. Each such message
 * becomes an error on the component, yet the output field is still built from whatever expressions
 * were created. Only the Z input has default text.
 */
using Grasshopper2.Components;
using Grasshopper2.Expressions;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;

namespace VectorComponents.Fields;

/// <summary>
/// Create a field out of three number expressions.
/// </summary>
[IoId("00000000-e1b8-4955-9c14-762740ff39d2")]
[Author("JaneD")]
public sealed class VectorExpressionField : Component
{
  /// <summary>
  /// Create a field out of three number expressions.
  /// </summary>
  public VectorExpressionField() : base(
    new Nomen("Field From Expressions", "Create a vector field out of x, y, and z coordinate expressions.", "Vector", "Field", 6, Rank.Obscure))
  {
  }

  /// <inheritdoc />
  public VectorExpressionField(GrasshopperIO.IReader reader) : base(reader)
  {
  }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddText("X Expression", "Ex", "Vector field component in the world X direction.", Access.Item, Requirement.MayBeMissing);
    inputs.AddText("Y Expression", "Ey", "Vector field component in the world Y direction.", Access.Item, Requirement.MayBeMissing);
    inputs.AddText("Z Expression", "Ez", "Vector field component in the world Z direction.", Access.Item, Requirement.MayBeMissing)
      .Set("sin(x) + sinc(y)");
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddField("Field", "Fl", "Vector expression field.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    // Read inputs.
    access.GetItem(0, out string exExpression);
    access.GetItem(1, out string eyExpression);
    access.GetItem(2, out string ezExpression);

    // The messages start as null so that a blank input, which never calls TryCreate, cannot report
    // an error.
    string exError = null;
    string eyError = null;
    string ezError = null;

    // Example: with X and Y blank and the default Z text, ex and ey stay null and only ez is
    // parsed.
    Expression ex = string.IsNullOrWhiteSpace(exExpression) ? null : Expression.TryCreate(exExpression, out exError);
    Expression ey = string.IsNullOrWhiteSpace(eyExpression) ? null : Expression.TryCreate(eyExpression, out eyError);
    Expression ez = string.IsNullOrWhiteSpace(ezExpression) ? null : Expression.TryCreate(ezExpression, out ezError);

    // Only a message with visible text counts as a failure, so a null or empty out value is not
    // reported.
    if (!string.IsNullOrWhiteSpace(exError))
      access.AddError("Invalid X Expression", exError);
    if (!string.IsNullOrWhiteSpace(eyError))
      access.AddError("Invalid Y Expression", eyError);
    if (!string.IsNullOrWhiteSpace(ezError))
      access.AddError("Invalid Z Expression", ezError);

    // Set output.
    access.SetItem(0, new XyzExpressionField(ex, ey, ez));
  }
}
