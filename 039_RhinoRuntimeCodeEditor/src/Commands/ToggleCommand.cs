/*
 * Narrows the switch command to a boolean mode and leaves an abstract Toggle for subclasses.
 */
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands;

public abstract class ToggleCommand<TEditor> : SwitchCommand<TEditor, bool>, IToggleCommand
    where TEditor : ICodeEditor
{

    protected ToggleCommand(bool defaultMode)
        : base(defaultMode)
    {
    }

    public abstract Task Toggle();
}
