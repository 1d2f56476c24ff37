/*
 * Gives a command an argument type, so a plain Execute call runs the argument-taking Execute with
 * the arguments given at construction.
 */
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands;

public abstract class Command<TEditor, TArgs> : Command<TEditor>, ICommand<TArgs>
    where TEditor : ICodeEditor
{
    /// <summary>
    /// Used only by the parameterless Execute overload.
    /// </summary>
    protected readonly TArgs m_defaultArgs;

    protected Command(TArgs defaultArgs)
    {
        m_defaultArgs = defaultArgs;
    }

    public override Task Execute()
    {
        return Execute(m_defaultArgs);
    }

    public abstract Task Execute(TArgs args);
}
