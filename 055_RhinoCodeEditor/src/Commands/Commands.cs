/*
 * Concrete script-editor commands, each registered by a string identity and an exposure level.
 * Most subclass library commands and only supply localized titles, descriptions and error texts. A
 * few carry their own behavior: the developer-mode toggle widens the editor's command exposure
 * filter, the web-inspector toggle acts on the current Monaco editor, and zen mode is tied to the
 * general options. The log and error commands open a console window, and the command prompt gets a
 * default shortcut and runs its chosen commands through CommandHelpers, so window-aware commands
 * receive the parent window.
 */
using System.Threading;
using System.Threading.Tasks;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using Eto.Forms;
using RhinoCodeEditor.UI;
using IEditor = RhinoCodeEditor.Aspects.IEditor;

namespace RhinoCodeEditor.Commands
{
    [CommandIdentity("editor.toggleDevMode", CommandExposure.Public)]
    public class ToggleDevModeCommand<TEditor> : EditorToggleCommand<TEditor> where TEditor : IEditor
    {
        public ToggleDevModeCommand() : base(false)
        {
            Title = Localization.LocalizeString("Toggle Developer Mode", 1476);
            Description = Localization.LocalizeString("Toggle developer commands in script editor", 252);
            CanExecute = true;
        }

        public override Task Switch(bool mode, CancellationToken token)
        {
            // On adds Developer commands to the exposure filter; off narrows it back to Public
            // only.
            m_editor.Commands.ExposureFilter = mode ? CommandExposureFilter.Public | CommandExposureFilter.Developer : CommandExposureFilter.Public;

            return Task.CompletedTask;
        }

        protected override void OnModeChanged()
        {
            base.OnModeChanged();

            // After the base handling, Mode is recomputed from the filter itself, by comparing it
            // numerically with Public, so the toggle state tracks the filter rather than the last
            // requested mode.
            Mode = m_editor.Commands.ExposureFilter > CommandExposureFilter.Public;
        }

        protected override string GetErrorMessage() => $"Error Toggling Monaco Inspector";
    }

    [CommandIdentity("editor.toggleWebInspector", CommandExposure.Public)]
    public class ToggleWebInspectorCommand<TEditor> : EditorToggleCommand<TEditor> where TEditor : IEditor
    {
        public ToggleWebInspectorCommand() : base(false)
        {
            Title = Localization.LocalizeString("Toggle Inspector", 1170);
            Description = Localization.LocalizeString("Toggle web inspector panel on current monaco editor", 1446);
            CanExecute = true;
        }

        public override Task Switch(bool a, CancellationToken token)
        {
            // The mode argument is ignored: each run toggles the inspector of the current script's
            // editor, and does nothing when there is no current script or its editor is not a
            // MonacoEditor.
            if (m_editor.Codes.TryGetCurrent(out var current))
            {
                if (current.Editor is MonacoEditor mEditor)
                {
                    mEditor.ToggleDevMode();
                }
            }

            return Task.CompletedTask;
        }

        protected override string GetErrorMessage() => $"Error Toggling Monaco Inspector";
    }

    [CommandIdentity("editor.toggleZenMode", CommandExposure.Public)]
    public class ToggleZenModeCommand<TEditor> : ToggleGeneralOptionCommand<TEditor> where TEditor : IEditor
    {
        public ToggleZenModeCommand() : base(false)
        {
            Title = Localization.LocalizeString("Toggle Zen Mode", 1447);
            Description = Localization.LocalizeString("Toggle zen mode theme", 1448);
            CanExecute = true;
        }

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            // Watches the ZenMode option so the toggle's state refreshes when the option changes
            // from anywhere.
            Bind(OnModelChanged, editor.Options.GeneralOptionsAspect, nameof(editor.Options.GeneralOptionsAspect.ZenMode));
        }

        /// <summary>
        /// GetOption exposes the three-way option aspect to the base class, while GetMode reads the
        /// plain boolean used for the toggle's state.
        /// </summary>
        protected override IToggle3WayAspect GetOption() => m_editor.Options.GeneralOptionsAspect.ZenModeAspect;

        protected override bool GetMode()
        {
            return m_editor.Options.GeneralOptionsAspect.ZenMode;
        }

