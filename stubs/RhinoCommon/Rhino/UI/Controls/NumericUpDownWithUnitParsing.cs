// Stand-in for the host SDK: Rhino.UI.Controls.NumericUpDownWithUnitParsing, a number box; here an Eto
// NumericStepper (it reads plain numbers, no units, so following the document's units changes nothing).
// The suffix, border, Return key and update mode are kept as set.
using Eto.Forms;

namespace Rhino.UI.Controls
{
  public class NumericUpDownWithUnitParsing : NumericStepper
  {
    public NumericUpDownWithUnitParsing(bool autoUpdateRhinoDocUnits)
    {
    }

    public bool ShowStepper { get; set; } = true;
    public bool ShowBorder { get; set; } = true;
    public bool WantReturn { get; set; }
    public string Suffix { get; set; } = string.Empty;
    public NumericUpDownWithUnitParsingUpdateMode ValueUpdateMode { get; set; }
    public Eto.Drawing.Color NumericTextColor { get; set; }
  }
}
