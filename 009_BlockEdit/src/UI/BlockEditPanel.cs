using Eto.Drawing;
using Eto.Forms;
using System;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.PlugIns;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Controls;
using BlockEdit.Commands;
using Command = Rhino.Commands.Command;

namespace BlockEdit.UI
{
  [System.Runtime.InteropServices.Guid("60eae2f6-30a1-4ee9-bfff-81d4f2dd25d4")]
  public class BlockEditPanel : Panel
  {
    #region Fields
    /// <summary>
    /// Runtime serial number of the document this panel edits.
    /// </summary>
    private uint m_doc_serial_number;

    /// <summary>
    /// If running as a floating panel, this holds the AdditionalInterface form.
    /// If running as a docked panel, this is null.
    /// </summary>
    private BlockEditForm m_form;

    /// <summary>
    /// Must keep a reference to the event used since the event
    /// does not provide one for us to -= in OnDispose.
    /// </summary>
    static EventHandler<DocumentEventArgs> g_active_document_changed;

    /// <summary>
    /// Must keep a reference to the event used since the event
    /// does not provide one for us to -= in OnDispose.
    /// </summary>
    static EventHandler<PanelEventArgs> g_panel_closed;

    /// <summary>
    /// If command event watchers have been enabled, disable them in OnDispose.
    /// Note: that there may be other calls to Enable and Disable so we track
    /// the state with this private variable.
    /// </summary>
    private bool m_command_event_watchers_enabled;

    /// <summary>
    /// On Mac, there's no "no longer in command" event, so we poll for it.
    /// </summary>
    private UITimer m_timer;

    /// <summary>
    /// When this is true tree selection is ignored
    /// </summary>
    private bool m_suspend_tree_selection_changed;

    /// <summary>
    /// True if OK button clicked and dialog closed by code.
    /// </summary>
    private bool m_ok_button_closed;
    #endregion // Fields

    #region UI Controls
    private ControlGridLayout m_buttonLayout;
    private ImageToolTipButton m_addButton;
    private ImageToolTipButton m_removeButton;
    private ImageToolTipButton m_basePointButton;
    private ImageToolTipButton m_helpButton;
    #endregion // UI Controls.

    /// <summary>
    /// Detach this panel from its editor.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);

      DisableCommandEventWatchers();

      if (null != m_form)
      {
        // Clear the editor's reference only if it still points at this instance.
        var editor = Editor.GetEditor(m_doc_serial_number);
        if (null != editor && (object)editor.EditPanel== this)
          editor.EditPanel = null;
      }
    }

    /// <summary>
    /// Panel ctor called by the panel system for a document.
    /// </summary>
    /// <param name="runtimeSerialNumber">ID that needs to be cached so panel can
    /// figure out which Block Edit it is supposed to be watching for edit events.</param>
    public BlockEditPanel(uint runtimeSerialNumber)
    {
      Construct(runtimeSerialNumber, null);
      var editor = Editor.GetEditor(m_doc_serial_number);
      // The docked panel starts disabled when no edit exists for its document.
      Enabled = null != editor;

      // Both handlers are static and subscribed once for all panels, so closing or disposing one
      // panel never detaches them from the others. The delegates are kept so they can be removed
      // later.
      if (null == g_panel_closed)
        Rhino.UI.Panels.Closed += g_panel_closed = OnPanelClosed;

      UpdateInCommandState(runtimeSerialNumber);
    }

    internal BlockEditPanel(uint documentSerialNumber, BlockEditForm form)
    {
      Construct(documentSerialNumber, form);
    }

    private void Construct( uint documentSerialNumber, BlockEditForm form )
    {
      m_doc_serial_number = documentSerialNumber;
      m_form = form;

      // If the document already has an open block editor dialog
      // then hide the dialog and hook this UI container in.
      var editor = Editor.GetEditor(m_doc_serial_number);
      // Registered before InitializeComponent because CreateTreeGridView looks up the editor and
      // attaches the tree to it.
      if (null != editor)
        editor.EditPanel = this;

      // Make sure this is set before InitializeComponent because
      // these object are used by the initialization code.
      this.InitializeComponent();

      // Watchers run only when an edit is already running for this document; otherwise
      // AttachToTree enables them later.
      if (null != editor)
        EnableCommandEventWatchers();

      // Provide support for undocking and redocking and allowing panel to
      // live in multiple tab groups.
      if (null == g_active_document_changed)
        RhinoDoc.ActiveDocumentChanged += g_active_document_changed = ActiveDocumentChanged;
    }

