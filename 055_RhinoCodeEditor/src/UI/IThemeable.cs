namespace RhinoCodeEditor.UI;

/// <summary>
/// Represents a type that can update its theme.
/// </summary>
public interface IThemeable
{
    /// <summary>
    /// Called to reapply the current theme.
    /// </summary>
    void UpdateTheme();
}
