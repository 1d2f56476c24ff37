/*
 * Prompts listing commands as prompt items. They show either all active commands of type TCommand
 * sorted by menu text, or a set given by the caller in its own order. Disabled items are hidden in
 * both cases.
 */
using System.Linq.Expressions;
using System.Threading.Channels;

using RhinoCodeEditor.Dialogs;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Tasks;

using Eto.Forms;

namespace RhinoCodeEditor.Editor.Dialogs;

/// <summary>
/// Non-generic form covering every BaseCommand.
/// </summary>
internal sealed class EditorCommandPrompt : EditorCommandPrompt<BaseCommand>
{
    public EditorCommandPrompt(RCE rce) : base(rce)
    {

    }
}

internal class EditorCommandPrompt<TCommand> : Prompt
    where TCommand : BaseCommand
{
    protected EditorCommandPrompt(RCE rce) : base(rce,
        commands: rce.ActiveCommands.QueryActive<TCommand>().OrderBy(c => c.MenuText).Select(c => c.CreatePromptItem())
    )
    {
        m_itemList.HideDisabledItems = true;

        UpdateStyle(rce);
    }

    public EditorCommandPrompt(RCE rce, IEnumerable<TCommand> commands) : base(rce,
        commands: commands.Select(c => c.CreatePromptItem())
    )
    {
        m_itemList.HideDisabledItems = true;

        UpdateStyle(rce);
    }

    /// <summary>
    /// Styling here amounts to refreshing the base theme.
    /// </summary>
    private void UpdateStyle(RCE b)
    {
        base.UpdateTheme();
    }
}
