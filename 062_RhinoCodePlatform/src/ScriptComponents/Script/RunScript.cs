/*
 * Defines a Grasshopper 2 component with a variable number of generic input and output parameters.
 * It joins the text of all its inputs into its first output. It starts with two inputs preset to
 * "Hello" and "World" and one output. The user may add or remove parameters on either side, and
 * VariableParameterMaintenance then renames them by position and fills in blank user names. Double
 * clicks go to the RunScriptAttributes instance built in CreateAttributes.
 */
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;

namespace ScriptComponents.Script;

/// <summary>Simple script component that joins input text.</summary>
[IoId("00000000-9514-4e72-86eb-f1e833b52b83")]
public sealed class RunScript : Component
{
    /// <summary>Creates a new instance.</summary>
    public RunScript()
      : base(new Nomen("Run Script", "Edit and run scripts in any supported language.",
        "Maths", "Script", 1, Rank.Exposure_Primary))
    {
    }

    /// <inheritdoc />
    protected override IAttributes CreateAttributes()
    {
      // The custom attributes change how the component reacts to a double click on the canvas.
      return new RunScriptAttributes(this);
    }

    /// <summary>Deserializes a new instance.</summary>
    /// <param name="reader">Reader to use.</param>
    public RunScript(IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc />
    public override void Store(IWriter writer)
    {
      // No extra state is written, which matches the reader constructor reading nothing beyond the
      // base.
      base.Store(writer);
    }

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      // The empty names given here are replaced by the ordinal names assigned in
      // VariableParameterMaintenance.
      inputs.AddGeneric(string.Empty).Set("Hello");
      inputs.AddGeneric(string.Empty).Set("World");
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("First Output", "X", "First script output value.");
    }

    /// <inheritdoc />
    public override bool CanCreateParameter(Side side, int index)
    {
      // Any side and index is accepted, so the user can freely insert parameters anywhere.
      return true;
    }

    /// <inheritdoc />
    public override bool CanRemoveParameter(Side side, int index)
    {
      // Removal is likewise allowed for every side and index.
      return true;
    }

    /// <inheritdoc />
    public override void DoCreateParameter(Side side, int index)
    {
      // Inputs and outputs both get an unnamed generic parameter, and naming is left to
      // VariableParameterMaintenance.
      static IParameter MakeNew()
      {
        return new GenericParameter(string.Empty);
      }

      if (side == Side.Input)
      {
        Parameters.AddInput(MakeNew(), index);
      }
      else
      {
        Parameters.AddOutput(MakeNew(), index);
      }
    }

    /// <inheritdoc />
    public override void VariableParameterMaintenance()
    {
      // Names follow position, so after an insert or removal every parameter is renamed; the one
      // at index 2 gets the ordinal for 3.
      for (int i = 0; i < Parameters.InputCount; i++)
      {
        var parameter = Parameters.Input(i);
        parameter.ModifyNameAndInfo(
          $"{(i + 1).ToEnglishOrdinal()} Input",
          $"{(i + 1).ToEnglishOrdinal()} script input argument.");

        // Only blank user names are replaced, so names the user typed survive renumbering.
        if (string.IsNullOrWhiteSpace(parameter.UserName))
        {
          parameter.UserName = Parameters.CreateUniqueInputName("{0}", "ABCD");
        }
      }

      for (int i = 0; i < Parameters.OutputCount; i++)
      {
        var parameter = Parameters.Output(i);
        parameter.ModifyNameAndInfo(
          $"{(i + 1).ToEnglishOrdinal()} Output",
          $"{(i + 1).ToEnglishOrdinal()} script output value.");

        if (string.IsNullOrWhiteSpace(parameter.UserName))
        {
          parameter.UserName = Parameters.CreateUniqueInputName("{0}", "XYZ");
        }
      }
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      // There is one slot per input, so inputs "Hello" and "World" give "Hello World", and zero
      // inputs give an empty string.
      var values = new string[access.CountIn];
      for (int i = 0; i < access.CountIn; i++)
      {
        access.GetIPear(i, out var pear);
        // Each input's pear is converted to text with ToString before joining.
        values[i] = pear.ToString();
      }
      access.SetItem(0, string.Join(" ", values));
    }
}
