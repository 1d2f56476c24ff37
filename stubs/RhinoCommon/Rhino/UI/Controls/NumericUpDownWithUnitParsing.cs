// Stand-in for the host SDK: Rhino.UI.Controls.NumericUpDownWithUnitParsing, a number box; here an Eto
// NumericStepper (it reads plain numbers, no units).
using Eto.Forms;

namespace Rhino.UI.Controls
{
  public class NumericUpDownWithUnitParsing : NumericStepper
  {
    public NumericUpDownWithUnitParsing(bool integerOnly)
    {
      if (integerOnly)
        DecimalPlaces = 0;
    }

    public bool ShowStepper { get; set; } = true;
  }
}
