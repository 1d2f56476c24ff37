/*
 * Shows a script's variables as a themed tree with a search box and a toolbar of commands, all
 * bound to an IEditorVariables model taken from the DataContext. The panel caches that model so it
 * can subscribe to its tree's CollectionChanged event and release it later. Selection, expand and
 * collapse, and right-click menus are passed back to the model. Each row is painted by an
 * ItemDrawable that ItemCell creates and feeds with shared card, expression-card and pin tooltip
 * values; hover and clicks on a row's icons become pin or preview toggles. The floating ExprCard,
 * bound to the same expression-card model, builds a GeometryPreview viewport whose GeometryConduit
 * draws the value.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

using Eto.Drawing;
using Eto.Forms;

using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.UI;
using Rhino.UI.Controls;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

using Point = Eto.Drawing.Point;
using Binding = Eto.Forms.Binding;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// Tray panel that expects an IEditorVariables DataContext; with any other DataContext the cells
  /// and expression card are cleared.
  /// </summary>
  public class EditorVariables : ConsoleTreeTray<IEditorVariables>
  {
    protected readonly SearchBox m_searchBox;
    protected readonly ItemCell m_dataCell;
    protected readonly ExprCard m_exprCard;
    /// <summary>
    /// Model whose Tree.CollectionChanged this panel is subscribed to. It is kept so the handler
    /// can be removed on a model change, and so the same model is not subscribed twice.
    /// </summary>
    protected IEditorVariables? m_cachedvm;

    public EditorVariables() : base()
    {
      m_searchBox = new(100)
      {
        ShowBorder = false,
        ShowDisabled = false
      };

      // Every tray item below is inserted at position 0 and themed from this panel's Theme
      // property. The commands themselves come from the model through data-context bindings.
      m_header.LeftTray.InsertSeparatorToTray(0, true).ThemeBinding.Bind(this, c => c.Theme);

      #region View Options

      PushButton prevButton = new(true);
      prevButton.CommandBinding.BindDataContext<IEditorVariables>(m => m.NextFrameCommand);
      prevButton.ThemeBinding.Bind(this, c => c.Theme);
      m_header.LeftTray.InsertToTray(0, prevButton);

      PushButton nextButton = new(true);
      nextButton.CommandBinding.BindDataContext<IEditorVariables>(m => m.PrevFrameCommand);
      nextButton.ThemeBinding.Bind(this, c => c.Theme);
      m_header.LeftTray.InsertToTray(0, nextButton);

      m_header.LeftTray.InsertSeparatorToTray(0, true).ThemeBinding.Bind(this, c => c.Theme);

      ToggleButton sequenceButton = new(true);
      sequenceButton.CommandBinding.BindDataContext<IEditorVariables>(m => m.ToggleShowSequenceItemsCommand);
      sequenceButton.ThemeBinding.Bind(this, c => c.Theme);
      m_header.LeftTray.InsertToTray(0, sequenceButton, false);

      ToggleButton typesButton = new(true);
      typesButton.CommandBinding.BindDataContext<IEditorVariables>(m => m.ToggleShowValueTypesCommand);
      typesButton.ThemeBinding.Bind(this, c => c.Theme);
      m_header.LeftTray.InsertToTray(0, typesButton, false);

      ToggleButton fullTypesButton = new(true);
      fullTypesButton.CommandBinding.BindDataContext<IEditorVariables>(m => m.ToggleShowFullTypesCommand);
      fullTypesButton.ThemeBinding.Bind(this, c => c.Theme);
      m_header.LeftTray.InsertToTray(0, fullTypesButton, false);

      ToggleButton methodsButton = new(true);
      methodsButton.CommandBinding.BindDataContext<IEditorVariables>(m => m.ToggleShowTypesCommand);
      methodsButton.ThemeBinding.Bind(this, c => c.Theme);
      m_header.LeftTray.InsertToTray(0, methodsButton, false);

      m_header.LeftTray.InsertSeparatorToTray(0, true).ThemeBinding.Bind(this, c => c.Theme);

      PushButton clearButton = new(true);
      clearButton.CommandBinding.BindDataContext<IEditorVariables>(m => m.ClearPinnedCommand);
      clearButton.ThemeBinding.Bind(this, c => c.Theme);
      m_header.LeftTray.InsertToTray(0, clearButton);

      ToggleButton showPinnedButton = new(true);
      showPinnedButton.CommandBinding.BindDataContext<IEditorVariables>(m => m.ToggleIncludePinnedCommand);
      showPinnedButton.ThemeBinding.Bind(this, c => c.Theme);
      m_header.LeftTray.InsertToTray(0, showPinnedButton, false);

      ToggleButton privateScopeButton = new(true);
      privateScopeButton.CommandBinding.BindDataContext<IEditorVariables>(m => m.ToggleIncludePrivateScopeCommand);
      privateScopeButton.ThemeBinding.Bind(this, c => c.Theme);
      m_header.LeftTray.InsertToTray(0, privateScopeButton, false);

      #endregion

      PushButton collapseButton = new(true);
      collapseButton.CommandBinding.BindDataContext<IEditorVariables>(m => m.CollapseCommand);
      collapseButton.ThemeBinding.Bind(this, c => c.Theme);
      m_header.LeftTray.InsertToTray(0, collapseButton);

      // Created without an owner because the containing window is only found once loading
      // finishes; OnLoadComplete sets it.
      m_exprCard = new(owner: null);
      m_exprCard.ThemeBinding.Bind(this, c => c.Theme);

      m_header.LeftTray.AddToTray(new Panel
      {
        Content = m_searchBox,
        Padding = new(0, 1, 0, 1),
      }, true);
      m_header.LeftTrayScaleWidth = true;

      // The search term is bound two-way, so typing updates the model and the model can set or
      // clear the box. The border only shows while a term is present.
      m_searchBox.TextBinding.BindDataContext<IEditorVariables>(m => m.SearchTerm, DualBindingMode.TwoWay);
      m_searchBox.PlaceholderTextBinding.BindDataContext<IEditorVariables>(m => m.SearchPlaceholder);
      m_searchBox.EnabledBinding.BindDataContext<IEditorVariables>(m => m.CanSearch);
      m_searchBox.ShowBorderBinding.BindDataContext<IEditorVariables>(m => m.HasSearchTerm);
      m_searchBox.ThemeBinding.Bind(this, t => t.Theme);

      // A single custom column draws every row. The cell is given the tree so each drawable it
      // creates can reach it.
      m_dataCell = new(m_tree);
      m_tree.Columns.Add(m_dataCell.CreateColumn());

      // With single selection, OnSelectedChanged passes at most one item.
      m_tree.AllowMultipleSelection = false;
      m_tree.DataStoreBinding.BindDataContext((IEditorVariables m) => m.Tree);

      // Expand and collapse in the view are forwarded to the items' own TryExpand and TryReduce.
      m_tree.Expanded += OnTreeExpanded;
      m_tree.Collapsed += OnTreeReduced;

      // Write-only binding: the getter is null and the setter copies the model's
      // PinVariableTooltip into the cell, which passes it to every row drawable through
      // ItemCell.BindDrawable.
      IndirectBinding<string> cellTipBinding = Binding.Delegate<EditorVariables, string>(null, delegate (EditorVariables p, string c) { p.m_dataCell.PinTooltip = c; });
      this.BindDataContext(cellTipBinding, Binding.Property((IEditorVariables m) => m.PinVariableTooltip));
      TitleBinding.BindDataContext<IEditorVariables>(m => m.Title);

      ShowContextIdBinding.BindDataContext<IEditorVariables>(m => m.RunContext.TrackContextId);
      HasNewContextBinding.BindDataContext<IEditorVariables>(m => m.RunContext.HasNewContext);
      ContextIdBinding.BindDataContext<IEditorVariables>(m => m.RunContext.ContextId);
    }

    protected override void OnSelectedChanged(EventArgs e)
    {
      // Takes the first selected scope item, or null when nothing or a non-scope row is selected,
      // and hands it to the model. Without a model the selection is not recorded.
      IScopeItem? selected = m_tree.SelectedItems.OfType<IScopeItem>().FirstOrDefault();
      if (GetModel() is not IEditorVariables vm) return;
      vm.Selected = selected;
    }

    protected void OnTreeExpanded(object? sender, TreeGridViewItemEventArgs e)
    {
      // Exceptions are logged rather than thrown out of the tree's event. Non-scope rows and items
      // that cannot expand are skipped.
      try
      {
        if (e.Item is not IScopeItem item) return;
        if (!item.IsExpandable) return;
        item.TryExpand();
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error expanding variable tree item | {ex}");
      }
    }
    protected void OnTreeReduced(object? sender, TreeGridViewItemEventArgs e)
    {
      try
      {
        // Only items that report themselves as expanded are reduced, so a collapse of an already
        // reduced item does nothing.
        if (e.Item is not IScopeItem item) return;
        if (!item.Expanded) return;
        item.TryReduce();
      }
      catch (Exception ex) 
      { 
        RhinoCode.Logger.Error($"Error reducing variable tree item  | {ex}");
      }
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
      base.OnDataContextChanged(e);
      if (DataContext is IEditorVariables vm)
      {
        #region Check Cache Update
        // Same model again: the subscription and cells stay as they are, so OnModelDataExpanded is
        // never added twice.
        if (ReferenceEquals(vm, m_cachedvm)) return;
        // The old model is released before the new one is cached, so at most one model tree is
        // subscribed.
        DropVM();
        CacheVM(vm);
        #endregion
        #region Update Cell
        // The row cell shares the tray's tip card and the model's expression card. m_exprCard is
        // the floating view bound to that same expression-card model.
        m_dataCell.Card = m_tipCardVM;
        m_dataCell.ExprCard = vm.ExprCard;
        m_exprCard.DataContext = vm.ExprCard;
        #endregion
      }
      else
      {
        #region Clear Cell
        // No usable model: the views are detached first, then the cached tree is unsubscribed.
        m_exprCard.DataContext = null;
        m_dataCell.ExprCard = null;
        m_dataCell.Card = null;
        DropVM();
        #endregion
      }
    }
    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();
      // Rows take the panel theme through the cell, and the search box uses the theme's small
      // font.
      m_dataCell.Theme = Theme;

      // Update header state
      m_searchBox.Font = Theme.FontSmall;
    }

    #region Events

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      IEditorVariables? vm = GetModel();
      if (vm is null) return;
      // Only the alternate button opens a context menu; other buttons get only the base handling.
      if (e.Buttons.HasFlag(MouseButtons.Alternate))
      {
        // e.Location is in this panel's coordinates, so it is mapped to screen space and back into
        // the tree's space before hit testing. A click outside any cell stops here.
        PointF ptGrid = m_tree.PointFromScreen(PointToScreen(e.Location));
        if (m_tree.GetCellAt(ptGrid)?.Item is not ITreeGridItem item) return;
        // The clicked row is selected even when it is not an expression item and so gets no menu.
        m_tree.SelectedItem = item;
        if (item is not IExecExprItem exprItem) return;
        IGroupMenu? groupMenu = vm.GetMenu(exprItem);
        // A new menu is built on each click, filled from the model's group menu for that
        // expression, themed like the panel and shown over the containing window.
        EditorMenu contextMenu = new();
        contextMenu.DataStoreBinding.Bind(groupMenu, (g) => g.Menus);
        contextMenu.ThemeBinding.Bind(this, m => m.Theme);
        contextMenu.Show(FindParent<Window>());
      }
    }
    protected override void OnLoadComplete(EventArgs e)
    {
      base.OnLoadComplete(e);
      // The expression card floats over the window that hosts this panel. Its owner is set once
      // loading completes and cleared again on unload.
      m_exprCard.Owner = FindParent<Window>();
    }
    protected override void OnUnLoad(EventArgs e)
    {
      m_exprCard.Owner = null;
      base.OnUnLoad(e);
    }
    protected override void Dispose(bool disposing)
    {
      // Removes the constructor's tree event hooks and disposes the floating card, which this
      // panel created.
      if (disposing)
      {
        m_tree.Collapsed -= OnTreeReduced;
        m_tree.Expanded -= OnTreeExpanded;
        m_exprCard.Owner = null;
        m_exprCard.Dispose();
      }
      base.Dispose(disposing);
    }
    private void CacheVM(IEditorVariables vm)
    {
      // Expects the previous model to have been dropped first; CacheVM alone does not remove an
      // earlier subscription.
      m_cachedvm = vm;
      m_cachedvm.Tree.CollectionChanged += OnModelDataExpanded;
    }
    private void DropVM()
    {
      if (m_cachedvm is not null)
      {
        m_cachedvm.Tree.CollectionChanged -= OnModelDataExpanded;
        m_cachedvm = null;
      }
    }

    #endregion

    #region Widgets

    /// <summary>
    /// Display conduit bound to one viewport. It paints a flat background, the expression's
    /// geometry in orange and a themed border.
    /// </summary>
    protected class GeometryConduit : DisplayConduit, IDisposable
    {
      #region Fields

      protected readonly IExecExprItem m_expr;
      protected readonly Theme m_theme;
      protected readonly int m_thickness;
      protected bool m_zebra;

      #endregion
      #region Constructors

      public GeometryConduit(RhinoViewport viewport, IExecExprItem expr, Theme theme)
      {
        m_expr = expr;
        m_theme = theme;
        // Line width follows display scaling. Convert.ToInt32 rounds to the nearest integer with
        // ties to even: a logical pixel size of 1.0 gives 1, 1.5 gives 2 and 2.5 gives 2.
        m_thickness = Convert.ToInt32(Screen.PrimaryScreen.LogicalPixelSize);
        // ExclusiveBind limits drawing to this one viewport.
        ExclusiveBind(viewport);
        Enabled = true;
      }

      #endregion
      #region Drawing

      public BoundingBox GetBoundingBox()
      {
        // Returns an empty box when the value holds no geometry, so CalculateBoundingBox adds
        // nothing.
        if (TryGetGeometry(out GeometryBase? geom)) return geom.GetBoundingBox(false);
        return BoundingBox.Empty;
      }

      public void SetZebra(bool zebra)
      {
        // Only stores the flag. GeometryPreview.SetZebra calls Refresh afterwards so the change is
        // drawn.
        m_zebra = zebra;
      }

      #endregion
      #region Conduits

      protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
      {
        e.IncludeBoundingBox(GetBoundingBox());
      }
      protected override void DrawForeground(DrawEventArgs e)
      {
        // Border the size of the whole viewport with a transparent fill. The foreground pass runs
        // after the object passes, so the border lies over the geometry.
        System.Drawing.Rectangle r = new(0, 0, e.Viewport.Size.Width, e.Viewport.Size.Height);
        System.Drawing.Color c = m_theme.BorderColor.ToSystemDrawing();
        e.Display.Draw2dRectangle(r, c, m_thickness, System.Drawing.Color.Transparent);
      }
      protected override void PostDrawObjects(DrawEventArgs e)
      {
        // When no geometry resolves, nothing is drawn, not even the background fill.
        if (!TryGetGeometry(out GeometryBase? geom)) return;
        DisplayPipeline dp = e.Display;
        System.Drawing.Rectangle fillRect = new(0, 0, e.Viewport.Size.Width, e.Viewport.Size.Height);
        System.Drawing.Color fillColor = m_theme.FieldColor.ToSystemDrawing();
        // The field-colored fill covers the whole viewport before the geometry is drawn on top.
        dp.Draw2dRectangle(fillRect, System.Drawing.Color.Transparent, 0, fillColor);
        DrawGeometryBase(dp, geom);
      }
      protected void DrawGeometryBase(DisplayPipeline pipe, GeometryBase geom)
      {
        // Each matched kind is drawn in orange. Kinds not listed, such as points or instance
        // references, fall through and draw nothing.
        System.Drawing.Color color = System.Drawing.Color.Orange;
        using DisplayMaterial material = pipe.SetupDisplayMaterial(color);
        switch (geom)
        {
          case SubD subd:
            pipe.DrawSubDShaded(subd, material);
            pipe.DrawSubDWires(subd, System.Drawing.Color.Black, m_thickness);
            break;
          case Brep brep:
            {
              // Zebra applies only to Breps and meshes; every other kind ignores the flag.
              if (m_zebra) pipe.DrawZebraPreview(brep, color);
              else
              {
                pipe.DrawBrepShaded(brep, material);
                pipe.DrawBrepWires(brep, System.Drawing.Color.Black);
              }
              break;
            }
          // Surface also catches subclasses such as Extrusion and NurbsSurface.
          case Surface surface:
            pipe.DrawSurface(surface, color, m_thickness);
            break;
          case Mesh mesh:
            {
              if (m_zebra) pipe.DrawZebraPreview(mesh, color);
              else
              {
                pipe.DrawMeshShaded(mesh, material);
                pipe.DrawMeshWires(mesh, System.Drawing.Color.Black);
              }
              break;
            }
          case PointCloud pc:
            pipe.DrawPointCloud(pc, 2);
            break;
          case Curve curve:
            pipe.DrawCurve(curve, color);
            break;
          case AnnotationBase annotation:
            pipe.DrawAnnotation(annotation, color);
            break;
          case TextDot dot:
            pipe.DrawDot(dot, color, System.Drawing.Color.Black, color);
            break;
          case Hatch hatch:
            pipe.DrawHatch(hatch, color, color);
            break;
          case Light light:
            pipe.DrawLight(light, color);
            break;
        }
      }

      #endregion
      #region Utilities

      protected bool TryGetGeometry(out GeometryBase? geom)
      {
        geom = null;
        // Lookup order is a geometry value, then a document object's geometry, then a Guid found
        // in the active document; the first match wins. A Guid with no active document or no
        // matching object yields false.
        if (m_expr?.Value.TryGetValue(out GeometryBase value) ?? false)
        {
          geom = value;
          return true;
        }
        if (m_expr?.Value.TryGetValue(out RhinoObject obj) ?? false)
        {
          geom = obj.Geometry;
          return true;
        }
        if (m_expr?.Value.TryGetValue(out Guid id) ?? false)
        {
          RhinoObject? rhobject = RhinoDoc.ActiveDoc?.Objects.FindId(id);
          if (rhobject is not null)
          {
            geom = rhobject.Geometry;
            return true;
          }
        }
        return false;
      }

      #endregion
      #region IDisposable

      public void Dispose()
      {
        // Unbinds from every viewport and stops drawing. GeometryPreview.Dispose calls this.
        UnbindAll();
        Enabled = false;
        GC.SuppressFinalize(this);
      }

      #endregion
    }
    /// <summary>
    /// Rhino viewport control, 200 by 200, that hosts one GeometryConduit for a single expression.
    /// </summary>
    protected class GeometryPreview : ViewportControl
    {
      #region Fields

      protected readonly GeometryConduit m_conduit;
      protected readonly Theme m_theme;

      #endregion
      #region Constructors

      public GeometryPreview(IExecExprItem expr, Theme theme)
      {
        m_theme = theme;
        // The conduit binds to this control's own viewport.
        m_conduit = new(Viewport, expr, theme);

        Size = new(200, 200);
      }

      #endregion

      public void SetZebra(bool zebra)
      {
        m_conduit.SetZebra(zebra);
        Refresh();
      }

      protected void Zoom()
      {
        // Frames the geometry in shaded mode with no grid or axes, using a 50 mm perspective lens.
        // The view direction is (-1, 1, -1), so the camera sits above the target on its +x, -y
        // side. The view is centered on, and zoomed to, the geometry's box.
        RhinoViewport viewport = Viewport;
        BoundingBox bbox = m_conduit.GetBoundingBox();
        viewport.Name = "Preview";
        viewport.DisplayMode = DisplayModeDescription.GetDisplayMode(DisplayModeDescription.ShadedId);
        viewport.ConstructionAxesVisible = false;
        viewport.ConstructionGridVisible = false;

        viewport.ChangeToPerspectiveProjection(true, 50);
        viewport.SetCameraDirection(new Vector3d(-1, 1, -1), false);
        viewport.SetCameraTarget(bbox.Center, true);
        viewport.ZoomBoundingBox(bbox);
        Refresh();
      }
      protected override void OnShown(EventArgs e)
      {
        base.OnShown(e);
        // Framing is redone each time the control is shown.
        Zoom();
      }

      protected override void Dispose(bool disposing)
      {
        // Disposing the conduit unbinds it from this viewport before the control itself goes away.
        if (disposing) m_conduit.Dispose();
        base.Dispose(disposing);
      }
    }
    /// <summary>
    /// Floating card whose location, visibility and expression come from an IEditorExprCard model.
    /// Each time it is shown, its content is a new GeometryPreview.
    /// </summary>
    protected class ExprCard : CardForm
    {
      #region Fields

      protected IExecExprItem? m_expr;
      protected GeometryPreview? m_preview;
      protected bool m_zebra;

      #endregion

      #region Properties

      public bool Zebra
      {
        get => m_zebra;
        set
        {
          // Acts only on a new value. The flag goes straight to the live preview, if one exists.
          if (m_zebra != value)
          {
            m_zebra = value;
            m_preview?.SetZebra(value);
            OnPropertyChanged(nameof(Zebra));
          }
        }
      }

      public BindableBinding<ExprCard, IExecExprItem?> ExprBinding => new(this, Binding.Property<IExecExprItem?>(nameof(Expr)));
      public IExecExprItem? Expr
      {
        get => m_expr;
        set { m_expr = value; OnPropertyChanged(nameof(Expr)); }
      }

      #endregion
      #region Constructors

      public ExprCard(Window? owner) : base(owner)
      {
        // Places the card above the given point. For a 200-high card, a point of (300, 500) gives
        // a location of (300, 300), so the bottom edge sits on the point. Skipped while the size
        // is still empty.
        IndirectBinding<Point> viewportLocationBinding = Binding.Delegate<ExprCard, Point>(null, delegate (ExprCard c, Point p)
        {
          if (Size == Size.Empty) return;
          Location = new(p.X, p.Y - Size.Height);
        });
        this.BindDataContext(viewportLocationBinding, Binding.Property((IEditorExprCard m) => m.Location), DualBindingMode.TwoWay);

        // Reading returns the card's Visible. Writing goes through OnVisibleChanged, so the
        // preview is built or torn down together with visibility.
        IndirectBinding<bool> visibleBinding = Binding.Delegate<ExprCard, bool>(c => c.Visible, delegate (ExprCard c, bool p) { OnVisibleChanged(p); return; });
        this.BindDataContext(visibleBinding, Binding.Property((IEditorExprCard m) => m.Visible), DualBindingMode.TwoWay);
        ExprBinding.BindDataContext<IEditorExprCard>(m => m.ExprItem);

        Size = new(200, 200);
      }

      protected void OnVisibleChanged(bool visible)
      {
        // Showing always builds a fresh preview for the current expression and theme. Hiding
        // clears the field and Content before disposing the old preview, so the card never holds a
        // disposed control.
        if (visible)
        {
          m_preview = new(m_expr, Theme);
          Content = m_preview;
          Visible = true;
        }
        else
        {
          Visible = false;
          GeometryPreview? tmp = m_preview;
          m_preview = null;
          Content = null;
          tmp?.Dispose();
        }
      }

      #endregion
    }

    #endregion

    #region Cells

    /// <summary>
    /// Paints one tree row and tracks where the pointer is: over the whole row, the preview hitbox
    /// or the pin hitbox. Hover state decides both which icons are chosen and what a click does.
    /// </summary>
    protected class ItemDrawable : TreeItemDrawable<IScopeItem>
    {
      #region Fields

      protected IEditorExprCard? m_exprCardVM;
      protected string? m_pinTooltip;

      protected RectangleF m_previewHitbox = RectangleF.Empty;
      protected RectangleF m_pinHitbox = RectangleF.Empty;
      protected bool m_previewHover;
      protected bool m_pinHover;
      protected bool m_itemHover;

      #endregion

      #region Properties

      public BindableBinding<ItemDrawable, IEditorExprCard?> ExprCardBinding => new(this, Binding.Property<IEditorExprCard?>(nameof(ExprCard)));
      public IEditorExprCard? ExprCard
      {
        get => m_exprCardVM;
        set { m_exprCardVM = value; OnPropertyChanged(nameof(ExprCard)); }
      }

      public BindableBinding<ItemDrawable, string?> PinTooltipBinding => new(this, Binding.Property<string?>(nameof(PinTooltip)));
      public string? PinTooltip
      {
        get => m_pinTooltip;
        set
        {
          // Null is stored as an empty string, and a repaint only follows a real change.
          string tip = value ?? string.Empty;
          if (m_pinTooltip != tip)
          {
            m_pinTooltip = tip;
            OnPropertyChanged(nameof(PinTooltip));
            Invalidate();
          }
        }
      }

      #endregion
      #region Constructors

      public ItemDrawable(TreeGridView tree) : base(tree)
      {
        // Each item property bound below triggers a repaint when it changes; the delegate ignores
        // the value it receives.
        IndirectBinding<bool> m_refreshBinding = Binding.Delegate<ItemDrawable, bool>(null, delegate (ItemDrawable d, bool v) { Invalidate(); });

        var isPinnedBinding = Binding.Property((IExecExprItem m) => m.IsPinned);
        this.BindDataContext(m_refreshBinding, isPinnedBinding);
        var hadModifiedBinding = Binding.Property((IExecExprItem m) => m.IsModified);
        this.BindDataContext(m_refreshBinding, hadModifiedBinding);
        var showTypesBinding = Binding.Property((IExecExprItem m) => m.ShowTypes);
        this.BindDataContext(m_refreshBinding, showTypesBinding);
        var showFullTypesBinding = Binding.Property((IExecExprItem m) => m.ShowFullTypes);
        this.BindDataContext(m_refreshBinding, showFullTypesBinding);
        var canPreviewBinding = Binding.Property((IExecExprItem m) => m.CanPreview);
        this.BindDataContext(m_refreshBinding, canPreviewBinding);
        var showSequenceItemsBinding = Binding.Property((IExecExprItem m) => m.ExpandedSequence);
        this.BindDataContext(m_refreshBinding, showSequenceItemsBinding);
        var expandedBinding = Binding.Property((IExecExprItem m) => m.Expanded);
        this.BindDataContext(m_refreshBinding, expandedBinding);

        var showSlotTypesBinding = Binding.Property((ISlotItem m) => m.ShowSlotTypes);
        this.BindDataContext(m_refreshBinding, showSlotTypesBinding);
      }

      #endregion
      #region Events

      protected override void OnSizeChanged(EventArgs e)
      {
        base.OnSizeChanged(e);
        // A resized row recomputes hover from the current mouse position instead of waiting for
        // the next move. Rows without data clear all hover flags.
        if (Size.Width > 0 && Size.Height > 0)
        {
          if (DataContext is not null)
          {
            PointF mp = Mouse.Position;
            PointF sp = PointFromScreen(mp);
            m_previewHover = m_previewHitbox.Contains(sp);
            m_pinHover = m_pinHitbox.Contains(sp);
            m_itemHover = Bounds.Contains((Point)sp);
          }
          else
          {
            m_pinHover = false;
            m_previewHover = false;
            m_itemHover = false;
          }
        }
      }
      protected override void OnMouseMove(MouseEventArgs e)
      {
        base.OnMouseMove(e);
        m_itemHover = true;

        // Preview
        m_previewHover = m_previewHitbox.Contains(e.Location);
        // The preview card is requested only for previewable expression rows, anchored at the
        // preview hitbox's top-left in screen coordinates. Otherwise it is hidden.
        if (m_previewHover && Item is IExecExprItem ei && ei.CanPreview is true)
        {
          Point p = (Point)PointToScreen(m_previewHitbox.TopLeft);
          m_exprCardVM?.Show(p, ei);
        }
        else m_exprCardVM?.Hide();

        // Pinning
        m_pinHover = m_pinHitbox.Contains(e.Location);
        // Over the pin spot, a row with a message shows a tip card just below the row at the
        // hitbox's right edge. Otherwise the pin tooltip is used over the pin spot, and the item
        // description elsewhere.
        if (m_pinHover && ((IExpandable)Item)?.HasMessage is true)
        {
          Point p = (Point)PointToScreen(new(m_pinHitbox.Right, Size.Height + 5));
          m_tipCardVM?.Show(p, new MessageTipVM(Item));
        }
        else if (m_pinHover)
        {
          ToolTip = m_pinTooltip;
          m_tipCardVM?.Hide();
        }
        else
        {
          ToolTip = ((IDebugItem)Item)?.Description;
          m_tipCardVM?.Hide();
        }

        // Redraw Icons
        Invalidate();
      }
      protected override void OnMouseLeave(MouseEventArgs e)
      {
        base.OnMouseLeave(e);

        // Clear Events
        m_exprCardVM?.Hide();
        // Leaving the row hides both cards and clears every hover flag, so no icon stays
        // highlighted.
        m_tipCardVM?.Hide();

        // Clear Hover
        m_pinHover = false;
        m_previewHover = false;
        m_itemHover = false;

        // Reset Tooltips
        ToolTip = null;

        // Redraw Icons
        Invalidate();
      }
      protected override void OnMouseDown(MouseEventArgs e)
      {
        base.OnMouseDown(e);
        // Presses on the preview or pin spot are marked handled, so they are not processed
        // further.
        if (m_itemHover && (m_previewHover || m_pinHover)) e.Handled = true;
      }
      protected override void OnMouseUp(MouseEventArgs e)
      {
        base.OnMouseUp(e);
        // Actions fire on release, and only for expression rows without a message. Preview wins
        // when both spots are hovered and the item can preview; otherwise a release over the pin
        // spot flips IsPinned.
        if (m_itemHover is true && Item is IExecExprItem ei && !ei.HasMessage)
        {
          if (ei.CanPreview && m_previewHover) ei?.TogglePreview();
          else if (m_pinHover) ei.IsPinned = !ei.IsPinned;
        }

        // Redraw Icons
        Invalidate();
      }

      #endregion
      #region Drawing

      protected bool TryGetIcon(IExecExprItem ei, out Icon? icon)
      {
        // Toggled style marks the pin spot as hovered.
        IconStyle style = m_pinHover ? IconStyle.Toggled : IconStyle.Default;

        // Pinning
        if (m_itemHover is true && !ei.HasMessage)
        {
          Icons t = ei.IsPinned ? Icons.ExprUnpin : Icons.ExprPin;
          return Theme.TryGetIcon(t, out icon, style);
        }

        // Default
        return TryGetIcon(ei, out icon, style);
      }
      protected bool TryGetIcon(IExecExprItem ei, out Icon? icon, IconStyle style)
      {
        // ValueKind
        Icons c = ei.Value.Kind switch
        {
          ExecValueKind.Errored => ei.IsPinned ? Icons.ExprErroredPinned : Icons.ExprErrored,
          ExecValueKind.Missing => ei.IsPinned ? Icons.ExprMissingPinned : Icons.ExprMissing,
          _ => ei.IsPinned ? (ei.IsModified ? Icons.ExprPinnedModified : Icons.ExprPinned) : (ei.IsModified ? Icons.ExprModified : Icons.ExprPin)
        };
        // Errored and Missing values have their own icons. Any other kind is chosen by pin and
        // modified state: pinned and modified gives ExprPinnedModified, while neither gives
        // ExprPin.
        return Theme.TryGetIcon(c, out icon, style);
      }
      protected bool TryGetIcon(IScopeItem item, out Icon? icon)
      {
        // Module-private scopes get the private icon; every other scope kind gets the global one.
        Icons i = item.ScopeKind is ScopeItemKind.ModulePrivate ? Icons.ScopePrivate : Icons.ScopeGlobal;
        return Theme.TryGetIcon(i, out icon);
      }
      protected bool TryGetIcon(ISlotItem item, out Icon? icon)
      {
        icon = null;
        // Only writable slots get an icon; others return false with a null icon.
        if (!item.Slot.Id.Access.HasFlag(ExecSlotAccess.Writable)) return false;
        return Theme.TryGetIcon(Icons.ScopeStatic, out icon);
      }

      #endregion
    }
    /// <summary>
    /// Holds the values every row shares and creates one ItemDrawable per row.
    /// </summary>
    protected class ItemCell : TreeItemCell<ItemDrawable, IScopeItem>
    {
      #region Fields

      protected IEditorExprCard? m_exprCard;
      protected string? m_pinTooltip;

      #endregion

      #region Properties

      public IEditorExprCard? ExprCard
      {
        get => m_exprCard;
        set { m_exprCard = value; OnPropertyChanged(nameof(ExprCard)); }
      }

      public string? PinTooltip
      {
        get => m_pinTooltip;
        set
        {
          string tip = value ?? string.Empty;
          // Null becomes empty, and change notice fires only on a real change. The drawables
          // repaint through their own PinTooltip setter.
          if (m_pinTooltip != tip)
          {
            m_pinTooltip = tip;
            OnPropertyChanged(nameof(PinTooltip));
          }
        }
      }

      #endregion

      public ItemCell(TreeGridView tree) : base(tree)
      { }

      protected override ItemDrawable CreateDrawable()
      {
        return new ItemDrawable(m_tree);
      }
      protected override void BindDrawable(ItemDrawable drawable, CellEventArgs args)
      {
        // Binds each drawable's expression card, pin tooltip and card to this cell, so setting
        // them once on the cell reaches every row.
        base.BindDrawable(drawable, args);

        drawable.ExprCardBinding.Bind(this, t => t.ExprCard);
        drawable.PinTooltipBinding.Bind(this, t => t.PinTooltip);
        drawable.CardBinding.Bind(this, t => t.Card);
      }
    }

    #endregion
  }
}
