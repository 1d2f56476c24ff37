/*
 * Defines two project commands. The first opens a menu for adding a new script to the project
 * library. It is enabled only while a library exists and is not changing. The second is a publish
 * command that fills in the hooks of a generic base publish workflow. These hooks supply the
 * publisher aspect, the child commands for authors and project ids, and the localized prompt text.
 * They also control whether the Tests panel shows failed tests, and they set up and tear down a
 * themed publish dialog. The base command decides the order in which these hooks are called.
 */
using Eto.Forms;
using Rhino.UI;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>Represents a command to add new code to a project.</summary>
[CommandIdentity( "editor.projectAddCode", CommandExposure.Public  )]
public class ProjectAddCodeCommand<TEditor> : EditorCommand<TEditor, Window>
    where TEditor : IMainEditor
{
    /// <summary>Initializes a new instance of the <see cref="ProjectAddCodeCommand"/> class.</summary>
    public ProjectAddCodeCommand()
    {
        Title = Localization.LocalizeString("Add New Script", 1111);

        Description = Localization.LocalizeString("Add new script to directory currently set in Explorer panel",
            1112);
    }

    /// <inheritdoc />
    public override void Bind(TEditor editor)
    {
        base.Bind(editor);
        // Both properties are routed to the same handler, so CanExecute is reevaluated when either
        // one changes.
        Bind(OnModelChanged, editor.Projects, nameof(editor.Projects.HasLibrary));
        Bind(OnModelChanged, editor.Projects, nameof(editor.Projects.IsLibraryChanging));
    }

    /// <inheritdoc />
    public override Task Execute(Window parent, CancellationToken _)
    {
        // When TryGetAddMenu yields no aspect, nothing is shown and the task still completes
        // normally.
        if (m_editor.Projects.TryGetAddMenu(out var aspect))
        {
            // A new menu is created on every execution, filled from aspect.Menus and styled with
            // the editor's current Theme, then shown against the parent window.
            new EditorMenu { DataStore = aspect.Menus, Theme = m_editor.Theme }.Show(parent);
        }

        return Task.CompletedTask;
    }

    /// <summary>Projects on changed event.</summary>
    protected virtual void OnModelChanged()
    {
        // Both conditions must hold: for example, a library that exists but is in the middle of
        // changing leaves the command disabled.
        CanExecute = m_editor.Projects.HasLibrary && !m_editor.Projects.IsLibraryChanging;
    }

    /// <inheritdoc />
    protected override string GetErrorMessage()
    {
        return Localization.LocalizeString("Error Adding New Project Script",
            1113);
    }
}

