namespace RhinoCodeEditor.Controls;

/// <summary>
/// Specifies control board effects.
/// </summary>
internal enum TerminalEffect
{
    /// <summary>
    /// Specifies reset all effects.
    /// </summary>
    Reset,

    /// <summary>
    /// Specifies setting the foreground color.
    /// </summary>
    SetForground = 38,

    /// <summary>
    /// Specifies setting the background color.
    /// </summary>
    SetBackground = 48
}