    /// <summary>
    /// An editor exists for a document which can be docked/undocked independent of
    /// the active document. This event is used to check for changes in the active
    /// document, which leads to changes in the editor.
    /// </summary>
    private static void ActiveDocumentChanged(object sender, DocumentEventArgs e)
    {
      // A null document maps to serial 0, which GetEditor is expected to miss, so nothing is
      // updated.
      uint sn = null == e.Document ? 0 : e.Document.RuntimeSerialNumber;
      var panel = Editor.GetEditor(sn)?.EditPanel;
      if (null != panel)
        panel.UpdateInCommandState(sn);
    }

    /// <summary>
    /// Opens a panel showing the Edit Box for a specific document.
    /// </summary>
    internal static void ShowAsPanel(RhinoDoc doc)
    {
      // The panel type is registered once per session, on first show, as a per-document panel.
      if (g_register_panel)
      {
        Rhino.UI.Panels.RegisterPanel(BlockEditPlugIn.Instance, typeof(BlockEditPanel), Rhino.UI.Localization.LocalizeString("Block Edit", 47), null, Rhino.Resources.ResourceIds.TestResolutionIco, PanelType.PerDoc);
        g_register_panel = false;
      }

      Rhino.UI.Panels.FloatPanel(typeof(BlockEditPanel).GUID, Rhino.UI.Panels.FloatPanelMode.Show);
      var panel = Editor.GetEditor(doc.RuntimeSerialNumber)?.EditPanel;
      // After floating, the tree is reattached so it shows the current editor's collection.
      if (null != panel)
        panel.AttachToTree(panel.CurrentEditor);
    }

    internal static void ClosePanel()
    {
      Rhino.UI.Panels.ClosePanel(typeof(BlockEditPanel));
    }

    private static void OnPanelClosed(object sender, PanelEventArgs e)
    {
      if (e.PanelId != typeof(BlockEditPanel).GUID)
        return;

      // A serial of 0 carries no document, so there is no editor to detach.
      if (0 == e.DocumentSerialNumber)
        return;

      var editor = Editor.GetEditor(e.DocumentSerialNumber);
      var panel = editor?.EditPanel;
      if (null == panel)
        return;

      panel.PanelClosed();

      // Detach only if the editor still points at this panel; another panel may have taken over.
      if ((object)editor.EditPanel == panel)
        editor.EditPanel = null;

      // The prompt is cleared only when no command is running, so a live command's prompt stays.
      if (!Command.InCommand())
        RhinoApp.SetCommandPrompt("");
    }

    internal void PanelClosed()
    {
      // Only Dispose of event watchers if we are a docked panel.
      // If we are a floating panel BlockEditForm will do this on closing.
      if (null != m_form)
        return;

      DisableCommandEventWatchers();

      Editor editor = Editor.GetEditor(m_doc_serial_number);
      if (null == editor)
        return;

      // Closing runs before Closed, and both get the OK flag so the editor can tell confirm from
      // dismiss.
      editor.BlockEditFormClosing(OkButtonClosed);
      editor.BlockEditFormClosed(OkButtonClosed);
      AttachToTree(null);
      EnableControls(false);
    }

    /// <summary>
    /// Checks a couple of things:
    /// 1)  That the active doc is the doc being edited
    /// 2)  That no commands are in progress other than BlockEdit
    /// If not, gives a little prompt and returns false.
    /// This is called on a button click and ontains error handling code.
    /// </summary>
    public bool OkayToDoButton()
    {
      // A null active document counts as serial 0, which never matches a real document, so clicks
      // are refused.
      if ((null == RhinoDoc.ActiveDoc ? 0 : RhinoDoc.ActiveDoc.RuntimeSerialNumber) != m_doc_serial_number)
        return false;

      // A running command only blocks the button when BlockEdit is not waiting on its close
      // option.
      if (!Command.InCommand() || BlockEditCommand.Instance.InCloseOption)
        return true;

      Editor.DisplayMessage(Rhino.UI.Localization.LocalizeString("You must cancel currently running command first.\n", this, 48));
      return false;
    }

    private Editor CurrentEditor
    {
      get { return Editor.GetEditor(m_doc_serial_number); }
    }

