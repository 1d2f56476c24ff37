using System.Linq;
using System.Windows.Forms;

namespace Toolbars.Controls
{
  /// <summary>A menu item of a group of choices: checking it unchecks the others of its menu.</summary>
  class ToolStripRadioButtonMenuItem : ToolStripMenuItem
  {
    protected override void OnCheckedChanged(System.EventArgs e)
    {
      base.OnCheckedChanged(e);
      if (!Checked || Owner == null)
        return;
      foreach (var other in Owner.Items.OfType<ToolStripRadioButtonMenuItem>().Where(item => item != this))
        other.Checked = false;
    }
  }
}
