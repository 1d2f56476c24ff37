/*
 * Multiplies a variable number of optional transformation inputs into a single one. Process walks
 * the inputs from last to first, skips missing and invalid ones, and writes the product only when
 * at least one valid transformation took part. The parameter overrides allow adding and removing
 * inputs only, while keeping at least one input. VariableParameterMaintenance renumbers every
 * input by position, so names and the may-be-missing rule stay consistent after edits.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Undo;

using GrasshopperIO;

namespace TransformComponents.Utility
{
  /// <summary>
  /// Component to combine multiple transformations.
  /// </summary>
  [IoId("00000000-2e67-49fd-ab0f-94e50551b130")]
  [Grasshopper2.Author("ObleDor")]
  public sealed class CombineTransforms : Component
  {
    /// <summary>
    /// Initialise a new instance of the <see cref="CombineTransforms"/> component.
    /// </summary>
    public CombineTransforms()
      : base(new Nomen("Combine Transformations", "Combine multiple transformations into a single one.", "Transform", "Util", 1, Rank.Obscure))
    {
    }
    /// <summary>
    /// Initialise a new instance of the <see cref="CombineTransforms"/> component.
    /// </summary>
    /// <param name="reader">Data source.</param>
    public CombineTransforms(IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddTransform("First Transformation", "T1", "First transformation to combine.", requirement: Requirement.MayBeMissing);
      inputs.AddTransform("Second Transformation", "T2", "Second transformation to combine.", requirement: Requirement.MayBeMissing);
    }
    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddTransform("Transformation", "Tr", "Combined transformation.");
    }

    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
      // Starting from identity means a single valid input passes through unchanged.
      var transform = Rhino.Geometry.Transform.Identity;

      int tItems = 0;
      int tActive = 0;

      // Walking backwards builds Tn * ... * T1. Because RhinoCommon applies the right-hand factor
      // first, T1 acts first and the inputs take effect in listed order; with two inputs the
      // result is T2 * T1.
      for (int i = access.CountIn - 1; i >= 0; i--)
      {
        if (!access.GetTransform(i, out var tr))
          continue;

        // tItems counts every supplied transformation, while tActive counts only the valid ones
        // that join the product.
        tItems++;

        if (!tr.IsValid)
          continue;

        tActive++;
        transform *= tr;
      }

      // When no valid input exists, the output stays empty rather than being set to identity.
      if (tItems == 0 || tActive == 0)
        return;

      access.SetItem(0, transform);
    }

    /// <inheritdoc/>
    public override bool CanCreateParameter(Side side, int index)
    {
      return side == Side.Input;
    }
    /// <inheritdoc/>
    public override bool CanRemoveParameter(Side side, int index)
    {
      // Requiring more than one input before removal keeps at least one transformation input on
      // the component.
      return side == Side.Input && Parameters.InputCount > 1;
    }
    /// <inheritdoc/>
    public override void DoCreateParameter(Side side, int index, ActionList undo)
    {
      if (side == Side.Input)
      {
        // The empty name is filled in by VariableParameterMaintenance, which names each input from
        // its position.
        var p = new TransformParameter(Nomen.Empty, Access.Item);
        Parameters.AddInput(p, index, undo);
      }
    }

    /// <inheritdoc/>
    public override void VariableParameterMaintenance()
    {
      for (int i = 0; i < Parameters.InputCount; i++)
      {
        var p = Parameters.Input(i);
        // Every input, including newly added ones, is made optional, so Process may skip any of
        // them.
        p.Requirement = Requirement.MayBeMissing;
        p.FallbackName = $"T{i + 1}";

        p.ModifyNameAndInfo($"{(i + 1).ToEnglishOrdinal()} Transformation", $"{(i + 1).ToEnglishOrdinal()} transformation to combine.");
      }
    }
  }
}