        protected override string GetErrorMessage() => $"Error Toggling Zen Mode";
    }

    [CommandIdentity("editor.saveDotNetBinary", CommandExposure.Public)]
    public class CodeSaveCommonLanguageBinaryCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeSaveCommonLanguageBinaryCommand<TEditor, Window>, IWindowCommand
        where TEditor : IEditor
    {
        public CodeSaveCommonLanguageBinaryCommand() : base()
        {
            Title = Localization.LocalizeString("Save Script Binary (.NET Assembly)", 1103);
            Description = Localization.LocalizeString("Compile script to dotnet assembly and save the binary data", 1104);
        }

        /// <summary>
        /// The storage-site theme comes from the global theme registry, not from the bound editor.
        /// </summary>
        protected override StorageSiteTheme GetStorageSiteTheme() => ThemeRegistry.Service.GetStorageSiteTheme();

        protected override string GetStoreAssemblyPrompt() => Localization.LocalizeString("Save Dynamic Assembly", 1105);

        protected override string GetBuildErrorMessage() => Localization.LocalizeString("Error building dotnet assembly from script", 1106);

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Saving DLL", 1107);
    }

    [CommandIdentity("editor.codeOpenCompiled", CommandExposure.Public)]
    public class CodeOpenCompiledCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeOpenCompiledCommand<TEditor>
        where TEditor : IEditor
    {
        public CodeOpenCompiledCommand() : base()
        {
            Title = Localization.LocalizeString("Open Compiled Source", 1449);
            Description = Localization.LocalizeString("Open a new script containing compiled variation of current script", 1450);
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Opening Traced Code", 1451);
    }

    [CommandIdentity("editor.codeOpenTraced", CommandExposure.Public)]
    public class CodeOpenTracedCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeOpenTracedCommand<TEditor>
       where TEditor : IEditor
    {
        public CodeOpenTracedCommand() : base()
        {
            Title = Localization.LocalizeString("Open Traced Source", 1452);
            Description = Localization.LocalizeString("Open a new script containing traced variation of current script", 1453);
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Opening Traced Code", 1454);
    }

    [CommandIdentity("editor.openLogs", CommandExposure.Hidden)]
    public class OpenLogsCommand<TEditor> : EditorCommand<TEditor, Window>, IWindowCommand
        where TEditor : IEditor
    {
        public OpenLogsCommand()
        {
            Title = Localization.LocalizeString("Open Logs", 558);
            Description = Localization.LocalizeString("Open Script Editor logs window", 559);
            CanExecute = true;
        }

        /// <summary>
        /// Pops the editor's error messages first, then opens the shared console window owned by
        /// owner.
        /// </summary>
        public override Task Execute(Window owner, CancellationToken token)
        {
            try
            {
                m_editor.Messages.PopErrors();
                Console.Open(owner);
                return Task.CompletedTask;
            }
            catch (System.Exception ex)
            {
                // Opening failures are logged and surfaced as an error message; in both paths the
                // returned task is already completed.
                RhinoCode.Logger.Error($"Error opening logs | {ex}");
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
            }

            return Task.CompletedTask;
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Opening Logs", 579);
    }

    [CommandIdentity("editor.openErrors", CommandExposure.Hidden)]
    public class OpenErrorsCommand<TEditor> : EditorCommand<TEditor, Window>, IWindowCommand
        where TEditor : IEditor
    {
        /// <summary>
        /// Static readonly in a generic class, so it is localized once per constructed command
        /// type.
        /// </summary>
        protected static readonly string s_saveLogsMsg =
            Localization.LocalizeString("Save Contents and Report to TelteRa Forums (https://discourse.teltera.example)", 456);

        public OpenErrorsCommand()
        {
            Title = Localization.LocalizeString("Open Error Logs", 457);
            Description = Localization.LocalizeString("Open Script Editor logs window with errors", 458);
            CanExecute = true;
        }

        public override Task Execute(Window owner, CancellationToken token)
        {
            try
            {
                m_editor.Messages.PopErrors();
                // A fresh console view model is seeded with an information message asking the user
                // to save the contents and report them, then shown in the console window.
                var vm = new ConsoleVM();
                vm.Messages.Push(new Message(m_msgId, s_saveLogsMsg, MessageKind.Information));
                Console.Open(owner, vm);
                return Task.CompletedTask;
            }
            catch (System.Exception ex)
            {
                RhinoCode.Logger.Error($"Error opening error logs | {ex}");
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
            }

            return Task.CompletedTask;
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Opening Error Logs", 459);
    }

    [CommandIdentity("editor.dismissMessage", CommandExposure.Hidden)]
    public class DismissMessageCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.DismissMessageCommand<TEditor>
        where TEditor : IEditor
    {
        public DismissMessageCommand() : base()
        {
            Title = Localization.LocalizeString("Dismiss", 594);
            Description = Localization.LocalizeString("Clear current message", 596);
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Clearing Message", 597);
    }

    [CommandIdentity("editor.openCommandPrompt", CommandExposure.Hidden)]
    public class OpenCommandPromptCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.OpenCommandPromptCommand<TEditor, Window>, IWindowCommand
        where TEditor : IEditor
    {
        public Keys Shortcut { get; }

        public OpenCommandPromptCommand()
        {
            // Default shortcut is the platform's modifier key plus Shift and P, kept both as raw
            // Keys and wrapped as ShortKeys for command key matching.
            Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.Shift | Eto.Forms.Keys.P;
            Title = Localization.LocalizeString("Open Command Prompt", 460);
            Description = Localization.LocalizeString("Open editor command prompt", 461);
            Keys = new ShortKeys(Shortcut);
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Opening Command Prompt", 463);

        protected override Task ExecuteCommand(Rhino.Runtime.Code.Editor.Commands.ICommand command, Window parent, CancellationToken token)
        {
            // Routes the chosen command through the shared helper, so commands implementing
            // IWindowCommand receive this parent window and failures are logged instead of thrown.
            return CommandHelpers.ExecuteCommand(command, parent, token);
        }
    }

    [CommandIdentity("editor.toggleWhitespaces", CommandExposure.Hidden)]
    public class ToggleWhiteSpacesCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ToggleWhiteSpacesCommand<TEditor>
        where TEditor : IEditor
    {
        /// <summary>
        /// The whitespace toggle behavior lives in the library base class; this type supplies only
        /// localized texts.
        /// </summary>
        public ToggleWhiteSpacesCommand() : base()
        {
            Title = Localization.LocalizeString("Toggle White Spaces", 464);
            Description = Localization.LocalizeString("Show or hide spaces and tabs", 465);
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Whitespaces", 466);
    }

    [CommandIdentity("editor.toggleLineNumbers", CommandExposure.Hidden)]
    public class ToggleLineNumbersCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ToggleLineNumbersCommand<TEditor>
        where TEditor : IEditor
    {
        /// <summary>
        /// Only localized texts are set here; showing or hiding line numbers is done by the base
        /// command.
        /// </summary>
        public ToggleLineNumbersCommand() : base()
        {
            Title = Localization.LocalizeString("Toggle Line Numbers", 467);
            Description = Localization.LocalizeString("Show or hide line numbers in script editor", 468);
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Line Numbers", 469);
    }

    [CommandIdentity("editor.toggleMinimap", CommandExposure.Hidden)]
    public class ToggleMiniMapCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ToggleMiniMapCommand<TEditor>
        where TEditor : IEditor
    {
        /// <summary>
        /// The minimap visibility toggle comes from the base class; this constructor just names and
        /// describes it.
        /// </summary>
        public ToggleMiniMapCommand() : base()
        {
            Title = Localization.LocalizeString("Toggle Minimap", 470);
            Description = Localization.LocalizeString("Show or hide minimap", 471);
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Minimap", 472);
    }

    [CommandIdentity("editor.toggleWordBasedComplete", CommandExposure.Hidden)]
    public class ToggleWordBasedCompleteCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ToggleWordBasedCompleteCommand<TEditor>
        where TEditor : IEditor
    {
        /// <summary>
        /// The word-based autocomplete switch is implemented by the base command; only labels are
        /// supplied here.
        /// </summary>
        public ToggleWordBasedCompleteCommand() : base()
        {
            Title = Localization.LocalizeString("Toggle Word-based Autocomplete", 473);
            Description = Localization.LocalizeString("Enable or disable autocompletion of words used in the script", 474);
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Word-based Autocomplete", 475);
    }

    [CommandIdentity("editor.toggleNestedComplete", CommandExposure.Hidden)]
    public class ToggleNestedCompleteCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ToggleNestedCompleteCommand<TEditor>
        where TEditor : IEditor
    {
        /// <summary>
        /// Localized labels for the base command that switches autocomplete during function
        /// signature completion.
        /// </summary>
        public ToggleNestedCompleteCommand() : base()
        {
            Title = Localization.LocalizeString("Toggle Autocomplete in Function Help", 476);
            Description = Localization.LocalizeString("Enable or disable autocompletion during function signature completion", 477);
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Nested Autocomplete", 478);
    }
}
