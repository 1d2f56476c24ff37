/*
 * Contract for an object that receives input from an IFlexControl. Bind and Release attach it to a
 * control and detach it, and HasFocus tracks focus. Each mouse, key, text and window-selection
 * event goes to its own Respond method, which returns a Response. Child responsives can be added
 * or removed, and each call reports success as a bool.
 */
using Eto.Forms;
using Grasshopper.Undo;
using Grasshopper.UI.Flex;
using TextInputEventArgs = Eto.Forms.TextInputEventArgs;

namespace Grasshopper.UI.Flex
{
  public interface IResponsive
  {
    bool IsInterruptable { get; }
    bool HasFocus { get; set; }
    bool HadFocus { get; }

    IFlexControl Control { get; }
    void Bind(IFlexControl control);
    void Release(IFlexControl control);

    Response RespondToMouseDown(MouseEventArgs e);
    Response RespondToMouseMove(MouseEventArgs e);
    Response RespondToMouseUp(MouseEventArgs e);
    Response RespondToMouseSingleClick(MouseEventArgs e);
    Response RespondToMouseDoubleClick(MouseEventArgs e);
    Response RespondToMouseWheel(MouseEventArgs e);
    Response RespondToWindowSelect(WindowSelectionEventArgs e);
    Response RespondToKeyDown(KeyEventArgs e);
    Response RespondToKeyUp(KeyEventArgs e);
    Response RespondToTextInput(TextInputEventArgs e);

    bool AddChild(IResponsive child);
    bool RemoveChild(IResponsive child);
  }
}