    public void EnableCommandEventWatchers()
    {
      // The flag makes Enable and Disable idempotent, so handlers are never added twice or removed
      // when absent.
      if (m_command_event_watchers_enabled)
        return;

      m_command_event_watchers_enabled = true;

      Rhino.Commands.Command.BeginCommand += CommandBeginCommand;
      Rhino.Commands.Command.EndCommand += CommandEndCommand;
      RhinoApp.Idle += RhinoAppIdle;

      StartMacIdleTimer();
    }

    public void DisableCommandEventWatchers()
    {
      if (!m_command_event_watchers_enabled)
        return;

      m_command_event_watchers_enabled = false;

      Rhino.Commands.Command.BeginCommand -= CommandBeginCommand;
      Rhino.Commands.Command.EndCommand -= CommandEndCommand;
      RhinoApp.Idle -= RhinoAppIdle;

      StopMacIdleTimer();
    }

    private void RhinoAppIdle(object sender, EventArgs e)
    {
      UpdateInCommandState(0);
    }

    private void StartMacIdleTimer()
    {
      // Windows has the Idle event; other platforms also poll once a second because no
      // out-of-command event fires there.
      if (HostUtils.RunningOnWindows)
        return;

      if (null != m_timer)
        return;

      m_timer = new UITimer();
      m_timer.Elapsed += (object sender, EventArgs e) => { UpdateInCommandState(0); };
      // Interval is in seconds: 1.0 polls once a second.
      m_timer.Interval = 1.0;
      m_timer.Start();
    }

    private void StopMacIdleTimer()
    {
      if (null == m_timer)
        return;

      m_timer.Stop();
      m_timer.Dispose();
      m_timer = null;
    }

    private void CommandBeginCommand(object sender, CommandEventArgs e)
    {
      // Check to see if this document is in an edit box edit
      UpdateInCommandState(e.DocumentRuntimeSerialNumber);
    }

    private void CommandEndCommand(object sender, CommandEventArgs e)
    {
      bool enable = false;

      // Are we editing a doc?
      bool is_editing = IsEditing();

      // Is this our doc
      if (e.DocumentRuntimeSerialNumber == m_doc_serial_number && is_editing)
      {
        // Get the command stack and see if BlockEdit is the only command left
        var commands = Rhino.Commands.Command.GetCommandStack();
        // At end-of-command the ending command is apparently still on the stack, so fewer than two
        // entries means only BlockEdit remains; a null stack also enables.
        enable = (null == commands || commands.Length < 2);
      }

      EnableControls(enable);
    }

    private void UpdateInCommandState(uint documentSerialNumber)
    {
      // A serial of 0 (idle, timer, or no document) falls back to the active document, so these
      // polls only enable controls while this panel's document is active.
      if (documentSerialNumber < 1)
      {
        var doc = RhinoDoc.ActiveDoc;
        documentSerialNumber = null == doc ? 0 : doc.RuntimeSerialNumber;
      }
      bool enable = false;
      if ((documentSerialNumber == m_doc_serial_number) && IsEditing())
        enable = !InCommandOtherThanBlockEdit();
      EnableControls(enable);
    }
    private bool IsEditing()
    {
      var editor = Editor.GetEditor(m_doc_serial_number);
      return null != editor && editor.InPlaceEditIsRunning;
    }
    private static bool InCommandOtherThanBlockEdit()
    {
      // Get the command stack to see which commands are running
      var commands = Rhino.Commands.Command.GetCommandStack();

      // No commands - probably an edge case but just for completeness
      if (null == commands || 0 == commands.Length)
        return false;

      // If the bottom most command isn't BlockEdit then we are in other command
      return commands[commands.Length - 1] != typeof(BlockEditCommand).GUID;
    }

    private void EnableControls(bool enable)
    {
      Enabled = enable;
      // Null entries are skipped because this can run before all controls are created.
      foreach (var control in new Control[] { m_addButton, m_removeButton, m_basePointButton, m_treeGridView, OkButton,  m_helpButton })
        if (null != control)
          control.Enabled = enable;

      // The floating form follows the panel's enabled state.
      if (null != m_form)
        m_form.Enabled = enable;
    }

