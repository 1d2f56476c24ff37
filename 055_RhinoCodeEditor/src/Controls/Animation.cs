using Eto.Forms;

using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls;

/// <summary>
/// Defines how <see cref="ControlBoardProgress"/> appears on screen.
/// </summary>
internal enum ControlBoardTraySide
{
    /// <summary>
    /// Only two sides exist, so any check for one side treats every other value as the other side.
    /// </summary>
    Left,
    Right
}

/// <summary>
/// Defines where <see cref="ControlBoardProgress"/> is attached in the hosting control.
/// </summary>
internal enum ControlBoardProgressLocation
{
    Top,
    Bottom
}

/// <summary>
/// Defines how <see cref="ControlBoardProgress"/> is rendered.
/// </summary>
internal enum ControlBoardProgressTrayStyle
{
    /// <summary>
    /// Default is the zero value, so an unassigned field of this type reads as Default.
    /// </summary>
    Default,
    TextOnMessage,
    Hidden
}

/// <summary>
/// Defines the semantic kind of a displayed tray message.
/// </summary>
internal enum ControlBoardMessageKind
{
    /// <summary>
    /// Kinds are listed in rising severity order, so numeric comparison ranks them only if this
    /// order is kept.
    /// </summary>
    Ok,
    Information,
    Warning,
    /// <summary>
    /// PlatformError sits between Warning and Error; reordering shifts the underlying values of
    /// both neighbours.
    /// </summary>
    PlatformError,
    Error
}

/// <summary>
/// Represents an animation body that can not be rendered to the screen buffer, but still animates the terminal, like title bar animation.
/// </summary>
internal interface IBody
{
    /// <summary>
    /// Indicates if the body has more animation moves.
    /// </summary>
    bool HasMoves { get; }

    /// <summary>
    /// Moves to the next animation body position.
    /// </summary>
    void NextMove();
}

/// <summary>
/// Represents an animation that can be rendered to the screen buffer.
/// </summary>
internal interface IPicture
{
    /// <summary>
    /// Indicates if the body has more animation frames.
    /// </summary>
    bool HasFrames { get; }

    /// <summary>
    /// Moves to the next animation frame.
    /// </summary>
    void NextFrame();
}
