// Stand-in for the host SDK: Rhino.UI.Controls.NumericUpDownWithUnitParsingUpdateMode, when a
// NumericUpDownWithUnitParsing takes the number typed into it.
namespace Rhino.UI.Controls
{
  public enum NumericUpDownWithUnitParsingUpdateMode
  {
    Default,
    NoUpdate,
    OnValueChanged,
    KeyDown,
    LostFocus,
    OnCommit,
  }
}
