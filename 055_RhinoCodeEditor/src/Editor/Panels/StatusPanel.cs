// System
// Package
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Platform;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Editor.Controls;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.UI;
// Rhino
using Rhino.Runtime.Code.Editor.UI.Panels;
// Eto
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Editor.Panels;
using RhinoCode = Rhino.Runtime.Code.RhinoCode;

namespace RhinoCodeEditor.Editor.Panels
{
    /// <summary>
    /// Shows the editor's bottom status bar, whose centre canvas shows a StatusBoard when idle and
    /// not embedded, a notification, or a progress display for run, debug and profiling. Host-level
    /// options rebuild a compact left tray of toggle buttons and choose which left tray is shown (0
    /// main, 1 markdown, 2 compact). State updates refresh the script and project labels, and each
    /// label change resets the board's layout so it is recomputed on its next draw. Language and
    /// platform registration also resets the board layout because Layout counts those registries.
    /// </summary>
    internal sealed class StatusPanel : BaseStatusTray, IOptionsControl, IStatedControl, IStyledControl
    {
        private readonly DismissNotificationCommand _dismissNotifCommand;

        private readonly ControlBoardTray _markdownTray;

        private readonly ShowMarkdownPreviewCommand _showMarkdownPreview;

        private readonly ShowMarkdownEditorCommand _showMarkdownEditor;

        private readonly CommandTrayButton _showMarkdownPreviewButton;

        private readonly CommandTrayButton _showMarkdownEditorButton;

        private readonly Separator _scriptIdSeparator;

        private readonly bool _embedded;

        private StatusBoard _statusBoard;

        private readonly ControlBoardLabel _scriptIdLabel;

        private readonly ControlBoardLabel _projectIdLabel;

        public void ToggleTrays(bool state)
        {
            LeftTray.Visible = state;
            RightTray.Visible = state;
        }

        /// <summary>
        /// When not embedded, clearing puts the status board back as the canvas instead of leaving
        /// it empty.
        /// </summary>
        public override void ClearCanvas()
        {
            if (!_embedded)
            {
                SetCanvas(_statusBoard);
                return;
            }
            base.ClearCanvas();
        }

        OptionsScope IOptionsControl.OptionsScope { get; } = OptionsScope.Host;

        /// <summary>
        /// Any compact option selects the compact tray (index 2), which is rebuilt on each options
        /// update, else the main tray (0).
        /// </summary>
        void IOptionsControl.UpdateOptions(RCE rce)
        {
            var compactBrowser = rce.ActiveOptions.CompactBrowser;
            var compactConsole = rce.ActiveOptions.CompactConsole;
            CreateCompactTray(rce, compactBrowser, compactConsole);
            SetLeftTray((compactBrowser || compactConsole) ? 2 : 0);
        }

        StateScope IStatedControl.StateScope { get; } = StateScope.Host;

        void IStatedControl.UpdateState(RCE rce)
        {
            var state = rce.ActiveState;
            var code = state.ActiveCode?.Code;
            var proj = state.ActiveProject?.Project;
            var change = state.CurrentChange;
            // Error notifications carrying an exception come back empty, so they are not shown
            // here.
            var notification = ParseNotification(state.ActiveNotification);
            var showNotify = notification != Notification.Empty;
            var maintray = rce.ActiveOptions.CompactBrowser || rce.ActiveOptions.CompactConsole ? 2 : 0;

            UpdateProjectId(proj);

            switch (state.CurrentState)
            {
                case EditorState.Initializing:
                case EditorState.Idling:
                    UpdateScriptId();
                    SetLeftTray(maintray);

                    if (showNotify)
                    {
                        ShowCanvas(new StatusPanelNotification(notification, _dismissNotifCommand));
                        break;
                    }
                    ClearCanvas();
                    break;

                case EditorState.EditingCode:
                    UpdateScriptId(code);
                    // Markdown code switches to the markdown tray (1) whatever the compact options
                    // are.
                    SetLeftTray(LanguageSpec.Markdown.Matches(code.Language.Id) ? 1 : maintray);

                    if (showNotify)
                    {
                        ShowCanvas(new StatusPanelNotification(notification, _dismissNotifCommand));
                        break;
                    }
                    ClearCanvas();
                    break;

                case EditorState.PlayingCode:
                case EditorState.PlayingForeverCode:
                    if (showNotify)
                    {
                        ShowCanvas(new StatusPanelNotification(notification, _dismissNotifCommand));
                        break;
                    }
                    ShowCanvas(new StatusPanelProgress(BuildKind.Release));
                    break;

                case EditorState.DebuggingCode:
                    if (showNotify)
                    {
                        ShowCanvas(new StatusPanelNotification(notification, _dismissNotifCommand));
                    }
                    else
                    {
                        ShowCanvas(new StatusPanelProgress(BuildKind.Debug));
                    }

                    // While paused on a frame with the console hidden, the label shows the frame's
                    // context name instead of the language.
                    if ((change.Code.DebuggerFrame != ExecFrame.Empty) && !rce.ActiveOptions.ShowConsole)
                    {
                        UpdateScriptId(change.Code.DebuggerFrame);
                        break;
                    }

                    UpdateScriptId(code);
                    break;

                case EditorState.ProfilingCode:
                    if (showNotify)
                    {
                        // Profiling with a notification goes through ShowProgress with the
                        // notification kind and message rather than a notification canvas.
                        ShowProgress(state.ActiveNotification.NotificationKind, state.ActiveNotification.Message);
                        break;
                    }
                    ShowCanvas(new StatusPanelProgress(BuildKind.Benchmark));
                    break;
            }
        }

