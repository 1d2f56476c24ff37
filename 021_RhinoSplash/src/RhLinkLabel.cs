/*
 * A LinkLabel subclass with no members of its own, used for the splash links.
 */
using RhinoWindows.Controls;

namespace RhinoSplash
{
  public class RhLinkLabel : System.Windows.Forms.LinkLabel
  {
  }
}
