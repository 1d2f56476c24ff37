using GrasshopperIO;

using Rhino.Geometry;
using Grasshopper.UI;
using Grasshopper.Parameters;

namespace Grasshopper.Components.Standard
{
  /// <summary>
  /// An advanced component for creating messages.
  /// </summary>
  [IoId("00000000-946f-4561-ac8b-838a9683b735")]
  public sealed class CreateMessages : Component
  {
    #region Constructors
    /// <summary>
    /// Initialises a new instance of the Grasshopper.Components.Standard.CreateMessages class.
    /// </summary>
    public CreateMessages() : base(new Nomen("Make Message", "Create warning or error messages.", "Params", "Util", 2, Rank.Obscure))
    {
    }

    /// <summary>
    /// Initialises a new instance of the Grasshopper.Components.Standard.CreateMessages class.
    /// </summary>
    /// <param name="reader"></param>
    public CreateMessages(IReader reader) : base(reader)
    {
    }
    #endregion

    #region Input - Output
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("Warnings", "Wr", "Warning messages", Access.Item, Requirement.MayBeMissing);
      inputs.AddText("Errors", "Er", "Error messages", Access.Item, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
    }
    #endregion

    protected override void Process(IDataAccess access)
    {
      // Blank or whitespace-only text raises no message, so an unwired or empty input leaves the
      // component quiet.
      if (access.GetItem<string>(0, out var warn) && !string.IsNullOrWhiteSpace(warn))
        access.AddWarning(warn, string.Empty);
      if (access.GetItem<string>(1, out var err) && !string.IsNullOrWhiteSpace(err))
        access.AddError(err, string.Empty);
    }
  }
}