    private void OnSelectionChanged(object sender, EventArgs e)
    {
      if (m_suspend_tree_selection_changed)
        return;

      var editor = CurrentEditor;
      if (null == editor)
        return;

      if (!editor.InPlaceEditIsRunning)
        return;

      // Guards against reentry: SetEditItem and the SelectedItem changes below can raise
      // SelectionChanged again. Every path must clear the flag, either directly or through
      // SelectNothing.
      m_suspend_tree_selection_changed = true;
      var item = m_treeGridView.SelectedItem as EditItem;
      if (null == item)
      {
        // SelectNothing clears the suspend flag before this early return, so it is not left set.
        SelectNothing(editor);
        return;
      }

      Guid id;
      // The returned id is the item to select when the previous selection changed or was deleted.
      switch (editor.Collection.SetEditItem(item.Id, false, true, this, out id))
      {
        case EditItemCollection.SetEditItemReturnCode.ChangedPrviousNestedListUpdated:
        case EditItemCollection.SetEditItemReturnCode.SelectedItemWasDeleted:
          SelectItem(editor, id);
          break;

        // Switching from a linked to an embedded item needs the edit item cleared first with
        // Guid.Empty, then set again to the clicked item.
        case EditItemCollection.SetEditItemReturnCode.ChangedFromLinkedToEmbedded:
          {
            editor.Collection.SetEditItem(Guid.Empty, true, false, this, out id);
            editor.Collection.SetEditItem(item.Id, false, true, this, out id);
          }
          break;

        case EditItemCollection.SetEditItemReturnCode.Success:
          break;
      }
      editor.Document?.Views.Redraw();
      m_suspend_tree_selection_changed = false;
    }

    private void SelectNothing(Editor editor)
    {
      Guid id;
      editor.Collection.SetEditItem(Guid.Empty, false, false, this, out id);
      var item = new EditItem(editor.DocumentSerialNumber);
      bool modified = false;
      // Redraw only when the edit call reports success and the document still exists.
      if (item.Edit(ref modified) && null!=editor.Document)
        editor.Document.Views.Redraw();
      m_suspend_tree_selection_changed = false;
    }

    private void SelectItem(Editor editor, Guid id)
    {
      // If the id is no longer in the collection, fall back to selecting nothing.
      if (null == editor.Collection.ItemFromUuid(id))
      {
        SelectNothing(editor);
        return;
      }

      Guid unused;
      editor.Collection.SetEditItem(id, false, true, this, out unused);
    }

    public void SetSelectedItem(EditItem editItem)
    {
      if (null != m_treeGridView)
        m_treeGridView.SelectedItem = editItem;
    }

    #region UI Event handlers
    public void OnOkButtonClicked(object sender, EventArgs e)
    {
      if (!OkayToDoButton())
        return;
      // The form is hidden during apply and shown again if the user cancels, so a cancelled apply
      // leaves the UI as it was.
      if (null != m_form)
        m_form.Visible = false;

      var editor = CurrentEditor;
      if (null!= editor && editor.ApplyInPlaceEditItemChanges(false) == Result.Cancel)
      {
        if (null != m_form)
          m_form.Visible = true;
        return;
      }

      // Set before closing, because PanelClosed and the form's close path read OkButtonClosed.
      m_ok_button_closed = true;
      if (null == m_form)
        PanelClosed();
      else
        m_form.Close();

      if (null != editor && null != editor.Document)
        editor.Document.Views.Redraw();
    }

    public bool OkButtonClosed
    {
      get { return m_ok_button_closed; }
    }
    #endregion

    #region UI creation

    public TreeGridView m_treeGridView { get; private set; }
    private Button OkButton { get; set; }
    private TableLayout MainLayout { get; set; }
    private TableRow OkHelpLayout {get; set;}

    /// <summary>
    /// Sets up the panel's user interface.
    /// </summary>
    private void InitializeComponent()
    {
      MinimumSize = new Size(200, 340);

      m_buttonLayout = CreateButtonLayout();
      CreateTreeGridView();
      CreateStandardButtons();

      MainLayout = new RhinoPanelTableLayout();
      MainLayout.Rows.Add(new TableRow(new TableCell(m_buttonLayout, true)));
      MainLayout.Rows.Add(new TableRow(new TableCell(m_treeGridView, true)) { ScaleHeight = true });
      MainLayout.Rows.Add(new TableRow(new TableCell(OkHelpLayout, true)));

      Content = MainLayout;

      m_treeGridView.Focus();
    }

