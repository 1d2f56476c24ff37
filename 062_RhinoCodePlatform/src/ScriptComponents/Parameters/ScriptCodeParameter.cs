using Grasshopper2;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.InputPanel;
using GrasshopperIO;

namespace ScriptComponents.Parameters;

/// <summary>
/// Handle multi-line code.
/// </summary>
[Author("Taldatra")]
[IoId("00000000-ec43-45de-bf19-840193e562d9")]
public sealed class ScriptCodeParameter : GenericParameter
{
  /// <summary>
  /// Constructs a new Code parameter
  /// </summary>
  public ScriptCodeParameter() : base(
    new Nomen(
      "Script Code",
      "Script source code and associated settings.",
      "Maths",
      "Script"),
    access: Access.Tree)
  {
  }

  /// <summary>
  /// Read constructor
  /// </summary>
  public ScriptCodeParameter(IReader reader) : base(reader)
  {
  }

  /// <summary>
  /// Adds to the input panel.
  /// </summary>
  /// <param name="panel"></param>
  public override void AppendToInputPanel(InputPanel panel)
  {
    // The name field is the only setting offered for source code, so no topology, ordering or
    // cleaning modifiers can be applied to it through the panel.
    AppendUserNameInput(panel);
  }
}
