/*
 * A command base open only to editors that implement IMainEditor, with no behaviour of its own.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

public abstract class HelpCommand<TEditor> : Command<TEditor>
    where TEditor : IMainEditor
{
    public HelpCommand()
    {
    }
}
