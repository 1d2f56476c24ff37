using Grasshopper2;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.InputPanel;
using GrasshopperIO;

namespace ScriptComponents.Parameters;

/// <summary>
/// Collect console output (std output and std error).
/// </summary>
[Author("Taldatra")]
[IoId("00000000-325c-4b03-a49a-b982fe4b3612")]
public sealed class ConsoleOutParameter : TextParameter
{
  /// <summary>
  /// Construct a new script parameter
  /// </summary>
  public ConsoleOutParameter() : base(
    new Nomen(
      "Console",
      "Standard console output and error contents collected during script execution.",
      "Maths",
      "Script"),
    access: Access.Tree)
  {
  }

  /// <summary>
  /// Read constructor
  /// </summary>
  public ConsoleOutParameter(IReader reader) : base(reader)
  {
  }

  /// <summary>
  /// Append various settings to the input panel.
  /// </summary>
  /// <param name="panel"></param>
  public override void AppendToInputPanel(InputPanel panel)
  {
    // Only the naming, topology, ordering, cleaning, custom and expression modifier groups are
    // offered; each call adds its own group, so this order is the order the panel shows them in.
    AppendUserNameInput(panel);
    AppendTopologyModifierElements(panel);
    AppendOrderingModifierElements(panel);
    AppendCleaningModifiers(panel);
    AppendCustomModifiers(panel);
    AppendExpressionModifier(panel);
  }
}
