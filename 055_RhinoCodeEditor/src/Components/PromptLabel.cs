using Eto.Forms;
namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// This prompt component can be used as a command prompt label.
  /// </summary>
  public class PromptLabel : BaseLabel
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PromptLabel"/> class.
    /// Create a new label.
    /// </summary>
    public PromptLabel()
    {
      TextAlignment = TextAlignment.Left;
      VerticalAlignment = VerticalAlignment.Center;
      Wrap = WrapMode.None;
    }

    // Theme the label and fonts.
    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();
      // Set on each theme change, so the label follows the tray colours rather than the base
      // label's.
      TextColor = Theme.TrayTextColor;
      Font = Theme.FontMedium;
    }
  }
}
