/*
 * Handles left double-clicks while an in-place block edit runs. With objects selected it only
 * cancels the default action in a page view, unless the first selected object is a block instance,
 * annotation or text dot. With nothing selected it moves the edit form up to the selected item's
 * parent, or triggers the OK handler when there is no parent EditItem, and cancels the default
 * action.
 */
using System.ComponentModel;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.UI;
using Rhino.UI.Gumball;

namespace BlockEdit.UI
{
  class BlockEditMouseCallback:MouseCallback
  {
    protected override void OnMouseDoubleClick(MouseCallbackEventArgs args)
    {
      base.OnMouseDoubleClick(args);
      // Ctrl or Shift clicks and clicks over the gumball pass through untouched.
      if (args == null || args.View == null || args.MouseButton != MouseButton.Left || args.CtrlKeyDown || args.ShiftKeyDown || args.IsOverGumball() != GumballMode.None)
        return;
      var editor = Editor.GetEditor(args.View.Document);
      if (editor == null || !editor.InPlaceEditIsRunning)
        return;
      var isPageView = args.View is RhinoPageView;
      var rhinoObjects = args.View.Document?.Objects.GetSelectedObjects(true, true).ToArray();
      if (rhinoObjects != null && rhinoObjects.Length > 0)
      {
        if (isPageView && !(rhinoObjects[0] is InstanceObject || rhinoObjects[0] is AnnotationObjectBase || rhinoObjects[0] is TextDotObject))
          args.Cancel = true;
        return;
      }
      // In a page view the default action is cancelled even if the form has no selected item.
      args.Cancel = isPageView;
      var form = editor?.EditForm;
      if (form != null)
      {
        var selectedItem = form.GetSelectedItem();
        if (selectedItem != null)
        {
          if (selectedItem.Parent is EditItem parentItem)
            form.SetSelectedItem(parentItem);
          else
            form.OnOkButtonClicked(null, null);
          args.Cancel = true;
        }
      }
    }
  }
}
