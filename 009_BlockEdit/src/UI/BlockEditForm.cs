/*
 * Provides the Eto window for in-place block editing, one per document, registered as EditForm on
 * the Editor found by document runtime serial number. The tree binds to the editor's EditItem
 * collection and forwards selection to SetEditItem. The toolbar buttons ask the editor to run sub
 * commands. Command begin/end, idle and active-document events keep the controls enabled only
 * while this form's document is active, an edit is running and no other command tops the stack.
 * OnClosing may veto or confirm the close, then tells the editor whether OK closed it. OnClosed
 * detaches the form from the editor.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Internal.TabPanels;
using Rhino.Resources.Assets.Rhino.Eto;
using Eto.Forms;
using Eto.Drawing;
using Command = Rhino.Commands.Command;
using Grid = Eto.Forms.Grid;
using Rhino.DocObjects;
using Rhino.Resources;
using Rhino.Runtime;
using Rhino.UI.Gumball;
using BlockEdit.Commands;
using static Rhino.UI.Localization;

namespace BlockEdit.UI
{
    class BlockEditForm : Form
    {
        /// <summary>
        /// One handler shared by every form and subscribed only once. It routes an active-document
        /// change to whichever form belongs to the newly active document.
        /// </summary>
        private static EventHandler<DocumentEventArgs> g_active_document_changed;

        // to ignore Selected events.
        bool m_suspend_tree_selection_changed = false;

        /// <summary>
        /// Shows our dialog box, ensuring that only one of these can be around
        /// at a time
        /// </summary>
        public static void ShowForm(RhinoDoc doc)
        {
            var form = TryGet(doc);

            // A visible form for this document makes the call a no-op. A hidden or missing one is
            // replaced by a new form, whose constructor installs itself as the editor's EditForm.
            if (form != null)
                if (form.Visible)
                    return;

            form = new BlockEditForm(doc.RuntimeSerialNumber);
            form.Owner = RhinoEtoApp.MainWindow;
            if (HostUtils.RunningOnOSX)
            {
                var doc_name = doc.Name;
                if (string.IsNullOrWhiteSpace(doc_name))
                    doc_name = LocalizeString("Untitled", 45);
                form.Title = form.Title + " - " + doc_name;
            }
            form.Show();
            // Focus goes back to the main window instead of staying on the new form.
            RhinoApp.SetFocusToMainWindow();
        }

        public static void CloseForm(Editor editor, bool documentIsClosing)
        {
            // A null editor, or no form registered for its document, makes the call a no-op.
            var form = (null != editor) ? TryGet(editor.DocumentSerialNumber) : null;
            if (null == form)
            {
                return;
            }

            // alters behavior of Close().
            form.DocumentIsClosing = documentIsClosing;

            // avoid asking user to cancel edit of non-existant doc.
            form.OkButtonClosed = true;

            if (form.Visible)
            {
                form.Close();
            }

            // The flag is reset after closing, so a later close of the same form gets the normal
            // checks again.
            form.DocumentIsClosing = false;
        }

        public static BlockEditForm TryGet(RhinoDoc doc)
        {
            if (null != doc)
                return TryGet(doc.RuntimeSerialNumber);
            return null;
        }

        public static BlockEditForm TryGet(uint documentSerialNumber)
        {
            // No editor for the serial number means no form, so the result is null.
            var editor = Editor.GetEditor(documentSerialNumber);
            if (null != editor)
                return editor.EditForm;
            return null;
        }

        private BlockEditForm(uint documentSerialNumber)
        {
            DocumentSerialNumber = documentSerialNumber;

            this.UseRhinoStyle();
            // The form registers itself on the editor before CreateUi runs, because
            // CreateTreeGridView binds the tree through CurrentEditor, which reads the editor
            // found here.
            var editor = Editor.GetOrCreateEditor(documentSerialNumber);
            editor.EditForm = this;

            CreateUi();

            // Watchers are attached here and removed in OnClosed.
            EnableCommandEventWatchers();

            // The static null check means later forms reuse the first subscription and do not add
            // another.
            if (g_active_document_changed == null)
            {
                g_active_document_changed = (sender, args) =>
                {
                    // A missing document yields serial 0, which UpdateInCommandState treats as
                    // "use the active document".
                    var runtime_sn = args?.Document?.RuntimeSerialNumber ?? 0;
                    var edit_form = Editor.GetEditor(runtime_sn)?.EditForm;
                    edit_form?.UpdateInCommandState(runtime_sn);
                };
                RhinoDoc.ActiveDocumentChanged += g_active_document_changed;
            }

            LoadComplete += (sender, args) =>
            {
                this.LocalizeAndRestore();

                // The mouse callback must be enabled after the tree view has been loaded.
                if (null == m_mouseCallback)
                {
                    // Created only once, even if LoadComplete fires again. OnClosing disables it
                    // and drops it.
                    m_mouseCallback = new BlockEditMouseCallback { Enabled = true };
                }

                CurrentEditor?.BlockFormLoadComplete();
            };
        }

        public uint DocumentSerialNumber { get; private set; }

        /// <summary>
        /// Looked up on each use instead of cached, so it follows the editor currently registered
        /// for the serial number.
        /// </summary>
        Editor CurrentEditor => Editor.GetEditor(DocumentSerialNumber);

        bool DocumentIsClosing { get; set; } = false;

        /// <summary>
        /// Returns false when another document is active; true when no command runs or
        /// BlockEditCommand is in its close option; otherwise it shows a message and returns false.
        /// Example: active document serial 3 against form serial 2 gives false with no message.
        /// </summary>
        public bool OkayToDoButton()
        {
            {
                var runtime_sn = RhinoDoc.ActiveDoc?.RuntimeSerialNumber ?? 0;
                if (DocumentSerialNumber != runtime_sn)
                    return false;
            }

            if (!Command.InCommand() || BlockEditCommand.Instance.InCloseOption)
                return true;

            Editor.DisplayMessage(LocalizeString("You must cancel currently running command first.\n", this, 48));
            return false;
        }

        #region Command event watchers.

        // Record (Command.GetCommandStack) so can know don't disable after running block edit command.
        public void EnableCommandEventWatchers()
        {
            // The flag makes enabling idempotent, so the handlers are not attached twice.
            if (m_command_event_watchers_enabled)
                return;
            m_command_event_watchers_enabled = true;

            Command.BeginCommand += CommandBeginCommand;
            Command.EndCommand += CommandEndCommand;

            // Idle events do not fire while a command is running.
            RhinoApp.Idle += RhinoAppIdle;
        }

        public void DisableCommandEventWatchers()
        {
            // Mirrors the enable guard, so a second disable does not try to detach again.
            if (!m_command_event_watchers_enabled)
                return;
            m_command_event_watchers_enabled = false;

            Command.BeginCommand -= CommandBeginCommand;
            Command.EndCommand -= CommandEndCommand;

            RhinoApp.Idle -= RhinoAppIdle;
        }

        void RhinoAppIdle(object sender, EventArgs e)
        {
            // This lets us track the state when Edit Form is pinned and there is an open doc but no active doc.
            UpdateInCommandState(0); // Use active document.
        }

        // If user starts full screen mode then press RunCommand. The commands are called back to back, with no chance to catch Idle event.
        void CommandBeginCommand(object sender, CommandEventArgs e)
        {
            UpdateInCommandState(e.DocumentRuntimeSerialNumber);
        }

        /// <summary>
        /// Enable information on EndCommand event call.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CommandEndCommand(object sender, CommandEventArgs e)
        {
            // Controls are enabled only when the ending command belongs to this document, an edit
            // is running, and the stack is null or holds at most one entry. For example, a stack
            // of two commands keeps them disabled.
            var enable = false;

            var doc_sn = e.DocumentRuntimeSerialNumber;
            var is_editing = IsEditing();
            if (doc_sn == DocumentSerialNumber && is_editing)
            {
                var command_stack = Command.GetCommandStack();
                if (null == command_stack || command_stack.Length < 2)
                    enable = true;
            }

            EnableControls(enable);
        }

        void UpdateInCommandState(uint documentSerialNumber)
        {
            // Serial 0 means "use the active document". With no active document it stays 0.
            if(documentSerialNumber < 1)
            {
                var doc = RhinoDoc.ActiveDoc;
                documentSerialNumber = (null == doc) ? 0 : doc.RuntimeSerialNumber;
            }

            var enable = false;
            if (documentSerialNumber == DocumentSerialNumber && IsEditing())
            {
                // Enabled only when the command stack is empty or its last entry is
                // BlockEditCommand.
                enable = !InCommandOtherThanBlockEdit();
            }

            EnableControls(enable);
        }

        bool IsEditing()
        {
            var editor = Editor.GetEditor(DocumentSerialNumber);
            return null != editor && editor.InPlaceEditIsRunning;
        }

        static bool InCommandOtherThanBlockEdit()
        {
            var command_stack = Command.GetCommandStack();
            // A null or empty stack counts as not in another command. Otherwise only the last
            // entry is compared with BlockEditCommand's GUID.
            return null != command_stack && command_stack.Any() && command_stack[command_stack.Length - 1] != typeof(BlockEditCommand).GUID;
        }

        void EnableControls(bool enable)
        {
            // The form's own Enabled is set as well as each listed control. Null entries are
            // skipped.
            Enabled = enable;

            var controls = new Control[]
            {
                m_addButton,
                m_removeButton,
                m_basePointButton,
                m_isolationButton,
                m_menuButton,
                m_treeGridView,
                m_okButton,
                m_helpButton,
            };

            foreach (var control in controls)
            {
                if (null != control)
                    control.Enabled = enable;
            }
        }
        bool m_command_event_watchers_enabled = false;

        #endregion // Command event watchers.

        void OnSelectionChanged(object sender, EventArgs e)
        {
            // The flag is set before calling into the collection, so any SelectionChanged raised
            // meanwhile is ignored. It is cleared at the end, or by SelectNothing on the deselect
            // path.
            if (m_suspend_tree_selection_changed)
                return;

            var editor = CurrentEditor;
            if (null == editor)
                return;
            // Selection only drives editing while an in-place edit is running. Otherwise the tree
            // change is left alone.
            if (!editor.InPlaceEditIsRunning)
                return;

            // to ignore events.
            m_suspend_tree_selection_changed = true;

            var edit_item = m_treeGridView.SelectedItem as EditItem;

            // Handle deselect.
            if (null == edit_item)
            {
                SelectNothing(editor);
                return;
            }

            // selected_id receives the item that the two re-select cases below act on.
            var result = editor.Collection.SetEditItem(
                edit_item.Id,
                false,
                true,
                this,
                out Guid selected_id);

            switch (result)
            {
                // These two results re-select through SelectItem, which falls back to
                // SelectNothing when selected_id is no longer in the collection.
                case EditItemCollection.SetEditItemReturnCode.ChangedPrviousNestedListUpdated:
                case EditItemCollection.SetEditItemReturnCode.SelectedItemWasDeleted:
                    SelectItem(editor, selected_id);
                    break;
                // Linked-to-embedded: the edit item is first cleared with Guid.Empty, then set
                // again for the same id.
                case EditItemCollection.SetEditItemReturnCode.ChangedFromLinkedToEmbedded:
                    editor.Collection.SetEditItem(Guid.Empty, true, false, this, out Guid _);
                    editor.Collection.SetEditItem(edit_item.Id, false, true, this, out Guid _);
                    break;
                case EditItemCollection.SetEditItemReturnCode.Success:
                    break;
            }

            var doc = editor.Document;
            // The views redraw after every successful path, so the displayed edit item matches the
            // tree.
            doc?.Views.Redraw();

            m_suspend_tree_selection_changed = false;
        }

        /// <summary>
        /// unhighlight and display the root objects.
        /// </summary>
        /// <param name="editor"></param>
        void SelectNothing(Editor editor)
        {
            // Clears the edit item, then edits a fresh EditItem that has only this document's
            // serial. Views redraw only when Edit returns true and the document still exists.
            editor.Collection.SetEditItem(Guid.Empty, false, false, this, out Guid _);

            var nothing = new EditItem(editor.DocumentSerialNumber);
            var changed = false;
            if (nothing.Edit(ref changed) && null != editor.Document)
            {
                editor.Document.Views.Redraw();
            }
            // Cleared here because OnSelectionChanged returns right after calling this on the
            // deselect path.
            m_suspend_tree_selection_changed = false;
        }

        void SelectItem(Editor editor, Guid id)
        {
            // We have clicked on a selected item which has been deleted. Select nothing.
            if (null == editor.Collection.ItemFromUuid(id))
            {
                SelectNothing(editor);
                return;
            }

            // the result may not be what we want here, but we want to select it as well as display it.
            editor.Collection.SetEditItem(id, false, true, this, out Guid selectedId);
        }

        // BlockManagerDialog style functions. To support command line edit.
        public EditItem GetSelectedItem()
        {
            // Returns null when the tree is missing or the selection is not an EditItem.
            return m_treeGridView?.SelectedItem as EditItem;
        }
        public void SetSelectedItem(EditItem editItem)
        {
            if (null != m_treeGridView)
                m_treeGridView.SelectedItem = editItem;
        }
        public void ReloadTree()
        {
            m_treeGridView?.ReloadData();
        }

        #region Helper functions.

        void AttachToTree(Editor editor)
        {
            // A null editor leaves the tree with no data store and no selection. Otherwise the
            // root becomes the edit item and is selected in the tree.
            m_treeGridView.DataStore = editor?.Collection;
            if (null != editor)
            {
                SelectItem(editor, editor.Collection.RootItem.Id);
            }
            m_treeGridView.SelectedItem = editor?.Collection.RootItem;
        }

        #endregion // Helper functions.

        // Eto override.
        protected override void OnClosing(CancelEventArgs args)
        {
            // When the document is closing, every check is skipped. Otherwise the close is refused
            // while another document is active or another command runs. A close not caused by OK,
            // outside the close option, asks before discarding.
            if (!DocumentIsClosing)
            {
                if (!OkayToDoButton())
                {
                    args.Cancel = true;
                    return;
                }

                if (!OkButtonClosed && !BlockEditCommand.Instance.InCloseOption)
                {
                    var cancelQuestion = LocalizeString("Are you sure you want to cancel block editing and discard changes?", 47);
                    if (DialogResult.No == MessageBox.Show(this, cancelQuestion, Title, MessageBoxButtons.YesNo, MessageBoxType.Question, MessageBoxDefaultButton.No))
                    {
                        args.Cancel = true;
                        return;
                    }
                }
            }
            base.OnClosing(args);

            // base.OnClosing may cancel too, so saving the position and notifying the editor
            // happen only after it.
            if (args.Cancel)
                return;
            this.SavePosition();

            // Disable it before Editor is closed/deleted.
            if (null != m_mouseCallback)
            {
                m_mouseCallback.Enabled = false;
                m_mouseCallback = null;
            }

            // The editor learns whether OK caused the close, which decides between applying and
            // discarding on its side.
            CurrentEditor?.BlockEditFormClosing(OkButtonClosed);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Watchers are removed first, so no idle or command callback reaches the closed form.
            DisableCommandEventWatchers();

            // The form is detached only if it is still that editor's EditForm, so a newer form
            // registered for the same document stays in place.
            var editor = Editor.GetOrCreateEditor(DocumentSerialNumber);
            if (null != editor)
            {
                // Editor create the BlockEditForm. Isn't always non-null.
                if (editor.EditForm == this)
                    editor.EditForm = null;

                editor.BlockEditFormClosed(OkButtonClosed);
            }

            base.OnClosed(e);
        }

        public void OnOkButtonClicked(object sender, EventArgs args)
        {
            ApplyAndClose(false);
        }

        public void ApplyAndClose(bool quietly)
        {
            // Returns silently when OkayToDoButton refuses, for example while another command runs
            // and no message is needed for a mismatched document.
            if (!OkayToDoButton())
            {
                return;
            }

            // The form is hidden while the editor applies changes. If the apply returns Cancel the
            // form is shown again and stays open. Otherwise OkButtonClosed is set before Close, so
            // OnClosing skips the discard prompt.
            Visible = false;

            var editor = CurrentEditor;

            if (null != editor)
            {
                if (Result.Cancel == editor.ApplyInPlaceEditItemChanges(quietly))
                {
                    Visible = true;
                    return;
                }
            }
            OkButtonClosed = true;
            Close();

            if (null != editor && null != editor.Document)
            {
                editor.Document.Views.Redraw();
            }
        }

        public void OnCancelButtonClicked(object sender, EventArgs args)
        {
            // Clearing the flag makes OnClosing ask before discarding, unless BlockEditCommand is
            // in its close option.
            OkButtonClosed = false;
            Close();
        }

        public bool OkButtonClosed { get; private set; } = false;

        #region Form UI.
        /// <summary>
        /// Top toolbar row of image buttons, filled by CreateButtonLayout.
        /// </summary>
        TopRowButtonLayout m_buttonLayout;
        ImageToolTipButton m_addButton;
        ImageToolTipButton m_removeButton;
        ImageToolTipButton m_basePointButton;
        ImageToolTipButton m_isolationButton;
        ImageToolTipButton m_menuButton;
        ImageToolTipButton m_helpButton;

        TreeGridView m_treeGridView;

        Button m_okButton;
        Button m_cancelButton;
        /// <summary>
        /// Bottom row holding the OK and Cancel buttons, built by CreateStandardButtons.
        /// </summary>
        TableRow m_buttonLayut;

        BlockEditMouseCallback m_mouseCallback;

        void CreateUi()
        {
            Title = LocalizeString("Block Edit", this, 46);
            Maximizable = false;
            Minimizable = false;
            ShowInTaskbar = false;

            MinimumSize = new Size(200, 380);

            // The three builders must run before the layout rows below, which use the fields they
            // set.
            CreateButtonLayout();
            CreateTreeGridView();
            CreateStandardButtons();

            var layout = new RhinoPanelTableLayout();
            layout.Rows.Add(new TableRow(new TableCell(m_buttonLayout, true)));
            // Only the tree row scales with the window height; the toolbar and button rows keep
            // their natural size.
            layout.Rows.Add(new TableRow(new TableCell(m_treeGridView, true)) { ScaleHeight = true });
            layout.Rows.Add(new TableRow(new TableCell(m_buttonLayut, true)));

            Content = layout;

            m_treeGridView.Focus();
        }

        void CreateButtonLayout()
        {
            m_buttonLayout = new TopRowButtonLayout { ItemPadding = new Padding(0), CenterAlign = false };
            m_addButton = new ImageToolTipButton(ResourceIds.Svg_BlockManagerAddObjectsToBlockSvg, null, LocalizeString("Add Object...", 49));
            // Add, Remove and Base Point hand off to the editor as sub commands. With no editor a
            // click does nothing.
            m_addButton.Click += (sender, args) => { CurrentEditor?.RunCommand(CommandToRun.AddObject); };
            m_buttonLayout.Items.Add(m_addButton);

            m_removeButton = new ImageToolTipButton(ResourceIds.Svg_BlockManagerRemoveObjectsSvg, null, LocalizeString("Remove Object...", 50));
            m_removeButton.Click += (sender, args) => { CurrentEditor?.RunCommand(CommandToRun.RemoveObject); };
            m_buttonLayout.Items.Add(m_removeButton);

            m_basePointButton = new ImageToolTipButton(ResourceIds.BlockSetModelBasePointSvg, null, LocalizeString("Set Base Point...", 51));
            m_basePointButton.Click += (sender, args) => { CurrentEditor?.RunCommand(CommandToRun.BasePoint); };
            m_buttonLayout.Items.Add(m_basePointButton);

            // The icon reflects the plug-in's isolation mode at creation and is refreshed on each
            // toggle.
            m_isolationButton = new ImageToolTipButton(LocalizeString("Lock / Hide Objects", this, 3)) { Image = GetIsolationImage(BlockEditPlugIn.IsolationMode) };
            m_isolationButton.Click += OnIsolationButtonClicked;
            m_buttonLayout.Items.Add(m_isolationButton);

            m_menuButton = new ImageToolTipButton(ResourceIds.Svg_PanelsHamburgerSvg, null, LocalizeString("Tools", 71));
            // Bound to MouseDown, not Click. The handler uses the sender's height to drop the menu
            // below it.
            m_menuButton.MouseDown += OnShowMenuButtonClicked;
            m_buttonLayout.Items.Add(m_menuButton);

            m_helpButton = new ImageToolTipButton(ResourceIds.Svg_namedItemHelpSvg, null, LocalizeString("Help", 54));
            m_helpButton.Click += (sender, e) => { BlockEditCommand.DoHelp(); };
            m_buttonLayout.Items.Add(m_helpButton);
        }

        void CreateTreeGridView()
        {
            // Single selection with no empty selection allowed. The one editable column binds
            // EditItem.Text and EditItem.Image.
            m_treeGridView = new TreeGridView
            {
                AllowColumnReordering = false,
                AllowDrop = false,
                AllowEmptySelection = false,
                AllowMultipleSelection = false,
                Border = BorderType.None,
                GridLines = GridLines.None,
                ShowHeader = true,
                Columns =
                {
                    new GridColumn
                    {
                        AutoSize = true,
                        Editable = true,
                        Expand = true,
                        HeaderText = LocalizeString("Name", 55),
                        Sortable = false,
                        Visible = true,
                        DataCell = new ImageTextCell
                        {
                            TextBinding = Binding.Property((EditItem m) => m.Text),
                            ImageBinding = Binding.Property((EditItem m) => m.Image),
                        }
                    },
                },
            };
            m_treeGridView.SelectionChanged += OnSelectionChanged;

            // Binds to CurrentEditor, which the constructor has already pointed at this form.
            AttachToTree(CurrentEditor);
        }

        void CreateStandardButtons()
        {
            // OK and Cancel button
            m_okButton = new Button { Text = HostUtils.RunningOnWindows ? LocalizeString("O&K", 52) : LocalizeString("Apply", 53) };
            m_okButton.Click += OnOkButtonClicked;
            m_cancelButton = new Button { Text = LocalizeString("C&ancel", 67) };
            m_cancelButton.Click += OnCancelButtonClicked;

            m_buttonLayut = new TableRow(new TableCell[]
            {
                new TableLayout
                {
                    Padding = 0,
                    Spacing = new Size(5, 0),
                    Rows =
                    {
                        new TableRow
                        {
                            Cells =
                            {
                                null, // scale spacing
                                HostUtils.RunningOnWindows ? m_okButton : m_cancelButton,
                                HostUtils.RunningOnWindows ? m_cancelButton : m_okButton,
                            },
                        },
                    },
                },
            });
        }

        Image GetImageAsset(string resourceId)
        {
            // Icons are square at the toolbar's panel button size.
            var size = ToolbarSettings.Instance.Buttons.PanelButtonSize;
            var iconSize = new Size(size, size);
            return Icons.TryGet(resourceId, iconSize);
        }

        Image GetIsolationImage(ObjectMode mode)
        {
            // Hidden shows the hidden-layer icon; any other mode shows the locked icon.
            return GetImageAsset(mode == ObjectMode.Hidden ? ResourceIds.Svg_ObjectManagerLayerHiddenSvg : ResourceIds.Svg_ObjectManagerLayerLockedSvg);
        }
        void OnIsolationButtonClicked(object sender, EventArgs e)
        {
            // Toggles the mode: Locked becomes Hidden, and any other mode becomes Locked. With an
            // editor the change goes through SetIsolationMode; without one only the plug-in
            // setting is stored.
            var mode = BlockEditPlugIn.IsolationMode == ObjectMode.Locked ? ObjectMode.Hidden : ObjectMode.Locked;
            var editor = CurrentEditor;
            if (null != editor)
            {
                editor.SetIsolationMode(mode);
            }
            else
            {
                BlockEditPlugIn.IsolationMode = mode;
            }

            if (null != m_isolationButton)
                m_isolationButton.Image = GetIsolationImage(mode);
        }

        void OnShowMenuButtonClicked(object sender, MouseEventArgs args)
        {
            var requestButton = sender as ImageToolTipButton;
            if (null == requestButton)
                return;

            // Expand All and Collapse All are enabled only when the root item has at least one
            // child. With no editor or root both are disabled.
            var knownRoot = (CurrentEditor?.Collection?.RootItem?.Children.Count ?? 0) > 0;
            var expandAllItem = new ButtonMenuItem { Text = LocalizeString("Expand All", 80), Enabled = knownRoot };
            expandAllItem.Click += (s, e) => { ExpandCollapseAll(true); };
            var collapseAllItem = new ButtonMenuItem { Text = LocalizeString("Collapse All", 81), Enabled = knownRoot };
            collapseAllItem.Click += (s, e) => { ExpandCollapseAll(false); };

            var cm = new ContextMenu();
            cm.Items.Add(expandAllItem);
            cm.Items.Add(collapseAllItem);

            // Show the menu just below the button.
            var anchor = new PointF { X = 0, Y = requestButton.Height };
            cm.Show(requestButton, anchor);
        }

        void ExpandCollapseAll(bool expand)
        {
            var collection = CurrentEditor?.Collection;
            if (null == collection)
                return;

            // Enumerate all top-level items and recursively expand/collapse their children.
            foreach (var item in collection.OfType<EditItem>())
            {
                // Sets the flag on each top-level item and all descendants. ReloadData then makes
                // the tree show the new expansion state.
                SetExpandedRecursive(item, expand);
            }

            // Refresh the grid to apply expansion changes/
            m_treeGridView?.ReloadData();
        }

        static void SetExpandedRecursive(EditItem item, bool expand)
        {
            // Depth-first: each item is set before its children are visited.
            item.Expanded = expand;
            foreach (var child in item.Children.OfType<EditItem>())
            {
                SetExpandedRecursive(child, expand);
            }
        }



        #endregion // Form UI.
    }
}
