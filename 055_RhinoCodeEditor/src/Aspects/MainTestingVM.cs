/*
 * Provides the view model for the test browser. It builds on the generic testing aspect and
 * mirrors the loaded test items into an Eto tree collection, and it exposes the commands the UI
 * binds to. After Bind, the first active-state change whose workspace names a tests folder other
 * than the loaded one opens that folder and then drops the subscription. A successful, uncancelled
 * expand reloads the tree and saves the library base folder to the workspace state. Reduce clears
 * that saved folder and empties the tree before the base runs. Events are marshalled to the Eto UI
 * thread, and language readiness is awaited through the active state with a status-bar responder.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Testing;
using Rhino.UI;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Editor;
using RhinoCodeEditor.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Aspects
{
    /// <summary>
    /// The item type argument makes the base build TestTreeItem nodes through the CreateItem
    /// overrides below, so the same objects can be shown directly by the tree grid.
    /// </summary>
    public class MainTestingVM : TestingAspect<MainTestingVM.TestTreeItem>, IMainTesting
    {
        // **********************************************************************

        #region Fields

        protected ICommand m_changeDirCmd;
        protected ICommand m_reloadCmd;
        protected ICommand m_runOrCancelCmd;
        protected ICommand m_runCmd;
        protected ICommand m_runOneSelectedCmd;
        protected ICommand m_runManySelectedCmd;
        protected ICommand m_cancelCmd;
        protected ICommand m_clearSearchCmd;
        protected ICommand m_clearResultsCmd;
        protected ICommand m_clearCmd;

        protected ICommand m_openItemCmd;

        /// <summary>
        /// The collection is readonly, so Tree always hands out this one instance. It is refilled
        /// from the base items after each successful expand and emptied when the library is
        /// reduced.
        /// </summary>
        protected readonly TreeCollection m_tree = new TreeCollection();

        /// <summary>
        /// The EditorMessages setter replaces null with a new stack, so this field is never null.
        /// WaitLanguageReadyAsync passes it to the language status responder.
        /// </summary>
        protected MessageStack m_editorMsgs = new MessageStack();

        /// <summary>
        /// Holds the object stored by Bind and is cast to RCE at each use. It is null before Bind
        /// and after UnBind. ExpandLibrary and ReduceLibrary cope with null through the
        /// null-conditional operator, while rceChanged and WaitLanguageReadyAsync expect it to be
        /// bound.
        /// </summary>
        protected object _rce;

        #endregion
        // **********************************************************************

        #region RCE Binding

        /// <summary>
        /// Call to release binding to _rce.
        /// </summary>
        public void UnBind()
        {
            // Expects an earlier Bind. If rceChanged has already unsubscribed itself, removing the
            // handler again has no effect on the event.
            var rce = _rce as RCE;
            rce.PropertyChanged -= rceChanged;
            _rce = null;
        }
        /// <summary>
        /// The argument must be an RCE. Until rceChanged fires with a usable tests folder, every
        /// property change on it reaches this view model.
        /// </summary>
        public virtual void Bind(object rce)
        {
            // Store RCE.
            _rce = rce;
            (rce as RCE).PropertyChanged += rceChanged;
        }
        /// <summary>
        /// Invoked when somewhere in RCE property has changed.
        /// </summary>
        private void rceChanged(object s, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property names are ignored and leave the subscription in place.
            if ("ActiveState" == e.PropertyName)
            {
                // With no workspace, ws and dir are both null and nothing happens, so a later
                // active-state change can still trigger the open.
                var ws = (_rce as RCE).ActiveState.GetWorkspace();
                var dir = ws?.State.TestsFolder;

                if (null != dir)
                {
                    // Returns before unsubscribing when this folder is already loaded, so a later
                    // state that names a different folder still opens it.
                    if (HasLibrary && m_library.Base.Equals(dir))
                        return;

                    // Opening goes through the base, whose expand path runs the ExpandLibrary
                    // override below and writes the folder back to the workspace state.
                    Open(dir);

                    // Remove response. We only want this to fire once
                    (_rce as RCE).PropertyChanged -= rceChanged;
                }
            }
        }

        #endregion
        // **********************************************************************

        #region Presentation

        public virtual string Title { get; } = Localization.LocalizeString("Tests", 542);
        public virtual string HelpMessage { get; } = Localization.LocalizeString("Browse and run test scripts. Each script or subdirectory of scripts with prefix \"test_\" is treated as a single test or a group of tests.", 543);
        public virtual Uri HelpUri { get; } = new Uri("https://developer.example/guides/scripting/testing");

        #endregion
        // **********************************************************************

        #region Commands

        /// <summary>
        /// Commands for Help.
        /// </summary>
        public IEnumerable<ICommand> HelpCommands
        {
            // Yields only these seven commands in this fixed order and skips any that are unset,
            // so the sequence can be empty.
            get
            {
                if (ChangeDirectoryCommand is not null) yield return ChangeDirectoryCommand;
                if (RunCommand is not null) yield return RunCommand;
                if (RunManySelectedCommand is not null) yield return RunManySelectedCommand;
                if (CancelRunCommand is not null) yield return CancelRunCommand;
                if (ClearResultsCommand is not null) yield return ClearResultsCommand;
                if (ReloadCommand is not null) yield return ReloadCommand;
                if (ClearDirectoryCommand is not null) yield return ClearDirectoryCommand;
            }
        }
        /// <summary>
        /// Each command setter returns early on the same reference. Otherwise it stores the value
        /// and raises change notifications for its own name and for HelpCommands, so bound help
        /// lists re-read the sequence.
        /// </summary>
        public ICommand ChangeDirectoryCommand
        {
            get { return m_changeDirCmd; }
            set
            {
                if (m_changeDirCmd == value) return;
                m_changeDirCmd = value;
                OnPropertyChanged(nameof(ChangeDirectoryCommand));
                OnPropertyChanged(nameof(HelpCommands));
            }
        }
        public ICommand ReloadCommand
        {
            get { return m_reloadCmd; }
            set
            {
                if (m_reloadCmd == value) return;
                m_reloadCmd = value;
                OnPropertyChanged(nameof(ReloadCommand));
                OnPropertyChanged(nameof(HelpCommands));
            }
        }
        public ICommand RunOrCancelCommand
        {
            get { return m_runOrCancelCmd; }
            set
            {
                if (m_runOrCancelCmd == value) return;
                m_runOrCancelCmd = value;
                OnPropertyChanged(nameof(RunOrCancelCommand));
                OnPropertyChanged(nameof(HelpCommands));
            }
        }
        public ICommand RunCommand
        {
            get { return m_runCmd; }
            set
            {
                if (m_runCmd == value) return;
                m_runCmd = value;
                OnPropertyChanged(nameof(RunCommand));
                OnPropertyChanged(nameof(HelpCommands));
            }
        }
        public ICommand RunOneSelectedCommand
        {
            get { return m_runOneSelectedCmd; }
            set
            {
                if (m_runOneSelectedCmd == value) return;
                m_runOneSelectedCmd = value;
                OnPropertyChanged(nameof(RunOneSelectedCommand));
                OnPropertyChanged(nameof(HelpCommands));
            }
        }
        public ICommand RunManySelectedCommand
        {
            get { return m_runManySelectedCmd; }
            set
            {
                if (m_runManySelectedCmd == value) return;
                m_runManySelectedCmd = value;
                OnPropertyChanged(nameof(RunManySelectedCommand));
                OnPropertyChanged(nameof(HelpCommands));
            }
        }
        public ICommand CancelRunCommand
        {
            get { return m_cancelCmd; }
            set
            {
                if (m_cancelCmd == value) return;
                m_cancelCmd = value;
                OnPropertyChanged(nameof(CancelRunCommand));
                OnPropertyChanged(nameof(HelpCommands));
            }
        }
        public ICommand ClearSearchCommand
        {
            get { return m_clearSearchCmd; }
            set
            {
                if (m_clearSearchCmd == value) return;
                m_clearSearchCmd = value;
                OnPropertyChanged(nameof(ClearSearchCommand));
                OnPropertyChanged(nameof(HelpCommands));
            }
        }
        public ICommand ClearResultsCommand
        {
            get { return m_clearResultsCmd; }
            set
            {
                if (m_clearResultsCmd == value) return;
                m_clearResultsCmd = value;
                OnPropertyChanged(nameof(ClearResultsCommand));
                OnPropertyChanged(nameof(HelpCommands));
            }
        }
        public ICommand ClearDirectoryCommand
        {
            get { return m_clearCmd; }
            set
            {
                if (m_clearCmd == value) return;
                m_clearCmd = value;
                OnPropertyChanged(nameof(ClearDirectoryCommand));
                OnPropertyChanged(nameof(HelpCommands));
            }
        }
        public ICommand TestOpenItemCommand
        {
            get { return m_openItemCmd; }
            set
            {
                if (m_openItemCmd == value) return;
                m_openItemCmd = value;
                OnPropertyChanged(nameof(TestOpenItemCommand));
                OnPropertyChanged(nameof(HelpCommands));
            }
        }

        #endregion
        // **********************************************************************

        #region Display

        public virtual string FilterPlaceHolderText { get; } = Localization.LocalizeString("Filter", 544);

        /// <summary>
        /// Exposes the readonly m_tree as the grid's data store, so bindings never need to re-fetch
        /// it.
        /// </summary>
        public TreeGridItemCollection Tree => m_tree;

        /// <summary>
        /// Gets or sets the shared messages that goes into the status bar message stack
        /// used by display composite view
        /// </summary>
        public MessageStack EditorMessages
        {
            get { return m_editorMsgs; }
            set
            {
                if (m_editorMsgs == value) return;
                // Assigning null stores a fresh stack instead, which keeps a stack available for
                // the language status responder.
                m_editorMsgs = value ?? new MessageStack();
                OnPropertyChanged(nameof(EditorMessages));
            }
        }

        #endregion
        // **********************************************************************

        #region Overridden

        protected override async Task<Result> ExpandLibrary(CancellationToken token)
        {
            // The base expand runs first. The tree and the workspace state are updated only if the
            // token was not cancelled and the result succeeded, so a cancelled or failed expand
            // leaves the tree as it was.
            var result = await base.ExpandLibrary(token);

            if (!token.IsCancellationRequested)
            {
                if (result.Success)
                {
                    m_tree.Reload(m_items);

                    // Store last folder
                    var ws = (_rce as RCE)?.ActiveState?.GetWorkspace();
                    // The saved base folder is what rceChanged later reads back as TestsFolder to
                    // reopen the same library for this workspace.
                    if (null != ws)
                        ws.State.TestsFolder = m_library.Base;
                }
            }

            return result;
        }

        protected override Task<Result> ReduceLibrary(CancellationToken token)
        {
            // The saved folder is cleared before the base reduce runs, so the workspace no longer
            // names a tests folder to reopen.
            var ws = (_rce as RCE)?.ActiveState?.GetWorkspace();
            if (null != ws)
                ws.State.TestsFolder = null;

            // The tree is emptied synchronously, before the returned base task does its work.
            m_tree.Reset();

            return base.ReduceLibrary(token);
        }

        /// <summary>
        /// Both overloads wrap the stored group or test in a TestTreeItem bound to this view model,
        /// which gives the base tree-grid-ready items.
        /// </summary>
        protected override TestTreeItem CreateItem(StoredTestGroup group)
        {
            return new TestTreeItem(this, group);
        }
        protected override TestTreeItem CreateItem(StoredTest test)
        {
            return new TestTreeItem(this, test);
        }

        protected override void InvokeEvent(Action action)
        {
            // Application.Instance.Invoke runs the action on the Eto UI thread, so handlers of
            // base-raised events can touch bound controls.
            Application.Instance.Invoke(action);
        }

        protected override async Task<bool> WaitLanguageReadyAsync(LanguageSpec spec)
        {
            // The responder reports the language's loading status into EditorMessages, so the
            // status bar shows progress while the wait runs.
            var responder = new StatusBoardLanguageStatusResponder(EditorMessages, spec);

            await (_rce as RCE).ActiveState.WaitLanguageReadyAsync(spec, responder);

            // The answer comes from querying the latest language for spec after the wait, not from
            // the wait itself. If no language is found, the null-conditional yields null and the
            // result is false.
            return RhinoCode.Languages.QueryLatest(spec)?.Status.IsReady is true;
        }

        #endregion
        // **********************************************************************

        #region Nested types

        public class TestTreeItem : TestingAspect<TestTreeItem>.TestItem, ITreeGridItem
        {
            // **********************************************************************

            #region Constructor

            public TestTreeItem(MainTestingVM vm, StoredTestGroup group) : base(vm, group) { }

            public TestTreeItem(MainTestingVM vm, StoredTest test) : base(vm, test) { }

            #endregion
            // **********************************************************************

            #region ITreeGridItem

            public bool Expandable => IsExpandable;
            /// <summary>
            /// The child count and the indexer read m_childs directly, so the grid sees exactly the
            /// children the base item holds.
            /// </summary>
            int IDataStore<ITreeGridItem>.Count => m_childs.Count;
            /// <summary>
            /// Expansion state is forwarded to the base item, which keeps the grid and the testing
            /// model in agreement.
            /// </summary>
            bool ITreeItem<ITreeGridItem>.Expanded { get => base.Expanded; set => base.Expanded = value; }
            /// <summary>
            /// The setter discards the value, so a node's parent comes only from the base item and
            /// cannot be reassigned through the tree-grid interface.
            /// </summary>
            ITreeGridItem ITreeItem<ITreeGridItem>.Parent { get => base.Parent; set { } }
            ITreeGridItem IDataStore<ITreeGridItem>.this[int index] => m_childs[index];

            #endregion
            // **********************************************************************
        }

        #endregion
        // **********************************************************************
    }
}
