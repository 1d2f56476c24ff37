/*
 * Eto control that hosts a TableOfContents, handing its drawing, mouse clicks and selection/undo
 * calls to the model. The model's events come back as repaints, as changes to the control's own
 * Height, which follows the laid-out height so a parent Scrollable gets the right scroll range,
 * and as scroll positions that centre a requested item. Drawing is limited to the parent
 * Scrollable's visible rectangle, so scrolling also triggers a repaint. In source-folder mode a
 * right click offers an editor for the item's content.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Flex;
using Grasshopper.UI;
using Grasshopper.DocumentationEditor;
using DocumentationPlatform;

namespace Grasshopper.Documentation
{
  internal sealed class TableOfContentsControl : FlexControl
  {
    #region Fields
    readonly TableOfContents _toc = new TableOfContents();
    #endregion

    #region Constructors
    public TableOfContentsControl()
    {
      AllowPan  = false;
      AllowZoom = false;
      Draw      += DrawHandler;
      Shown     += ShownHandler;

      MouseDown += MouseDownHandler;

      _toc.DisplayChanged   += (_, __) => Invalidate();
      _toc.HeightChanged    += (_, __) => this.Height = _toc.CurrentHeight;
      _toc.SelectionChanged += (_, __) => Invalidate();
      // The model's SelectionChanged is raised again with this control as the sender.
      _toc.SelectionChanged += (_, args) => SelectionChanged?.Invoke(this, args);
      _toc.ScrollRequested  += ScrollRequestedHandler;
    }

    private void ShownHandler(object sender, EventArgs e)
    {
      // Draw only paints the visible rectangle, so every scroll has to repaint.
      if (Parent is Scrollable sc)
        sc.Scroll += (_, __) => Invalidate();
    }

    /// <summary>
    /// Centres the item's middle in the viewport and clips the result to the scroll range. For
    /// example, a viewport 400 high and an item middle at 1000 give 800, kept within 0 to Height −
    /// 400. Any exception from the scroll calls is swallowed.
    /// </summary>
    private void ScrollRequestedHandler(object sender, TocItemEventArgs e)
    {
      if (Parent is Scrollable sc)
      {
        try
        {
          var sh = sc.Height;
          var yh = e.Item.Bounds.MiddleY;
          yh -= sh / 2;
          yh = yh.Clip(0, this.Height - sh);
          sc.ScrollPosition = new Point(0, yh);
        }
        catch { }
      }
    }
    #endregion

    #region Events
    public event EventHandler SelectionChanged;
    #endregion

    #region Methods
    void MouseDownHandler(object sender, MouseEventArgs e)
    {
      // Only a lone primary or alternate button is handled, so button combinations do nothing.
      if (e.Buttons == MouseButtons.Primary)
        MouseDownPrimaryHandler(e);
      else if (e.Buttons == MouseButtons.Alternate)
        MouseDownAlternateHandler(e);
    }

    void MouseDownPrimaryHandler(MouseEventArgs e)
    {
      e.Handled = true;
      // Repaints only when Pick reports a change. Selection changes also repaint through
      // SelectionChanged.
      if (_toc.Pick(e.Location, this.SelectionMode())) Invalidate();
    }

    void MouseDownAlternateHandler(MouseEventArgs e)
    {
      e.Handled = true;
      // The Edit menu appears only for selectable items with content, and only when running from
      // the source folder.
      if (Folders.IsInSourceFolder)
      {
        var item = _toc.ItemAt(e.Location);
        if (item is null) return;

        if (!item.Selectable) return;

        var content = item.Content;
        if (content is null) return;

        var file = content.FilePath;

        var menu = new ContextMenu() { Items = { { Cmd.Create("Edit…", "Edit this content in-situ.", (__, ___) => OpenContentInEditor(content, file)), 0 } }};

        menu.Show();

        void OpenContentInEditor(Content content, string file)
        {
          // The editor is owned by this control's window and opens on the item's own content and
          // file path.
          var editor = new Editor(content, file, Docs.Database, Docs.DefaultFolderStructure);
          editor.Owner = ParentWindow;
          editor.Show();
        }

      }
    }

    void DrawHandler(object sender, ControlDrawEventArgs e)
    {
      var rectangle = new RectangleF(0, 0, Width, Height);
      // An empty control size means there is nothing to lay out or paint.
      if (rectangle.IsEmpty) return;

      // Assigning new bounds marks the model's layout as dirty. Unchanged bounds are skipped.
      if (_toc.Bounds != rectangle) _toc.Bounds = rectangle;

      var limits = new Rectangle(0, 0, Width, Height);
      if (Parent is Scrollable sc)
      {
        try
        {
          // Falls back to the whole control when the Scrollable cannot report its visible area.
          limits = sc.VisibleRect;
        }
        catch { }
      }
      _toc.Draw(e.Graphics.ControlContext, limits);
    }

    public Content CustomItem => _toc.CustomItem;

    public IEnumerable<Topic> SelectedTopics => _toc.SelectedTopics;
    public IEnumerable<Spec> SelectedSpecs => _toc.SelectedSpecs;
    public IEnumerable<Term> SelectedTerms => _toc.SelectedTerms;

    public void SelectCustom(Content customContent) => _toc.SelectCustom(customContent);

    public void SelectAndShow(Content content) => _toc.SelectAndShow(content);

    public bool CanUndo => _toc.CanUndo;
    public bool CanRedo => _toc.CanRedo;

    public void Undo() => _toc.Undo();
    public void Redo() => _toc.Redo();
    #endregion
  }
}
