using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.UI;

namespace RhinoCodeEditor.Aspects;

/// <summary>
/// Provides gettable and settable three-way toggle capabilities. ViewModel.
/// </summary>
public class ThreeWayToggleVM : ThreeWayToggleAspect
{
  /// <summary>
  /// Gets the text of the toggle.
  /// </summary>
  public string Text { get; }
  /// <summary>
  /// Gets the tooltip of the toggle.
  /// </summary>
  public string Tip { get; }

  /// <summary>
  /// Initializes a new instance of the <see cref="ThreeWayToggleVM"/>
  /// </summary>
  public ThreeWayToggleVM(string text, string tip)
  {
    // Null text or tip becomes an empty string, so bindings never see null. The state labels below
    // override the aspect's display strings with localized ones.
    Text = text ?? string.Empty;
    Tip = tip ?? string.Empty;
    DefaultText = Localization.LocalizeString("Default", 360);
    OnText = Localization.LocalizeString("Yes", 361);
    OffText = Localization.LocalizeString("No", 362);
    DisabledText = Localization.LocalizeString("Not Supported", 367);
  }
}
