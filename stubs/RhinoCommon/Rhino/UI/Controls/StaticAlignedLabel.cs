// Stand-in for the host SDK: Rhino.UI.Controls.StaticAlignedLabel, a label that keeps the alignment it is
// given (platform styles leave it alone).
namespace Rhino.UI.Controls
{
  public class StaticAlignedLabel : Eto.Forms.Label
  {
  }
}
