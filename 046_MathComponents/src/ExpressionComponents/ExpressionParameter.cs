/*
 * Keeps a typed-in expression as persistent text and edits it in a modal expression editor.
 * Confirming records an undo step, stores the new text and recomputes; cancelling leaves the data
 * alone.
 */
using System;
using System.Linq;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace MathComponents.ExpressionComponents
{
  /// <summary>
  /// The expression input of the Evaluate component. Without a wire it uses the expression typed
  /// into it, which DisplayExpressionEditor edits.
  /// </summary>
  public class ExpressionParameter : GH_PersistentParam<GH_String>
  {
    public ExpressionParameter()
      : base("Expression", "E", "Expression to evaluate", "Maths", "Script")
    {
    }

    public override Guid ComponentGuid
    {
      get { return new Guid("{0F4E7C8B-2A61-4B3D-8E57-9D2C41A6F0B3}"); }
    }

    public void DisplayExpressionEditor()
    {
      TriggerAutoSave();
      using (var editor = new GH_ExpressionEditor())
      {
        // The first stored value seeds the editor, and it starts empty when nothing is stored.
        var current = PersistentData.AllData(true).FirstOrDefault();
        editor.Expression = current == null ? string.Empty : current.Value;
        GH_WindowsFormUtil.CenterFormOnCursor(editor, true);
        if (editor.ShowDialog(Grasshopper.Instances.DocumentEditor) != System.Windows.Forms.DialogResult.OK)
          return;
        // The undo event is recorded before the data changes, so undoing restores the old
        // expression.
        RecordUndoEvent("Change Expression");
        SetPersistentData(editor.Expression);
      }
      // Reached only after OK, because a cancelled dialog returns inside the using block.
      ExpireSolution(true);
    }
  }
}
