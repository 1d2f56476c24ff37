using Eto.Drawing;

namespace RhinoCodeEditor.Themes;

/// <summary>
/// Defines an abstraction such that classes can register for theme change events.
/// </summary>
internal interface IThemeable
{
    /// <summary>
    /// Updates the theme.
    /// </summary>
    void UpdateTheme();
}
