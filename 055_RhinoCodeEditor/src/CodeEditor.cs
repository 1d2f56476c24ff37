/*
 * Wraps the editor window in a public facade. It opens the window, loads code into its model, and
 * relays the window's move, resize, focus, stow and close events as its own. It also binds outside
 * commands to the editor's command table. Every member forwards to the one wrapped window object
 * or to the model it returns. Window events are subscribed when Show or BeginEdit first displays
 * the window, and unsubscribed when the window closes, so a later Show subscribes them again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Editor;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;

namespace RhinoCodeEditor
{
    public class CodeEditor
    {
        public sealed class MovedEventArgs : EventArgs
        {
            public Point Location { get; }
            public MovedEventArgs(Point location)
            {
                Location = location;
            }
        }

        public sealed class ResizedEventArgs : EventArgs
        {
            public Rectangle Size { get; }
            public ResizedEventArgs(Rectangle size)
            {
                Size = size;
            }
        }

        /// <summary>
        /// The wrapped window. It is created once in the base constructor, and every other member
        /// reaches the window and its model through it.
        /// </summary>
        private readonly Editor.RCE _rce;

        /// <summary>
        /// Each Open overload builds the editor with the matching constructor and shows it at once.
        /// It then returns the editor so the caller can subscribe to events or add more code.
        /// </summary>
        public static CodeEditor Open(Window owner, CodeEditorLaunchOptions options = null)
        {
            var editor = new CodeEditor(owner, options);
            editor.Show();
            return editor;
        }

        public static CodeEditor Open(Window owner, string script, CodeEditorLaunchOptions options = null)
        {
            var editor = new CodeEditor(owner, new[] { script }, options);
            editor.Show();
            return editor;
        }

        public static CodeEditor Open(Window owner, Uri codePath, CodeEditorLaunchOptions options = null)
        {
            var editor = new CodeEditor(owner, new[] { codePath }, options);
            editor.Show();
            return editor;
        }

        public static CodeEditor Open(Window owner, Template template, CodeEditorLaunchOptions options = null)
        {
            var editor = new CodeEditor(owner, new[] { template }, options);
            editor.Show();
            return editor;
        }

        public static CodeEditor Open(Window owner, Code code, CodeEditorLaunchOptions options = null)
        {
            var editor = new CodeEditor(owner, new[] { code }, options);
            editor.Show();
            return editor;
        }

        /// <summary>
        /// Static, so one set of configs is shared by every editor instance in the process.
        /// </summary>
        public static CodeEditorConfigs Configs { get; private set; } = new CodeEditorConfigs();

        public CodeEditor(Window owner, CodeEditorLaunchOptions options = null)
        {
            _rce = new Editor.RCE(owner, options);
        }

        /// <summary>
        /// Scripts for which no code object is created are skipped without an error. Each added
        /// code is locked but not read-only.
        /// </summary>
        public CodeEditor(Window owner, IEnumerable<string> scripts, CodeEditorLaunchOptions options = null) : this(owner, options)
        {
            foreach (var script in scripts)
            {
                var code = RhinoCode.CreateCode(script);
                if (code is not null)
                {
                    AddCode(code, true, false);
                }
            }
        }

        public CodeEditor(Window owner, IEnumerable<Uri> codePaths, CodeEditorLaunchOptions options = null) : this(owner, options)
        {
            foreach (var codePath in codePaths)
            {
                var code = RhinoCode.CreateCode(codePath);
                if (code is not null)
                {
                    AddCode(code, true, false);
                }
            }
        }

        public CodeEditor(Window owner, IEnumerable<Template> templates, CodeEditorLaunchOptions options = null) : this(owner, options)
        {
            foreach (var template in templates)
            {
                var code = template.CreateCode();
                if (code is not null)
                {
                    AddCode(code, true, false);
                }
            }
        }

        /// <summary>
        /// Unlike the other constructors, this one adds each code with no null check.
        /// </summary>
        public CodeEditor(Window owner, IEnumerable<Code> codes, CodeEditorLaunchOptions options = null) : this(owner, options)
        {
            foreach (var code in codes)
            {
                AddCode(code, true, false);
            }
        }

        public IEditor GetModel()
        {
            return _rce.GetModel();
        }

        public EditorOptions GetEditingOptions()
        {
            return _rce.ActiveOptions.GetEditorOptions();
        }

        public EditorOptions GetEditingOptions(LanguageSpec languageSpec)
        {
            return _rce.ActiveOptions.GetEditorOptions(languageSpec);
        }

        public string Title
        {
            get => _rce.Title;
            set => _rce.Title = value;
        }

        public Window Owner => _rce.Owner;

        public bool IsActive => !_rce.IsDisposed;

        public bool IsVisible => _rce.Visible;

        public Rectangle Bounds
        {
            // The rectangle pairs the window location with the client size, not the outer frame
            // size.
            get => new Rectangle(_rce.Location, _rce.ClientSize);
            set
            {
                // The size is set before the location, so the window is moved to its final place
                // after it is resized.
                _rce.SetClientSize(value.Size);
                _rce.Location = value.TopLeft;
            }
        }

        public Screen Screen => _rce.Screen;

        public event EventHandler<MovedEventArgs> Moved;
        public event EventHandler<ResizedEventArgs> Resized;
        public event EventHandler<EventArgs> GotFocus;
        public event EventHandler<EventArgs> LostFocus;
        public event EventHandler<EventArgs> Stowed;
        public event EventHandler<EventArgs> Closed;

        private void SubscribeWindowEvents()
        {
            _rce.LocationChanged += OnEditorLocationChanged;
            _rce.SizeChanged += OnEditorSizeChanged;
            _rce.GotFocus += OnEditorGotFocus;
            _rce.LostFocus += OnEditorLostFocus;
            _rce.HideOnClosed += OnEditorHideOnClosed;
            _rce.Closed += OnEditorClosed;
        }

        private void UnsubscribeWindowEvents()
        {
            _rce.LocationChanged -= OnEditorLocationChanged;
            _rce.SizeChanged -= OnEditorSizeChanged;
            _rce.GotFocus -= OnEditorGotFocus;
            _rce.LostFocus -= OnEditorLostFocus;
            _rce.HideOnClosed -= OnEditorHideOnClosed;
            _rce.Closed -= OnEditorClosed;
        }

        /// <summary>
        /// Each handler re-raises the window event with this facade as the sender, so subscribers
        /// never see the inner window.
        /// </summary>
        private void OnEditorLocationChanged(object sender, EventArgs e)
        {
            Moved?.Invoke(this, new MovedEventArgs(_rce.Location));
        }

        private void OnEditorSizeChanged(object sender, EventArgs e)
        {
            // Resized carries the window's Bounds rectangle, while the Bounds property of this
            // class uses the client size.
            Resized?.Invoke(this, new ResizedEventArgs(_rce.Bounds));
        }

        private void OnEditorGotFocus(object sender, EventArgs e)
        {
            GotFocus?.Invoke(this, e);
        }

        private void OnEditorLostFocus(object sender, EventArgs e)
        {
            LostFocus?.Invoke(this, e);
        }

        private void OnEditorHideOnClosed(object sender, EventArgs e)
        {
            Stowed?.Invoke(this, e);
        }

        /// <summary>
        /// Handlers are detached before Closed is raised. A subscriber that reopens the editor from
        /// Closed therefore gets a fresh subscription and not a doubled one.
        /// </summary>
        private void OnEditorClosed(object sender, EventArgs e)
        {
            UnsubscribeWindowEvents();
            Closed?.Invoke(this, e);
        }

        public void BindCommand(CodeEditorCommand command)
        {
            // The command is wrapped so that the editor's command table can run it. This overload
            // binds it under its own Id, while the next one lets the caller pick the key.
            _rce.ActiveCommands.BindCommand(command.Id, new CommandWrapper(command));
        }

        public void BindCommand(string commandId, CodeEditorCommand command)
        {
            _rce.ActiveCommands.BindCommand(commandId, new CommandWrapper(command));
        }

        public void UnbindCommand(string commandId)
        {
            _rce.ActiveCommands.UnbindCommand(commandId);
        }

        public void UnbindCommands()
        {
            _rce.ActiveCommands.ClearBindings();
        }

        /// <summary>
        /// Returns the execution task of whatever command is bound to the id. Callers can await it
        /// to know when the command finishes.
        /// </summary>
        public System.Threading.Tasks.Task TriggerCommand(string commandId)
        {
            return _rce.ActiveCommands.Execute(commandId);
        }

        public bool HasActiveCode => _rce.GetModel().Codes.HasCodes;

        public bool TryGetActiveCode(out Code code)
        {
            return TryGetActiveCode<Code>(out code);
        }

        /// <summary>
        /// The code stays default and false is returned when there are no codes, when there is no
        /// current item, or when the current code is not of type TCode.
        /// </summary>
        public bool TryGetActiveCode<TCode>(out TCode code) where TCode : Code
        {
            code = default;
            if (_rce.GetModel().Codes.HasCodes &&
                _rce.GetModel().Codes.Current?.Code is TCode typedCode)
            {
                code = typedCode;
                return true;
            }
            return false;
        }

        /// <summary>
        /// ToArray takes a snapshot, so adding or removing code later does not change a sequence
        /// already returned.
        /// </summary>
        public IEnumerable<Code> Codes => _rce.GetModel().Codes.Select(sc => sc.Code).ToArray();

        public ICollection<Template> ScriptTemplates => _rce.Browser.Templates.ScriptTemplates;

        /// <summary>
        /// The state comparison depends on the order of the States values: BeforeRun and every
        /// state after it count as executing. A running group also counts.
        /// </summary>
        public bool IsExecuting => _rce.ActiveState.CurrentState >= ActiveState.States.BeforeRun ||
                                   _rce.ActiveState.IsGroupExecuting;

        /// <summary>
        /// A script for which no code is created is ignored silently. Only a thrown exception is
        /// logged and shown to the user as an error notice.
        /// </summary>
        public void AddCode(string script, bool locked = false, bool readOnly = false)
        {
            try
            {
                if (RhinoCode.CreateCode(script) is { } code)
                {
                    AddCode(code, locked, readOnly);
                }
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error adding code | {e}");
                _rce.NotifyError(Localization.LocalizeString(@"Error adding script", 2));
            }
        }

        public void AddCode(Uri storageUri, bool locked = false, bool readOnly = false)
        {
            try
            {
                if (RhinoCode.CreateCode(storageUri) is { } code)
                {
                    AddCode(code, locked, readOnly);
                }
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error adding code | {e}");
                _rce.NotifyError(Localization.LocalizeString(@"Error adding script", 3));
            }
        }

        public void AddCode(Template template, bool locked = false, bool readOnly = false)
        {
            try
            {
                if (template.CreateCode() is { } code)
                {
                    AddCode(code, locked, readOnly);
                }
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error adding code | {e}");
                _rce.NotifyError(Localization.LocalizeString(@"Error adding script", 4));
            }
        }
        
        /// <summary>
        /// AppendToRecents is false, so code added through this facade stays out of the recent
        /// list. The result of TryAdd is not passed back to the caller.
        /// </summary>
        public void AddCode(Code code, bool locked = false, bool readOnly = false)
        {
            var addOptions = new AddOptions
            {
                ReadOnly = readOnly,
                Locked = locked,
                AppendToRecents = false
            };
            _rce.GetModel().Codes.TryAdd(code, addOptions);
        }

        public void RemoveCode(Code code)
        {
            // Removal is by the code's Id, so whichever entry the model holds under that Id is
            // removed.
            _rce.GetModel().Codes.Remove(code.Id);
        }

        public void ClosePreview()
        {
            _rce.GetModel().Codes.Preview = null;
        }

        public CodeEditorDashboard Dashboard
        {
            get => _rce.ActiveStyle.ControlBoard as CodeEditorDashboard;
            set => _rce.ActiveStyle.ControlBoard = value;
        }

        public ILibrary ExplorerLibrary
        {
            // Returns null when there is no explorer or when the explorer holds no library. With
            // no explorer, the setter does nothing. ExploreAsync is not awaited, so the getter can
            // still return the old library just after a set.
            get => _rce.Browser.Explorer?.TryGetLibrary(out var library) == true ? library : null;
            set => _rce.Browser.Explorer?.ExploreAsync(value);
        }

        public ILibrary TemplatesLibrary
        {
            // Unlike Explorer, Templates is used with no null check, so a browser without
            // templates would throw here.
            get => _rce.Browser.Templates.TryGetLibrary(out var library) ? library : null;
            set => _rce.Browser.Templates.ExploreAsync(value);
        }

        public ILibrary ExamplesLibrary
        {
            get => _rce.GetModel().Examples.Library;
            // Setting this opens the given library in the examples view. The getter reads back the
            // model's current library.
            set => _rce.GetModel().Examples.Open(value);
        }

        /// <summary>
        /// This reads the selection from the Explorer browser. With no explorer, it returns false.
        /// </summary>
        public bool TryGetSelectedExplorerCode<TCode>(out TCode code) where TCode : ICode
        {
            code = default;
            return _rce.Browser.Explorer?.TryGetSelectedCode(out code) == true;
        }

        public bool TryGetSelectedTemplateCode<TCode>(out TCode code) where TCode : ICode
        {
            return _rce.Browser.Templates.TryGetSelectedCode(out code);
        }

        public void ShowTemplates()
        {
            // The templates tray is selected before the browser is shown, so the browser appears
            // on templates rather than on its last tray.
            _rce.GetModel().CurrentBrowser = BrowserTray.Templates;
            _rce.GetModel().ShowBrowser = true;
        }

        public EditorStream CreateOutputStream(BuildKind buildKind = default)
        {
            // The stream writes to the editor terminal for the given build kind. The launch
            // options decide whether output is also written to the platform.
            return _rce.GetModel().Terminal.GetStdout(buildKind, _rce.LaunchOptions.PlatformWriteOutputs);
        }

        public EditorStream CreateErrorStream(BuildKind buildKind = default)
        {
            return _rce.GetModel().Terminal.GetStderr(buildKind, _rce.LaunchOptions.PlatformWriteErrors);
        }

        public void ClearTerminal()
        {
            _rce.GetModel().Terminal.Clear();
        }

        public void ShowWarning(string message)
        {
            _rce.ShowWarning(message);
        }

        public void NotifyWarning(string message)
        {
            _rce.NotifyWarning(message);
        }

        /// <summary>
        /// Each of these three methods records the error in the model against the code and context.
        /// Nothing is shown by the call itself.
        /// </summary>
        public void NotifyRestoreError(Code code, ContextIdentity contextId, Exception restoreEx)
        {
            _rce.GetModel().SetRestoreError(code, contextId, restoreEx);
        }

        public void NotifyCompileError(Code code, ContextIdentity contextId, CompileException compileEx)
        {
            _rce.GetModel().SetBuildError(code, contextId, compileEx);
        }

        public void NotifyExecuteError(Code code, ContextIdentity contextId, ExecuteException exception)
        {
            _rce.GetModel().SetRunError(code, contextId, exception);
        }

        public DialogResult PromptQuestion(string message, MessageBoxType messageType = MessageBoxType.Question, bool defaultYes = false, bool showCancel = false)
        {
            return _rce.PromptQuestion(message, messageType, defaultYes, showCancel);
        }

        public System.Threading.Tasks.Task PromptPickCommandAsync(IEnumerable<CodeEditorCommand> commands)
        {
            // Each command is wrapped the same way as in BindCommand, so the picker can run it.
            var commandWrappers = commands.Select(c => new CommandWrapper(c));
            return _rce.PromptPickDynamicCommandAsync(commandWrappers);
        }

        /// <summary>
        /// Works like Show, except that HideOnClose is set, so closing the window raises Stowed,
        /// not Closed, and the editor can be shown again. If the window is already loaded, it only
        /// takes focus.
        /// </summary>
        public void BeginEdit()
        {
            if (_rce.Loaded)
            {
                if (!_rce.HasFocus)
                {
                    Focus();
                }
            }
            else
            {
                SubscribeWindowEvents();
                _rce.HideOnClose = true;
                _rce.Show();
            }
        }

        public void EndEdit()
        {
            if (_rce.Loaded)
            {
                // HideOnClose is cleared before Close so that this close really ends the window
                // and raises Closed. Otherwise it would only hide the window again.
                _rce.HideOnClose = false;
                _rce.Close();
            }
        }

        public void Show()
        {
            // A window that is already loaded is only focused, and only if it lacks focus. Events
            // are subscribed only on the first show, which avoids double handlers.
            if (_rce.Loaded)
            {
                if (!_rce.HasFocus)
                {
                    Focus();
                }
            }
            else
            {
                SubscribeWindowEvents();
                _rce.Show();
            }
        }

        public void Focus()
        {
            _rce.Focus();
        }

        public void Hide()
        {
            _rce.Hide();
        }

        public void Dispose()
        {
            // The model is taken before the window is disposed, then disposed after it.
            var configuration = (IDisposable)_rce.GetModel();
            _rce.Dispose();
            configuration?.Dispose();
        }

        /// <summary>
        /// Adapts a public command to the editor's bound command type. ID and IconId are copied
        /// once at construction, while Title, ToolTip and Enabled stay bound to the command's
        /// Title, Description and Enabled. The editor argument is ignored, and each call is passed
        /// on to the command's own handler.
        /// </summary>
        private sealed class CommandWrapper : BoundCommand
        {
            private readonly CodeEditorCommand _command;

            public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.Any;

            public sealed override StateScope StateScope { get; protected set; } = StateScope.Any;

            public CommandWrapper(CodeEditorCommand command)
            {
                // Checked here so that a null command fails when it is bound, not later when the
                // editor reads its properties.
                if (command == null)
                {
                    throw new ArgumentNullException(nameof(command));
                }

                _command = command;

                ID = _command.Id;

                IconId = _command.IconId;
                
                this.Bind(b => b.Title, command, c => c.Title);
                
                this.Bind(b => b.ToolTip, command, c => c.Description);

                this.Bind(b => b.Enabled, command, c => c.Enabled);
            }

            public override System.Threading.Tasks.Task ExecuteWithArgs(Editor.RCE rce, CommandArgs args)
            {
                return _command.OnExecute(args);
            }

            public override void UpdateOptions(Editor.RCE rce)
            {
                _command.OnOptionsChanged();
            }

            public override void UpdateState(Editor.RCE rce)
            {
                _command.OnStateChanged();
            }
        }
    }
}
