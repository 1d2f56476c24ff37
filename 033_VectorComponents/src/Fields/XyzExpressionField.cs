/*
 * Turns up to three text expressions into one Grasshopper field output: Process reads the texts by
 * input index, parses each into an Expression, reports any parse errors per axis and emits a field
 * built from the three results.
 */
using Grasshopper.Components;
using Grasshopper.Expressions;
using Grasshopper.Parameters;
using Grasshopper.Types.Fields.Standard;
using Grasshopper.UI;
using GrasshopperIO;

namespace VectorComponents.Fields
{
  /// <summary>
  /// Create a field from x/y/z expressions.
  /// </summary>
  [IoId("00000000-e1b8-4955-9c14-762740ff39d2")]
  public sealed class XyzExpressionField : Component
  {
    /// <summary>
    /// Create a new XYZ expression field component.
    /// </summary>
    public XyzExpressionField() : base(new Nomen("Field From Expressions", "Create a field from x,y, and z coordinate expressions.", "Vector", "Field", 0, (Rank)10))
    {
    }

    /// <inheritdoc />
    public XyzExpressionField(IReader reader) : base(reader)
    {
    }

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      // Inputs are added in X, Y, Z order, which gives the indices 0, 1 and 2 that Process reads
      // by.
      inputs.AddText("X Expression", "Ex", "Vector field component along the world X axis.", Access.Item, Requirement.MustExist).Set("y-x");
      inputs.AddText("Y Expression", "Ey", "Optional vector field component along the world Y axis.", Access.Item, Requirement.MayBeMissing).Set("-x-y");
      inputs.AddText("Z Expression", "Ez", "Optional vector field component along the world Z axis.", Access.Item, Requirement.MayBeMissing).Set("0");
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddField("Field", "Fl", "Cartesian expression field.", Access.Item);
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      var haveX = access.GetItem(0, out string ex);
      var haveY = access.GetItem(1, out string ey);
      var haveZ = access.GetItem(2, out string ez);

      string exError = null;
      string eyError = null;
      string ezError = null;

      // A missing X text falls back to Expression.Zero, but a missing Y or Z text becomes null,
      // and the field constructor is left to handle that null.
      var x = haveX
        ? Expression.TryCreate(ex, ref exError)
        : Expression.Zero;
      var y = haveY
        ? Expression.TryCreate(ey, ref eyError)
        : null;
      var z = haveZ
        ? Expression.TryCreate(ez, ref ezError)
        : null;

      // An error string that is null, empty or whitespace counts as no error; each axis is checked
      // on its own, so every failing expression gets its own message.
      if (!string.IsNullOrWhiteSpace(exError))
      {
        access.AddError("Invalid X Expression", exError);
      }

      if (!string.IsNullOrWhiteSpace(eyError))
      {
        access.AddError("Invalid Y Expression", eyError);
      }

      if (!string.IsNullOrWhiteSpace(ezError))
      {
        access.AddError("Invalid Z Expression", ezError);
      }

      // The full namespace is needed because this component has the same class name as the field
      // type.
      access.SetItem(0, new Grasshopper.Types.Fields.Standard.XyzExpressionField(x, y, z));
    }
  }
}
