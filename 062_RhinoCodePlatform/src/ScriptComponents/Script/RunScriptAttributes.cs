/*
 * Gives the RunScript component its own double click behaviour, which shows a modal information
 * message box.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Doc.FreeformObjects;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Modeless;

namespace ScriptComponents.Script;

/// <summary>Component attributes that show a placeholder message on double click.</summary>
public sealed class RunScriptAttributes : ComponentAttributes
  {
    /// <summary>Creates a new instance.</summary>
    public RunScriptAttributes(RunScript component)
      : base(component)
    {
    }

    /// <inheritdoc />
    protected override Response HandleDoubleClick(MouseEventArgs args)
    {
      // MessageBox.Show blocks until the user closes the box with its single OK button.
      MessageBox.Show(
        "Code Editor should be shown now.",
        "To do...",
        MessageBoxButtons.OK,
        MessageBoxType.Information);

      // Reports the double click as handled once the box has been closed.
      return Response.Handled;
    }
}
