/*
 * Defines a toggle command that switches project views between icons assigned to commands or
 * components and their language icons. It starts in the off state. The command's Mode follows the
 * projects model's RenderIcons, and it is enabled while a library exists. Switching writes the
 * requested mode to the model. Any failure is logged and posted to the editor's messages instead
 * of being thrown.
 */
using Eto.Forms;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>Represents a command to toggling rendering icons.</summary>
[CommandIdentity("editor.projectToggleRenderIcons")]
public class ProjectToggleRenderIconsCommand< TEditor > : EditorToggleCommand< TEditor >
    where TEditor : IMainEditor
{
    /// <summary>Initializes a new instance of the <see cref="ProjectToggleRenderIconsCommand"/> class.</summary>
    public ProjectToggleRenderIconsCommand():
        base(false)
    {
        // The constructor passes false to the base, so the toggle starts off until OnModelChanged
        // syncs it with the model.
        Title = Localization.LocalizeString( "Toggle Showing Command/Component Icons",
            1403);

        Description = Localization.LocalizeString( "Toggle showing icons assigned to commands or components, instead of their language icons",
            1404);
    }

    /// <inheritdoc />
    public override void Bind( TEditor editor )
    {
        base.Bind( editor );
        Bind( OnModelChanged, editor.Projects, nameof(editor.Projects.HasLibrary) );
        Bind( OnModelChanged, editor.Projects, nameof(editor.Projects.IsLibraryChanging) );
        // Binding to RenderIcons as well keeps Mode in sync when the value is changed from
        // somewhere other than this command.
        Bind( OnModelChanged, editor.Projects, nameof(editor.Projects.RenderIcons) );
    }

    /// <inheritdoc />
    public override Task Switch( bool mode, CancellationToken token )
    {
        try
        {
            // Setting the model property is the only action taken. OnModelChanged then updates
            // Mode through the binding above.
            m_editor.Projects.RenderIcons = mode;
        }
        catch( Exception exception )
        {
            // An exception from the setter is logged and posted as an error message, and the
            // method still returns a completed task, so callers never see a faulted task.
            RhinoCode.Logger.Error( $"Error toggling render icons | {exception}" );
            // The null-conditional skips posting the message when the editor has no message store;
            // the error is still logged.
            m_editor.Messages?.Push( new Message( m_msgId, GetErrorMessage(), MessageKind.Error ) );
        }

        return Task.CompletedTask;
    }

    /// <summary>Projects on changed event.</summary>
    protected void OnModelChanged()
    {
        // Mode is copied from the model on every change. CanExecute depends on HasLibrary alone.
        Mode = m_editor.Projects.RenderIcons;
        CanExecute = m_editor.Projects.HasLibrary;
    }

    /// <inheritdoc />
    protected override string GetErrorMessage()
    {
        return Localization.LocalizeString("Error Toggle Show Icons",
            1405);
    }
}