    private ControlGridLayout CreateButtonLayout()
    {
      ControlGridLayout result = new ControlGridLayout
      {
        ItemSize = new Size(22, 22),
        ItemPadding = new Padding(0)
      };

      m_addButton = new ImageToolTipButton(Rhino.UI.Localization.LocalizeString("Add Object...", 49), null) { Image = GetImageAsset(Rhino.Resources.ResourceIds.Svg_BlockManagerAddObjectsToBlockSvg) };
      m_addButton.Click += (object sender, EventArgs args) =>
      {
        var editor = CurrentEditor;
        editor?.RunCommand(CommandToRun.AddObject);
      };
      result.Items.Add(m_addButton);

      m_removeButton = new ImageToolTipButton(Rhino.UI.Localization.LocalizeString("Remove Object...", 50), null) { Image = GetImageAsset(Rhino.Resources.ResourceIds.Svg_BlockManagerRemoveObjectsSvg) };
      m_removeButton.Click += (object sender, EventArgs args) =>
      {
        var editor = CurrentEditor;
        editor?.RunCommand(CommandToRun.RemoveObject);
      };
      result.Items.Add(m_removeButton);

      m_basePointButton = new ImageToolTipButton(Rhino.UI.Localization.LocalizeString("Set Base Point...", 51), null) { Image = GetImageAsset(Rhino.Resources.ResourceIds.BlockSetModelBasePointSvg) };
      m_basePointButton.Click += (object sender, EventArgs args) =>
      {
        var editor = CurrentEditor;
        editor?.RunCommand(CommandToRun.BasePoint);
      };
      result.Items.Add(m_basePointButton);

      m_helpButton = new ImageToolTipButton(Rhino.UI.Localization.LocalizeString("Help", 54), null) { Image = GetImageAsset(Rhino.Resources.ResourceIds.Svg_namedItemHelpSvg) };
      m_helpButton.Click += (object sender, EventArgs e) =>
      {
        BlockEditCommand.DoHelp();
      };
      result.Items.Add(m_helpButton);

      return result;
    }

    private void CreateTreeGridView()
    {
      var editor = CurrentEditor;

      m_treeGridView = new TreeGridView();
      m_treeGridView.AllowColumnReordering = false;
      m_treeGridView.AllowDrop = false;
      m_treeGridView.AllowEmptySelection = false;
      m_treeGridView.AllowMultipleSelection = false;
      m_treeGridView.Border = BorderType.None;
      m_treeGridView.GridLines = GridLines.None;
      m_treeGridView.ShowHeader = true;
      m_treeGridView.Columns.Add(new GridColumn()
      {
        AutoSize = true,
        Editable = true,
        Expand = true,
        HeaderText = Rhino.UI.Localization.LocalizeString("Name", 55),
        Sortable = false,
        Visible = true,
        DataCell = new ImageTextCell()
        {
          TextBinding = Binding.Property<EditItem, string>(m => m.Text),
          ImageBinding = Binding.Property<EditItem, Image>(m => m.Image)
        }
      });

      m_treeGridView.SelectionChanged += OnSelectionChanged;
      AttachToTree(editor);
    }

    private void AttachToTree(Editor editor)
    {
      if (null != editor)
        EnableCommandEventWatchers();

      m_treeGridView.DataStore = null != editor ? editor.Collection : null;
      // Selecting the root makes it the active edit item before the tree's selection is set, so
      // the view and editor start in agreement.
      if (null != editor)
        SelectItem(editor, editor.Collection.RootItem.Id);
      // This assignment may raise SelectionChanged, which goes through OnSelectionChanged for the
      // root item.
      m_treeGridView.SelectedItem = null != editor ? editor.Collection.RootItem : null;
    }

    private void CreateStandardButtons()
    {
      OkButton = new Button
      {
        Text = (HostUtils.RunningOnWindows ? Rhino.UI.Localization.LocalizeString("OK", 52) : Rhino.UI.Localization.LocalizeString("Apply", 53)),
      };
      OkButton.Click += OnOkButtonClicked;

      OkHelpLayout = new TableRow
      {
        Cells =
        {
          new TableLayout
          {
            Padding = 0,
            Spacing = new Size(5, 0),
            Rows = { new TableRow(null, OkButton) }
          }
        },
      };
    }

    private static Image GetImageAsset(string resourceId)
    {
      // Icons are requested at 16x16 so they fit the 22x22 item cells.
      var size = new Size(16, 16);
      return Rhino.Resources.Assets.Rhino.Eto.Icons.TryGet(resourceId, size);
    }
    #endregion
    private static bool g_register_panel = true;
  }
}
