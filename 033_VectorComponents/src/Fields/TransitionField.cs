/*
 * Combines three fields into one transition field: field A at factor zero, field B at factor one,
 * and a third field that supplies the factor at each location. The defaults form a ready example,
 * blending a constant 0 field into a constant 1 field under a simplex noise factor. Process only
 * forwards the three inputs, and the blending is left to the library TransitionField type. That
 * type is fully qualified because this component class has the same name.
 */
using Grasshopper2.Components;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.UI;

namespace VectorComponents.Fields;

/// <summary>
/// Transition between two fields.
/// </summary>
[IoId("00000000-77fb-43a2-b436-a3fef9a8f4dd")]
[Author("JaneD")]
public sealed class TransitionField : Component
{
  /// <summary>
  /// Transition between two fields.
  /// </summary>
  public TransitionField() : base(
    new Nomen("Transition Field", "Transition between two fields.", "Vector", "Field", 5, Rank.Obscure))
  {
  }

  /// <inheritdoc />
  public TransitionField(GrasshopperIO.IReader reader) : base(reader)
  {
  }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddField("Field A", "Fa", "Field at transition factor zero.")
      .Set((Field)0.0);

    inputs.AddField("Field B", "Fb", "Field at transition factor one.")
      .Set((Field)1.0);

    inputs.AddField("Transition", "Tr", "Field with normalised transition factors.",
        new UiNumber(2, 0.5M, 0.0M, 1.0M))
      .Set(new SimplexScalarField(0.0, 1.0, 2.0));
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddField("Field", "Fl", "Transition field.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    // Read inputs.
    access.GetItem(0, out Field fieldA);
    access.GetItem(1, out Field fieldB);
    // None of the three fields is sampled here; they are handed on as they are, and the result
    // combines them wherever it is later evaluated.
    access.GetItem(2, out Field transition);

    // Set output.
    access.SetItem(0, new Grasshopper2.Types.Fields.Standard.TransitionField(fieldA, fieldB, transition));
  }
}
