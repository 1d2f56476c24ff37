/*
 * Attributes that react to mouse and keyboard events, each handler returning a Response.
 * ResponsiveState is settable and holds None or Captured.
 */
using Eto.Forms;
using Grasshopper.UI.Flex;

namespace Grasshopper.Doc
{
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
}
