// Stand-in for the host SDK: Rhino.Input.Custom.OptionToggle, an on/off command-line option.
using Rhino.UI;

namespace Rhino.Input.Custom
{
  public class OptionToggle
  {
    public OptionToggle(bool initialValue, string offValue, string onValue)
    {
      CurrentValue = initialValue;
      OffValue = offValue;
      OnValue = onValue;
    }

    public OptionToggle(bool initialValue, LocalizeStringPair offValue, LocalizeStringPair onValue)
      : this(initialValue, offValue.English, onValue.English) { }

    public bool CurrentValue { get; set; }
    internal string OffValue { get; }
    internal string OnValue { get; }
  }
}
