/*
 * View model for the keyboard-bindings options page. It hands the base a KeyBindingsAspect of
 * ShortKeys sorted by each command's long title, and exposes three commands that act on the
 * model's Keys: a toggle that filters the list to bound keys, an assign command that opens a modal
 * dialog backed by a KeysAssignVM from CreateAssignVM, and a reset command that returns one
 * binding to its defaults. Each command keeps a reference back to this model. Command failures are
 * logged and pushed to the model's Messages rather than rethrown. Bindings are stored and loaded
 * after the base preferences, under the constructor's preference group joined with a fixed suffix.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Eto.Drawing;
using Eto.Forms;

using Rhino;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Aspects
{
    public class EditorKeyboardBindingsVM : KeyOptionsAspect<ShortKeys>, IEditorKeyOptions
    {
        #region Constants

        /// <summary>
        /// Suffix joined to the shared preference group; the same joined key is used by StorePrefs
        /// and LoadPrefs, so changing it means bindings saved under the old key are no longer read.
        /// </summary>
        protected const string PREFS_KEY_EDITOR_KEYS = ".editorKeys";

        #endregion

        #region Properties

        public IToggleCommand ToggleBoundOnlyCommand
        {
            get => m_toggleBoundCmd;

            protected set
            {
                // Reference comparison skips the change notification when the same command is
                // assigned again; the assign and reset setters below follow the same rule.
                if (m_toggleBoundCmd == value)
                {
                    return;
                }

                m_toggleBoundCmd = value;
                OnPropertyChanged();
            }
        }

        public IOneCommand<ParentAt, KeyBinding> AssignOneCommand
        {
            get => m_assignOneCmd;

            protected set
            {
                if (m_assignOneCmd == value)
                {
                    return;
                }

                m_assignOneCmd = value;
                OnPropertyChanged();
            }
        }

        public IOneCommand<KeyBinding> ResetOneCommand
        {
            get => m_resetOneCmd;

            protected set
            {
                if (m_resetOneCmd == value)
                {
                    return;
                }

                m_resetOneCmd = value;
                OnPropertyChanged();
            }
        }

        public KeysVM KeysAspect { get; protected set; } = new KeysVM();

        public string SearchPlaceholder { get; protected set; } = Localization.LocalizeString("Search by name", 257);

        public string SearchKeysPlaceholder { get; protected set; } = Localization.LocalizeString("Search by key", 379);

        public string SearchKeysPrompt { get; protected set; } = Localization.LocalizeString("Press Keys (Esc clears)", 544);

        #endregion

        #region Construction

        /// <summary>
        /// The sorter passed to the base orders bindings by command title. prefGroup is stored as
        /// given and is only used as the prefix of the bindings preference key.
        /// </summary>
        public EditorKeyboardBindingsVM(string prefGroup) : base(new KeyBindingsAspect<ShortKeys>(new SorterByCommandName()))
        {
            m_sharedPrefGroup = prefGroup;

            // Fields are assigned directly, not through the protected setters, so no
            // property-change notification is raised during construction.
            m_toggleBoundCmd = new ToggleBoundKeysCommand(this);
            m_assignOneCmd = new AssignOneKeyCommand(this);
            m_resetOneCmd = new ResetOneKeyCommand(this);

            Title = Localization.LocalizeString("Keys", 1214);
        }

        #endregion

        #region Command

        /// <summary>
        /// Toggle command whose Mode follows the model's Keys.BoundOnly filter.
        /// </summary>
        [ CommandIdentity("editor.optionsFilterBoundKeys") ]
        public class ToggleBoundKeysCommand : AspectToggleCommand<EditorKeyboardBindingsVM>
        {
            protected readonly Guid m_msgId;

            public ToggleBoundKeysCommand(EditorKeyboardBindingsVM model) : base(model, false) { }

            /// <summary>
            /// Applies the requested mode synchronously and returns an already completed task; the
            /// token is not observed, and a failure is logged and shown as an error message instead
            /// of propagating.
            /// </summary>
            public override Task Switch(bool mode, CancellationToken token)
            {
                try
                {
                    m_model.Keys.BoundOnly = mode;
                }
                catch (Exception error)
                {
                    RhinoCode.Logger.Error($"Error filtering keys to bound only | {error}");
                    m_model.Messages?.Push(new Message(m_msgId, Localization.LocalizeString("Error Filtering Keys", 1394), MessageKind.Error));
                }

                return Task.CompletedTask;
            }

            /// <summary>
            /// After the base handling, Mode is read back from Keys.BoundOnly, so the toggle shows
            /// the filter value the Keys object actually holds.
            /// </summary>
            protected override void OnModeChanged()
            {
                base.OnModeChanged();
                Mode = m_model.Keys.BoundOnly;
            }
        }

        /// <summary>
        /// Command that takes the parent (window and location) plus one binding, and opens a modal
        /// dialog to assign new keys to that binding.
        /// </summary>
        [ CommandIdentity("editor.optionsAssignOneKey") ]
        public class AssignOneKeyCommand : AspectCommand<EditorKeyboardBindingsVM>, IOneCommand<ParentAt, KeyBinding>
        {
            /// <summary>
            /// A new id per command instance tags this command's error message when it is pushed to
            /// Messages.
            /// </summary>
            protected readonly Guid m_msgId = Guid.NewGuid();

            public AssignOneKeyCommand(EditorKeyboardBindingsVM model) : base(model)
            {
                Title       = Localization.LocalizeString("Assign", 1339);
                Description = Localization.LocalizeString("Assign new key combination to this command.", 1340);
                CanExecute  = true;
            }

            /// <summary>
            /// Assignment is offered only for bindings whose key collection is not read-only.
            /// </summary>
            public bool CanExecuteWith(KeyBinding arg)
            {
                return !arg.Keys.IsReadOnly;
            }

            /// <summary>
            /// The argument-less overload does nothing; the work is done only in the overload that
            /// receives the parent and the binding.
            /// </summary>
            public override Task Execute(CancellationToken token)
            {
                return Task.CompletedTask;
            }

            public Task Execute(CommandArgs<ParentAt, KeyBinding> args, CancellationToken token)
            {
                try
                {
                    // The using declaration disposes the dialog when the try block exits,
                    // including after an exception, and each run gets a fresh assign view model.
                    using var dialog = new KeysAssignDialog(args.Parent.Window)
                    {
                        Title       = Localization.LocalizeString("Assign Keys", 1341),
                        DataContext = m_model.CreateAssignVM(args.Argument),
                    };

                    dialog.ThemeBinding.Bind(ThemeRegistry.Service, s => s.CurrentTheme);

                    // center dialog on parent location
                    var size = dialog.ClientSize;
                    // Subtracting half the client size puts the dialog's center on the parent's
                    // location point; e.g. a 400×300 dialog with the parent at (1000, 600) is
                    // placed at (800, 450).
                    dialog.Location = new Point(args.Parent.Location.X - size.Width / 2, args.Parent.Location.Y - size.Height / 2); 

                    // ShowModal blocks until the dialog closes, so the data context is cleared
                    // only after the user is done.
                    dialog.ShowModal();
                    dialog.DataContext = null;                      // remove data context link
                }
                catch (Exception error)
                {
                    RhinoCode.Logger.Error($"Error assigning keys | {error}");
                    m_model.Messages?.Push(new Message(m_msgId, Localization.LocalizeString("Error Assigning Keys", 1342), MessageKind.Error));
                }                

                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Command that resets one binding to its registered default keys.
        /// </summary>
        [ CommandIdentity("editor.optionsResetOneKey") ]
        public class ResetOneKeyCommand : AspectCommand<EditorKeyboardBindingsVM>, IOneCommand<KeyBinding>
        {
            protected readonly Guid m_msgId = Guid.NewGuid();

            public ResetOneKeyCommand(EditorKeyboardBindingsVM model) : base(model)
            {
                Title       = Localization.LocalizeString("Reset", 1395);
                Description = Localization.LocalizeString("Reset key combination back to default keys for this command.", 1396);
                CanExecute  = true;
            }

            /// <summary>
            /// Reset is offered only when the binding has registered default keys and is currently
            /// bound or assigned; a binding with defaults that is neither bound nor assigned
            /// returns false.
            /// </summary>
            public bool CanExecuteWith(KeyBinding arg)
            {
                return arg.HasRegisteredKeys && (arg.IsBound || arg.IsAssigned);
            }

            public override Task Execute(CancellationToken token)
            {
                return Task.CompletedTask;
            }

            /// <summary>
            /// Delegates to Keys.Reset for the given binding and returns a completed task; failures
            /// are logged and shown as an error message instead of propagating.
            /// </summary>
            public Task Execute(CommandArgs<KeyBinding> args, CancellationToken token)
            {
                try
                {
                    m_model.Keys.Reset(args.Argument);
                }
                catch (Exception error)
                {
                    RhinoCode.Logger.Error($"Error resetting keys | {error}");
                    m_model.Messages?.Push(new Message(m_msgId, Localization.LocalizeString("Error Resetting Keys", 1397), MessageKind.Error));
                }

                return Task.CompletedTask;
            }
        }

        #endregion

        #region Implementation

        protected readonly string m_sharedPrefGroup;

        protected IToggleCommand                                      m_toggleBoundCmd;
        protected IOneCommand<ParentAt, KeyBinding>                   m_assignOneCmd;
        protected IOneCommand<KeyBinding>                             m_resetOneCmd;

        /// <summary>
        /// Orders bindings by their command's long title. A missing command or title counts as an
        /// empty string, so such bindings sort before titled ones. String.CompareTo compares using
        /// the current culture.
        /// </summary>
        protected class SorterByCommandName : IComparer<KeyBinding>
        {
            public int Compare(KeyBinding x, KeyBinding y)
            {
                var nameX = x.Command?.LongTitle ?? string.Empty;
                var nameY = y.Command?.LongTitle ?? string.Empty;
                return nameX.CompareTo(nameY);
            }
        }

        /// <summary>
        /// When disposing explicitly, releases the toggle and assign commands before the base
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_toggleBoundCmd.Dispose();
                m_assignOneCmd.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Each call creates a new KeysAssignVM for the binding, linked back to this model through
        /// KeyOptions; the assign command calls it once per dialog.
        /// </summary>
        public KeysAssignVM CreateAssignVM(KeyBinding binding)
        {
            return new KeysAssignVM(binding) { KeyOptions = this };
        }

        /// <summary>
        /// Base preferences are written first, then m_bindings under the prefixed key; e.g. a
        /// prefGroup of "editor" gives the key "editor.editorKeys".
        /// </summary>
        public override void StorePrefs(IAspectPrefs prefs)
        {
            base.StorePrefs(prefs);
            prefs.Set(m_sharedPrefGroup + PREFS_KEY_EDITOR_KEYS, m_bindings);
        }

        /// <summary>
        /// Mirrors StorePrefs. Bindings are read only when the prefixed key exists; otherwise the
        /// current bindings stay as they are.
        /// </summary>
        public override void LoadPrefs(IAspectPrefs prefs)
        {
            base.LoadPrefs(prefs);
            if (prefs.TryGetReader(m_sharedPrefGroup + PREFS_KEY_EDITOR_KEYS, out var reader))
            {
                m_bindings.Read(reader);
            }
        }

        #endregion
    }
}