/// <summary>Represents a command to publish a project.</summary>
[CommandIdentity("editor.projectPublish")]
public class ProjectPublishCommand< TEditor > :
    ProjectPublishCommand< TEditor, Window, IMainPublisher, MainProjectPublishDialog >
    where TEditor : IMainEditor
{
    /// <summary>Initializes a new instance of the <see cref="ProjectPublishCommand"/> class.</summary>
    public ProjectPublishCommand()
    {
        Title = Localization.LocalizeString( "Publish Project", 435 );
        
        Description = Localization.LocalizeString( "Publish active project",
            436 );
    }

    /// <inheritdoc />
    protected override bool IsFocusingOnTests()
    {
        // Tests count as focused only when the editor's current browser is the Tests tray.
        return BrowserTray.Tests == m_editor.CurrentBrowser;
    }

    /// <inheritdoc />
    protected override void FocusOnTests()
    {
        // The browser is switched first and the filter kind is then set to Failed, so the Tests
        // panel opens listing only failing tests.
        m_editor.CurrentBrowser           = BrowserTray.Tests;
        m_editor.Tests.FiltersAspect.Kind = TestsFilterKind.Failed;
    }

    /// <inheritdoc />
    protected override IMainPublisher GetPublisherAspect(TEditor editor)
    {
        // The publisher aspect comes straight from the editor, so the dialog and the child
        // commands work on the editor's own publisher.
        return editor.Publisher;
    }

    /// <inheritdoc />
    protected override IEditorToggleCommand CreateToggleAuthorGroupCommand(IMainPublisher _)
    {
        // Each factory returns a new command instance for the editor type and ignores the
        // publisher argument.
        return new ProjectToggleAuthorsCommand< TEditor >();
    }

    /// <inheritdoc />
    protected override IEditorCommand CreateIdResetCommand(IMainPublisher _)
    {
        return new ProjectEditIdResetCommand< TEditor >();
    }

    /// <inheritdoc />
    protected override IEditorCommand CreateIdPasteCommand(IMainPublisher _)
    {
        return new ProjectEditIdPasteCommand< TEditor >();
    }

    /// <inheritdoc />
    protected override IEditorCommand CreateIdCopyCommand(IMainPublisher _)
    {
        return new ProjectEditIdCopyCommand< TEditor >();
    }

    /// <inheritdoc />
    protected override IEditorCommand CreateAuthorsEditCommand(IMainPublisher _)
    {
        return new ProjectEditAuthorsCommand< TEditor >();
    }

    /// <inheritdoc />
    protected override string GetSkipPromptMessage()
    {
        return Localization.LocalizeString( "Project settings have been modified!. Are you sure you want to discard all changes?",
            1133);
    }

    /// <inheritdoc />
    protected override string GetSkipPromptCaption()
    {
        return Localization.LocalizeString( "Discard Changes?", 1134 );
    }

    /// <inheritdoc />
    protected override string GetTestInspectPromptCaption()
    {
        return Localization.LocalizeString( "Tests Failed", 1135 );
    }

    /// <inheritdoc />
    protected override string GetTestInspectPromptMessage()
    {
        // The wording depends on the current focus. If the Tests panel is already showing, the
        // user is asked whether to cancel the dialog. Otherwise the user is offered the Tests
        // panel, which FocusOnTests opens filtered to failed tests.
        return IsFocusingOnTests()
                   ? Localization.LocalizeString( "At least one test failed. Cancel dialog?", 1136 )
                   : Localization.LocalizeString( "At least one test failed. Do you want to open Tests panel to inspect results?",
                       1137 );
    }

    /// <inheritdoc />
    protected override MainProjectPublishDialog BeginDialog( Window parent, IMainPublisher publisher )
    {
        // The publisher is passed directly to the dialog, and the inspect and dismiss commands are
        // built over the publisher's message store.
        var         dialog = new MainProjectPublishDialog( parent, publisher );

        // EndDialog disposes these two commands, so each dialog must be passed through EndDialog
        // to release them.
        dialog.InspectCommand = new StatusBarInspectLogsCommand( publisher.Messages );
        dialog.DismissCommand = new StatusBarDismissCommand( publisher.Messages );

        dialog.ThemeBinding.Bind( ThemeRegistry.Service, _ => _.CurrentTheme );

        return dialog;
    }

    /// <inheritdoc />
    protected override void EndDialog(MainProjectPublishDialog dialog)
    {
        // Mirrors BeginDialog: it disposes the two commands created there, then nulls them and the
        // DataContext so the dialog releases the publisher.
        dialog.InspectCommand?.Dispose();
        dialog.DismissCommand?.Dispose();

        dialog.InspectCommand = null;
        dialog.DismissCommand = null;
        dialog.DataContext    = null;
    }

    /// <inheritdoc />
    protected override StorageSiteTheme GetStorageSiteTheme() => ThemeRegistry.Service.GetStorageSiteTheme();

    /// <inheritdoc />
    protected override string GetSaveExpiredPromptQuestion( IProject _ )
    {
        return Localization.LocalizeString( "Project file has changed outside of editor. Do you want to overwrite file contents?",
            1138 );
    }

    /// <inheritdoc />
    protected override string GetSaveExpiredPromptCaption( IProject _ )
    {
        return Localization.LocalizeString( "Overwrite Project?", 1139 );
    }

    /// <inheritdoc />
    protected override string GetSaveDeletedPromptQuestion( IProject _ )
    {
        return Localization.LocalizeString( "Project file has been deleted outside of editor. Do you want to recreate the file?",
            1140 );
    }

    /// <inheritdoc />
    protected override string GetSaveDeletedPromptCaption( IProject _ )
    {
        return Localization.LocalizeString( "Recreate Project?", 1141 );
    }

    /// <inheritdoc />
    protected override string GetSavePromptQuestion( IProject project )
    {
        var format = Localization.LocalizeString( "Project must be saved before publishing. Save changes to {0}?",
            1142 );

        // The project's identity name fills the slot, e.g. a project named "Tools" gives "Project
        // must be saved before publishing. Save changes to Tools?".
        return string.Format( format, project.Identity.Name );
    }

    /// <inheritdoc />
    protected override string GetSavePromptCaption( IProject _ )
    {
        return Localization.LocalizeString( "Save Project Changes?", 1143 );
    }

    /// <inheritdoc />
    protected override string GetSitePrompt( IProject _ )
    {
        return Localization.LocalizeString( "Select Site", 1144 );
    }

    /// <inheritdoc />
    protected override string GetSavePrompt( IProject project )
    {
        var format = Localization.LocalizeString( "Save Project ({0})", 1145 );

        // Uses the same identity name as the save question, e.g. "Save Project (Tools)".
        return string.Format( format, project.Identity.Name );
    }

    /// <inheritdoc />
    protected override string GetErrorMessage()
    {
        return Localization.LocalizeString( "Error Publishing Project",
            1146 );
    }
}
