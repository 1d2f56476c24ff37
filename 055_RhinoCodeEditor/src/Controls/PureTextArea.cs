using Eto.Forms;

namespace RhinoCodeEditor.Controls
{
  /// <summary>
  /// Themeable text area set up for code: Return and Tab insert text, with no spell-checking or
  /// auto-replacement.
  /// </summary>
  public class PureTextArea : BaseTextArea
  {
    public PureTextArea()
    {
      AcceptsReturn = true;
      AcceptsTab = true;
      SpellCheck = false;
      TextReplacements = TextReplacements.None;
    }
  }
}
