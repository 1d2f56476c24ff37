using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Interface for keyboard Commands.
/// </summary>
public interface IKeyboardCommand : Rhino.Runtime.Code.Editor.Commands.ICommand
{
    /// <summary>
    /// The shortcut of the Command.
    /// </summary>
    Keys Shortcut { get; }
}
