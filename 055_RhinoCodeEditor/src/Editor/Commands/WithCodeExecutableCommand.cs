/*
 * Provides the base for commands that run, test or debug the active code, plus disposable context
 * objects that carry one execution from setup to cleanup. UpdateState enables such a command only
 * while the editor is editing runnable code, with no preview open and no group run in progress. A
 * command gets a context from a CreateContext factory. The context's constructor clears the
 * terminal and error prompts, stages the code and may store it. The command can then await
 * RestoreCodeAsync before RunCode, RunCodeAsync, RunTestCodeAsync or the debug methods, and
 * disposing the context ends it. The Trigger methods report restore and execution start and end to
 * the editor's active state, and the state-code subclasses tie those reports and telemetry to a
 * specific code item.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
    internal abstract class WithCodeExecutableCommand : WithEditorReadyCommand
    {
        /// <summary>
        /// Does not call the base switch: any state other than EditingCode disables the command
        /// outright, and the group-execution check at the end applies to both branches.
        /// </summary>
        public override void UpdateState(RCE rce)
        {
            if (rce.ActiveState.CurrentState != EditorState.EditingCode)
                Enabled = false;
            else
            {
                var enabled = false;

                // With no current code item, enabled stays false, so the command is off even in
                // EditingCode.
                var codeItem = rce.GetModel().Codes.Current;
                if (codeItem is not null)
                {
                    var code = codeItem.Code;
                    enabled = code.CanRun;

                    if (rce.GetModel() is IMainEditor editor)
                    {
                        // Only in the main editor, and only when the active project contains this
                        // code's id, must the project entry also allow execution; code outside the
                        // project is judged by CanRun alone.
                        var projectCode = editor.Projects.Current?.Project.Find(code.Id);
                        if (projectCode is not null)
                            enabled &= projectCode.CanExecute;
                    }
                }

                // An open preview overrides everything above, e.g. runnable code with a preview
                // shown still ends disabled.
                Enabled = enabled && !rce.GetModel().Codes.HasPreview;
            }

            // Applied after either branch, so a running group disables the command whatever the
            // editor state.
            Enabled = Enabled && !rce.ActiveState.IsGroupExecuting;
        }

        /// <summary>
        /// Returns true only for a non-async request; subclasses can override it.
        /// </summary>
        protected virtual bool IsAsyncEnabled(bool @async)
        {
            return !@async;
        }

        /// <summary>
        /// The four flags match the inputs UpdateState reads: editor state, active code, active
        /// project and preview.
        /// </summary>
        public override StateScope StateScope { get; protected set; }
            = StateScope.CurrentStateChange
            | StateScope.ActiveCodeChange
            | StateScope.ActiveProjectChange
            | StateScope.PreviewChanged;

        /// <summary>
        /// Holds the editor and the state to enter when execution begins; subclasses add what their
        /// kind of run needs and extend Dispose(bool).
        /// </summary>
        protected abstract class ExecuteContext : IDisposable
        {
            protected readonly RCE m_rce;
            protected readonly EditorState m_toState;

            protected ExecuteContext(RCE rce, EditorState toState)
            {
                // Checked before any side effect, so a null editor leaves terminal and prompts
                // untouched.
                if (rce is null)
                    throw new ArgumentNullException(nameof(rce));

                m_rce = rce;
                m_toState = toState;

                // Creating a context wipes the previous terminal output and pending error
                // messages, so what appears afterwards belongs to this run.
                m_rce.GetModel().Terminal.Clear();
                m_rce.GetModel().Prompts.Messages.PopErrors();
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Empty here; the overrides in this file do their own cleanup and then call this base.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
            }
        }

        protected class ExecuteCodeContext : ExecuteContext
        {
            public static ExecuteCodeContext CreateContext(RCE rce, Code code)
                => new(rce, code, BuildKind.Default, EditorState.PlayingCode);

            public bool IsAsync { get; }
            public Code Code { get; }
            public ContextIdentity ContextIdentity { get; }
            public ContextIdentity ErrorContextIdentity { get; }

            protected object m_undoHandle;
            protected string m_taxonId;

            protected ExecuteCodeContext(RCE rce, Code code, BuildKind buildKind, EditorState toState) : base(rce, toState)
            {
                // Captured up front for the run telemetry sent when a state-code context is
                // disposed.
                m_taxonId = code.Language.Id.Taxon.Id;

                // The code is staged every time but written to storage only when the launch
                // options ask to save on execute and the stored copy is outdated, which is why the
                // run contexts below set SaveCode to false.
                code.Stage();
                if (rce.LaunchOptions.SaveonExecute && code.StoredStatus == StorageStatus.Outdated)
                    code.Store();

                // Read from the exec specs in the code text; with no async spec it defaults to
                // false.
                IsAsync = code.Text.GetExecSpecs().GetAsyncOrDefault(false);
                Code = code;

                // Labels the run with the editor context name and build kind, e.g. a context name
                // Editor with BuildKind.Default gives "Editor (Default)", and the debug context
                // gives "Editor (Debug)".
                ContextIdentity = new($"{rce.LaunchOptions.EditorContextName} ({buildKind})");
                // Run and restore errors are recorded under this empty identity, not under the run
                // label.
                ErrorContextIdentity = ContextIdentity.Empty;
            }

            /// <summary>
            /// Restores packages only for code that has never been restored and otherwise returns
            /// true at once. If restoring throws, it records the error and returns false.
            /// endRestore decides whether the end-of-restore trigger fires in the finally block.
            /// </summary>
            public async Task<bool> RestoreCodeAsync(bool endRestore)
            {
                if (Code.RestoredStatus == Code.RestoreStatus.Never)
                {
                    using var tm = new UITimer
                    {
                        // fires progress report, only if restore takes > .5s
                        Interval = .5
                    };

                    try
                    {
                        var consoleStack = m_rce.GetModel().Prompts.Messages;

                        // restore reporter
                        var extra = false;
                        var reporter = new StatusBoardRestoreProgressReporter(consoleStack, extra);
                        // Fires at most once because the handler stops the timer; restore begin
                        // and progress reporting appear only when restoring outlasts the interval.
                        tm.Elapsed += (s, e) =>
                        {
                            TriggerBeginRestore();
                            reporter.Enable();

                            if (!tm.IsDisposed)
                                tm.Stop();
                        };
                        tm.Start();

                        // restore packages
                        await Task.Run(() =>
                        {
                            // Runs on a worker thread so the UI timer can still fire during a long
                            // restore; the returned package list is not used.
                            var packages = Code.RestorePackages(reporter);
                            return packages;
                        });
                        reporter.Report(ProgressReport.Complete);
                    }
                    catch (Exception ex)
                    {
                        // Fires the end trigger, stores the error against this code and reports
                        // failure to the caller.
                        TriggerEndRestoreError(ErrorContextIdentity, ex);
                        return false;
                    }
                    finally
                    {
                        if (endRestore)
                            TriggerEndRestore();
                        // Stopping here keeps a restore that ends before the interval from ever
                        // firing the begin-restore handler.
                        tm.Stop();
                    }
                }

                return true;
            }

            /// <summary>
            /// With forceAsync false, RunCodeTask reaches no await, so the run finishes
            /// synchronously and the discarded task is already complete.
            /// </summary>
            public void RunCode() => RunCodeTask(false);

            public Task RunCodeAsync() => RunCodeTask(true);

            /// <summary>
            /// Runs one test item with the same stream and context setup as RunCodeTask and sends a
            /// recorded test failure down the execute-error path.
            /// </summary>
            public async Task RunTestCodeAsync(ITestItem testItem)
            {
                try
                {
                    TriggerBeginExecute();

                    // execute code, with proper streams, and undo
                    using (var outStream = m_rce.GetModel().Terminal.GetStdout(m_rce.LaunchOptions.PlatformWriteOutputs))
                    using (var errStream = m_rce.GetModel().Terminal.GetStderr(m_rce.LaunchOptions.PlatformWriteErrors))
                    {
                        // Saving and package restore are off because the constructor already
                        // stores the code and RestoreCodeAsync handles packages; undo recording
                        // follows the active options.
                        var context = new RunContext(ContextIdentity, false)
                        {
                            SaveCode = false,
                            RestorePackages = false,
                            RecordDocumentUndo = m_rce.ActiveOptions.RecordUndoOnExecute,
                            ResetStreamsPolicy = ResetStreamPolicy.Must,
                            OutputStream = outStream,
                            ErrorStream = errStream
                        };

                        // Lets the owning project's server or a language-wide server adjust the
                        // context before the run.
                        UpdateFromProjectServers(context);

                        await testItem.Run(context);

                        // A failed test whose exception is available is rethrown, so the
                        // ExecuteException handler below reports it; exceptions of other types
                        // leave this method unhandled.
                        if (testItem.LastResult.Failure
                            && testItem.LastResult.TryGetException(out var execEx))
                            throw execEx;
                    }

                    TriggerEndExecute();
                }
                catch (ExecuteException execEx)
                {
                    TriggerEndExecuteError(ErrorContextIdentity, execEx);
                }
            }

            /// <summary>
            /// Shared by RunCode and RunCodeAsync: it fires the begin trigger, builds a context
            /// bound to the terminal, runs the code and fires the end trigger. An ExecuteException
            /// becomes a run error, and other exceptions propagate.
            /// </summary>
            protected async Task RunCodeTask(bool forceAsync)
            {
                try
                {
                    TriggerBeginExecute();

                    // execute code, with proper streams, and undo
                    using (var outStream = m_rce.GetModel().Terminal.GetStdout(m_rce.LaunchOptions.PlatformWriteOutputs))
                    using (var errStream = m_rce.GetModel().Terminal.GetStderr(m_rce.LaunchOptions.PlatformWriteErrors))
                    {
                        var context = new RunContext(ContextIdentity, false)
                        {
                            SaveCode = false,
                            RestorePackages = false,
                            RecordDocumentUndo = m_rce.ActiveOptions.RecordUndoOnExecute,
                            ResetStreamsPolicy = ResetStreamPolicy.Must,
                            OutputStream = outStream,
                            ErrorStream = errStream
                        };

                        UpdateFromProjectServers(context);

                        // forceAsync alone picks between Code.RunAsync and the blocking Code.Run;
                        // IsAsync is not consulted here.
                        if (forceAsync)
                            await Code.RunAsync(context);
                        else
                            Code.Run(context);
                    }
                    TriggerEndExecute();
                }
                catch (ExecuteException execEx)
                {
                    TriggerEndExecuteError(ErrorContextIdentity, execEx);
                }
            }

            protected virtual void TriggerBeginRestore()
            {
                m_rce.ActiveState.TriggerBeginRestore();
            }

            protected virtual void TriggerEndRestore()
            {
                m_rce.ActiveState.TriggerEndRestore();
            }

            protected virtual void TriggerBeginExecute()
            {
                m_rce.ActiveState.TriggerBeginExecute(m_toState);
            }

            protected virtual void TriggerEndExecute()
            {
                m_rce.ActiveState.TriggerEndExecute();
            }

            /// <summary>
            /// Ends the restore state before recording the error on the model.
            /// </summary>
            protected void TriggerEndRestoreError(ContextIdentity contextId, Exception restoreEx)
            {
                TriggerEndRestore();

                m_rce.GetModel().SetRestoreError(Code, contextId, restoreEx);
            }

            /// <summary>
            /// Ends the execute state first, then records the run error for this code.
            /// </summary>
            protected void TriggerEndExecuteError(ContextIdentity contextId, ExecuteException execEx)
            {
                TriggerEndExecute();

                m_rce.GetModel().SetRunError(Code, contextId, execEx);
            }

            /// <summary>
            /// Uses the current project's server only when the main editor has an active project
            /// that contains this code; otherwise it falls back to the language-wide project
            /// servers, keyed by the code's language id.
            /// </summary>
            protected void UpdateFromProjectServers(RunContext context)
            {
                if (m_rce.GetModel() is IMainEditor editor
                    && editor.Projects.Current?.Project is { } project
                    && project.ContainsCode(Code))
                    project.Server.TryPrepareContext(project, Code, context);
                else
                    RhinoCode.ProjectServers.TryPrepareContext(Code.Language.Id, context);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    m_undoHandle = null;
                }

                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Covers a code item from the editor's code list: each trigger also passes the item, and
        /// disposal sends run telemetry.
        /// </summary>
        protected class ExecuteStateCodeContext : ExecuteCodeContext
        {
            public static ExecuteStateCodeContext CreateContext(RCE rce, ICodeItem stateCode)
                => new(rce, stateCode, BuildKind.Default, EditorState.PlayingCode);

            protected readonly ICodeItem m_stateCode;

            /// <summary>
            /// The item's Code goes to the base constructor, so staging, storing and terminal
            /// clearing happen for it.
            /// </summary>
            protected ExecuteStateCodeContext(RCE rce, ICodeItem stateCode, BuildKind buildKind, EditorState toState) : base(rce, stateCode.Code, buildKind, toState)
            {
                m_stateCode = stateCode;
            }

            protected override void TriggerBeginRestore()
            {
                m_rce.ActiveState.TriggerBeginRestore(m_stateCode);
            }

            protected override void TriggerEndRestore()
            {
                m_rce.ActiveState.TriggerEndRestore(m_stateCode);
            }

            protected override void TriggerBeginExecute()
            {
                m_rce.ActiveState.TriggerBeginExecute(m_toState, m_stateCode);
            }

            protected override void TriggerEndExecute()
            {
                m_rce.ActiveState.TriggerEndExecute(m_stateCode);
            }

            /// <summary>
            /// Telemetry goes out on each disposal, whether the run succeeded or failed.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    var execSpecs = m_stateCode.Code.Text.GetExecSpecs();
                    // With no platform spec in the code text, PlatformSpec.Any is used; a null
                    // result skips telemetry.
                    var spec = execSpecs.GetPlatformSpecOrDefault(PlatformSpec.Any);
                    if (spec != null)
                    {
                        // The first registered platform passing the spec gets a run event tagged
                        // with the language taxon id; with no match or no telemetry service,
                        // nothing is sent.
                        var platform = RhinoCode.Platforms.WherePasses(spec).FirstOrDefault();
                        platform?.Telemetry?.Send("run", m_taxonId);
                    }
                }

                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Debugs a code item under the Debug build kind and the DebuggingCode state, using a
        /// DebugContext in place of a RunContext.
        /// </summary>
        protected class DebugStateCodeContext : ExecuteStateCodeContext
        {
            public static DebugStateCodeContext CreateContext(RCE rce, ICodeItem stateCode)
                => new(rce, stateCode);

            private DebugStateCodeContext(RCE rce, ICodeItem stateCode) : base(rce, stateCode, BuildKind.Debug, EditorState.DebuggingCode)
            {
                // This check runs after the base constructor, so terminal clearing and staging
                // have already happened when it throws.
                if (!m_stateCode.Code.HasDebugControls)
                    throw new Exception("Code does not have debug controls");
            }

            public void DebugCode() => DebugCodeTask(false);

            public Task DebugCodeAsync() => DebugCodeTask(true);

            /// <summary>
            /// Unlike RunCodeTask, it fires no begin or end execute triggers itself and takes
            /// debug-specific terminal streams.
            /// </summary>
            protected async Task DebugCodeTask(bool forceAsync)
            {
                try
                {
                    // execute code, with proper streams, and undo
                    using (var outStream = m_rce.GetModel().Terminal.GetStdout(BuildKind.Debug, m_rce.LaunchOptions.PlatformWriteOutputs))
                    using (var errStream = m_rce.GetModel().Terminal.GetStderr(BuildKind.Debug, m_rce.LaunchOptions.PlatformWriteErrors))
                    {
                        var context = new DebugContext(ContextIdentity, false)
                        {
                            SaveCode = false,
                            RestorePackages = false,
                            RecordDocumentUndo = m_rce.ActiveOptions.RecordUndoOnExecute,
                            ResetStreamsPolicy = ResetStreamPolicy.Must,
                            OutputStream = outStream,
                            ErrorStream = errStream
                        };

                        UpdateFromProjectServers(context);

                        if (forceAsync)
                            await m_stateCode.Code.DebugAsync(context);
                        else
                            m_stateCode.Code.Debug(context);
                    }
                }
                catch (DebugStopException)
                {
                    // A manual stop is logged, not reported as an error.
                    RhinoCode.Logger.Info("Debugging stopped manually");
                }
                catch (ExecuteException execEx)
                {
                    // Recorded directly on the model, with no end-execute trigger.
                    m_rce.GetModel().SetRunError(m_stateCode.Code, ErrorContextIdentity, execEx);
                }
                finally
                {
                    // Logged whether debugging finished, was stopped or failed.
                    RhinoCode.Logger.Info("Debugging ended");
                }
            }
        }
    }
}
