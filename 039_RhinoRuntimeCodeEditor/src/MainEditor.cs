/*
 * Declares the main editor interface and its base class. Neither adds anything to the mini editor
 * beyond the IMainEditor type, and the constructor passes every part through unchanged.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor;

/// <summary>
/// A marker interface that HelpCommand requires of its editor.
/// </summary>
public interface IMainEditor : IMiniEditor
{
}

public abstract class MainEditor<TEditor, TCommands, TMenuBar, TCodes> : MiniEditor<TEditor, TCommands, TMenuBar, TCodes>, IMainEditor
    where TEditor : ICodeEditor
    where TCommands : ICommandsAspect
    where TMenuBar : IAspect
    where TCodes : ICodesAspect
{
    public MainEditor(LaunchOptions options, TCommands commands, TMenuBar menus, TCodes codes)
        : base(options, commands, menus, codes)
    {
    }
}
