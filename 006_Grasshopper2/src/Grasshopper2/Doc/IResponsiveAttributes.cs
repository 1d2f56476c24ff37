/*
 * Contract for document attributes that handle mouse button and key events, each returning a
 * Response, and that expose whether they currently hold capture through a two-state property.
 */
using Eto.Forms;
using Grasshopper2.UI.Flex;

namespace Grasshopper2.Doc;

public interface IResponsiveAttributes
{
  ResponsiveAttributesState ResponsiveState { get; set; }
  Response RespondToMouseDown(MouseEventArgs args);
  Response RespondToMouseMove(MouseEventArgs args);
  Response RespondToMouseUp(MouseEventArgs args);
  Response RespondToMouseSingleClick(MouseEventArgs args);
  Response RespondToMouseDoubleClick(MouseEventArgs args);
  Response RespondToKeyDown(KeyEventArgs args);
  Response RespondToKeyUp(KeyEventArgs args);
}

public enum ResponsiveAttributesState
{
  None,
  Captured
}
