/*
 * Hosts a Grasshopper script editor in an Eto form: a WinForms toolbar panel wrapped into Eto sits
 * on top, an Ed code editor in the middle, and a Cache / Recover / OK button bar at the bottom.
 * Initialize must be called before showing the form; it records the owner's ids and icon, builds
 * the controls through InitializeComponent, and subscribes to the owner document's object events.
 * The EditorState value tracks whether the owning script object and its document still exist;
 * document and document-server events move it between states, and the toolbar's paint and tooltip
 * code read it to show an icon and a status line. Code moves in and out as GH_CodeBlocks, each
 * block mapped in order to a read-only or editable section of the editor. On OK or close the code
 * is captured once into _code, so later reads never touch the closed editor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Ed.Core;
using Ed.Eto;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Script;
using Grasshopper.Kernel;
using Grasshopper.My;
using Rhino;
using Rhino.UI;

namespace ScriptComponents
{
  public class GH_EdScriptEditor : Eto.Forms.Form, IGH_ScriptEditor
  {
    Action<string> logger;
    GH_ScriptEditor m_editor;
    /// <summary>
    /// Snapshot of the code taken by OK or by the first closing attempt; once it is set,
    /// GetSourceCodeAsync returns it instead of querying the editor, and OnClosing no longer
    /// cancels.
    /// </summary>
    GH_CodeBlocks _code = null;
    /// <summary>
    /// Set in OnClosed; after that, GetSourceCodeAsync returns the snapshot or an empty collection
    /// rather than reading from the editor.
    /// </summary>
    bool isClosed = false;
    CSharpCompletionProvider.CompletionProvider _csCompletionProvider;
    CompletionsLegacyProvider GetCompletions;
    SignatureLegacyProvider ProvideSignatureHelp;

    public event Action EditorClosed;
    public event Action TextChanged;
    public event Action SourceCodeChanged;

    /// <summary>
    /// None draws nothing in the toolbar, Valid means the owner is found, and the two Missing
    /// states mean the owner object or its whole document has gone, so the script cannot be written
    /// back.
    /// </summary>
    private enum EditorState : int
    {
      None,
      Valid,
      MissingScriptComponent,
      MissingGrasshopperDocument
    }

    private EditorState m_editorState = EditorState.None;
    /// <summary>
    /// Kept separately from m_document so the same document can be recognised again by id after it
    /// is unloaded and reloaded.
    /// </summary>
    private Guid m_documentId = Guid.Empty;
    private Guid m_objectId = Guid.Empty;
    private GH_Document m_document;
    private Bitmap m_objectIcon;

    private GH_ScriptLanguage m_language = GH_ScriptLanguage.Unknown;

    public GH_EdScriptEditor()
    {
    }

    /// <summary>
    /// InitializeComponent reads Language, so m_language must be assigned before it runs. A null
    /// owner gives an editor with no owner tracking: ids stay Guid.Empty and no document handlers
    /// are attached.
    /// </summary>
    public void Initialize(GH_ScriptEditor editor, GH_ScriptLanguage language, IGH_DocumentObject owner)
    {
      m_editor = editor;
      m_language = language;

      InitializeComponent();

      this.Closing += GH_ScriptEditor_FormClosing;
      this.Load += GH_ScriptEditor_Load;
      this.UnLoad += GH_ScriptEditor_UnLoad;

      // These run after InitializeComponent, so the saved size (default 700 by 500) replaces the
      // 829 by 598 client size set there.
      this.Width = Instances.Settings.GetValue("ScriptEditor:Width", 700);
      this.Height = Instances.Settings.GetValue("ScriptEditor:Height", 500);

      if (owner != null)
      {
        m_objectId = owner.InstanceGuid;
        m_objectIcon = owner.Icon_24x24;
        m_document = owner.OnPingDocument();
        // An owner that is not part of any document is rejected, because the state tracking
        // depends on having a document.
        if (m_document == null)
          throw new ArgumentNullException("owner.OnPingDocument()");

        m_documentId = m_document.DocumentID;
        AddDocumentHandlers();
      }
    }

    /// <summary>
    /// The base Closed event runs first, then the editor is marked closed before listeners hear
    /// EditorClosed, so any of them that reads the code gets the snapshot.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
      base.OnClosed(e);

      isClosed = true;
      EditorClosed?.Invoke();
    }

    void GH_ScriptEditor_UnLoad(object sender, EventArgs e)
    {
      CodeEditor.Dispose();
    }

    void GH_ScriptEditor_Load(object sender, EventArgs e)
    {
      // Server-level handlers are attached on load and detached in GH_ScriptEditor_FormClosing;
      // the per-document handlers are attached separately in Initialize.
      Grasshopper.Instances.DocumentServer.DocumentRemoved += new Grasshopper.Kernel.GH_DocumentServer.DocumentRemovedEventHandler(ServerDocumentRemoved);
      Grasshopper.Instances.DocumentServer.DocumentAdded += new Grasshopper.Kernel.GH_DocumentServer.DocumentAddedEventHandler(ServerDocumentAdded);

      // Buttons can only be added through AddButton, so only those added before the form loads get
      // the handle-created call and a place in the first layout.
      foreach (GH_ScriptEditorButton b in Buttons)
        b.FormHandleCreated(m_editor);

      LayoutToolbar();
    }

    protected override void OnUnLoad(EventArgs e)
    {
      base.OnUnLoad(e);

      RemoveDocumentHandlers();

      foreach (GH_ScriptEditorButton b in Buttons)
        b.FormHandleDestroyed(m_editor);
    }

    private void GH_ScriptEditor_FormClosing(object sender, CancelEventArgs e)
    {
      // Save user settings
      Instances.Settings.SetValue("ScriptEditor:Width", this.Width);
      Instances.Settings.SetValue("ScriptEditor:Height", this.Height);

      Instances.DocumentServer.DocumentRemoved -= ServerDocumentRemoved;
      Instances.DocumentServer.DocumentAdded -= ServerDocumentAdded;
    }

    /// <summary>
    /// The setter invalidates the toolbar so the owner icon and status message are repainted for
    /// the new state.
    /// </summary>
    EditorState State
    {
      set
      {
        m_editorState = value;
        ToolPanel.Invalidate();
      }
      get { return m_editorState; }
    }

    /// <summary>
    /// Detaching first means repeated calls never leave a handler subscribed twice to the same
    /// document.
    /// </summary>
    void AddDocumentHandlers()
    {
      RemoveDocumentHandlers();

      if (m_document == null) return;

      m_document.ObjectsDeleted += DocumentObjectsDeleted;
      m_document.ObjectsAdded += DocumentObjectsAdded;
    }
    void RemoveDocumentHandlers()
    {
      if (m_document == null) return;

      m_document.ObjectsDeleted -= DocumentObjectsDeleted;
      m_document.ObjectsAdded -= DocumentObjectsAdded;
    }

    /// <summary>
    /// Only moves MissingScriptComponent back to Valid, when an object with the owner's
    /// InstanceGuid appears again in the document; other states are left alone.
    /// </summary>
    void DocumentObjectsAdded(object sender, GH_DocObjectEventArgs e)
    {
      if (State == EditorState.MissingScriptComponent)
      {
        foreach (IGH_DocumentObject o in e.Objects)
        {
          if (o.InstanceGuid == m_objectId)
          {
            State = EditorState.Valid;
            return;
          }
        }
      }
    }
    /// <summary>
    /// Only a Valid editor becomes MissingScriptComponent, and only when one of the deleted objects
    /// has the owner's InstanceGuid.
    /// </summary>
    void DocumentObjectsDeleted(object sender, GH_DocObjectEventArgs e)
    {
      if (State == EditorState.Valid)
      {
        foreach (IGH_DocumentObject o in e.Objects)
        {
          if (o.InstanceGuid == m_objectId)
          {
            State = EditorState.MissingScriptComponent;
            return;
          }
        }
      }
    }

    /// <summary>
    /// Recovers from MissingGrasshopperDocument when a document with the remembered DocumentID is
    /// added and still holds the owner object; that document instance becomes the new m_document.
    /// </summary>
    void ServerDocumentAdded(GH_DocumentServer sender, GH_Document doc)
    {
      if (State == EditorState.MissingGrasshopperDocument && doc.DocumentID == m_documentId)
      {
        foreach (IGH_DocumentObject o in doc.Objects)
        {
          if (o.InstanceGuid == m_objectId)
          {
            m_document = doc;
            State = EditorState.Valid;
            return;
          }
        }
      }
    }
    /// <summary>
    /// Matches by reference rather than DocumentID, so only the exact document instance being
    /// edited clears m_document.
    /// </summary>
    void ServerDocumentRemoved(GH_DocumentServer sender, GH_Document doc)
    {
      if (m_document == null) return;

      if (object.ReferenceEquals(doc, m_document))
      {
        m_document = null;
        State = EditorState.MissingGrasshopperDocument;
      }
    }

    public GH_ScriptLanguage Language
    {
      get { return m_language; }
    }

    /// <summary>
    /// The caret position is not tracked: the getter always returns Point.Empty and the setter does
    /// nothing.
    /// </summary>
    public Point CurrentPosition
    {
      get { return Point.Empty; }
    }
    public void SetCurrentPosition(Point position) { return; }

    public void RegisterAssemblies(List<GH_CustomReference> customReferences = null)
    {
      return;
    }
    public void SetLogger(Action<string> logger)
    {
      this.logger = logger;
    }

    /// <summary>
    /// Each block becomes a (ReadOnly, lines) tuple in the same order, so block order equals
    /// section order in the editor. The async editor calls are started without being awaited.
    /// </summary>
    public void SetSourceCode(GH_CodeBlocks code)
    {
      var readOnlySections = code.Select(b =>
      {
        return (b.ReadOnly, b.Lines.ToArray());
      }).ToArray();

      CodeEditor.SetReadOnlySectionsAsync(readOnlySections);
      CodeEditor.FoldAllMarkerRegionsAsync();
      FocusOnSource();
    }

    /// <summary>
    /// Returns the snapshot when one exists; returns an empty collection when the form is closed
    /// and there is no snapshot; otherwise rebuilds one block per editor section, keeping each
    /// section's read-only flag. Null sections give an empty collection before merging.
    /// </summary>
    public async Task<GH_CodeBlocks> GetSourceCodeAsync()
    {      
      if (_code != null || isClosed) 
        return _code ?? new GH_CodeBlocks();
      
      GH_CodeBlocks blocks = new GH_CodeBlocks();
      var readOnlySections = await CodeEditor.GetReadOnlySectionsAsync();
      if(readOnlySections != null) 
        foreach (var (ReadOnly, Lines) in readOnlySections) 
          blocks.Add(new GH_CodeBlock(Lines, ReadOnly));
      blocks.MergeConsecutiveBlocks();
      return blocks;
    }
    /// <summary>
    /// Returns the editor's whole text as one string, without any block structure or read-only
    /// markers.
    /// </summary>
    public async Task<string> GetSourceCodeAsTextAsync()
    {
      return await CodeEditor.GetTextAsync();
    }

    public void FocusOnSource() { }

    private bool anyLineContainsText(IEnumerable <string> lines, string text)
    {
      return lines.Any(line => line.Contains(text));
    }

    /// <summary>
    /// True when the new code and the block both contain the BeforeRunScript override header, or
    /// both contain the ClippingBox override header. For example, code holding "public override
    /// BoundingBox ClippingBox" is treated as already present if block 5 already has that header.
    /// </summary>
    private bool codeAlreadyInsertedInBlock(List<string> code, GH_CodeBlock block)
    {
      return
        (
          (anyLineContainsText(code, solveInstanceOverridesSubText) && anyLineContainsText(block.Lines, solveInstanceOverridesSubText)) ||
          (anyLineContainsText(code, previewOverrideSubText) && anyLineContainsText(block.Lines, previewOverrideSubText))
        );

    }

    /// <summary>
    /// Reads the current blocks, appends the lines to the block at index 5 (the sixth block), and
    /// writes all blocks back, unless the duplicate check finds the same override header already
    /// there.
    /// </summary>
    public async void AppendSourceCode(List<string> code)
    {
      GH_CodeBlocks blocks = await GetSourceCodeAsync();

      
      GH_CodeBlock componentBlock = blocks[5];
      if (!codeAlreadyInsertedInBlock(code, componentBlock))
      {
        blocks[5].AddLines(code);
        SetSourceCode(blocks);
      }
    }

    /// <summary>
    /// The first close attempt is cancelled while the code is captured asynchronously, and then
    /// Close is called again. On that second pass _code is no longer null, so closing goes ahead.
    /// </summary>
    protected override async void OnClosing(CancelEventArgs e)
    {
      base.OnClosing(e);
      if (_code == null)
      {
        e.Cancel = true;
        _code = await GetSourceCodeAsync();
        Close();
      }
    }

    /// <summary>
    /// Document handlers are removed first so no state change occurs while the script is handed
    /// back. Because _code is set before Close, OnClosing does not cancel.
    /// </summary>
    private async void OKButton_Click(object sender, EventArgs e)
    {
      RemoveDocumentHandlers();

      _code = await GetSourceCodeAsync();
      await m_editor.CacheCurrentScriptAsync();
      SourceCodeChanged?.Invoke();

      Close();
    }

    private void CacheButton_Click(object sender, EventArgs e)
    {
      m_editor.CacheCurrentScriptAsync();
    }

    /// <summary>
    /// Builds a drop-down at the cursor holding a 250 by 800 timeline of cached scripts; choosing
    /// an entry restores that cache file through the editor. No menu is shown when there are no
    /// cache files.
    /// </summary>
    private void RestoreCacheLabel_LinkClicked(object sender, EventArgs e)
    {
      List<Grasshopper.GUI.MRU.GH_MRU_Entry> entries = GH_ScriptEditor.GetAllCacheFiles();
      if (entries == null) return;
      if (entries.Count == 0) return;
      var strip = new ToolStripDropDownMenu();
      strip.AutoSize = false;
      strip.Width = 250;
      strip.Height = 800;
      strip.AutoClose = true;
      strip.Padding = new Padding(0);
      strip.Margin = new Padding(0);
      strip.Renderer = null;
      strip.ShowCheckMargin = false;
      strip.ShowImageMargin = false;
      Grasshopper.GUI.MRU.GH_TimeLine timeline = new Grasshopper.GUI.MRU.GH_TimeLine();
      timeline.BackColor = SystemColors.Window;
      timeline.BorderStyle = BorderStyle.None;
      timeline.Margin = new Padding(0);
      timeline.SetupTimeline(entries);
      timeline.Width = 250;
      timeline.Height = 800;
      timeline.FileSelected += CacheMenuItemClicked;
      GH_DocumentObject.Menu_AppendCustomItem(strip, timeline);

      // The timeline is the only item in the strip, so it is sized to fill the strip's display
      // area.
      var item = (ToolStripControlHost)strip.Items[0];
      item.AutoSize = false;
      item.Width = strip.DisplayRectangle.Width;
      item.Height = strip.DisplayRectangle.Height;

      strip.Show(System.Windows.Forms.Cursor.Position);
    }
    void CacheMenuItemClicked(object sender, string path)
    {
      m_editor.RestoreScriptCache(path);
    }

    /// <summary>
    /// Both sizes are passed through Global_Proc.UiAdjust, so toolbar geometry follows display
    /// scaling.
    /// </summary>
    int ButtonSize { get { return Global_Proc.UiAdjust(32); } }
    int ButtonPadding { get { return Global_Proc.UiAdjust(2); } }

    readonly List<GH_ScriptEditorButton> Buttons = new List<GH_ScriptEditorButton>();
    public void AddButton(GH_ScriptEditorButton button)
    {
      if (button == null) throw new ArgumentNullException("button");

      Buttons.Add(button);
    }

    void ToolPanel_SizeChanged(object sender, EventArgs e)
    {
      LayoutToolbar();
      this.ToolPanel.Invalidate();
    }

    /// <summary>
    /// Lays buttons out from right to left in order of addition. With a 829-wide panel and
    /// ButtonSize 32, the first box is LTRB(797,0,829,32); inflating by -2 gives (799,2) with size
    /// 28 by 28, and the -1 makes it 27 by 27. Each later button shifts 32 pixels to the left.
    /// </summary>
    void LayoutToolbar()
    {
      int right = ToolPanel.ClientRectangle.Right;
      int left = right - ButtonSize;
      int top = ToolPanel.ClientRectangle.Top;
      int bottom = top + ButtonSize;
      foreach (GH_ScriptEditorButton button in Buttons)
      {
        Rectangle box = Rectangle.FromLTRB(left, top, right, bottom);
        box.Inflate(-ButtonPadding, -ButtonPadding);
        box.Width -= 1;
        box.Height -= 1;
        button.Bounds = box;

        left -= ButtonSize;
        right -= ButtonSize;
      }
    }

    /// <summary>
    /// The leftmost ButtonSize square of the toolbar, shrunk by the same padding and the 1-pixel
    /// trim as the buttons, is where the owner icon is drawn and hit-tested.
    /// </summary>
    private Rectangle OwnerBounds
    {
      get
      {
        Rectangle left = ToolPanel.ClientRectangle;
        left.Width = ButtonSize;
        left.Inflate(-ButtonPadding, -ButtonPadding);
        left.Height -= 1;
        left.Width -= 1;

        return left;
      }
    }
    /// <summary>
    /// The space between the owner square and the buttons. With width 829, ButtonSize 32 and two
    /// buttons: X = 32 and width = 829 - 32 - 64 = 733, then inset by 5 on each side to X = 37 and
    /// width 723.
    /// </summary>
    private Rectangle MessageBounds
    {
      get
      {
        Rectangle message = ToolPanel.ClientRectangle;
        message.X += ButtonSize;
        message.Width -= ButtonSize;
        message.Width -= ButtonSize * Buttons.Count;
        message.Inflate(-5, -ButtonPadding);
        return message;
      }
    }

    /// <summary>
    /// Hit areas are checked in a fixed order: the owner icon, then the message area, then the
    /// buttons. Over the owner icon the method returns even when the owner object can't be found.
    /// Over the message area, only the two Missing states produce text.
    /// </summary>
    void GH_Tooltip_PopulateTooltip(object sender, GH_TooltipDisplayEventArgs e)
    {
      if (m_objectId != Guid.Empty && m_document != null)
      {
        if (OwnerBounds.Contains(e.Point))
        {
          IGH_DocumentObject owner = m_document.FindObject(m_objectId, true);
          if (owner != null)
          {
            e.Icon = owner.Icon_24x24;
            e.Title = "Script owner: " + owner.NickName;
            e.Text = String.Format("This Script window is associated with the {0} object called {1}", owner.Name, owner.NickName);
          }

          return;
        }
      }
      if (MessageBounds.Contains(e.Point))
      {
        switch (State)
        {
          case EditorState.MissingScriptComponent:
            {
              e.Title = "Missing Object";
              e.Text = "The target script object no longer exists." + Environment.NewLine + "The script cannot be written back to the document.";
              break;
            }
          case EditorState.MissingGrasshopperDocument:
            {
              e.Title = "Missing Document";
              e.Text = "The document which contains the target script object" + Environment.NewLine + "is no longer loaded in Grasshopper.";
              break;
            }
        }

        return;
      }
      foreach (GH_ScriptEditorButton button in Buttons)
      {
        if (button.Bounds.Contains(e.Point))
        {
          button.PopulateTooltip(sender, e);
          return;
        }
      }
    }

    /// <summary>
    /// Only a left click on a button's bounds is forwarded, and the panel is repainted so any
    /// highlight change from the button shows.
    /// </summary>
    void ToolPanel_MouseDown(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left)
      {
        foreach (GH_ScriptEditorButton button in Buttons)
        {
          if (button.Bounds.Contains(e.Location))
          {
            button.RespondToMouseDown(m_editor, e);
            this.ToolPanel.Invalidate();
            return;
          }
        }
      }
    }

    /// <summary>
    /// Bounds of the highlight-on-hover button under the mouse, or Rectangle.Empty when there is
    /// none; it is drawn as a highlight box in ToolPanel_Paint.
    /// </summary>
    Rectangle m_hover = Rectangle.Empty;
    /// <summary>
    /// Invalidates only when the hovered button changes or the hover is cleared, so moving within
    /// one button causes no repaint.
    /// </summary>
    void ToolPanel_MouseMove(object sender, MouseEventArgs e)
    {
      foreach (GH_ScriptEditorButton button in Buttons)
      {
        if (button.Bounds.Contains(e.Location))
        {
          if (button.HighlightOnHover)
          {
            if (m_hover == button.Bounds)
              return;

            m_hover = button.Bounds;
            this.ToolPanel.Invalidate();
          }

          return;
        }
      }
      if (!m_hover.IsEmpty)
      {
        m_hover = Rectangle.Empty;
        this.ToolPanel.Invalidate();
      }
    }

    void ToolPanel_MouseLeave(object sender, EventArgs e)
    {
      if (!m_hover.IsEmpty)
      {
        m_hover = Rectangle.Empty;
        this.ToolPanel.Invalidate();
      }
    }

    /// <summary>
    /// Drawing order matters: the background, owner icon and message go first, then the hover and
    /// highlight boxes, and button icons last so they sit on top of their boxes.
    /// </summary>
    void ToolPanel_Paint(object sender, PaintEventArgs e)
    {
      e.Graphics.Clear(ToolPanel.BackColor);
      RenderOwnerIcon(e.Graphics);
      RenderMessage(e.Graphics);

      e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
      if (!m_hover.IsEmpty)
        GH_GraphicsUtil.RenderHighlightBox(e.Graphics, m_hover, 2);

      foreach (GH_ScriptEditorButton button in Buttons)
      {
        if (button.Highlight)
          GH_GraphicsUtil.RenderHighlightBox(e.Graphics, button.Bounds, 2);
      }
      foreach (GH_ScriptEditorButton button in Buttons)
        GH_GraphicsUtil.RenderIcon(e.Graphics, button.Bounds, button.Icon);
    }

    /// <summary>
    /// Both Missing states draw the delete overlay on top of the owner icon; the overlay is still
    /// drawn when the owner icon is null.
    /// </summary>
    void RenderOwnerIcon(System.Drawing.Graphics graphics)
    {
      switch (State)
      {
        case EditorState.None:
          break;
        case EditorState.Valid:
          {
            if (m_objectIcon != null)
              GH_GraphicsUtil.RenderIcon(graphics, OwnerBounds, m_objectIcon);
            break;
          }
        case EditorState.MissingScriptComponent:
          {
            if (m_objectIcon != null)
              GH_GraphicsUtil.RenderIcon(graphics, OwnerBounds, m_objectIcon);
            GH_GraphicsUtil.RenderIcon(graphics, OwnerBounds, Grasshopper.My.Resources.Res_GUI.LayoutDeleteActive_20x20);
            break;
          }
        case EditorState.MissingGrasshopperDocument:
          {
            if (m_objectIcon != null)
              GH_GraphicsUtil.RenderIcon(graphics, OwnerBounds, m_objectIcon);
            GH_GraphicsUtil.RenderIcon(graphics, OwnerBounds, Grasshopper.My.Resources.Res_GUI.LayoutDeleteActive_20x20);
            break;
          }
      }
    }
    /// <summary>
    /// In Valid it looks the owner up again on each paint. If the owner is gone, it switches State
    /// to MissingScriptComponent, which invalidates the panel and paints once more. Valid with a
    /// null m_document draws an empty string.
    /// </summary>
    void RenderMessage(Graphics graphics)
    {
      if (State == EditorState.None)
        return;

      String nickName = String.Empty;
      switch (State)
      {
        case EditorState.Valid:
          {
            if (m_document != null)
            {
              IGH_DocumentObject owner = m_document.FindObject(m_objectId, true);
              if (owner == null)
              {
                State = EditorState.MissingScriptComponent;
                nickName = "Script is no longer part of the document";
              }
              else
                nickName = "Script component: " + owner.NickName;
            }
            break;
          }
        case EditorState.MissingScriptComponent:
          {
            nickName = "Script is no longer part of the document";
            break;
          }
        case EditorState.MissingGrasshopperDocument:
          {
            nickName = "The relevant document is no longer loaded";
            break;
          }
      }

      graphics.TextRenderingHint = GH_TextRenderingConstants.GH_CrispText;
      graphics.DrawString(nickName, ToolPanel.Font, SystemBrushes.ControlText, MessageBounds, GH_TextRenderingConstants.NearCenter);
    }


    
    public Font EditorFont 
    { 
      get { return null; } 
      set { value.ToEto(); }
    }

    /// <summary>
    /// True only while TextChanged handlers run for an editor content change.
    /// </summary>
    public bool InCharAdded { get; set; }

    /// <summary>
    /// Ignores change notices whose sender is not an Ed editor and logs that.
    /// </summary>
    private void CodeEditor_ContentChanged(object sender, ContentChangedArgs e)
    {
      if (!(sender is Ed.Eto.Ed))
      {
        logger?.Invoke("editor is null. Cancel CharAdded");
        return; 
      }

      InCharAdded = true;
      
      TextChanged?.Invoke();


      InCharAdded = false;
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// For C# only, sets up a completion provider with a fixed set of usings and the default
    /// assemblies; for VB the completion delegates stay null but are still registered. It sets up
    /// the editor with a tab size of 2 and uses Consolas 11 on Windows or Menlo 14 elsewhere,
    /// falling back to the first installed family. The WinForms ToolPanel is placed in a temporary
    /// container before conversion to Eto. The form is stacked as toolbar, editor, then button bar,
    /// and the state is set to Valid.
    /// </summary>
    [DebuggerNonUserCode()]
    public void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GH_ScriptEditor));
      this.RestoreCacheLabel = new Eto.Forms.LinkButton();
      this.CacheButton = new Eto.Forms.Button();
      this.OKButton = new Eto.Forms.Button();
      this.ToolTip = new System.Windows.Forms.ToolTip();
      this.ToolPanel = new GH_DoubleBufferedPanel();
      this.GH_Tooltip = new Grasshopper.GUI.GH_TooltipComponent();

      if (Language == GH_ScriptLanguage.CSharp)
      {
        CSharpCompletionProvider.CompletionProvider.Init();
        IList<string> usings = new[] { "System", "System.Collections", "System.Collections.Generic", "Rhino", "Rhino.Geometry", "Grasshopper", "Grasshopper.Kernel", "Grasshopper.Kernel.Data", "Grasshopper.Kernel.Types" };
        var asms = GH_ScriptEditor.DefaultAssemblyLocations();
        _csCompletionProvider = CSharpCompletionProvider.CompletionProvider.Create(usings, asms);
        GetCompletions = new CompletionsLegacyProvider(_csCompletionProvider.GetCompletion);
        ProvideSignatureHelp = new SignatureLegacyProvider(_csCompletionProvider.ProvideSignatureHelp);
      }

      var editOptions = new EdOptions(m_language == GH_ScriptLanguage.CSharp ? "csharp" : "vb", "");
      editOptions.SetTabSize(2);
      CodeEditor = new Ed.Eto.Ed(editOptions);
      CodeEditor.RegisterCompletionsLegacyProviderAsync(GetCompletions, '.', ' ', '(');
      CodeEditor.RegisterSignatureLegacyProviderAsync(ProvideSignatureHelp);

      string famName = Rhino.Runtime.HostUtils.RunningOnWindows ? "Consolas" : "Menlo";
      int fontSize = Rhino.Runtime.HostUtils.RunningOnWindows ? 11 : 14;
      var family =
        Eto.Drawing.Fonts.AvailableFontFamilies.FirstOrDefault(ff => ff.Name == famName)
        ?? Eto.Drawing.Fonts.AvailableFontFamilies.First();
      CodeEditor.SetFontFamilyAsync(family.Name);
      CodeEditor.SetFontSizeAsync(fontSize);

      CodeEditor.ContentChanged += CodeEditor_ContentChanged;





      this.RestoreCacheLabel.Text = "Recover from cache";
      this.RestoreCacheLabel.ToolTip = "Recover a script from the cache";
      this.CacheButton.Text = "Cache";
      this.CacheButton.ToolTip = "Store the current script in the cache";
      this.OKButton.Text = "OK";
      this.OKButton.ToolTip = "Assign the current script to the component";
      this.ToolTip.AutoPopDelay = 32000;
      this.ToolTip.InitialDelay = 500;
      this.ToolTip.ReshowDelay = 100;

      this.ToolPanel.Dock = DockStyle.Top;
      this.ToolPanel.Location = new System.Drawing.Point(0, 0);
      this.ToolPanel.Name = "ToolPanel";
      this.ToolPanel.Size = new System.Drawing.Size(829, 32);
      this.ToolPanel.TabIndex = 3;


      this.GH_Tooltip.Tag = null;
      this.GH_Tooltip.Target = this.ToolPanel;

      this.MinimumSize = new Eto.Drawing.Size(320, 200);
      this.ClientSize = new Eto.Drawing.Size(829, 598);

      //remove current Control parent otherwise ToEtoWindow fails!
      var tempContainer = new System.Windows.Forms.ContainerControl();
      this.ToolPanel.Dock = DockStyle.Top;
      tempContainer.SuspendLayout();
      tempContainer.Size = this.ToolPanel.Size;
      tempContainer.AutoScaleDimensions = new System.Drawing.SizeF(96.0f, 96.0f);
      tempContainer.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      tempContainer.Controls.Add(this.ToolPanel);
      tempContainer.ResumeLayout(false);

      //final ScriptEditor layout 1 row for buttons 1 row for editor 
      var tool = tempContainer.ToEto();
      var panel = new Eto.Forms.StackLayout
      {
        HorizontalContentAlignment = Eto.Forms.HorizontalAlignment.Stretch,
        Items =
        {
          tool,
          new Eto.Forms.StackLayoutItem(CodeEditor, true)
        }
      };



      //final buttonBar as Bottomline in Script Editor
      var bar = new Eto.Forms.TableLayout
      {
        Spacing = new Eto.Drawing.Size(4, 4),
        Rows =
        {
          new Eto.Forms.TableRow{ Cells = { this.CacheButton, this.RestoreCacheLabel, null, this.OKButton } }
        }
      };

      panel.Items.Add(bar);

      //set content
      this.Content = panel;
      this.Title = "Script Editor";

      State = EditorState.Valid;

    }

    public void CenterFormOnCursor(bool limitToScreen)
    {
      GH_EtoUtil.CenterFormOnCursor(this, limitToScreen);
    }

    /// <summary>
    /// Accepts either an Eto window or a WinForms form as owner; any other object, or null, shows
    /// the form with no owner.
    /// </summary>
    public void Show(object owner)
    {
      Eto.Forms.Window etoOwner = null;
      var window = owner as Eto.Forms.Window;
      if (window != null)
      {
        etoOwner = window;
      }
      else
      {
        var form = owner as System.Windows.Forms.Form;
        if (form != null)
        {
          etoOwner = form.ToEtoWindow();
        }
      }
      Owner = etoOwner;
      base.Show();
    }

    #endregion

    #region Accessors

    /// <summary>
    /// Each of these accessors detaches its handler from the old control before attaching it to the
    /// new one, so replacing a control leaves exactly one subscription.
    /// </summary>
    Eto.Forms.Button withEventsField_OKButton;
    internal Eto.Forms.Button OKButton
    {
      get { return withEventsField_OKButton; }
      set
      {
        if (withEventsField_OKButton != null)
        {
          withEventsField_OKButton.Click -= OKButton_Click;
        }
        withEventsField_OKButton = value;
        if (withEventsField_OKButton != null)
        {
          withEventsField_OKButton.Click += OKButton_Click;
        }
      }
    }
    internal ToolTip ToolTip;
    GH_DoubleBufferedPanel withEventsField_ToolPanel;
    /// <summary>
    /// Connects the five handlers that drive the toolbar's layout, clicks, hover tracking and
    /// painting to whichever panel is assigned.
    /// </summary>
    internal GH_DoubleBufferedPanel ToolPanel
    {
      get { return withEventsField_ToolPanel; }
      set
      {
        if (withEventsField_ToolPanel != null)
        {
          withEventsField_ToolPanel.SizeChanged -= ToolPanel_SizeChanged;
          withEventsField_ToolPanel.MouseDown -= ToolPanel_MouseDown;
          withEventsField_ToolPanel.MouseMove -= ToolPanel_MouseMove;
          withEventsField_ToolPanel.MouseLeave -= ToolPanel_MouseLeave;
          withEventsField_ToolPanel.Paint -= ToolPanel_Paint;
        }
        withEventsField_ToolPanel = value;
        if (withEventsField_ToolPanel != null)
        {
          withEventsField_ToolPanel.SizeChanged += ToolPanel_SizeChanged;
          withEventsField_ToolPanel.MouseDown += ToolPanel_MouseDown;
          withEventsField_ToolPanel.MouseMove += ToolPanel_MouseMove;
          withEventsField_ToolPanel.MouseLeave += ToolPanel_MouseLeave;
          withEventsField_ToolPanel.Paint += ToolPanel_Paint;
        }
      }
    }
    Eto.Forms.Button withEventsField_CacheButton;
    internal Eto.Forms.Button CacheButton
    {
      get { return withEventsField_CacheButton; }
      set
      {
        if (withEventsField_CacheButton != null)
        {
          withEventsField_CacheButton.Click -= CacheButton_Click;
        }
        withEventsField_CacheButton = value;
        if (withEventsField_CacheButton != null)
        {
          withEventsField_CacheButton.Click += CacheButton_Click;
        }
      }
    }
    Eto.Forms.LinkButton withEventsField_RestoreCacheLabel;
    internal Eto.Forms.LinkButton RestoreCacheLabel
    {
      get { return withEventsField_RestoreCacheLabel; }
      set
      {
        if (withEventsField_RestoreCacheLabel != null)
        {
          withEventsField_RestoreCacheLabel.Click -= RestoreCacheLabel_LinkClicked;
        }
        withEventsField_RestoreCacheLabel = value;
        if (withEventsField_RestoreCacheLabel != null)
        {
          withEventsField_RestoreCacheLabel.Click += RestoreCacheLabel_LinkClicked;
        }
      }
    }
    Grasshopper.GUI.GH_TooltipComponent withEventsField_GH_Tooltip;
    internal Grasshopper.GUI.GH_TooltipComponent GH_Tooltip
    {
      get { return withEventsField_GH_Tooltip; }
      set
      {
        if (withEventsField_GH_Tooltip != null)
        {
          withEventsField_GH_Tooltip.PopulateTooltip -= GH_Tooltip_PopulateTooltip;
        }
        withEventsField_GH_Tooltip = value;
        if (withEventsField_GH_Tooltip != null)
        {
          withEventsField_GH_Tooltip.PopulateTooltip += GH_Tooltip_PopulateTooltip;
        }
      }
    }
    private Ed.Eto.Ed CodeEditor;
    /// <summary>
    /// Markers used by codeAlreadyInsertedInBlock to spot an override that is already in the
    /// component block.
    /// </summary>
    const string solveInstanceOverridesSubText = "public override void BeforeRunScript";
    const string previewOverrideSubText = "public override BoundingBox ClippingBox";
    #endregion
  }
}
