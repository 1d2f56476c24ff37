/*
 * Lays out, draws and handles input for a parameter's capsule that holds an embedded control, to
 * be drawn by a subclass. Layout builds a horizontal stack of five slots: an unused modifier slot,
 * the name, an optional editor button, the hosted control area and a resize grip. The stack's
 * height is VerticalUnits times 20 pixels. Mouse and key events are routed by which slot they hit.
 * Events in the host area go to the virtual Host* hooks, and drags on the grip change the hosting
 * width or the vertical units. The snapshot in _state ties a press to the later moves and release.
 * Width and unit count are stored in the owner's CustomValues, so they persist with the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.Graphics;
using Grasshopper.UI;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Primitives;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Tooltip;
using Grasshopper.Undo;
using Grasshopper.Undo.Actions;


namespace Grasshopper.Parameters.Special
{
  /// <summary>
  /// Subclasses supply DrawHostedControl and may override the Host* hooks, ShowUi,
  /// HostingBoundsChanged and the sizing limits; a hook returning Capture keeps later moves, keys
  /// and releases flowing to it until it returns Release.
  /// </summary>
  public abstract class UserInputAttributes<T> : ParameterAttributes<T>, IResizableAttributes, ICursorAwareAttributes, IResponsiveAttributes where T : IParameter
  {
    /// <summary>
    /// Always kept within the range enforced by the VerticalUnits setter; each unit is 20 pixels of
    /// capsule height.
    /// </summary>
    int _verticalUnits;
    /// <summary>
    /// NaN means no width has been chosen yet; the first Layout replaces it with a default.
    /// </summary>
    float _hostingWidth;

    protected abstract void DrawHostedControl(Context context, Skin skin, RectangleF bounds);

    /// <summary>
    /// Snapshot taken at mouse-down, so drags are computed from the press position rather than step
    /// by step, and so the undo action is created before anything changes.
    /// </summary>
    class State
    {
      public State(Mode mode, PointF mouse, UserInputAttributes<T> atts)
      {
        Mode         = mode;
        MouseDown    = mouse;
        PivotDown    = atts.Pivot;
        BoundsDown   = atts.Bounds;
        HostingWidth = atts.HostingWidth;
        VerticalUnits= atts.VerticalUnits;
        // Created at the press but only pushed onto the document's undo stack on release, and only
        // if width or units actually changed.
        Undo         = new ResizeAction(atts.Owner);
      }

      public Mode Mode { get; }
      public PointF MouseDown { get; }
      public PointF PivotDown { get; }
      public int VerticalUnits { get; }
      public float HostingWidth { get; }
      public RectangleF BoundsDown { get; }

      public Grasshopper.Undo.Action Undo { get; }
    }

    State _state;

    private enum Mode
    {
      None,
      Host,
      ResizeWidth,
      ResizeTop,
      ResizeBottom
    }

    protected UserInputAttributes(T owner, int verticalUnits = 1) 
      : base(owner)
    {
      // The editor button is shown only when the runtime type reimplements ShowUi, as reported by
      // IsReimplemented.
      ShowUiButton  = GetType().IsReimplemented("ShowUi");
      Stack         = StackF.CreateFromTopLeft(PointF.Empty, 0f, new float[4]);

      // Assigns the field directly so that a missing stored width stays NaN and is not written
      // back; Layout later sizes it.
      _hostingWidth = (float)owner.CustomValues.Get("HostingWidth", double.NaN);
      // Goes through the setter, so a stored or default value is clamped and persisted.
      VerticalUnits = owner.CustomValues.Get("VerticalUnits", verticalUnits);
    }

    public override bool HasInlet  => false;
    public override bool HasOutlet => true;
    public override PointF Inlet => Bounds.MiddleLeft;
    public override PointF Outlet => Bounds.MiddleRight;
    public StackF Stack { get; private set; }

    RectangleF ResizeBarTop
    {
      get
      {
        var host   = Stack[4];
        // A third of the grip height, capped at 20 and truncated; with 2 units and thickness 2 the
        // grip is 42 high, giving 14-pixel bars.
        int height = (int)Math.Min(host.Height / 3, 20);
        return new RectangleF(host.Left, host.Top, host.Width, height);
      }
    }

    RectangleF ResizeBarBottom
    {
      get
      {
        var host   = Stack[4];
        int height = (int)Math.Min(host.Height / 3, 20);
        return new RectangleF(host.Left, host.Bottom - height, host.Width, height);
      }
    }

    public virtual int MinimumHostingWidth => 100;
    public virtual bool AllowVerticalResize => false;
    public virtual int MaximumHeightUnits => 10;

    public bool ShowUiButton { get; }
    public int VerticalUnits
    {
      get { return _verticalUnits; }
      set
      {
        // With vertical resizing the minimum is 2, otherwise 1; the maximum is MaximumHeightUnits
        // but never below 2, so the default range is 1 to 10.
        value = value.Clip(AllowVerticalResize ? 2 : 1, Math.Max(MaximumHeightUnits, 2));
        if (_verticalUnits == value)
          return;

        _verticalUnits = value;
        Owner.CustomValues.Set("VerticalUnits", value);

        Invalidate();
      }
    }

    private float HostingWidth
    {
      get { return _hostingWidth; }
      set
      {
        // A NaN assignment is always stored and persisted; other values are written only when they
        // differ.
        if (!float.IsNaN(value) && _hostingWidth.Equals(value))
          return;

        _hostingWidth = value;
        Owner.CustomValues.Set("HostingWidth", (double)value);
      }
    }

    #region IResizableAttributes

    SizeF IResizableAttributes.Size
    {
      get { return new SizeF(HostingWidth, VerticalUnits * 20); }
      set
      {
        // Height is truncated to whole units, so 65 becomes 3 before clamping; both setters
        // persist their values.
        VerticalUnits = (int)(value.Height / 20);
        HostingWidth = value.Width;
        Invalidate();
      }
    }

    #endregion

    /// <summary>
    /// Moving keeps the layout shape, so bounds and stack are shifted directly and the host is told
    /// its new rectangle before the next full Layout.
    /// </summary>
    protected override void PivotMoved(PointF oldPivot, PointF newPivot)
    {
      float dx                      = newPivot.X - oldPivot.X;
      float dy                      = newPivot.Y - oldPivot.Y;
      Bounds                        = Bounds.Move(dx, dy);
      // The stack may still be the empty one from the constructor, before any layout.
      if (Stack.Count > 0) // may be invalid
      {
        Stack = Stack.Move(dx, dy);
        HostingBoundsChanged(Stack[3]);
      }
      Invalidate();
    }

    bool _layoutValid = false;
    public override void Invalidate()
    {
      _layoutValid = false;
    }

    public override void Layout(Shape shape)
    {
      if (_layoutValid)
        return;

      // Marked valid before the work so the recursive call below runs once and then stops.
      _layoutValid                        = true;

      Editor.Instance?.Canvas._layoutProcess.Start();

      var oldHost                         = (Stack.Count > 4)
                                          ? Stack[3]
                                          : RectangleF.Empty;

      // First layout: lay out at the minimum width, then widen the host until the whole capsule is
      // 240 wide. For example, name 40 plus host 100 plus a 16 grip gives 156, so 84 is added and
      // the width becomes 184.
      if (float.IsNaN(HostingWidth))
      {
        HostingWidth = MinimumHostingWidth;
        _layoutValid = false;
        Layout(shape);
        var needed                = 240f - Bounds.Width;
        if (needed <= 0f)
          return;

        // Execution continues below so the stack is rebuilt with the widened host.
        HostingWidth             += needed;
      }

      // Compute sizes.
      var modsSize              = ComputeModsSize();
      var nameSize              = ComputeNameSize(shape);
      var butnSize              = ComputeButnSize();
      var hostSize              = ComputeHostSize();
      var gripSize              = ComputeGripSize(shape);

      var pivot                 = Pivot.Round();
      int canvasPxHeight        = VerticalUnits * 20;

      // Adjust stack.
      Stack                     = StackF.CreateFromTopLeft(pivot, modsSize, nameSize, butnSize, hostSize, gripSize)
                                        .WithVertical(pivot.Y, canvasPxHeight + shape.Thickness);
      // Adjust bounds.
      Bounds                    = Stack.Bounds;

      // Notify of bounds change.
      if (Stack[3] != oldHost)
        HostingBoundsChanged(Stack[3]);

      Editor.Instance?.Canvas._layoutProcess.Stop();
    }

    SizeF ComputeModsSize()
    {
      return SizeF.Empty;
    }
    SizeF ComputeNameSize(Shape shape)
    {
      string name = Owner.DisplayName;
      // A null display name measures as empty, so the width floors at 40.
      var size    = shape.FontWord.ToEtoFont().MeasureString(name ?? string.Empty);

      size        = size.Ceiling();
      // Height is ignored here because WithVertical sets the vertical extent for every slot.
      size.Height = 0;
      size.Width += 8;
      size.Width  = Math.Max(size.Width, 40);

      return size;
    }
    SizeF ComputeButnSize()
    {
      if (!ShowUiButton)
        return SizeF.Empty;

      return new SizeF(14, 0);
    }
    SizeF ComputeHostSize()
    {
      // A stored width below the minimum is kept but drawn at the minimum, so narrowing past it
      // stops visually.
      return new SizeF(Math.Max(HostingWidth, MinimumHostingWidth), 0);
    }
    SizeF ComputeGripSize(Shape shape)
    {
      // Wide enough to clear the larger right-hand corner radius plus 10 pixels for the grip.
      return new SizeF(Math.Max(shape.Corners.UpperRight, shape.Corners.LowerRight) + 10f, 0);
    }

    protected virtual void HostingBoundsChanged(RectangleF newBounds) { }

    protected RectangleF HostingBounds => Stack.Count < 4 ? RectangleF.Empty : Stack[3];

    protected virtual void ShowUi() { }

    #region Responsiveness

    public ResponsiveAttributesState ResponsiveState { get; set; }
    Response IResponsiveAttributes.RespondToMouseDown(MouseEventArgs args)
    {
      // Any press discards an earlier drag or capture.
      _state = null;

      if (ShowUiButton)
      {
        // The button is checked before the mouse button is, so any mouse button opens the editor.
        if (Stack[2].Contains(args.Location, 0f))
        {
          ShowUi();
          return Response.Handled;
        }
      }

      if (args.Buttons == MouseButtons.Primary)
      {
        if (Stack[4].Contains(args.Location, 0f))
        {
          // Bars exist only when vertical resizing is allowed; the rest of the grip resizes width.
          if (AllowVerticalResize && ResizeBarTop.Contains(args.Location, 0f))
            _state = new State(Mode.ResizeTop, args.Location, this);
          else if (AllowVerticalResize && ResizeBarBottom.Contains(args.Location, 0f))
            _state = new State(Mode.ResizeBottom, args.Location, this);
          else
            _state = new State(Mode.ResizeWidth, args.Location, this);

          return Response.Capture;
        }
      }
    
      if (Stack[3].Contains(args.Location, 0f))
      {
        var rc = HostMouseDown(args);
        // Capture from the hook starts Host mode, so later moves and keys reach the hooks.
        if (rc == Response.Capture)
          _state = new State(Mode.Host, args.Location, this);

        return rc;
      }

      return _state != null ? Response.Capture : Response.Ignored;
    }

    protected virtual Response HostMouseDown(MouseEventArgs e)
    {
      return Response.Ignored;
    }

    #region Resizing Response Events

    Response IResponsiveAttributes.RespondToMouseMove(MouseEventArgs args)
    {
      if (_state != null)
      {
        switch (_state.Mode)
        {
          case Mode.Host:
            var rc = HostMouseMove(args);
            if (rc == Response.Release)
              _state = null;
            return rc;

          case Mode.ResizeWidth:
            return ResizeWidth(args);

          case Mode.ResizeTop:
            return ResizeTop(args);

          case Mode.ResizeBottom:
            return ResizeBottom(args);
        }
      }

      // Without a capture, hover in the host area still reaches HostMouseMove, which may begin a
      // capture itself.
      if (Stack[3].Contains(args.Location, 0f))
      {
        var rc = HostMouseMove(args);
        if (rc == Response.Capture)
          _state = new State(Mode.Host, args.Location, this);

        return rc;
      }

      return Response.Ignored;
    }

    private Response ResizeWidth(MouseEventArgs args)
    {
      float dx = args.Location.X - _state.MouseDown.X;
      // Measured from the press, so jitter does not accumulate; the value can go below the
      // minimum, for example 184 dragged left by 150 stores 34.
      HostingWidth = _state.HostingWidth + dx;

      Invalidate();

      return Response.Handled;
    }

    private Response ResizeTop(MouseEventArgs args)
    {
      // Upward motion is negative Y, hence the negation; 25 pixels up gives 1.25, which rounds to
      // 1 extra unit.
      int du = (int)Math.Round(-(args.Location.Y - _state.MouseDown.Y) / 20);
      int oldVerticalUnits = VerticalUnits;
      // The setter clamps, so the change actually applied can be smaller than du.
      VerticalUnits = _state.VerticalUnits + du;

      int newVerticalUnits = VerticalUnits;
      if (newVerticalUnits != oldVerticalUnits)
      {
        // Adjust the pivot so that it moves with the bottom of the attributes.
        Pivot = Pivot.Move(0, (oldVerticalUnits - newVerticalUnits) * 20);
        Invalidate();
      }

      return Response.Handled;
    }

    private Response ResizeBottom(MouseEventArgs args)
    {
      // Dragging down 45 pixels gives 2.25, rounded to 2 extra units; the pivot stays, so the
      // capsule grows downward.
      int du = (int)Math.Round((args.Location.Y - _state.MouseDown.Y) / 20);
      int oldVerticalUnits = VerticalUnits;
      VerticalUnits = _state.VerticalUnits + du;

      if (VerticalUnits != oldVerticalUnits)
        Invalidate();

      return Response.Handled;
    }

    #endregion

    protected virtual Response HostMouseMove(MouseEventArgs e)
    {
      return Response.Ignored;
    }

    Response IResponsiveAttributes.RespondToMouseUp(MouseEventArgs args)
    {
      if (_state != null)
      {
        switch (_state.Mode)
        {
          case Mode.Host:
            var rc = HostMouseUp(args);
            if (rc == Response.Release)
              _state = null;
            return rc;

          case Mode.ResizeWidth:
          case Mode.ResizeTop:
          case Mode.ResizeBottom:
            // A drag that leaves size unchanged records no undo step.
            if (_state.HostingWidth != HostingWidth || _state.VerticalUnits != VerticalUnits)
              Owner?.Document.Undo.Do(("Resize", Owner.Nomen.Name), _state.Undo);
            _state = null;
            return Response.Release;
        }
      }

      // With no active state the release is still answered with Release.
      return Response.Release;
    }

    protected virtual Response HostMouseUp(MouseEventArgs e)
    {
      return Response.Ignored;
    }

    Response IResponsiveAttributes.RespondToMouseSingleClick(MouseEventArgs args)
    {
      // A click in the host either starts a capture or clears any stale state.
      if (Stack[3].Contains(args.Location, 0f))
      {
        var rc = HostMouseSingleClick(args);
        if (rc == Response.Capture)
          _state = new State(Mode.Host, args.Location, this);
        else
          _state = null;

        return rc;
      }

      return Response.Ignored;
    }
    protected virtual Response HostMouseSingleClick(MouseEventArgs e)
    {
      return Response.Ignored;
    }

    Response IResponsiveAttributes.RespondToMouseDoubleClick(MouseEventArgs args)
    {
      if (Stack[3].Contains(args.Location, 0f))
      {
        var rc = HostMouseDoubleClick(args);
        if (rc == Response.Capture)
          _state = new State(Mode.Host, args.Location, this);
        else
          _state = null;

        return rc;
      }

      return Response.Ignored;
    }
    protected virtual Response HostMouseDoubleClick(MouseEventArgs e)
    {
      return Response.Ignored;
    }

    Response IResponsiveAttributes.RespondToKeyDown(KeyEventArgs args)
    {
      // Keys reach the hosted control only while the canvas reports this object captured and a
      // Host-mode capture is active.
      if (ResponsiveState == ResponsiveAttributesState.Captured && _state != null && _state.Mode == Mode.Host)
      {
        var rc = HostKeyDown(args);
        if (rc == Response.Release)
          _state = null;

        return rc;
      }

      return Response.Ignored;
    }
    protected virtual Response HostKeyDown(KeyEventArgs e)
    {
      return Response.Ignored;
    }

    Response IResponsiveAttributes.RespondToKeyUp(KeyEventArgs args)
    {
      if (ResponsiveState == ResponsiveAttributesState.Captured && _state != null && _state.Mode == Mode.Host)
      {
        var rc = HostKeyUp(args);
        if (rc == Response.Release)
          _state = null;

        return rc;
      }

      return Response.Ignored;
    }
    protected virtual Response HostKeyUp(KeyEventArgs e)
    {
      return Response.Ignored;
    }

    public override bool ShowTooltipAt(PointF point)
    {
      // The button slot has zero width when ShowUiButton is false, so this stands in for that
      // flag.
      if (Stack[2].Width > 0)
      {
        if (Stack[2].Contains(point))
        {
          DefaultTooltipContent(point, out var icon, out var header, out var description, out _, out var fullTag, out var fullType);
          // Same content as the default tooltip except that the description is replaced.
          Frame.Show(icon, header, "Open the editor.", fullTag, fullType);
          return true;
        }
      }

      return base.ShowTooltipAt(point);
    }

    Cursor ICursorAwareAttributes.CursorAt(PointF point)
    {
      if (Stack[4].Contains(point, 0f))
      {
        if (AllowVerticalResize && ResizeBarTop.Contains(point, 0f))
          return Cursors.SizeTop;
        if (AllowVerticalResize && ResizeBarBottom.Contains(point, 0f))
          return Cursors.SizeBottom;
        return Cursors.SizeRight;
      }

      return null;
    }

    #endregion

    protected virtual bool DrawOnTop => false;

    public override void Draw(Context context, Skin skin)
    {
      // Re-lays out lazily; this does nothing unless something invalidated the layout.
      Layout(skin.Shape);

      var shape   = skin.Shape;
      var shade   = skin.Shades[Owner];
      var capsule = new Capsule(new SlabF(Bounds, shape.Thickness, shape.Corners));

      Editor.Instance?.Canvas._capsRendering.Start();

      capsule.AddOutputPlug(Outlet.Y, GripKind.Normal);

      capsule.Draw(context.Graphics, Parts.Interior | Parts.Plugs | Parts.Messaging, shade, skin);

      Editor.Instance?.Canvas._capsRendering.Stop();

      Editor.Instance?.Canvas._textRendering.Start();

      DrawName(context, skin, shade, shape);

      Editor.Instance?.Canvas._textRendering.Stop();

      var host = Stack[3];

      if (shape.Thickness > 0)
      {
        var hostupper              = host;
        // A thin glint strip, one pixel taller than the outline, along the top of the host area.
        hostupper.Height           = shape.Thickness + 1;
        context.Graphics.FillRectangle(shade.Glint.WithA(0.9f), hostupper);
      }
      // Darkens the host area by 10 percent black before the control draws.
      context.Graphics.FillRectangle(new Color(0, 0, 0, 0.1f), host);
      // Normally the host is drawn beneath the shadows, edge and grip; DrawOnTop moves it after
      // all of them.
      if (!DrawOnTop)
        DrawHost(context, skin, host);

      context.Graphics.DrawEdgeShadow(new LineF(host.BottomLeft, host.TopLeft), 16, 0.15f);
      context.Graphics.DrawEdgeShadow(new LineF(host.TopRight, host.BottomRight), 16, 0.15f);

      context.Graphics.DrawLine(shade.Edge, host.TopLeft,     host.BottomLeft);
      context.Graphics.DrawLine(shade.Edge, host.TopRight,    host.BottomRight);

      if (ShowUiButton)
        DrawButn(context, skin, Stack[2]);

      capsule.Draw(context.Graphics, Parts.Edge, shade, skin);

      DrawGrip(context, shade);

      if (DrawOnTop)
        DrawHost(context, skin, host);
    }

    private void DrawName(Context context, Skin skin, Shade shade, Shape shape)
    {
      string name = Owner.DisplayName;
      if (string.IsNullOrWhiteSpace(name))
        return;

      if (skin.Fades.Text <= 0f)
        return; // Skip drawing text, no point.

      var name_bounds = Stack[1];
      if (name_bounds.Width <= 0f)
        return;

      var text_col = shade.Text;
      // Partial fading scales the text colour's existing alpha, so half fade halves it.
      if (skin.Fades.Text < 1f)
        text_col = text_col.WithA(text_col.A * skin.Fades.Text);

      context.Graphics.DrawCenteredText(name_bounds.Center, shape.FontWord.ToEtoFont(), text_col, name);
    }

    private void DrawButn(Context context, Skin skin, RectangleF bounds)
    {
      if (bounds.Width <= 0)
        return;

      // Square corners; the dot radius is 20 percent of the width, 2.8 pixels for the 14-wide
      // button.
      var shape = new SlabF(bounds, skin.Shape.Thickness, 0f);
      var shade = skin.Shades[Owner];

      context.Graphics.DrawShape(shape, shade.Edge);
      context.Graphics.FillCircle(shade.Edge.Contrast(0.8f), new CircleF(bounds.Center, bounds.Width * 0.2f));
    }

    private void DrawGrip(Context context, Shade shade)
    {
      // Grip decorations are skipped when zoomed out below half scale.
      if (context.Zoom < 0.5f)
        return;

      var bounds = Stack[4];
      context.Graphics.DrawBarDimples(bounds.Center, true);

      if (AllowVerticalResize)
      {
        var boundsTop = ResizeBarTop;
        var boundsBot = ResizeBarBottom;
        context.Graphics.DrawArrowDimples(boundsTop.Center, 0);
        context.Graphics.DrawArrowDimples(boundsBot.Center, 1);

        // Separator lines mark where the top and bottom resize bars meet the width grip.
        context.Graphics.DrawLine(shade.Edge, bounds.Left, boundsTop.Bottom, bounds.Right, boundsTop.Bottom);
        context.Graphics.DrawLine(shade.Edge, bounds.Left, boundsBot.Top, bounds.Right, boundsBot.Top);
      }
    }

    private void DrawHost(Context context, Skin skin, RectangleF bounds)
    {
      Editor.Instance?.Canvas._capsRendering.Start();

      // The saved transform is restored afterwards, so transforms set by the subclass do not leak
      // into later drawing.
      using (context.Graphics.SaveTransformState())
      {
        DrawHostedControl(context, skin, bounds);
      }

      Editor.Instance?.Canvas._capsRendering.Stop();
    }
  }
}
