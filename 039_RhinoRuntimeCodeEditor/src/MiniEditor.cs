/*
 * Extends the code editor with a menu bar aspect. The constructor hands options, commands and
 * codes to the base class and keeps the menu bar, which is exposed as IAspect through the
 * interface and as TMenuBar directly.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor;

public interface IMiniEditor : ICodeEditor
{
    IAspect MenuBar { get; }
}

public abstract class MiniEditor<TEditor, TCommands, TMenuBar, TCodes> : CodeEditor<TEditor, TCommands, TCodes>, IMiniEditor
    where TEditor : ICodeEditor
    where TCommands : ICommandsAspect
    where TMenuBar : IAspect
    where TCodes : ICodesAspect
{
    protected readonly TMenuBar m_menus;

    IAspect IMiniEditor.MenuBar => m_menus;
    public TMenuBar MenuBar => m_menus;

    public MiniEditor(LaunchOptions options, TCommands commands, TMenuBar menus, TCodes codes)
        : base(options, commands, codes)
    {
        m_menus = menus;
    }
}
