// Stand-in for the host SDK: Rhino.UI.Controls.GroupBoxBorder, the themed border of a group box; here an Eto
// Panel.
namespace Rhino.UI.Controls
{
  public class GroupBoxBorder : Eto.Forms.Panel
  {
  }
}
