/*
 * Hosts one code editor window. The window holds four per-workspace controllers (commands,
 * options, state, style) and routes their change notifications through data bindings to commands
 * and child controls. State changes decide what the window does: it swaps between the editor
 * layout and a language-loading panel, pauses platforms while packages restore, and minimizes
 * while code runs. Workspaces live in a static set shared by all windows, and each one is lent to
 * at most one editor at a time. They are saved together with options and publishers in a JSON
 * config file, which is reloaded when the file changes. Startup picks or creates a workspace
 * depending on whether the required languages are ready, and defers the switch through language
 * status events when they are not; ShutDown undoes the setup in reverse.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using System.Text.Json;
using System.Text.Json.Serialization;

using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.FileIO;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

using Ed;
using Rhino.Runtime.Code.Editing.CodeBehind;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Debugger.Views;
using RhinoCodeEditor.Drawing;
using RhinoCodeEditor.Editor.Behaviors;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Editor.Panels;
using RhinoCodeEditor.Editor.Panels.Browsers;
using RhinoCodeEditor.Editor.Panels.Consoles;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Models;
using RhinoCodeEditor.Serialization;
using RhinoCodeEditor.Collections;
using Eto.Drawing;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Serialization.Json;
using Rhino.Runtime.Code.Storage.Local;
using Rhino.Runtime.Code.Editor.Aspects;
using Ed.Mappings;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using RhinoCodeEditor.Editor.Panels.Libraries;
using RhinoCodeEditor.UI;

using RCEEditorKind = Ed.EditorKind;

namespace RhinoCodeEditor.Editor
{
    using Serialization.Json;

	/// <summary>
	/// Represents an Rhino Code Editor window.
	/// </summary>
	internal sealed class RCE : BaseForm, IStatedControl, IStyledControl
	{
        /// <summary>
        /// Fixed context id passed with every pause request from BeginRestoreProgress, so all
        /// restore pauses from this window share one id.
        /// </summary>
        static readonly Guid s_pauseCtxId = new Guid("51cdf981-3fb3-4870-b526-00fe082644ee");
        /// <summary>
        /// Guards BeginRestoreProgress and EndRestoreProgress so platforms are paused at most once
        /// per restore, and Resume only runs after a matching Pause.
        /// </summary>
        bool _isRestoring;

        #region properties

        /// <summary>
		/// The version of Rhino Code Editor
		/// </summary>
		public static System.Version RCEVersion { get; }

        #region commands

        /// <summary>
        /// Gets The active commands instance.
        /// </summary>
        public ICommands ActiveCommands { get; private set; }

        /// <summary>
        /// Id of the last commands change already handled; UpdateCommands returns early when
        /// CurrentChange.Id equals it, so repeated binding notifications for one change run the
        /// handlers once.
        /// </summary>
        private Guid _lastCommandChangeId;

        /// <summary>
        /// One-way binding from ActiveCommands.TriggerProperty to UpdateCommands; created in
        /// InitCommands and unbound in DeInitCommands.
        /// </summary>
        private DualBinding<object> _commandsBinding;

        #endregion

        #region options

        /// <summary>
        /// Gets The active option instance.
        /// </summary>
        public IOptions ActiveOptions { get; private set; }

        /// <summary>
        /// Id of the last options change already handled; UpdateOptions skips a change whose id
        /// matches, so the same change is not dispatched twice.
        /// </summary>
        private Guid _lastOptionsChangeId;

        /// <summary>
        /// Binding from ActiveOptions.TriggerProperty to UpdateOptions. UpdateBindings creates it,
        /// and ChangeWorkspace unbinds it before ActiveOptions is replaced, so the old instance
        /// cannot fire into the new workspace.
        /// </summary>
        private DualBinding<object> _optionsBinding;

        #endregion

        #region state

        /// <summary>
        /// Gets The active state instance.
        /// </summary>
        public IState ActiveState { get; private set; }

		/// <summary>
		/// The window registers for editor-scope state changes; UpdateState(IStatedControl, IState)
		/// compares this scope with the change before calling UpdateState on the window.
		/// </summary>
		StateScope IStatedControl.StateScope { get; } = StateScope.Editor;

        /// <summary>
        /// Id of the last state change already handled; UpdateState(RCE, object) returns early when
        /// the current change carries the same id.
        /// </summary>
        private Guid _lastStateChangeId;

        /// <summary>
        /// Binding from ActiveState.TriggerProperty to UpdateState; created in UpdateBindings and
        /// unbound in ChangeWorkspace.
        /// </summary>
        private DualBinding<object> _stateBinding;

        /// <summary>
        /// Reacts to a state change by choosing the layout and the window's enabled flag. The
        /// current code is read from the given window's model, while the layout calls act on this
        /// window. States not listed in the switch leave the layout unchanged.
        /// </summary>
        public void UpdateState(RCE rce)
        {
            var state = ActiveState;
            var change = state.CurrentChange;
            var code = rce.GetModel().Codes.Current?.Code;
            var model = GetModel();

            // Runs on every state update so that leaving RestoringCode resumes platforms. If the
            // new state is RestoringCode again, the case below pauses again straight away, because
            // _isRestoring was just cleared.
            EndRestoreProgress();
            // Busy disables the form; every other state re-enables it, and Enabled is written only
            // when it is currently false.
            if (EditorState.Busy == state.CurrentState) Enabled = false;
            else if (!Enabled) Enabled = true;

            switch (state.CurrentState)
            {
                case EditorState.Initializing:
                    // While initializing, the language panel lists the languages in _required and
                    // tracks their load progress, and the user cannot dismiss it.
                    ShowUpsideDown(GetRequiredLanguages(), true, false);
                    break;

                case EditorState.Idling:
                    RecoverFromMinimize();
                    // Idle shows the editor layout, and the codes area is toggled by whether the
                    // model has a preview.
                    ShowEditor(model.Codes.HasPreview);
                    break;

                case EditorState.EditingCode:
                    RecoverFromMinimize();
                    ShowEditor(true);
                    break;

                case EditorState.RestoringCode:
                    BeginRestoreProgress(code);
                    break;

                // Profiling and playing minimize the window when the option allows it. The
                // returned task is not awaited here, so the state update finishes before the 400
                // ms delay ends.
                case EditorState.ProfilingCode:
                case EditorState.PlayingCode:
                    MinimizeOnExecute();
                    break;

                // Endless playback leaves the window as it is.
                case EditorState.PlayingForeverCode:
                    break;

                case EditorState.DebuggingCode:
                    // On attach the console is shown and the window may minimize; on pause the
                    // window is restored so the paused code is visible. Both attach checks run in
                    // this order.
                    if (DebuggerStateChange.Attached == change.Code.DebuggerChange) ActiveOptions.ShowConsole = true;
                    if (DebuggerStateChange.Paused == change.Code.DebuggerChange) RecoverFromMinimize();
                    if (DebuggerStateChange.Attached == change.Code.DebuggerChange) MinimizeOnExecute();
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Pauses all platforms with a localized "Restoring Packages (title)" context and disables
        /// the form. The title falls back to the endpoint title of the code's Uri, then to
        /// Code.DefaultTitle; for example, a code with a blank title and a Uri shows the Uri's
        /// endpoint title.
        /// </summary>
        private void BeginRestoreProgress(Code? code)
        {
            if (_isRestoring) return;
            _isRestoring = true;

            Enabled = false;
            var ctx = Localization.LocalizeString("Restoring Packages", 582);
            var title = code?.Title;
            if (string.IsNullOrWhiteSpace(title))
            {
                // A null code also has a null Uri, so it reaches the default title.
                if (null != code?.Uri) title = code.Uri.GetEndpointTitle();
                else title = Code.DefaultTitle;
            }
            ctx = $"{ctx} ({title})";
            RhinoCode.Platforms.Pause(new(s_pauseCtxId, ctx));
        }

        /// <summary>
        /// Undoes BeginRestoreProgress only when a restore is active, re-enabling the form and
        /// resuming the platforms.
        /// </summary>
        private void EndRestoreProgress()
        {
            if (!_isRestoring) return;
            Enabled = true;
            _isRestoring = false;
            RhinoCode.Platforms.Resume();
        }

        #endregion

        #region style

        /// <summary>
        /// Gets The active style instance.
        /// </summary>
        public IStyle ActiveStyle { get; private set; }

		/// <summary>
		/// The window registers for editor-scope style changes, which the control-level UpdateStyle
		/// handler checks before calling back.
		/// </summary>
		StyleScope IStyledControl.StyleScope { get; } = StyleScope.Editor;

        /// <summary>
        /// Id of the last style change already handled; UpdateStyle(RCE, object) ignores a change
        /// with the same id.
        /// </summary>
        private Guid _lastStyleChangeId;

        /// <summary>
        /// Binding from ActiveStyle.TriggerProperty to UpdateStyle; created in UpdateBindings and
        /// unbound in ChangeWorkspace.
        /// </summary>
        private DualBinding<object> _styleBinding;

        /// <summary>
        /// Applies the style's theme to the command prompt and restores the stored window geometry.
        /// Recording is switched off while size and location are set one after the other. Otherwise
        /// OnSizeChanged would save the new size together with the old location before the location
        /// is applied.
        /// </summary>
        void IStyledControl.UpdateStyle(RCE b)
        {
            m_prompt?.UpdateTheme();

            var winStyle = ActiveStyle.Window;
            // An absent or empty stored window is skipped, and so is an empty result after
            // bounding it to this form.
            if (winStyle != null && winStyle != WorkspaceEditorWindow.Empty)
            {
                var window = winStyle.GetBoundedWindow(this);
                if (window != WorkspaceEditorWindow.Empty)
                {
                    _recordWindow = false;
                    SetClientSize(window.Size);
                    Location = window.Location;
                    _recordWindow = true;
                }
            }
        }

        /// <summary>
        /// Gates SetWindow. It starts false and is set true only after UpdateStyle applies a stored
        /// window, so moves and resizes are written back from that point on.
        /// </summary>
        bool _recordWindow;
        /// <summary>
        /// Forwards theme changes to the active style so style-scoped listeners see them; the style
        /// may be null before a workspace exists.
        /// </summary>
        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();
            ActiveStyle?.TriggerThemeChange();
        }

        /// <summary>
        /// Geometry is recorded only while the window is visible, so moves made while it is hidden
        /// do not overwrite the stored window.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            if (Visible) SetWindow();
        }
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (Visible) SetWindow();
        }
        /// <summary>
        /// Replaces ActiveStyle.Window with a snapshot of this form's current bounds when recording
        /// is on.
        /// </summary>
        private void SetWindow()
        {
            if (ActiveStyle == null) return;
            if (_recordWindow) ActiveStyle.Window = new WorkspaceEditorWindow(this);
        }

        #endregion

        #endregion

        #region workspaces

        #region scope api

        /// <summary>
        /// Gets the currently active workspace Id.
        /// </summary>
        public Guid ActiveWorkspaceId { get; private set; }

        /// <summary>
        /// Switches this window to the given workspace. The form is disabled while ChangeWorkspace
        /// swaps the controllers and the model opens the workspace. UpdateBindings must come after
        /// the swap because its expressions read the new controllers' TriggerProperty. The final
        /// Refresh pushes the state to commands and controls.
        /// </summary>
        public void OpenWorkspace(Workspace workspace)
        {
            Enabled = false;
            ChangeWorkspace(workspace);
            GetModel().Open(workspace);
            UpdateBindings();
            Enabled = true;

            ActiveState.Refresh();
        }

        /// <summary>
        /// Gives this editor a fresh, newly lent workspace; ChangeWorkspace returns the old one.
        /// </summary>
        public void CloseWorkspace()
        {
            OpenWorkspace(BorrowWorkspace(LaunchOptions.Id));
        }

        /// <summary>
        /// Language specs this window needs. GetRequiredLanguages exposes them to the language
        /// panel, and InitWorkspace checks them.
        /// </summary>
        readonly HashSet<LanguageSpec> _required = new();
        /// <summary>
        /// Ids of languages that were not ready when checked. When the last one is removed, the
        /// deferred workspace opening starts.
        /// </summary>
        readonly HashSet<LanguageIdentity> _waitings = new();
        /// <summary>
        /// Guards _waitings between the readiness checks and the status-change handler.
        /// </summary>
        readonly object _waitingLock = new();

        /// <summary>
        /// Yields lazily from the live set, so changes to _required made before enumeration show up
        /// in the result.
        /// </summary>
        public IEnumerable<LanguageSpec> GetRequiredLanguages() { foreach (var spec in _required) yield return spec; }

        /// <summary>
        /// Chooses the startup workspace. Outside embedded mode, a previous workspace of this
        /// editor that no other window has borrowed is reused if all its languages are ready. If
        /// they are not, a temporary workspace with the previous style is used until the status
        /// handler reopens the previous one. Without a usable previous workspace, a new one is lent
        /// once the launch language is ready. Embedded mode always uses an unregistered new
        /// workspace.
        /// </summary>
        private void InitWorkspace()
        {
            // Adds the launch language so it is listed as required, even in embedded mode where
            // nothing is loaded here.
            if (LaunchOptions.PreLoadLanguages) _required.Add(LaunchOptions.LanguageSpec);

            Workspace workspace;

            if (!LaunchOptions.Embedded)
            {
                var prev = GetEditorWorkspace(LaunchOptions.Id);
                if (null != prev && !IsWorkspaceBorrowed(prev.Id))
                {
                    // Adds the project's and every code's language specs; UnionWith drops
                    // duplicates.
                    _required.UnionWith(QueryLanguageSpecs(prev));
                    // Waits for loading first; AreLanguagesReady then subscribes to every matching
                    // language that is still not ready.
                    LoadLanguages(_required);
                    if (AreLanguagesReady(_required))
                    {
                        workspace = prev;
                        // Marks the previous workspace as lent to this editor; it was checked
                        // above as not borrowed, so this does not throw.
                        BorrowWorkspace(LaunchOptions.Id, prev.Id);
                    }
                    else
                    {
                        // A workspace made with new() is not added to the shared set, so returning
                        // it later finds nothing and does nothing.
                        workspace = new();
                        workspace.Style = prev.Style;
                    }
                }
                else
                {
                    _required.Add(LaunchOptions.LanguageSpec);
                    LoadLanguages(_required);
                    // Only the launch language decides here, although _required may also hold a
                    // preloaded spec.
                    if (AreLanguagesReady(LaunchOptions.LanguageSpec)) workspace = BorrowWorkspace(LaunchOptions.Id);
                    else workspace = new();
                }
            }
            else workspace = new();

            ChangeWorkspace(workspace);
            GetModel().Open(workspace);
        }

        /// <summary>
        /// Runs on the UI thread once every waiting language is ready. It repeats the reuse-or-lend
        /// choice, then opens the workspace asynchronously.
        /// </summary>
        private void InitWorkspaceOnLanguagesReady()
        {
            Workspace workspace;
            var prev = GetEditorWorkspace(LaunchOptions.Id);
            if (null != prev && !IsWorkspaceBorrowed(prev.Id))
            {
                workspace = prev;
                BorrowWorkspace(LaunchOptions.Id, prev.Id);
            }
            else
            {
                workspace = BorrowWorkspace(LaunchOptions.Id);
            }
            // _isInitd is completed with true in the constructor, so for any constructed window
            // the await finishes immediately and OpenWorkspace runs.
            Application.Instance.InvokeAsync(async () =>
            {
                if (await Yield()) OpenWorkspace(workspace);
            });
        }

        /// <summary>
        /// Replaces the options, state and style controllers. The old ones return their workspace
        /// before StoreConfigs, so the file is written after that return. Old bindings are unbound
        /// before the controllers are replaced, and the old controllers are disposed only after
        /// that. With null, as in DeInitWorkspace, nothing new is created and the id becomes
        /// Guid.Empty.
        /// </summary>
        private void ChangeWorkspace(Workspace? workspace = null)
        {
            GetModel().Actions.Clear();
            var prevWorkspaceId = ActiveWorkspaceId;
            var prevOptions = ActiveOptions;
            var prevState = ActiveState;
            var prevStyle = ActiveStyle;

            prevOptions?.ReturnWorkspace();
            prevState?.ReturnWorkspace();
            prevStyle?.ReturnWorkspace();

            // Saves while the previous workspace still counts as borrowed; ReturnWorkspace saves
            // again after stamping its time.
            StoreConfigs();

            ActiveWorkspaceId = workspace?.Id ?? Guid.Empty;
            _optionsBinding?.Unbind();
            if (workspace != null) ActiveOptions = new RCEOptions(this, workspace);
            _stateBinding?.Unbind();
            if (workspace != null) ActiveState = new RCEState(this, workspace, GetModel());
            _styleBinding?.Unbind();
            if (workspace != null) ActiveStyle = new RCEStyle(this, workspace);

            prevOptions?.Dispose();
            prevState?.Dispose();
            prevStyle?.Dispose();

            // Frees the previous workspace for other windows. On the first call the id is
            // Guid.Empty, no workspace matches, and nothing happens.
            ReturnWorkspace(prevWorkspaceId);
        }

        /// <summary>
        /// Lazily lists the specs a workspace needs: first those of its project, if the project Uri
        /// creates a project server, then one per open code. Duplicates are possible.
        /// </summary>
        private IEnumerable<LanguageSpec> QueryLanguageSpecs(Workspace workspace)
        {
            var projectUri = workspace.State.Project;
            if (null != projectUri && RhinoCode.ProjectServers.TryCreateProject(projectUri, out var projectServer))
            {
                foreach (var spec in projectServer.QueryLanguageSpecs()) yield return spec;
            }
            foreach (var spec in workspace.State.Codes.Select(c => c.LanguageSpec))
            {
                yield return spec;
            }
        }

        /// <summary>
        /// Blocks until loading completes, reporting progress to the launch reporter when one is
        /// set.
        /// </summary>
        private void LoadLanguages(IEnumerable<LanguageSpec> specs)
        {
            if (null != LaunchOptions.LanguageLoadReporter)
                RhinoCode.Languages.WaitLoadComplete(specs, LaunchOptions.LanguageLoadReporter);
            else
                RhinoCode.Languages.WaitLoadComplete(specs);
        }
        /// <summary>
        /// Single-spec form of LoadLanguages with the same reporter rule.
        /// </summary>
        private void LoadLanguages(LanguageSpec spec)
        {
            if (null != LaunchOptions.LanguageLoadReporter)
                RhinoCode.Languages.WaitLoadComplete(spec, LaunchOptions.LanguageLoadReporter);
            else
                RhinoCode.Languages.WaitLoadComplete(spec);
        }

        /// <summary>
        /// Collects every registered language matching any spec that is not ready yet, removes
        /// duplicates, and subscribes to each one. It returns true only when _waitings is empty,
        /// which also counts languages recorded by earlier checks. For example, if a spec matches
        /// two languages and one is not ready, that one is recorded and the result is false.
        /// </summary>
        private bool AreLanguagesReady(IEnumerable<LanguageSpec> specs)
        {
            var waitings = specs
                .SelectMany(spec => RhinoCode.Languages.WherePasses(spec)
                    .Where(l => !l.Status.IsReady)
                ).ToHashSet().ToArray();
            BeginLanguageStatusChanged(waitings);
            lock (_waitingLock) return !_waitings.Any();
        }
        /// <summary>
        /// Single-spec form of AreLanguagesReady with the same recording rule.
        /// </summary>
        private bool AreLanguagesReady(LanguageSpec spec)
        {
            var waitings = RhinoCode.Languages.WherePasses(spec)
                    .Where(l => !l.Status.IsReady)
                .ToHashSet().ToArray();
            BeginLanguageStatusChanged(waitings);
            lock (_waitingLock) return !_waitings.Any();
        }

        /// <summary>
        /// Records each waiting language's id and subscribes to its status changes; the lock is
        /// taken per add.
        /// </summary>
        private void BeginLanguageStatusChanged(ILanguage[] waitings)
        {
            foreach (var waiting in waitings)
            {
                lock (_waitingLock) _waitings.Add(waiting.Id);
                waiting.Status.StatusChanged += OnLanguageStatusChanged;
            }
        }

        /// <summary>
        /// Ignores progress updates that are not ready. When a language becomes ready, its handler
        /// is removed and its id dropped. When the set empties, InitWorkspaceOnLanguagesReady is
        /// posted to the UI thread.
        /// </summary>
        private void OnLanguageStatusChanged(ILanguage waiting, ProgressChangedEventArgs args)
        {
            if (waiting.Status.IsReady)
            {
                waiting.Status.StatusChanged -= OnLanguageStatusChanged;
                lock (_waitingLock)
                {
                    _waitings.Remove(waiting.Id);
                    if (_waitings.Count == 0) Application.Instance.AsyncInvoke(InitWorkspaceOnLanguagesReady);
                }
            }
        }

        /// <summary>
        /// Unsubscribes from every language's status, closes the model, then ChangeWorkspace(null)
        /// disposes the controllers and returns the workspace.
        /// </summary>
        private void DeInitWorkspace()
        {
            foreach (var language in RhinoCode.Languages)
            {
                language.Status.StatusChanged -= OnLanguageStatusChanged;
            }
            GetModel().Close();
            ChangeWorkspace(null);
        }

        /// <summary>
        /// Returns the model created in the constructor; it is fixed for the window's lifetime.
        /// </summary>
        public IEditor GetModel() => _model;
        readonly IEditor _model;
        /// <summary>
        /// Completed with true in the constructor; Yield hands out its task so deferred work can
        /// wait for construction.
        /// </summary>
        readonly TaskCompletionSource<bool> _isInitd = new();
        private Task<bool> Yield() => _isInitd.Task;

        #endregion

        #endregion

        #region control api

        /// <summary>
        /// Raised from OnClosing when HideOnClose turns a close into a hide, so owners know the
        /// user asked to close.
        /// </summary>
        public event EventHandler<EventArgs>? HideOnClosed;

        /// <summary>
        /// Gets/sets the value that specifies whether the window should hide when the user closes it.
        /// </summary>
        /// <remarks>
        /// This allows the editor window to not destroy itself and its contents when the user closes it
        /// by the close button, alt-f4, or other means.
        /// 
        /// The main reason this is useful is due to on-screen coordinates and sizes being stored when resizing
        /// or moving the window. Forgetting to close the window before the user moves to another script means
        /// they won't get the previous window behavior and positioning when opening the editor later.
        /// 
        /// If you set this to <c>true</c> you will need to handle closing the window to free resources. You can
        /// use the HideOnClosed event to determine when the window is actually closing.
        /// </remarks>
        public bool HideOnClose { get; set; }

        /// <summary>
        /// Set after the bound close command finishes without cancelling, so the Close call it
        /// triggers skips the command; cleared again on that second pass.
        /// </summary>
        bool _closeConfirmed;

        /// <summary>
        /// Refreshes the state after showing so commands and bound controls update for the visible
        /// window.
        /// </summary>
        public void Show()
        {
            base.Show();
            ActiveState.Refresh();
        }

        /// <summary>
        /// Works only after the form is loaded: it makes the window visible, then raises it through
        /// BringToFront, which also refreshes the state.
        /// </summary>
        public void Focus()
        {
            if (Loaded)
            {
                Visible = true;
                BringToFront();
            }
		}
		public void BringToFront()
		{
            if (Loaded)
            {
				base.BringToFront();
				ActiveState.Refresh();
			}
		}
        public void Hide() => Visible = false;

		/// <summary>
		/// Escape clears the error messages shown in the prompts area.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
            if (Keys.Escape == e.Key)
            {
                GetModel().Prompts.Messages.PopErrors();
            }
		}

		/// <summary>
		/// Every close attempt ends debugging first. If a close command is bound and not yet
		/// confirmed, the close is cancelled before the await: in an async void handler the caller
		/// reads e.Cancel at the first await. If the command was not cancelled, Close runs again
		/// with the confirmation set. After that, HideOnClose hides the window; otherwise it hides
		/// and shuts down.
		/// </summary>
		protected override async void OnClosing(CancelEventArgs e)
        {
            ActiveState.TriggerEndDebug();
            var exitCmd = ActiveCommands.Find<CloseEditorCommand>();
            if (exitCmd.HasBoundCommand && !_closeConfirmed)
            {
                e.Cancel = true;
                var args = new CommandArgs();
                await exitCmd.BoundCommand.ExecuteWithArgs(this, args);
                if (!args.Cancel)
                {
                    _closeConfirmed = true;
                    Close();
                }
                return;
            }
            _closeConfirmed = false;
            if (HideOnClose)
            {
                HideOnClosed?.Invoke(this, new EventArgs());
                // The hide is posted to run after this handler returns, and the close itself is
                // cancelled.
                Application.Instance.InvokeAsync(Hide);
                e.Cancel = true;
            }
            else
            {
                Visible = false;
                ShutDown();
            }
        }

        /// <summary>
        /// In embedded mode the first menu item's title is set to the host name. It is first set
        /// empty so the assignment counts as a change even when the text already matches.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			if (LaunchOptions.Embedded)
			{
				var rootMenuItem = ((AppKit.NSMenu)Menu!.ControlObject).ItemAt(0);
				rootMenuItem.Title = string.Empty;
				rootMenuItem.Title = LaunchOptions.EditorHost.Name;
			}
		}

        /// <summary>
        /// Each dimension takes the launch option when present, otherwise the default style's
        /// window size or the theme's minimum size. For example, a StartSize of null gives the
        /// default style size.
        /// </summary>
        private void SetClientSize()
        {
            var size = new Size(
                LaunchOptions.StartSize?.Width ?? RCEStyle.DefaultStyle.Window.Size.Width,
                LaunchOptions.StartSize?.Height ?? RCEStyle.DefaultStyle.Window.Size.Height);
            var minimumSize = new Size(
                LaunchOptions.MinimumSize?.Width ?? UI.Theme.WindowMinimumSize.Width,
                LaunchOptions.MinimumSize?.Height ?? UI.Theme.WindowMinimumSize.Height);
            SetClientSize(size, minimumSize);
        }

        /// <summary>
        /// Centers on the owner when requested and the owner is a Window; otherwise it uses an
        /// explicit start location; otherwise the location is left unchanged.
        /// </summary>
        private void SetLocation()
        {
            if (LaunchOptions.CenterOnParent == true && Owner is Window owner)
            {
                Location = owner.Bounds.AtCenter(ClientSize);
                return;
            }

            if (LaunchOptions.StartLocation is Point location)
                Location = location;
        }

        /// <summary>
        /// Only execution errors are shown; they are stored in the model and the window is raised.
        /// </summary>
        private void OnPlatformErrored(IPlatform platform, PlatfromErrorArgs args)
        {
            if (PlatfromErrorSource.Execution == args.Source)
            {
                GetModel().SetPlatformError(args.Exception);
                BringToFront();
            }
        }

        /// <summary>
        /// Detaches from the unloaded platform. When no ready platform remains, the window closes.
        /// With HideOnClose, Close only hides, so ShutDown is called explicitly.
        /// </summary>
        private void OnPlatformShutdown(IPlatform platform)
        {
            platform.Errored -= OnPlatformErrored;
            platform.Unloaded -= OnPlatformShutdown;
            if (!RhinoCode.Platforms.WherePasses(p => p.Status.IsReady).Any())
            {
                Close();
                if (HideOnClose) ShutDown();
            }
        }

        /// <summary>
        /// Tears the window down in reverse. Theme and data context are cleared, the workspace is
        /// returned and saved, and event handlers are detached before the layout they belong to is
        /// disposed. Then commands are disposed and every model part is unbound, including the
        /// project and testing parts when the model is a main editor. Platform handlers are
        /// detached only outside embedded mode.
        /// </summary>
        private void ShutDown()
        {
            Theme = null;
            DataContext = null;
            DeInitWorkspace();
            DeInitLayoutEvents();
            DeInitBindings();
            DeInitLayout();
            DeInitCommands();
            _model.Commands.UnBind();
            _model.Codes.UnBind();
            _model.Actions.UnBind();
            _model.MenuBar.UnBind();
            _model.Prompts.UnBind();
            _model.Search.UnBind();
            _model.Examples.UnBind();
            (_model as IMainEditor)?.Projects.UnBind();
            (_model as IMainEditor)?.Testing.UnBind();
            _model.UnBind();

            if (!LaunchOptions.Embedded)
            {
                foreach (var platform in RhinoCode.Platforms)
                {
                    platform.Errored -= OnPlatformErrored;
                    platform.Unloaded -= OnPlatformShutdown;
                }
            }
        }

        #endregion

        #region bindings

        /// <summary>
        /// Control-level update handlers forward changes to controls only while this is true.
        /// </summary>
        private bool EnableBindings;

        /// <summary>
        /// Reads a flag in the widget's property bag, false when absent, that marks a control as
        /// already bound by InitBindings.
        /// </summary>
        private static bool GetStyleState(BindableWidget c) => c.Properties.Get<bool>("is_style_applied", false);

        private static void SetStyleState(BindableWidget c) => c.Properties.Set<bool>("is_style_applied", true, false);

        /// <summary>
        /// Gives a control a two-way binding for each controller interface it implements. When the
        /// window raises PropertyChanged for ActiveCommands, ActiveOptions, ActiveState or
        /// ActiveStyle, the matching control-level Update handler runs with the current instance.
        /// </summary>
        private void InitControlBindings<T>(T control) where T : BindableWidget
        {
            if (control is ICommandsControl)
                control.Bind(
                    Binding.Delegate<ICommandsControl, ICommands>(null, UpdateCommands),
                    Binding.Property<RCE, ICommands>(this, rce => rce.ActiveCommands),
                    DualBindingMode.TwoWay);

            if (control is IOptionsControl)
                control.Bind(
                    Binding.Delegate<IOptionsControl, IOptions>(null, UpdateOptions),
                    Binding.Property<RCE, IOptions>(this, rce => rce.ActiveOptions),
                    DualBindingMode.TwoWay);

            if (control is IStatedControl)
                control.Bind(
                    Binding.Delegate<IStatedControl, IState>(null, UpdateState),
                    Binding.Property<RCE, IState>(this, rce => rce.ActiveState),
                    DualBindingMode.TwoWay);

            if (control is IStyledControl)
                control.Bind(
                    Binding.Delegate<IStyledControl, IStyle>(null, UpdateStyle),
                    Binding.Property<RCE, IStyle>(this, rce => rce.ActiveStyle),
                    DualBindingMode.TwoWay);
        }

        /// <summary>
        /// Binds a control once; later calls see the flag and skip, so bindings are not duplicated.
        /// </summary>
        private void InitBindings<T>(T control) where T : BindableWidget
        {
            if (!GetStyleState(control)) InitControlBindings(control);
            SetStyleState(control);
        }

        /// <summary>
        /// Removes the registered styles during shutdown.
        /// </summary>
        private void DeInitBindings()
        {
            Styles.Clear();
        }

        /// <summary>
        /// Commands are created once per window, not per workspace, and bound one-way so every
        /// TriggerProperty change runs UpdateCommands.
        /// </summary>
        private void InitCommands()
        {
            ActiveCommands = new RCECommands(this);
            _commandsBinding = this.Bind(
                Binding.Delegate<RCE, object>(null, UpdateCommands),
                Binding.Property<RCE, object>(this, rce => rce.ActiveCommands.TriggerProperty),
                DualBindingMode.OneWay);
        }

        /// <summary>
        /// Unbinds first so disposing the commands raises no more updates; a second call finds
        /// ActiveCommands null and returns.
        /// </summary>
        private void DeInitCommands()
        {
            _commandsBinding?.Unbind();
            if (ActiveCommands == null) return;
            ActiveCommands.Dispose();
            ActiveCommands = null;
        }

        /// <summary>
        /// Binds the current options, state and style controllers. It must run after each
        /// ChangeWorkspace, because that method unbinds the previous bindings.
        /// </summary>
        private void UpdateBindings()
        {
            _optionsBinding = this.Bind(
                Binding.Delegate<RCE, object>(null, UpdateOptions),
                Binding.Property<RCE, object>(this, rce => rce.ActiveOptions.TriggerProperty),
                DualBindingMode.OneWay);
            _stateBinding = this.Bind(
                Binding.Delegate<RCE, object>(null, UpdateState),
                Binding.Property<RCE, object>(this, rce => rce.ActiveState.TriggerProperty),
                DualBindingMode.OneWay);
            _styleBinding = this.Bind(
                Binding.Delegate<RCE, object>(null, UpdateStyle),
                Binding.Property<RCE, object>(this, rce => rce.ActiveStyle.TriggerProperty),
                DualBindingMode.OneWay);
        }

        /// <summary>
        /// Dispatches a commands change once. The PropertyChanged call reaches every control bound
        /// in InitControlBindings; the id is then stored and the change reset. For example, two
        /// notifications carrying the same change id X run the dispatch only for the first.
        /// </summary>
        private void UpdateCommands(RCE rce, object t)
        {
            var change = (PropertyChange<CommandsScope>)ActiveCommands.CurrentChange;
            var changeId = change.Id;
            if (changeId == _lastCommandChangeId) return;

            rce.OnPropertyChanged(nameof(ActiveCommands));
            _lastCommandChangeId = changeId;
            change.Reset();
        }

        /// <summary>
        /// A control updates only when bindings are enabled and the change's scope includes the
        /// control's command scope.
        /// </summary>
        private void UpdateCommands(ICommandsControl control, ICommands commands)
        {
            if (EnableBindings && commands.CurrentChange.HasScope(control.CommandScope))
                control.UpdateCommands(this);
        }

        /// <summary>
        /// Besides notifying controls, updates every command whose options scope is in the change.
        /// A command that does not handle its bound command forwards the update to that bound
        /// command instead.
        /// </summary>
        private void UpdateOptions(RCE rce, object t)
        {
            var change = (PropertyChange<OptionsScope>)ActiveOptions.CurrentChange;
            var changeId = change.Id;
            if (changeId == _lastOptionsChangeId) return;

            if (ActiveCommands is RCECommands commands)
            {
                foreach (var command in commands.Query<BaseCommand>().Where(c => change.HasScope(c.OptionsScope)))
                {
                    if (!command.HandlesBoundCommand && command.HasBoundCommand) command.BoundCommand.UpdateOptions(rce);
                    else command.UpdateOptions(rce);
                }
            }

            rce.OnPropertyChanged(nameof(ActiveOptions));
            _lastOptionsChangeId = changeId;
            change.Reset();
        }

        /// <summary>
        /// Same scope filter as the commands handler, using the control's options scope.
        /// </summary>
        private void UpdateOptions(IOptionsControl control, IOptions options)
        {
            if (EnableBindings && options.CurrentChange.HasScope(control.OptionsScope))
                control.UpdateOptions(this);
        }

        /// <summary>
        /// Updates unlocked commands whose state scope is in the change, forwarding to bound
        /// commands by the same rule as options, then notifies controls and stores the id.
        /// </summary>
        private void UpdateState(RCE rce, object t)
        {
            var change = (PropertyChange<StateScope>)ActiveState.CurrentChange;
            var changeId = change.Id;
            if (changeId == _lastStateChangeId) return;

            foreach (var command in ActiveCommands.Where(c => !c.IsLocked && change.HasScope(c.StateScope)))
            {
                if (!command.HandlesBoundCommand && command.HasBoundCommand) command.BoundCommand.UpdateState(rce);
                else command.UpdateState(rce);
            }

            rce.OnPropertyChanged(nameof(ActiveState));
            _lastStateChangeId = changeId;
            change.Reset();
        }

        /// <summary>
        /// Passes the state change to the control only when its state scope matches.
        /// </summary>
        private void UpdateState(IStatedControl control, IState state)
        {
            if (EnableBindings && state.CurrentChange.HasScope(control.StateScope))
                control.UpdateState(this);
        }

        /// <summary>
        /// Style changes skip commands; they only notify bound controls once per change id.
        /// </summary>
        private void UpdateStyle(RCE rce, object t)
        {
            var change = (PropertyChange<StyleScope>)ActiveStyle.CurrentChange;
            var changeId = change.Id;
            if (changeId == _lastStyleChangeId) return;

            rce.OnPropertyChanged(nameof(ActiveStyle));
            _lastStyleChangeId = changeId;
            change.Reset();
        }

        /// <summary>
        /// Passes the style change to the control only when its style scope matches.
        /// </summary>
        private void UpdateStyle(IStyledControl control, IStyle style)
        {
            if (EnableBindings && style.CurrentChange.HasScope(control.StyleScope))
                control.UpdateStyle(this);
        }

        #endregion

        #region layout events

        private static readonly Guid s_saveLogsMsgId;
        private static readonly string s_saveLogsMsg;

        /// <summary>
        /// Jumps to a diagnostic's location: when it has a reference and its code is open, that
        /// code becomes current and the caret moves to the referenced position.
        /// </summary>
        private void OnConsoleMessagesSelectionChanged(object sender, DiagnosticsTraySelectionChangedArgs e)
        {
            if (e.Diagnostic.HasReference)
            {
                var reference = e.Diagnostic.Reference;
                var codes = GetModel().Codes;
                if (codes.TryFind(e.Diagnostic, out Code code))
                {
                    codes.TrySetCurrent(code.Id);
                    codes.Goto(code, reference.Position);
                }
            }
        }

        private void OnProjectSelectionChanged(object sender, EventArgs e) => OnBrowserSelectionChanged(Browser.Project);

        private void OnExplorerSelectionChanged(object sender, EventArgs e) => OnBrowserSelectionChanged(Browser.Explorer);

        private void OnTemplatesSelectionChanged(object sender, EventArgs e) => OnBrowserSelectionChanged(Browser.Templates);

        /// <summary>
        /// The selected help item becomes the preview; no selection clears it.
        /// </summary>
        private void OnHelpSelectionChanged(object sender, EventArgs e)
        {
            if (Browser.Help.TryGetSelectedCode(out ICode code))
                GetModel().Codes.Preview = code;
            else
                GetModel().Codes.Preview = null;
        }

        /// <summary>
        /// Every branch triggers a browser-selection state change. A project path selection stops
        /// there. A selected code that is already open becomes current. Otherwise it is previewed
        /// only when its latest registered language uses an embedded editor, and a failed preview
        /// is logged and reported. Any other case clears the preview.
        /// </summary>
        private void OnBrowserSelectionChanged(ICodeBrowser browser)
        {
            if (browser.TryGetSelectedPath<ProjectPath>(out _))
            {
                ActiveState.Trigger(StateScope.BrowserSelectionChanged);
                return;
            }

            if (browser.TryGetSelectedCode(out ICode code))
            {
                ActiveState.Trigger(StateScope.BrowserSelectionChanged);

                if (GetModel().Codes.TryFind(code, out ICodeItemEx item))
                {
                    GetModel().Codes.TrySetCurrent(item.Code.Id);
                    return;
                }

                var entry = RhinoCode.Languages.QueryRegistered().QueryLatest(code, false);
                if (entry != null && Rhino.Runtime.Code.Editing.EditorKind.EmbeddedEditor == entry.Capabilities.EditorKind)
                {
                    try
                    {
                        GetModel().Codes.Preview = code;
                    }
                    catch (Exception ex)
                    {
                        RhinoCode.Logger.Error($"Error previewing code | {ex}");
                        NotifyError(Localization.LocalizeString("Error previewing code", 527));
                    }
                }
                else
                {
                    GetModel().Codes.Preview = null;
                }
            }
            else
            {
                ActiveState.Trigger(StateScope.BrowserSelectionChanged);
                GetModel().Codes.Preview = null;
            }
        }

        /// <summary>
        /// Shows a browser's expand failure as an error notification.
        /// </summary>
        private void OnBrowserExpandError(object sender, ExpandErrorArgs e) => NotifyError(e.Result.Message);

        private void OnExplorerSearchCriteriaChanged(LibraryAspectSearchCriteria criteria) => ActiveState.SetExplorerSearchCriteria(criteria);

        private void OnHelpSearchCriteriaChanged(HelpTrayCriteria criteria) => ActiveState.SetHelpSearchCriteria(criteria);

        /// <summary>
        /// Moves the caret to a selected breakpoint when it references an open code. The toggle
        /// command's state is refreshed in every case.
        /// </summary>
        private void OnBreakpointSelectionChanged(DebugBreakpoint breakpoint)
        {
            var codes = GetModel().Codes;
            if (breakpoint is CodeReferenceBreakpoint referenceBreakpoint
                && codes.TryFind(referenceBreakpoint.Reference, out ICodeItemEx item))
            {
                item.Editor.Goto(referenceBreakpoint.Reference.Position);
            }
            ActiveCommands.Find<ToggleSelectedBreakpointsCommand>()?.UpdateState(this);
        }

        /// <summary>
        /// Copies the watch list into the current code's debug controls, when the code has them.
        /// </summary>
        private void OnConsoleWatchExpressionsChanged()
        {
            var code = GetModel().Codes.Current?.Code;
            if (code != null && code.HasDebugControls)
                code.DebugControls.Expressions.Set(Console.VariableWatch.DebugView.GetExpressions());
        }

        private void OnUpsideDownDismissed(object sender, EventArgs e) => ShowEditor();

        /// <summary>
        /// Opens a separate console carrying a save-logs warning, then clears the error messages in
        /// the prompts.
        /// </summary>
        private void OnUpsideDownErrorDetailsRequested(object sender, EventArgs e)
        {
            var console = new ConsoleVM();
            console.Messages.Push(new Message(s_saveLogsMsgId, s_saveLogsMsg, MessageKind.Warning));
            global::RhinoCodeEditor.Console.Open(this, console);
            GetModel().Prompts.Messages.PopErrors();
        }

        #endregion

        #region layout

        protected EditorCommandPrompt m_prompt;
        protected EditorCodes m_codes;
        protected EditorCodes m_codesDrop;
        protected EditorConsoleSplitter m_consoleSplitter;
        protected EditorBrowserSplitter m_browserSplitter;
        protected UpsideDownPanel m_upsideDown;
        protected EditorStatusBar m_status;

        /// <summary>
        /// Language specs the panel tracks when the user toggles it open.
        /// </summary>
        private static readonly LanguageSpec[] s_trackingLangs;
        /// <summary>
        /// Starts as Empty, so the first ShowEditor or ShowUpsideDown always builds the content.
        /// </summary>
        private EditorUpsideDownState _boardState;
        /// <summary>
        /// Starts as BeVisible; set to BeMinimized when a run asks to minimize.
        /// </summary>
        private MOEState _moeState;

        public DashboardPanel m_dashboard { get; private set; }

        public EditorConsoles Console { get; private set; }

        public EditorBrowsers Browser { get; private set; }

        /// <summary>
        /// Returns true when it switches to the language panel and false when it switches to the
        /// editor, including from the initial Empty state.
        /// </summary>
        public bool ToggleUpsideDown()
        {
            if (_boardState == EditorUpsideDownState.ShowingEditor)
            {
                ShowUpsideDown(s_trackingLangs, false, true);
                return true;
            }
            ShowEditor();
            return false;
        }

        /// <summary>
        /// Builds every panel with its theme bound to the window's Theme; embedded mode uses the
        /// mini browsers, contexts and status bar. The codes area is tabs above contexts, and the
        /// console splitter joins the console, the codes and the drop target. The browser splitter
        /// wraps the browsers around the console splitter.
        /// </summary>
        private void InitLayout()
        {
            Console = new EditorConsoles(this);
            Console.ThemeBinding.Bind(this, c => c.Theme);

            if (!LaunchOptions.Embedded) Browser = new MainBrowsers(this);
            else Browser = new MiniBrowsers(this);
            Browser.ThemeBinding.Bind(this, c => c.Theme);

            m_dashboard = new DashboardPanel(this);
            m_dashboard.ThemeBinding.Bind(this, c => c.Theme);

            var codesDrop = new EditorCodesDrop();
            codesDrop.ThemeBinding.Bind(this, c => c.Theme);
            m_codesDrop = new EditorCodes { Content = codesDrop };
            // OneWayToSource pushes the drop target's drag state into the drop border's
            // visibility.
            m_codesDrop.IsDragDroppingBinding.Bind(codesDrop, d => d.ShowDropBorder, DualBindingMode.OneWayToSource);
            m_codesDrop.ThemeBinding.Bind(this, c => c.Theme);

            var tabs = new EditorTabs();
            tabs.ThemeBinding.Bind(this, c => c.Theme);

            EditorContexts contexts;
            if (!LaunchOptions.Embedded) contexts = new MainEditorContexts();
            else contexts = new MiniEditorContexts();
            contexts.ThemeBinding.Bind(this, c => c.Theme);

            m_codes = new EditorCodes
            {
                Content = new TableLayout
                {
                    Rows = { tabs, contexts }
                }
            };
            // Same rule for the tabs: dragging over the codes area shows the tab drop border.
            m_codes.IsDragDroppingBinding.Bind(tabs, t => t.ShowDropBorder, DualBindingMode.OneWayToSource);
            m_codes.ThemeBinding.Bind(this, c => c.Theme);

            m_consoleSplitter = new EditorConsoleSplitter(Console, m_codes, m_codesDrop);
            m_consoleSplitter.ThemeBinding.Bind(this, c => c.Theme);

            m_browserSplitter = new EditorBrowserSplitter(Browser, m_consoleSplitter);
            m_browserSplitter.ThemeBinding.Bind(this, c => c.Theme);

            if (!LaunchOptions.Embedded) m_status = new MainStatusBar();
            else m_status = new MiniStatusBar();
            m_status.ThemeBinding.Bind(this, c => c.Theme);

            m_upsideDown = new UpsideDownPanel();
            m_upsideDown.ThemeBinding.Bind(this, c => c.Theme);

            var menuBar = new EditorMenuBar();
            menuBar.ThemeBinding.Bind(this, c => c.Theme);
            Menu = menuBar;
        }

        /// <summary>
        /// Connects panel events to this window. The project and explorer browsers are wired only
        /// outside embedded mode, matching DeInitLayoutEvents.
        /// </summary>
        private void InitLayoutEvents()
        {
            Console.Diagnostics.SelectionChanged += OnConsoleMessagesSelectionChanged;
            Console.Breakpoints.DebugView.BreakpointSelectionChanged += OnBreakpointSelectionChanged;
            Console.VariableWatch.DebugView.ExpressionsChanged += OnConsoleWatchExpressionsChanged;

            if (!LaunchOptions.Embedded)
            {
                Browser.Project.SelectionChanged += OnProjectSelectionChanged;
                Browser.Project.ExpandError += OnBrowserExpandError;
                Browser.Explorer.SelectionChanged += OnExplorerSelectionChanged;
                Browser.Explorer.SearchCriteriaChanged += OnExplorerSearchCriteriaChanged;
                Browser.Explorer.ExpandError += OnBrowserExpandError;
            }

            Browser.Templates.SelectionChanged += OnTemplatesSelectionChanged;
            Browser.Templates.ExpandError += OnBrowserExpandError;
            Browser.Help.SelectionChanged += OnHelpSelectionChanged;
            Browser.Help.SearchCriteriaChanged += OnHelpSearchCriteriaChanged;

            m_upsideDown.Dismissed += OnUpsideDownDismissed;
            m_upsideDown.ErrorDetailsRequested += OnUpsideDownErrorDetailsRequested;
        }

        private void ShowEditor(bool hasCodes)
        {
            m_consoleSplitter.ToggleCodes(hasCodes);
            ShowEditor();
        }

        /// <summary>
        /// Rebuilds the content only when the editor is not already shown: dashboard on top,
        /// browser splitter filling the height, status bar at the bottom. It hides the language
        /// list and shows the status trays.
        /// </summary>
        private void ShowEditor()
        {
            if (_boardState != EditorUpsideDownState.ShowingEditor)
            {
                Content = new TableLayout
                {
                    Rows =
                    {
                        new TableRow { Cells = { m_dashboard } },
                        new TableRow { Cells = { m_browserSplitter }, ScaleHeight = true },
                        new TableRow { Cells = { m_status } },
                    }
                };
                m_upsideDown.HideLanguages();
                m_status.ToggleTrays(true);
            }
            _boardState = EditorUpsideDownState.ShowingEditor;
        }

        /// <summary>
        /// The specs are applied only when switching, so a call while the panel is already shown
        /// keeps the earlier list and flags.
        /// </summary>
        private void ShowUpsideDown(IEnumerable<LanguageSpec> specs, bool trackProgress, bool allowDismiss)
        {
            if (_boardState != EditorUpsideDownState.ShowingUpsideDown)
            {
                Content = new TableLayout
                {
                    Rows =
                    {
                        new TableRow { Cells = { m_upsideDown }, ScaleHeight = true },
                        new TableRow { Cells = { m_status } },
                    }
                };
                m_upsideDown.ShowLanguages(specs, trackProgress, allowDismiss);
                m_status.ToggleTrays(false);
            }
            _boardState = EditorUpsideDownState.ShowingUpsideDown;
        }

        /// <summary>
        /// Outside embedded mode and with the option on, it marks the window to minimize, focuses
        /// the owner, and waits 400 ms. It minimizes only if no recovery cleared the mark
        /// meanwhile; for example, a run that ends after 100 ms sets BeVisible first, so nothing is
        /// minimized.
        /// </summary>
        private async Task MinimizeOnExecute()
        {
            if (LaunchOptions.Embedded || !ActiveOptions.MinimizeOnExecute) return;

            _moeState = MOEState.BeMinimized;
            var owner = Owner;
            if (owner != null && !owner.HasFocus) owner.Focus();

            await Task.Delay(400);
            OnMinimizeOnExecute();
        }

        /// <summary>
        /// Skips only when no minimize is pending and minimizing does not apply; otherwise it marks
        /// the window visible and restores it.
        /// </summary>
        private void RecoverFromMinimize()
        {
            if (MOEState.BeMinimized != _moeState
                && (LaunchOptions.Embedded || !ActiveOptions.MinimizeOnExecute))
                return;

            _moeState = MOEState.BeVisible;
            OnRecoverFromExecute();
        }

        private void OnMinimizeOnExecute()
        {
            if (MOEState.BeMinimized == _moeState) Minimize();
        }

        /// <summary>
        /// Focuses the current code's editor widget; the window itself is focused only when it is
        /// loaded and minimized.
        /// </summary>
        private void OnRecoverFromExecute()
        {
            var current = GetModel().Codes.Current;
            current?.Editor.GetWidget<Control>().Focus();

            if (Loaded && WindowState == WindowState.Minimized) base.Focus();
        }

        private void DeInitLayoutEvents()
        {
            m_upsideDown.ErrorDetailsRequested -= OnUpsideDownErrorDetailsRequested;
            m_upsideDown.Dismissed -= OnUpsideDownDismissed;

            Browser.Help.SearchCriteriaChanged -= OnHelpSearchCriteriaChanged;
            Browser.Help.SelectionChanged -= OnHelpSelectionChanged;
            Browser.Templates.SelectionChanged -= OnTemplatesSelectionChanged;
            Browser.Templates.ExpandError -= OnBrowserExpandError;

            if (!LaunchOptions.Embedded)
            {
                Browser.Explorer.SearchCriteriaChanged -= OnExplorerSearchCriteriaChanged;
                Browser.Explorer.SelectionChanged -= OnExplorerSelectionChanged;
                Browser.Explorer.ExpandError -= OnBrowserExpandError;
                Browser.Project.SelectionChanged -= OnProjectSelectionChanged;
                Browser.Project.ExpandError -= OnBrowserExpandError;
            }

            Console.Diagnostics.SelectionChanged -= OnConsoleMessagesSelectionChanged;
            Console.Breakpoints.DebugView.BreakpointSelectionChanged -= OnBreakpointSelectionChanged;
            Console.VariableWatch.DebugView.ExpressionsChanged -= OnConsoleWatchExpressionsChanged;
        }

        /// <summary>
        /// Splitters drop their targets before being disposed. The command prompt is closed and
        /// cleared, then the remaining panels, the menu and the content are released.
        /// </summary>
        private void DeInitLayout()
        {
            m_browserSplitter.RemoveTargets();
            m_browserSplitter.Dispose();
            m_consoleSplitter.RemoveTargets();
            m_consoleSplitter.Dispose();
            m_codesDrop.Dispose();

            if (m_prompt != null)
            {
                m_prompt.Close();
                m_prompt = null;
            }

            m_status.Dispose();
            Browser.Dispose();
            Console.Dispose();
            m_codes.Dispose();
            m_upsideDown.Dispose();
            m_dashboard.Dispose();
            Menu.Dispose();
            Content = null;
        }

        #endregion

        #region prompts

        /// <summary>
        /// Message ids used when pushing messages: the Show methods share one, and the Notify
        /// methods share the other.
        /// </summary>
        private static readonly Guid s_showMsgId;
        private static readonly Guid s_notifyMsgId;

        public void ShowInfo(string message)
        {
            GetModel().Prompts.Messages.Push(new Message(s_showMsgId, message, MessageKind.Info));
        }

        public void ShowWarning(string message)
        {
            GetModel().Prompts.Messages.Push(new Message(s_showMsgId, message, MessageKind.Warning));
        }

        public void NotifyWarning(string message)
        {
            GetModel().Prompts.Messages.Push(new Message(s_notifyMsgId, message, MessageKind.Warning));
        }

        public void NotifyError(string message)
        {
            GetModel().Prompts.Messages.Push(new Message(s_notifyMsgId, message, MessageKind.Error));
        }

        /// <summary>
        /// A language identity is named with its major version; any other spec uses its string
        /// form.
        /// </summary>
        public void NotifyMissingLanguage(LanguageSpec spec)
        {
            var name = spec is LanguageIdentity identity ? identity.GetNameWithMajor() : spec.ToString();
            NotifyError(string.Format(Localization.LocalizeString("Missing Language \"{0}\"", 59), name));
        }

        /// <summary>
        /// Creates the command prompt once and reuses it; with HideOnClose set, closing hides it
        /// for the next call.
        /// </summary>
        public void PromptCommands()
        {
            if (m_prompt == null)
            {
                m_prompt = new EditorCommandPrompt(this) { HideOnClose = true };
                m_prompt.ThemeBinding.Bind(this, c => c.Theme);
            }
            m_prompt.Show(string.Empty);
        }

        /// <summary>
        /// Returns true only when the message box reports OK.
        /// </summary>
        public bool PromptMessage(string message)
        {
            return MessageBox.Show(this, message, Title, MessageBoxButtons.OK, MessageBoxType.Information, MessageBoxDefaultButton.Default) == DialogResult.Ok;
        }

        public bool PromptWarningMessage(string message)
        {
            return MessageBox.Show(this, message, Title, MessageBoxButtons.OK, MessageBoxType.Warning, MessageBoxDefaultButton.Default) == DialogResult.Ok;
        }

        public bool PromptErrorMessage(string message)
        {
            return MessageBox.Show(this, message, Title, MessageBoxButtons.OK, MessageBoxType.Error, MessageBoxDefaultButton.Default) == DialogResult.Ok;
        }

        public DialogResult PromptQuestion(string message, MessageBoxType messageType = MessageBoxType.Question, bool defaultYes = false, bool showCancel = false)
        {
            return PromptQuestion(message, Title, messageType, defaultYes, showCancel);
        }

        /// <summary>
        /// showCancel adds a Cancel button, and defaultYes makes Yes the default instead of No.
        /// </summary>
        public DialogResult PromptQuestion(string message, string caption, MessageBoxType messageType = MessageBoxType.Question, bool defaultYes = false, bool showCancel = false)
        {
            var buttons = showCancel ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.YesNo;
            var defaultButton = defaultYes ? MessageBoxDefaultButton.Yes : MessageBoxDefaultButton.No;
            return MessageBox.Show(this, message, caption, buttons, messageType, defaultButton);
        }

        public async Task PromptPickCommandAsync<TCommand>() where TCommand : BaseCommand
        {
            var commands = ActiveCommands.OfType<TCommand>().ToArray();
            await PromptPickCommandAsync(commands);
        }

        public async Task PromptPickCommandAsync<TCommand>(IEnumerable<TCommand> commands) where TCommand : BaseCommand
        {
            await PromptPickCommandAsync(commands.ToArray());
        }

        /// <summary>
        /// The given commands are attached to ActiveCommands only while the picker is open, then
        /// detached.
        /// </summary>
        public async Task PromptPickDynamicCommandAsync<TCommand>(IEnumerable<TCommand> commands) where TCommand : BaseCommand
        {
            var cmds = commands.ToArray();
            foreach (var command in cmds) ActiveCommands.Attach(command);
            await PromptPickCommandAsync(cmds);
            foreach (var command in cmds) ActiveCommands.Detach(command);
        }

        /// <summary>
        /// Shows a themed value picker and disposes it once its Yield task completes.
        /// </summary>
        public async Task PromptPickValueAsync<TSelector>(TSelector item) where TSelector : IPromptPickValueSelector
        {
            using var prompt = new EditorValuePickerPrompt<TSelector>(this, item);
            prompt.Theme = Theme;
            prompt.Show();
            await prompt.Yield();
        }

        public async Task PromptGetValueAsync<TSelector>(TSelector item) where TSelector : IPromptGetValueSelector
        {
            using var prompt = new EditorValuePrompt<TSelector>(this, item);
            prompt.Theme = Theme;
            prompt.Show();
            await prompt.Yield();
        }

        /// <summary>
        /// More than one command opens a themed picker; one command runs directly; an empty array
        /// does nothing.
        /// </summary>
        private async Task PromptPickCommandAsync<TCommand>(TCommand[] commands) where TCommand : BaseCommand
        {
            if (commands.Count() > 1)
            {
                using var prompt = new EditorCommandPrompt(this, commands);
                prompt.Theme = Theme;
                prompt.Show();
                await prompt.Yield();
            }
            else
            {
                commands.FirstOrDefault()?.Execute();
            }
        }

        /// <summary>
        /// Builds a name like "Screenshot &lt;date&gt; at &lt;time&gt; AM.png" from the UTC time
        /// and saves it as PNG.
        /// </summary>
        public Task<bool> StoreScreenCaptureAsync()
        {
            var timestamp = DateTime.UtcNow.ToString("yyyy-MM-dd 'at' h.mm.ss tt");
            return StoreScreenCaptureAsync(
                ImageFormat.Png,
                new StorageExtensionFilter("PNG Image  (*.png)", "png"),
                "Screenshot " + timestamp + ".png");
        }

        /// <summary>
        /// Captures the screen first; if that fails, no storage site is asked for. After a site is
        /// picked, a save dialog opens, and the image is encoded into memory and stored. A null
        /// site or cancelled dialog returns false, and any exception is logged, reported and
        /// returns false.
        /// </summary>
        public async Task<bool> StoreScreenCaptureAsync(ImageFormat format, StorageExtensionFilter filter, string filename)
        {
            IStorageSite? site = null;
            var prompts = GetModel().Prompts;

            var proceed = TryScreenCapture(out var capture);
            if (proceed)
            {
                site = await prompts.SelectStorageSiteWhereCanOpen<Form>();
                proceed = site != null;
            }

            if (proceed)
            {
                try
                {
                    using var context = site!.Open<Form>(this, ThemeRegistry.StorageSiteTheme);
                    var storage = context.Store(filter, Localization.LocalizeString("Save Screen Capture", 60), filename);
                    if (storage != null)
                    {
                        using var bitmap = new Bitmap(capture);
                        using var stream = new MemoryStream();
                        bitmap.Save(stream, format);
                        storage.Store(new StorageData(stream.ToArray()));
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error saving screen capture | {ex}");
                    NotifyError(Localization.LocalizeString("Error saving screen capture", 61));
                }
            }

            return false;
        }

        /// <summary>
        /// Captures the screen area under the window's bounds; any exception leaves capture null
        /// and returns false.
        /// </summary>
        public bool TryScreenCapture(out Image capture)
        {
            capture = null;
            try
            {
                capture = Screen.GetImage(Bounds);
                return true;
            }
            catch { }
            return false;
        }

        #endregion

        #region editor api

        public CodeEditorLaunchOptions LaunchOptions { get; }

		#region Ctor

		/// <summary>
		/// The model is told it is embedded when the launch options name the embedded editor kind;
		/// _isInitd is completed so deferred workspace opening can proceed.
		/// </summary>
		public RCE(CodeEditorLaunchOptions options) : base(options.AutoInitForm)
        {
            LaunchOptions = options;
            _model = new Editor.Models.Editor(options.Editor, RCEEditorKind.EmbeddedEditor == options.Editor.Kind);
            _isInitd.SetResult(true);
        }

		#endregion

		#endregion

		#region options api

		/// <summary>
		/// DefaultOptions is the built-in instance; SharedOptions starts as that same instance
		/// until loaded configs replace it.
		/// </summary>
		public static Options DefaultOptions { get; } = new Options();
        public static Options? SharedOptions { get; private set; } = DefaultOptions;

        public static event EditorOptionsChangedHandler? EditorOptionsChanged;

        /// <summary>
        /// Saves the configs, then raises EditorOptionsChanged synchronously on the UI thread.
        /// </summary>
        public static void OnSharedOptionsChanged()
        {
            StoreConfigs();
            Application.Instance.Invoke(() => { EditorOptionsChanged?.Invoke(); });
        }

		/// <summary>
		/// Schema id written as "$schema" in every saved config and required on load; any other
		/// value is logged and nothing is loaded.
		/// </summary>
		const string ConfigSchemaV1 = "https://files.vendor.example/schemas/rhinocode/editor.schema.v1.json";
		static FileStorage? s_configStorage = null;
		/// <summary>
		/// Set only after the storage is created and loaded, so EnsureConfigs retries after a
		/// failure and does nothing once it has succeeded.
		/// </summary>
		static bool s_hasStorage = false;

        /// <summary>
        /// Every known workspace across all windows, saved under "workspaces"; LoadConfigsV1
        /// replaces the whole set.
        /// </summary>
        static HashSet<Workspace> s_sharedWorkspaces = new();
        /// <summary>
        /// Ids of workspaces currently lent to a window; not saved, so a reload leaves them in
        /// place.
        /// </summary>
        static readonly HashSet<Guid> s_openWorkspaces = new();
        static readonly string s_configFile;
        static readonly JsonSerializerOptions s_jsonOptions;

        /// <summary>
        /// Sorts by the last editor's timestamp and copies the result into a new list, so callers
        /// get a snapshot that later borrow or return calls do not change.
        /// </summary>
        public static IEnumerable<Workspace> GetWorkspaces()
        {
            return s_sharedWorkspaces.OrderByDescending(ws => ws.LastEditor.TimeStamp).ToHashSet().ToList();
        }

		/// <summary>
		/// Returns the first shared workspace whose last editor is the given editor, or null.
		/// </summary>
		public static Workspace? GetEditorWorkspace(Guid editorId)
		{
            return s_sharedWorkspaces.FirstOrDefault(ws => ws.IsEditedBy(editorId));
		}

        public static Workspace? GetWorkspace(Guid workspaceId)
		{
            return s_sharedWorkspaces.FirstOrDefault(ws => ws.Id == workspaceId);
		}

		public static bool IsWorkspaceBorrowed(Guid workspaceId) => s_openWorkspaces.Contains(workspaceId);

        /// <summary>
        /// Creates a workspace with a new id, records the editor, adds it to the shared and open
        /// sets, and saves.
        /// </summary>
        public static Workspace BorrowWorkspace(Guid editorId)
        {
            var workspace = new Workspace
            {
                Id = Guid.NewGuid(),
                LastEditor = new(editorId)
            };
            s_sharedWorkspaces.Add(workspace);
            s_openWorkspaces.Add(workspace.Id);
            StoreConfigs();
            return workspace;
		}

        /// <summary>
        /// Lends an existing workspace to the editor and throws if it is already lent; an unknown
        /// id does nothing.
        /// </summary>
        public static void BorrowWorkspace(Guid editorId, Guid workspaceId)
        {
            var shared = GetWorkspace(workspaceId);
            if (shared != null)
            {
                if (IsWorkspaceBorrowed(workspaceId))
                    throw new Exception("Workspace is already open");
                s_openWorkspaces.Add(workspaceId);
                shared.LastEditor.Id = editorId;
                StoreConfigs();
			}
		}
		/// <summary>
		/// Stamps the return time in UTC, frees the id and saves; unknown or unlent ids do nothing.
		/// </summary>
		public static void ReturnWorkspace(Guid workspaceId)
        {
            var shared = GetWorkspace(workspaceId);
            if (shared != null)
            {
                if (IsWorkspaceBorrowed(workspaceId))
                {
                    shared.LastEditor.TimeStamp = DateTime.UtcNow;
                    s_openWorkspaces.Remove(shared.Id);
                    StoreConfigs();
                }
            }
		}

		/// <summary>
		/// Deletes only workspaces that are not lent; a lent one stays and nothing is saved.
		/// </summary>
		public static void DeleteWorkspace(Guid workspaceId)
		{
			var shared = GetWorkspace(workspaceId);
			if (shared != null)
			{
                if (!IsWorkspaceBorrowed(workspaceId))
                {
                    s_sharedWorkspaces.Remove(shared);
                    StoreConfigs();
                }
			}
		}

        /// <summary>
        /// Saves only when the workspace is currently lent.
        /// </summary>
        public static void RefreshWorkspace(Guid workspaceId)
        {
            if (IsWorkspaceBorrowed(workspaceId))
                StoreConfigs();
        }
		#endregion

		#region publishers

		/// <summary>
        /// Gets the <see cref="PublishersRegistry"/>, a dictionary where keys are names 
        /// of publishers and values are publisher instances.
        /// </summary>
        /// <remarks>
        /// <see cref="IPublisher"/> are abstractions of ways to package your code into 
        /// some useful file types. Each publisher may use different file extensions 
        /// and different kind of compressing algorithms to store your code. Some times,
        /// you are going to use this registry when extracting code packages.
        /// </remarks>
        public static PublishersRegistry? Publishers { get; set; } = new PublishersRegistry();

        #endregion
        #region native interop

        public static event EditorGroupExecuteHandler? GroupBeginExecute;

        public static event EditorGroupExecuteHandler? GroupEndExecute;

        /// <summary>
        /// Raises the event synchronously on the UI thread.
        /// </summary>
        public static void OnGroupBeginExecute(Guid groupId, Guid workspaceId)
        {
            Application.Instance.Invoke(() => GroupBeginExecute?.Invoke(groupId, workspaceId));
        }

        public static void OnGroupEndExecute(Guid groupId, Guid workspaceId)
        {
            Application.Instance.Invoke(() => GroupEndExecute?.Invoke(groupId, workspaceId));
        }

        #endregion

        #region editor configs service

        public static event EditorConfigsChangedHandler? EditorConfigsChanged;

        /// <summary>
        /// Posts the event asynchronously, and only when at least one handler is subscribed.
        /// </summary>
        private static void OnEditorConfigsChanged()
        {
            if (EditorConfigsChanged?.GetInvocationList().Any() == true)
                Application.Instance.AsyncInvoke(() => EditorConfigsChanged?.Invoke());
        }

        /// <summary>
        /// An empty file returns early and keeps the current values. Otherwise the top-level keys
        /// are read, and only the known schema is parsed further; an unknown or missing schema is
        /// logged. Read errors are logged and leave the current values.
        /// </summary>
        private static void LoadConfigs()
        {
            try
            {
                var value = s_configStorage!.Load().Data.GetCharacters();
                if (string.IsNullOrEmpty(value)) return;
                var configs = JsonStream.Read<Dictionary<string, JsonElement>>(value, s_jsonOptions);
                if (configs.TryGetValue("$schema", out var schemaElem))
                {
                    // The schema element is read back as a string before it is compared.
                    var schema = JsonStream.Read<string>(schemaElem.GetRawText(), s_jsonOptions);
                    if (schema == ConfigSchemaV1)
                    {
                        RhinoCode.Logger.Info($"Parsing configs schema \"{schemaElem}\" in {s_configFile}");
                        LoadConfigsV1(configs);
                    }
                    else RhinoCode.Logger.Error($"Unknown configs schema \"{schemaElem}\" in {s_configFile}");
                }
                else RhinoCode.Logger.Error("Can not detect configs schema in " + s_configFile);
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error reading configs from {s_configFile} | {ex}");
            }
        }

        /// <summary>
        /// Each key is optional; a missing key keeps the current options, workspaces or publishers.
        /// </summary>
        static void LoadConfigsV1(Dictionary<string, JsonElement> configs)
        {
            if (configs.TryGetValue("options", out var optionsElem)) 
                SharedOptions = JsonStream.Read<Options>(optionsElem.GetRawText(), s_jsonOptions);
            if (configs.TryGetValue("workspaces", out var workspacesElem)) 
                s_sharedWorkspaces = JsonStream.Read<HashSet<Workspace>>(workspacesElem.GetRawText(), s_jsonOptions);
            if (configs.TryGetValue("publishers", out var publishersElem))
                Publishers = JsonStream.Read<PublishersRegistry>(publishersElem.GetRawText(), s_jsonOptions);
        }

        /// <summary>
        /// Writes the schema, options, workspace snapshot and publishers. The change handler is
        /// detached around the write, so this window's own save does not trigger LoadConfigs and
        /// EditorConfigsChanged. Errors are logged.
        /// </summary>
        public static void StoreConfigs()
        {
            try
            {
                var configs = new Dictionary<string, object>
                {
                    ["$schema"] = ConfigSchemaV1,
                    ["options"] = SharedOptions!,
                    ["workspaces"] = GetWorkspaces(),
                    ["publishers"] = Publishers!
                };
                var value = JsonStream.Write(configs, s_jsonOptions);
                s_configStorage!.Changed -= OnConfigStorageChanged;
                s_configStorage!.Store(new StorageCharData(value, null!));
                s_configStorage!.Changed += OnConfigStorageChanged;
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error writing configs to {s_configFile} | {ex}");
            }
        }

        /// <summary>
        /// Creates an empty config file when it is missing, which LoadConfigs then skips. It opens
        /// the storage, loads it, and turns on change events. A failure to create the file returns
        /// without storage.
        /// </summary>
        public static void EnsureConfigs()
        {
            if (s_hasStorage) return;
            if (!File.Exists(s_configFile))
            {
                try
                {
                    File.Create(s_configFile).Close();
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error creating editor settings | {ex}");
                    return;
                }
            }
            try
            {
                s_configStorage = new FileStorage(s_configFile);
                LoadConfigs();
                s_configStorage.Events = true;
                s_configStorage.Changed += OnConfigStorageChanged;
                s_hasStorage = true;
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error loading component settings | {ex}");
            }
        }

        /// <summary>
        /// An outside change to the file reloads the configs and notifies subscribers.
        /// </summary>
        private static void OnConfigStorageChanged(object sender, StorageChangedEventArgs e)
        {
            LoadConfigs();
            OnEditorConfigsChanged();
        }
        #endregion

        /// <summary>
        /// Which layout the window shows; Empty means no content has been built yet.
        /// </summary>
        private enum EditorUpsideDownState
        {
            Empty = 0,
            ShowingUpsideDown = 1,
            ShowingEditor = 2,
        }

        /// <summary>
        /// Minimize-on-execute request: BeMinimized lets the delayed minimize proceed, and
        /// BeVisible cancels it.
        /// </summary>
        private enum MOEState
        {
            BeVisible = 0,
            BeMinimized = 1,
        }
    }
}
