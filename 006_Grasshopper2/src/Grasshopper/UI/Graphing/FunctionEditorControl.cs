/*
 * Hosts a function graph editor as a control by wrapping a FunctionEditorBase and forwarding
 * input, drawing, sizing, window selection, context menus and drag-and-drop to it. Changes raised
 * by the wrapped editor cause a repaint and are re-raised as this control's own events, with this
 * control as sender. Three floating buttons either toggle the editor's grid and grip snapping or
 * open a separate details window. The snap icons are refreshed whenever the editor reports a
 * snapping change. List-style members and the create, delete and frame settings pass straight
 * through to the wrapped editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Types;
using Grasshopper.Types.Functions;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Flex.Menu;
using Grasshopper.UI.Grip;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Icon.Generation;
using Grasshopper.UI.Icon.Vector;
using Grasshopper.UI.Icon.XAML;
using Grasshopper.UI.Text;

namespace Grasshopper.UI.Graphing
{
  /// <summary>
  /// Represents the realtime graphing panel inside Grasshopper.
  /// </summary>
  public sealed class FunctionEditorControl : FlexControl
  {
    #region [Fields]

    /// <summary>
    /// Holds the function data, selection and snapping state; every public property and method of
    /// this control reads or writes through it.
    /// </summary>
    private readonly FunctionEditorBase _base;

    /// <summary>
    /// Icon states 0 and 1 track a snap flag being off and on, set in the constructor and in the
    /// snapping-change handler.
    /// </summary>
    private readonly IIcon _gridSnapIcon = StandardIcons.GridSnap(SpecialColour.Foreground);
    private readonly IIcon _gripSnapIcon = StandardIcons.Magnet(SpecialColour.Foreground, Eto.Drawing.Colors.Crimson);
    private readonly IIcon _treeGridIcon = AbstractIcon.FromName("FunctionEditorDetails");

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="FunctionEditorControl"/> class.
    /// </summary>
    public FunctionEditorControl()
    {
      this.AllowPan          = false;
      this.AllowZoom         = false;
      this.ResizeBehaviour   = ContentResizeBehaviour.RetainOrigin;

      _base = new FunctionEditorBase();

      // No snapping change has fired yet, so the icons are first matched to the editor's starting
      // flags here.
      _gridSnapIcon.MoveState(_base.SnapToGrid ?  1 : 0);
      _gripSnapIcon.MoveState(_base.SnapToGrips ? 1 : 0);

      // Each editor change repaints the control and is re-raised with this control as sender, so
      // listeners never receive the inner editor as sender.
      _base.FunctionsChanged += (sender, e) =>
      {
        this.Invalidate();
        FunctionsChanged?.Invoke(this, e);
      };

      _base.DisplayChanged += (sender, e) =>
      {
        this.Invalidate();
        DisplayChanged?.Invoke(this, e);
      };

      _base.SnappingContextChanged += (sender, e) =>
      {
        _gridSnapIcon.MoveState(_base.SnapToGrid ?  1 : 0);
        _gripSnapIcon.MoveState(_base.SnapToGrips ? 1 : 0);

        this.Invalidate();
      };

      // The editor takes part in responsive input in control coordinates, the same space as the
      // e.ControlPoint the hover handler passes to ElementAt.
      this.RegisterIResponsive(_base, CoordinateSystem.Control);

      this.Draw += this.DrawHandler;

      this.KeyDown     += this.KeyDownHandler;
      this.MouseDown   += this.MouseDownHandler;
      this.MouseHover  += this.MouseHoverHandler;

      // Drops are handled only by DragEnterHandler and DragDropHandler, and both require
      // AllowCreate.
      this.AllowDrop   =  true;

      this.DragEnter   += this.DragEnterHandler;
      this.DragDrop    += this.DragDropHandler;

      this.SizeChanged += this.SizeChangedHandler;

      this.WindowSelection    += this.WindowSelectionHandler;
      this.PopulateContextMenu += this.PopulateMenuHandler;
    }

    /// <summary>
    /// ElementAt returns the function family under the pointer and, if one was hit, the argument
    /// there. Vector grips list their coordinates, scalar arguments their value and limits. If
    /// neither matches but a family was hit, a general function tooltip is shown; otherwise nothing
    /// is shown.
    /// </summary>
    private void MouseHoverHandler(object sender, MouseHoverEventArgs e)
    {
      var record = _base.ElementAt(e.ControlPoint);
      var family = record.Item1;
      var nomen  = record.Item2;

      if (nomen != null)
      {
        if (nomen.AsVector(out VectorArgument vectorArgument))
        {
          var name = family.Nomen.Name + ": ";
          // An argument without a name falls back to its index, giving the family name followed by
          // ": 2" for index 2.
          name += vectorArgument.Nomen?.Name ?? vectorArgument.Index.ToString();

          var info = vectorArgument.Nomen?.Info;
          // Arguments with no description of their own get one generated by the editor from the
          // grip and its family.
          if (String.IsNullOrWhiteSpace(info))
            info = _base.DescribeGrip(vectorArgument, family);

          // The format keeps at least one and at most eleven decimals, so 2 shows as x=2.0 and
          // 0.25 as x=0.25.
          Tooltip.Frame.Show(family.Icon, name, info,
            new LazyStrings($"x={vectorArgument.Location.X:0.0##########}"),
            new LazyStrings($"y={vectorArgument.Location.Y:0.0##########}"));
          return;
        }

        if (nomen.AsScalar(out ScalarArgument scalarArgument))
        {
          Tooltip.Frame.Show(
            family.Icon,
            family.Nomen.Name + ": " + scalarArgument.Nomen.Name,
            scalarArgument.Nomen.Info,
            new LazyStrings("value=" + scalarArgument.Number.FormatValue(scalarArgument.Number.Value)),
            new LazyStrings("lower=" + scalarArgument.Number.FormatValue(scalarArgument.Number.Lower)),
            new LazyStrings("upper=" + scalarArgument.Number.FormatValue(scalarArgument.Number.Upper)));
          return;
        }
      }

      if (family != null)
      {
        var notation = family.Function.Notation;
        // An empty notation is turned into null, so an empty and a missing notation reach the
        // tooltip the same way.
        if (String.IsNullOrEmpty(notation))
          notation = null;

        Tooltip.Frame.Show(family.Icon, family.Nomen.Name + " function.", family.Nomen.Info, new LazyStrings(notation));
      }
    }

    #region [Properties]

    public event EventHandler<FunctionsChangedEventArgs> FunctionsChanged;
    public event EventHandler<EventArgs> DisplayChanged;

    protected override void CreateFloatingButtons()
    {
      FloatingButtons.Add(FloatingPosition.TopLeft,  "Grid Snap", "Snap to the visible grid units.",    null, _gridSnapIcon, GridSnapClickHandler);
      FloatingButtons.Add(FloatingPosition.TopLeft,  "Grip Snap", "Snap to the visible function grips.", null, _gripSnapIcon, GripSnapClickHandler);
      FloatingButtons.Add(FloatingPosition.TopRight, "Details",   "Show the details panel containing all function grips.", null, _treeGridIcon, DetailsClickHandler);
    }

    private Response GridSnapClickHandler(FloatingButton button, MouseEventArgs e)
    {
      // Only flips the flag; the icon update and repaint come from the SnappingContextChanged
      // handler in the constructor, when the editor raises that event.
      _base.SnapToGrid = !_base.SnapToGrid;
      return Response.Handled;
    }

    private Response GripSnapClickHandler(FloatingButton button, MouseEventArgs e)
    {
      _base.SnapToGrips = !_base.SnapToGrips;
      return Response.Handled;
    }

    private Response DetailsClickHandler(FloatingButton button, MouseEventArgs e)
    {
      // Each click opens a new modeless window on the same editor, so several detail views can be
      // open at once.
      var treeGridViewer = new FunctionTreeGridView(_base);

      var form = new Form();
      form.Title   = "Function Editor Detail View";
      form.Content = treeGridViewer;
      form.Owner   = ParentWindow;
      form.Width   = 400;
      form.Height  = 600;
      form.Show();

      return Response.Handled;
    }

    public bool AllowCreate
    {
      get { return _base.AllowCreate; }
      set { _base.AllowCreate = value; }
    }

    public bool AllowDelete
    {
      get { return _base.AllowDelete; }
      set { _base.AllowDelete = value; }
    }

    public void SetFrameLimits(double x0, double x1, double y0, double y1)
    {
      _base.SetFrameLimits(x0, x1, y0, y1);
    }

    public Eto.Forms.FrameF EditorFrame
    {
      get { return _base.Frame; }
    }

    public FunctionUi this[int index] => _base[index];

    public int Count => _base.Count;

    public void Add(FunctionUi function)
    {
      _base.Add(function);
    }

    public void Remove(FunctionUi function)
    {
      _base.Remove(function);
    }

    #endregion

    #region [Utility Functions]

    private void KeyDownHandler(object sender, Eto.Forms.KeyEventArgs e)
    {
      // Backspace and Delete both delete the current selection.
      if (e.Key == Keys.Backspace || e.Key == Keys.Delete)
        _base.DeleteSelection();
    }

    private void MouseDownHandler(object sender, Eto.Forms.MouseEventArgs e)
    {
      // Window selection starts only when exactly the primary button is pressed; any other button
      // or button combination returns early.
      if (e.Buttons != Eto.Forms.MouseButtons.Primary)
        return;

      BeginWindowSelect();
    }

    private void WindowSelectionHandler(object sender, WindowSelectionEventArgs e)
    {
      _base.WindowSelectionHandler(e);
    }

    private void PopulateMenuHandler(object sender, PopulateContextMenuEventArgs e)
    {
      _base.PopulateMenu(e.MouseEvent.Location, e.Menu);
    }

    private void SizeChangedHandler(object sender, EventArgs e)
    {
      var inner = InnerBounds;
      // Empty inner bounds are skipped, so the editor frame is never set to an empty rectangle.
      if (inner.IsEmpty)
        return;

      _base.SetFrameBoundary(inner);
    }

    private void DrawHandler(object sender, ControlDrawEventArgs e)
    {
      _base.Draw(e.Graphics.ControlContext, DrawWindowSelectionFill, DrawWindowSelectionEdge);
    }

    #endregion

    #region [Drag 'n Drop]

    /// <summary>
    /// Accepts drag data only when its text parses as a Guid that resolves to a type which is a
    /// kind of Function. Any failed step returns null, and both drag handlers treat null as a
    /// refusal.
    /// </summary>
    private Type ResolveDropType(Eto.Forms.DataObject data)
    {
      if (!data.ContainsText)
        return null;

      if (!Guid.TryParse(data.Text, out var guid))
        return null;

      var type = GrasshopperIO.IO.ResolveType(guid);
      if (type == null)
        return null;

      if (!type.IsKindOf(typeof(Function)))
        return null;

      return type;
    }

    private void DragEnterHandler(object sender, Eto.Forms.DragEventArgs e)
    {
      // When creation is not allowed, the drop is refused.
      e.Effects = Eto.Forms.DragEffects.None;
      // Effects was reset to None just before, so each early return refuses the drop.
      if (!this.AllowCreate)
        return;

      // Accepted drops use the Link effect, so the drag source must permit it.
      if (!e.AllowedEffects.HasFlag(Eto.Forms.DragEffects.Link))
        return;

      if (this.ResolveDropType(e.Data) != null)
        e.Effects = Eto.Forms.DragEffects.Link;
    }

    private void DragDropHandler(object sender, Eto.Forms.DragEventArgs e)
    {
      // Both checks are repeated here instead of relying on the outcome of DragEnter.
      if (!this.AllowCreate)
        return;

      var type = this.ResolveDropType(e.Data);
      if (type == null)
        return;

      _base.InsertNewFunction(type);
    }

    #endregion
  }
}
