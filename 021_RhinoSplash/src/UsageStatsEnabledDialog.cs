using System.Drawing;
using System.Windows.Forms;

namespace RhinoSplash
{
  /// <summary>
  /// Tells the user, once (OneTimeDialog), that anonymous usage statistics are sent, and where to
  /// turn them off.
  /// </summary>
  internal class UsageStatsEnabledDialog : OneTimeDialog
  {
    public UsageStatsEnabledDialog()
    {
      Text = "Usage Statistics";
      var label = new Label
      {
        Text = "Rhino sends anonymous usage statistics to help improve it.\r\n\r\nYou can turn this off in Options > Updates and Statistics.",
        Dock = DockStyle.Fill,
        Padding = new Padding(10),
      };
      var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
      Controls.Add(label);
      Controls.Add(ok);
      AcceptButton = ok;
      ClientSize = new Size(320, 140);
    }
  }
}
