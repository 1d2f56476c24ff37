/*
 * Defines the main script editor's commands as thin subclasses of the generic editor commands in
 * Rhino.Runtime.Code.Editor.Commands, each limited to editors implementing IMainEditor.
 * Constructors set the localized title, description and, where present, a keyboard shortcut, while
 * overrides supply error texts, prompt view models, dialogs and the commands that open picked
 * items. Some commands subscribe to editor model properties in Bind and recompute Mode or
 * CanExecute in OnModelChanged, so their state depends on Bind having run with an editor.
 * Window-based commands show modal Eto dialogs themed from ThemeRegistry and detach their data and
 * helper commands once the dialog closes.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Rhino.UI;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands.Main
{
    #region Goto Upside Down

    /// <summary>
    /// Toggle command that reads and writes the editor's Languages.IsUpsideDown flag, passing false
    /// to the toggle base constructor.
    /// </summary>
    [CommandIdentity("editor.showUpsideDown", CommandExposure.Public)]
    public class ToggleUpsideDownCommand<TEditor> : EditorToggleCommand<TEditor> where TEditor : IMainEditor
    {
        public ToggleUpsideDownCommand() : base(false)
        {
            Title = Localization.LocalizeString("Show Editor Status", 980);
            Description = Localization.LocalizeString("Show editor status panel with information about editor and loaded languages", 981);
        }

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            // Property names are passed as strings, so a renamed model property would silently
            // stop OnModelChanged from refreshing Mode and CanExecute.
            Bind(OnModelChanged, editor.Codes, "IsRunning");
            Bind(OnModelChanged, editor.Languages, "IsUpsideDown");
        }

        public override Task Switch(bool mode, CancellationToken token)
        {
            // A failure while setting the flag is logged and pushed to the editor messages under
            // m_msgId rather than thrown, and the returned task is always already completed.
            try {
                m_editor.Languages.IsUpsideDown = mode;
            }
            catch (Exception e) {
                RhinoCode.Logger.Error("Error toggling upside down | " + e);
                m_editor.Messages.Push(new(m_msgId, GetErrorMessage(), MessageKind.Error));
            }
            return Task.CompletedTask;
        }

        protected virtual void OnModelChanged()
        {
            // Mode mirrors the model flag, and the command is disabled while Codes reports code as
            // running.
            Mode = m_editor.Languages.IsUpsideDown;
            CanExecute = !m_editor.Codes.IsRunning;
        }
        protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Minimize On Execute", 982);
    }

    #endregion

    #region Goto Options
    
    #region Main Editor Options

    /// <summary>
    /// Shows the modal options dialog bound to the editor's Options and removes the dialog's helper
    /// commands and data binding after it closes.
    /// </summary>
    [CommandIdentity("editor.editorOptions", CommandExposure.Public)]
    public class OpenOptionsCommand<TEditor> : EditorCommand<TEditor, Window>, IWindowCommand where TEditor : IMainEditor
    {
        public Keys Shortcut { get; }

        public OpenOptionsCommand()
        {
            // Shortcut is the modifier from UI.Extensions combined with the comma key, and it is
            // also registered through Keys.
            Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.Comma;
            Title = Localization.LocalizeString("Options", 983);
            Description = Localization.LocalizeString("Open script editor options", 984);
            Keys = new ShortKeys(Shortcut, false);
            CanExecute = true;
        }

        public override Task Execute(Window parent, CancellationToken token)
        {
            using MainOptionsDialog d = new(parent);
            // DataContext is set before showing so the dialog's bindings resolve against the
            // editor options.
            d.DataContext = m_editor.Options;
            d.ThemeBinding.Bind(ThemeRegistry.Service, s => s.CurrentTheme);

            // Both helper commands act on the options message stack and are created anew for each
            // showing of the dialog.
            d.InspectCommand = new StatusBarInspectLogsCommand(m_editor.Options.Messages);
            d.DismissCommand = new StatusBarDismissCommand(m_editor.Options.Messages);

            // ShowModal blocks until the dialog closes, so everything after this line runs only
            // once the user has left the options.
            d.ShowModal();
            // The helper commands are disposed and detached so they don't outlive this dialog, and
            // the null-conditional calls allow for the dialog having already cleared them.
            d.InspectCommand?.Dispose();
            d.DismissCommand?.Dispose();
            d.InspectCommand = null;
            d.DismissCommand = null;

            d.DataContext = null;

            // Calls PopAny on the options message stack once the dialog is gone, so messages
            // raised inside the dialog are not left behind.
            m_editor.Options.Messages.PopAny();
            return Task.CompletedTask;
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Opening Options", 985);
    }

    #endregion Main Editor Options

    #endregion Goto Options

    #region Goto File Prompt
    
    /// <summary>
    /// Opens a searchable prompt over files listed in the explorer panel; FilePromptVM supplies the
    /// items, and the picked item's command runs through CommandHelpers with the same parent
    /// window.
    /// </summary>
    [CommandIdentity("editor.openFilePrompt", CommandExposure.Public)]
    public class OpenFilePromptCommand<TEditor> : ExplorerOpenFilePromptCommand<TEditor, Window> where TEditor : IMainEditor
    {
        public Keys Shortcut { get; }
        public OpenFilePromptCommand()
        {
            Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.P;
            Title = Localization.LocalizeString("Open File Prompt", 986);
            Description = Localization.LocalizeString("Open from a list of files shown in explorer panel", 987);
            Keys = new ShortKeys(Shortcut, false);
        }

        protected override Task ExecuteCommand(Rhino.Runtime.Code.Editor.Commands.ICommand command, Window parent, CancellationToken token) => CommandHelpers.ExecuteCommand(command, parent, token);
        protected override ISitePromptAspect CreatePromptAspect() => new FilePromptVM<TEditor>(m_editor);
        protected override string GetErrorMessage() => Localization.LocalizeString("Error Opening File Prompt", 988);
    }

    #endregion Goto File Prompt
    
    #region Goto Python Shell

    /// <summary>
    /// Only the title, description and error text differ from the Python shell base command.
    /// </summary>
    [CommandIdentity("editor.openPythonShell", CommandExposure.Public)]
    public class OpenPythonShellCommand<TEditor> : PythonOpenShellCommand<TEditor> where TEditor : IMainEditor
    {
        public OpenPythonShellCommand()
        {
            Title = Localization.LocalizeString("Open Python 3 Shell", 989);
            Description = Localization.LocalizeString("Open new terminal window to run python or pip", 990);
        }
        protected override string GetErrorMessage() => Localization.LocalizeString("Error Opening Python Shell", 991);
    }
    
    #endregion Goto Python Shell
    
    #region Close Editor

    [CommandIdentity("editor.closeEditor", CommandExposure.Public)]
    public class CloseEditorCommand<TEditor> : CloseWindowCommand<TEditor> where TEditor : IMainEditor
    {
        /// <summary>
        /// CanExecute is set true in the constructor and nothing in this class changes it
        /// afterward.
        /// </summary>
        public CloseEditorCommand()
        {
            Title = Localization.LocalizeString("Close Editor", 1494);
            Description = Localization.LocalizeString("Close script editor", 1495);
            CanExecute = true;
        }
        protected override string GetErrorMessage() => Localization.LocalizeString("Error Closing Editor", 997);
    }

    #endregion Close Editor
    
    #region Goto Recent 
    
    /// <summary>
    /// Mapping each kind of recent entry to an open command is done here, and those commands run
    /// through CommandHelpers with the prompt's parent window.
    /// </summary>
    [CommandIdentity("editor.openRecents", CommandExposure.Public)]
    public class OpenRecentsCommand<TEditor> : OpenRecentsCommand<TEditor, Window> where TEditor : IMainEditor
    {
        public Keys Shortcut { get; }

        public OpenRecentsCommand()
        {
            Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.Shift | Eto.Forms.Keys.T;
            Title = Localization.LocalizeString("Open Recent", 998);
            Description = Localization.LocalizeString("Open recently opened script, project, or other file", 999);
            Keys = new ShortKeys(Shortcut, false);
        }

        protected override Rhino.Runtime.Code.Editor.Commands.ICommand CreateRecentOpenCommand(TEditor editor, RecentProject recent)
        {
            // For example, a recent project titled "A" whose URI name is "a.rhproj" is listed as
            // "A (a.rhproj)".
            var title = $"{recent.Title} ({recent.Uri.GetName()})";
            // A URI without a parent yields an empty parent string instead of null.
            string parentStr = recent.Uri.GetParentUri()?.ToNormPath() ?? string.Empty;
            return new ProjectOpenOneFileCommand<TEditor>(editor, title, recent.Uri, parentStr);
        }

        protected override Rhino.Runtime.Code.Editor.Commands.ICommand CreateRecentOpenCommand(TEditor editor, RecentCode recent)
        {
            // For code entries the Uri itself may also be null, and that case gives an empty
            // parent string as well.
            string parentStr = recent.Uri?.GetParentUri()?.ToNormPath() ?? string.Empty;
            return new CodeOpenOneCommand<TEditor>(editor, recent, parentStr);
        }

        protected override Task ExecuteCommand(Rhino.Runtime.Code.Editor.Commands.ICommand command, Window parent, CancellationToken token) => CommandHelpers.ExecuteCommand(command, parent, token);
        protected override string GetRecentsPrompt() => Localization.LocalizeString("Search recently opened scripts, projects, or files", 1000);
        protected override string GetErrorMessage() => Localization.LocalizeString("Error Opening Recents", 1001);
    }

    #endregion Goto Recent
    
    #region Clear Recents

    /// <summary>
    /// Supplies the caption and message of the question used by the base clear-recents command,
    /// along with its error text.
    /// </summary>
    [CommandIdentity("editor.clearRecentCodes")]
    public class ClearRecentsCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ClearRecentsCommand<TEditor> where TEditor : IMainEditor
    {
        public ClearRecentsCommand()
        {
            Title = Localization.LocalizeString("Clear Recents", 1002);
            Description = Localization.LocalizeString("Clear list of recently opened scripts", 1003);
        }

        protected override string GetClearRecentsQuestionCaption() => Localization.LocalizeString("Clear Recents?", 1004);
        protected override string GetClearRecentsQuestionMessage() => Localization.LocalizeString("Are you sure you want to clear recent files list?", 1005);
        protected override string GetErrorMessage() => Localization.LocalizeString("Error Clearing Recents", 1006);
    }
    
    #endregion Clear Recents
    
    #region Code New Base Command

    /// <summary>
    /// New-script command whose id and exposure are chosen by the caller, so one class can back
    /// several registered commands.
    /// </summary>
    public class CodeNewCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeNewCommand<TEditor> where TEditor : IMainEditor
    {
        public Keys Shortcut { get; }

        public CodeNewCommand(string id, bool afterCurrent, CommandExposure exposure = CommandExposure.Public) : base(afterCurrent)
        {
            Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.N;
            Id = id;
            Title = Localization.LocalizeString("New", 445);
            LongTitle = Localization.LocalizeString("New Script / File", 944);
            Description = Localization.LocalizeString("Edit new script or file", 1007);
            Exposure = exposure;
            // Only public instances claim the modifier+N shortcut, and any other exposure gets
            // CommandKeys.None so hidden copies don't register the same keys.
            Keys = exposure == CommandExposure.Public ? new ShortKeys(Shortcut, false) : CommandKeys.None;
        }

        /// <summary>
        /// The afterCurrent value given to the base constructor reaches the prompt view model here
        /// as m_afterCurrent.
        /// </summary>
        protected override SitePromptGroupsAspect<TEditor> CreateNewPromptAspect() => new NewPromptVM<TEditor>(m_editor, m_afterCurrent);
        protected override string GetErrorMessage() => Localization.LocalizeString("Error Creating New Script", 813);
    }

    #endregion Code New Base Command
    
    #region New Code From Template

    /// <summary>
    /// Opens the same new-script prompt as CodeNewCommand, with a different shortcut and a
    /// different starting tab, and enables only when templates are available.
    /// </summary>
    [CommandIdentity("editor.newCodeFromTemplate")]
    public class CodeNewFromTemplateCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeNewCommand<TEditor> where TEditor : IMainEditor
    {
        public Keys Shortcut { get; }

        public CodeNewFromTemplateCommand(bool afterCurrent, CommandExposure exposure = CommandExposure.Public) : base(afterCurrent)
        {
            Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.Shift | Eto.Forms.Keys.N;
            Title = Localization.LocalizeString("New From Template", 1008);
            Description = Localization.LocalizeString("Edit new script from existing template", 1009);
            Exposure = exposure;
            Keys = exposure == CommandExposure.Public ? new ShortKeys(Shortcut, false) : CommandKeys.None;
        }
        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            // Re-evaluates CanExecute whenever Templates.CanOrHasLibrary changes.
            Bind(OnModelChanged, editor.Templates, "CanOrHasLibrary");
        }

        protected override SitePromptGroupsAspect<TEditor> CreateNewPromptAspect()
        {
            NewPromptVM<TEditor> vm = new(m_editor, m_afterCurrent);
            vm.Groups.CurrentIndex = 1; // emulate old behavior where template tab was open by default
            return vm;
        } 
        protected override string GetErrorMessage() => Localization.LocalizeString("Error Creating New Script", 813);

        protected override void OnModelChanged()
        {
            // The base result is computed first and then ANDed with the template flag; calling
            // base afterwards would overwrite this restriction.
            base.OnModelChanged();
            CanExecute = CanExecute && m_editor.Templates.CanOrHasLibrary;
        }
    }

    #endregion
    
    #region New Code on Language

    /// <summary>
    /// Creates a new script of one language; Language exposes the language spec held by the base
    /// class.
    /// </summary>
    [CommandIdentity("editor.newCodeFromLanguage")]
    public class CodeNewOfLanguageCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeNewOfLanguageCommand<TEditor>, ILanguageItemCommand where TEditor : IMainEditor
    {
        public LanguageSpec Language => m_language;
        /// <summary>
        /// Title, description and keys come from the caller, and keys is wrapped with true as the
        /// ShortKeys flag, unlike the false used by the other commands here.
        /// </summary>
        public CodeNewOfLanguageCommand(TEditor editor, LanguageIdentity identity, string title, string description, Keys keys, AddOptions addOptions, bool afterCurrent) : base(editor, identity, addOptions, afterCurrent)
        {
            Title = title;
            Description = description;
            Keys = new ShortKeys(keys, true);
        }
        protected override string GetErrorMessage() => Localization.LocalizeString("Error Creating New Script", 816);
    }

    #endregion New Code on Language

    #region New of Code on Template

    /// <summary>
    /// Creates a new script from a template ICode, exposing its language and URI so lists can group
    /// and filter it.
    /// </summary>
    [CommandIdentity("editor.newCodeFromTemplate")]
    public class CodeNewOfTemplateCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeNewOfTemplateCommand<TEditor>, ILanguageItemCommand, IUriItemCommand where TEditor : IMainEditor
    {
        protected string m_filterTitleStr;
        protected string m_filterUriStr;
        public LanguageSpec Language => m_code.LanguageSpec;
        public Uri Uri => m_code.Uri;
        public string UriString { get; }

        public CodeNewOfTemplateCommand(TEditor editor, ICode code, string title, string description, string uriString, AddOptions addOptions, bool afterCurrent) : base(editor, code, addOptions, afterCurrent)
        {
            // Lowercased copies are made once so Passes doesn't convert them on every keystroke; a
            // null title or uriString throws here.
            m_filterTitleStr = title.ToLower();
            m_filterUriStr = uriString.ToLower();

            Title = title;
            Description = description;

            UriString = uriString;
        }

        public override bool Passes(string filter)
        {
            // A blank filter matches everything; otherwise the match is a case-sensitive substring
            // test on the lowercased copies, so title "Mesh Tools" passes "mesh" but not "Mesh".
            return string.IsNullOrWhiteSpace(filter) || m_filterTitleStr.Contains(filter) || m_filterUriStr.Contains(filter);
        }

        /// <summary>
        /// These texts are used while the template source is being read and when that read fails.
        /// </summary>
        protected override string GetReadSourceProgressMessage() => Localization.LocalizeString("Downloading Script", 1010);
        protected override string GetReadSourceErrorMessage() => Localization.LocalizeString("Error Downloading Script", 1011);
        protected override string GetErrorMessage() => Localization.LocalizeString("Error Creating New Script", 818);
    }

    #endregion New of Code on Template
    
    #region Code New At Path

    /// <summary>
    /// Creates a script of the given language inside a library path through EditorCreateDialog,
    /// using ScriptCreateVM as the dialog's view model.
    /// </summary>
    [CommandIdentity("editor.newCodeFromLanguage")]
    public class CodeNewOfLanguageAtPathCommand<TEditor> : CodeNewOfAtCommand<TEditor, Window, ScriptCreateVM, IStorageSiteLibraryMutable, EditorCreateDialog>, IWindowCommand, ILanguageItemCommand where TEditor : IMainEditor
    {
        public LanguageSpec Language => m_language;
        public CodeNewOfLanguageAtPathCommand(string title, string description, TEditor editor, ISiteAspect aspect, ILibraryPath path, LanguageIdentity langId) : base(editor, aspect, path, langId)
        {
            Title = title;
            Description = description;
        }

        /// <summary>
        /// The dialog title puts the language's display name into the localized "Add Script ({0})"
        /// format, and the path comes from the m_path field.
        /// </summary>
        protected override ScriptCreateVM CreateTestCreateAspect(LanguageIdentity language, IStorageSiteLibraryMutable library, ILibraryPath path) => new(
            title: string.Format(Localization.LocalizeString("Add Script ({0})", 399), m_editor.Languages.GetLanguageName(m_language)),
            identity: m_language,
            library: library,
            path: m_path
        ) 
        {
            // The tip-dot setting is copied from the options when the view model is built, so
            // changing the option later doesn't affect an open dialog.
            ShowPanelTipDots = m_editor.Options.ShowTipDots
        };
        protected override EditorCreateDialog BeginDialog(Window parent, ScriptCreateVM aspect)
        {
            var dialog = new EditorCreateDialog(parent, aspect);
            // The dialog's theme is bound to the current theme from the theme registry.
            dialog.ThemeBinding.Bind(ThemeRegistry.Service, s => s.CurrentTheme);
            return dialog;
        }

        protected override void EndDialog(EditorCreateDialog dialog)
        {
            // DataContext is cleared before base cleanup so the dialog stops binding to the view
            // model before it is finished.
            dialog.DataContext = null;
            base.EndDialog(dialog);
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Adding Script", 1012);
    }
    
    #endregion Code New At Path
}
