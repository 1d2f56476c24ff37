/*
 * Signature for a floating button mouse callback that returns a Response.
 */
using Grasshopper.UI.Flex;
using Grasshopper.Undo;
using Grasshopper.UI.Icon;
using Rhino.Runtime;


namespace Grasshopper.UI.Flex
{
  public delegate Response FloatingButtonHandler(FloatingButton button, Eto.Forms.MouseEventArgs e);
}