        StyleScope IStyledControl.StyleScope { get; } = StyleScope.Host;

        void IStyledControl.UpdateStyle(RCE rce)
        {
            UpdateTheme();
            // The board is not re-themed by the panel's own UpdateTheme, so it is updated
            // separately.
            _statusBoard.UpdateTheme();
        }

        private void CreateCompactTray(RCE rce, bool compactBrowser, bool compactConsole)
        {
            // The previous compact tray is removed first so repeated option updates do not stack
            // trays.
            RemoveLeftTray(2);

            var compactTray = CreateLeftTray();
            if (compactBrowser)
            {
                // The explorer toggle is left out when the editor is embedded.
                if(!rce.LaunchOptions.Embedded)
                    compactTray.AddToTray(rce.ActiveCommands.Find<ToggleExplorerTrayCommand>().CreateButton(true), false);

                AddStatusButton<ToggleSearchTrayCommand>(ref rce, ref compactTray);
                AddStatusButton<ToggleTemplatesTrayCommand>(ref rce, ref compactTray);
                AddStatusButton<ToggleExamplesTrayCommand>(ref rce, ref compactTray);
                AddStatusButton<ToggleHelpTrayCommand>(ref rce, ref compactTray);
            }

            if (compactConsole)
            {
                // A separator is added only when both the browser and the console groups are
                // present.
                if (compactBrowser)
                    compactTray.AddSeparatorToTray(true);

                AddStatusButton<ToggleTerminalTrayCommand>(ref rce, ref compactTray);
                AddStatusButton<ToggleDiagnosticsTrayCommand>(ref rce, ref compactTray);
                AddStatusButton<ToggleDebuggerBreakpointsTrayCommand>(ref rce, ref compactTray);
                AddStatusButton<ToggleDebuggerVariablesTrayCommand>(ref rce, ref compactTray);
                AddStatusButton<ToggleDebuggerVariableWatchTrayCommand>(ref rce, ref compactTray);
                AddStatusButton<ToggleDebuggerCallStackTrayCommand>(ref rce, ref compactTray);
            }
            compactTray.UpdateTheme();
        }

        /// <summary>
        /// Filters out error notifications that carry an exception; any other notification,
        /// including Empty, is returned unchanged.
        /// </summary>
        private static Notification ParseNotification(Notification notification)
        {
            if (notification is ErrorNotification error && error.Exception != null)
                return Notification.Empty;

            return notification;
        }

        /// <summary>
        /// With no code the label is blanked and its separator hidden.
        /// </summary>
        private void UpdateScriptId()
        {
            _scriptIdLabel.Text = string.Empty;
            _scriptIdSeparator.Visible = false;

            _scriptIdLabel.UpdateTheme();
            _scriptIdSeparator.UpdateTheme();

            _statusBoard.ResetLayout();
        }

        private void UpdateScriptId(Code code)
        {
            _scriptIdLabel.Text = code.Language.GetNameWithVersion();
            _scriptIdSeparator.Visible = true;

            _scriptIdLabel.UpdateTheme();
            _scriptIdSeparator.UpdateTheme();

            _statusBoard.ResetLayout();
        }

        private void UpdateScriptId(ExecFrame execFrame)
        {
            _scriptIdLabel.Text = execFrame.ContextId.Name;
            _scriptIdSeparator.Visible = true;

            _scriptIdLabel.UpdateTheme();
            _scriptIdSeparator.UpdateTheme();

            _statusBoard.ResetLayout();
        }

        /// <summary>
        /// A null project blanks the label and returns early, so the label is not re-themed and the
        /// board layout is not reset in that case.
        /// </summary>
        private void UpdateProjectId(IProject project)
        {
            if (project == null)
            {
                _projectIdLabel.Text = string.Empty;
                return;
            }
            _projectIdLabel.Text = project.Server.Id.Name;

            _projectIdLabel.UpdateTheme();

            _statusBoard.ResetLayout();
        }

        private void OnPlatformRegistered(IPlatform item)
        {
            _statusBoard.ResetLayout();
        }

        private void OnLanguageRegisterd(ILanguage item)
        {
            _statusBoard.ResetLayout();
        }

        /// <summary>
        /// Registration handlers are detached only on explicit disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                RhinoCode.Languages.Registered -= OnLanguageRegisterd;
                RhinoCode.Platforms.Registered -= OnPlatformRegistered;
                _statusBoard = null!;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Looks up the active command instance of the given type and adds it to the tray as a
        /// status-styled button.
        /// </summary>
        private static void AddStatusButton<TCommand>(ref RCE rce, ref ControlBoardTray compactTray) where TCommand : BaseCommand
        {
            compactTray.AddToTray(new StatusButton(rce.ActiveCommands.Find<TCommand>()), false);
        }
        
        private class StatusButton : CommandTrayButton
        {
            /// <summary>
            /// Status buttons draw a 1-pixel marker along their top edge.
            /// </summary>
            public StatusButton(BaseCommand cmd) : base(cmd, true)
            {
                MarkerAlignment = VerticalAlignment.Top;
                MarkerThickness = 1;
            }

            public override void UpdateTheme()
            {
                base.UpdateTheme();
                var theme = ThemeRegistry.ActiveTheme;
                // Size tracks the theme: compact icon width by tray height.
                Width = theme.GetIconSize(IconSize.Compact).Width;
                Height = Theme.TrayHeight;
            }
        }
    }
}
