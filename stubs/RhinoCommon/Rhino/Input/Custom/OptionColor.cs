// Stand-in for the host SDK: Rhino.Input.Custom.OptionColor, a colour command-line option.
using System.Drawing;

namespace Rhino.Input.Custom
{
  public class OptionColor
  {
    public OptionColor(Color initialValue)
    {
      CurrentValue = initialValue;
    }

    public Color CurrentValue { get; set; }
  }
}
