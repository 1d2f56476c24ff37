/*
 * Lays out, draws and routes input for a parameter node that embeds an editable control, arranged
 * as a horizontal stack of five slots: modifiers, name, optional UI button, host region and a
 * right-hand grip. Layout measures each slot, builds the stack from the rounded pivot, and calls
 * HostingBoundsChanged when the host rectangle moves. The nested responder decides on each press
 * whether it opens the UI, starts a width or height resize on the grip, or goes to the Host*
 * virtuals. The chosen mode and a snapshot of the size are kept in a State object until release,
 * and a finished resize that changed anything is pushed to the document's undo stack. Width and
 * height are stored in the owner's CustomValues and read back in the constructor.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;

namespace Grasshopper2.Parameters.Special;

/// <summary>
/// An abstract base-class for all user-input attributes.
/// </summary>
public abstract class UserInputAttributes<T> : ParameterAttributes<T>, IResizableAttributes, IUserInputAttributes, ICursorAwareAttributes, IResponsive
where T : IParameter
{
    /// <summary>
    /// Slot indices into Stack, matching the order of the sizes passed to StackF.CreateFromTopLeft
    /// in Layout.
    /// </summary>
    const int IxMods = 0;
    const int IxName = 1;
    const int IxButn = 2;
    const int IxHost = 3;
    const int IxGrip = 4;

    /// <summary>
    /// Height in vertical units of 20 pixels each, kept within the range enforced by the
    /// VerticalUnits setter.
    /// </summary>
    int _verticalUnits;
    /// <summary>
    /// NaN means no width has been chosen yet, and Layout then picks a default.
    /// </summary>
    float _hostingWidth;

    /// <summary>
    /// Cleared by InvalidateLayout; while it is true, Layout returns at once.
    /// </summary>
    bool _layoutValid;
    readonly UserInputResponder _responder;

    enum Mode { None, Host, ResizeWidth, ResizeTop, ResizeBottom }
    /// <summary>
    /// Non-null only while a host interaction or resize gesture is in progress; it holds the
    /// snapshot taken when that gesture began.
    /// </summary>
    State? _state;

    /// <summary>
    /// Note, <paramref name="verticalUnits"/> and <see cref="MaximumHeightUnits"/> are
    /// expressed in vertical units.
    /// </summary>
    protected UserInputAttributes(T owner, int verticalUnits = 1)
    : base(owner)
    {
        _responder = new UserInputResponder(this);
        // The button slot appears only when a subclass overrides ShowUi, so types without an
        // editor get no button.
        ShowUiButton = GetType().IsReimplemented(nameof(ShowUi));

        // Zero-sized placeholder so Stack is assigned before the first Layout call.
        Stack = StackF.CreateFromTopLeft(PointF.Empty, 0, 0, 0, 0, 0, 0);

        // A missing entry yields NaN, which makes the first Layout choose a width.
        _hostingWidth = (float)owner.CustomValues.Get("HostingWidth", double.NaN);
        // Assigned through the property so the stored value is clipped and written back;
        // _verticalUnits starts at 0, below any clipped value, so the setter always proceeds here.
        VerticalUnits = owner.CustomValues.Get("VerticalUnits", verticalUnits);
    }

    #region Inlet / Outlet

    /// <inheritdoc/>
    public override bool HasInlet => false;

    /// <inheritdoc/>
    public override bool HasOutlet => true;

    /// <inheritdoc/>
    public override PointF Inlet => new(Bounds.Left, Bounds.Top + VerticalUnits * 20 * 0.5f);

    /// <inheritdoc/>
    public override PointF Outlet => new(Bounds.Right, Bounds.Top + VerticalUnits * 20 * 0.5f);

    #endregion

    #region Part-Bounds

    /// <summary>
    /// Bounds of the UI button.
    /// </summary>
    public RectangleF UiButtonBounds => Stack[IxButn];

    /// <summary>
    /// Top third of the grip slot, capped at 20 px and truncated to an int: a grip 90 high gives
    /// 20, one 40 high gives 13.
    /// </summary>
    RectangleF ResizeBarTop
    {
        get
        {
            var ha = Stack[IxGrip];
            var h = (int)Math.Min(ha.Height / 3, 20);
            return new RectangleF(ha.Left, ha.Top, ha.Width, h);
        }
    }

    /// <summary>
    /// Mirror of ResizeBarTop at the bottom of the grip; the middle of the grip remains for width
    /// resizing.
    /// </summary>
    RectangleF ResizeBarBottom
    {
        get
        {
            var ha = Stack[IxGrip];
            var h = (int)Math.Min(ha.Height / 3, 20);
            return new RectangleF(ha.Left, ha.Bottom - h, ha.Width, h);
        }
    }

    #endregion

    #region Sizing

    /// <summary>
    /// When overridden, should return the minimum width the control itself would like.
    /// </summary>
    public virtual int MinimumHostingWidth => 100;

    /// <summary>
    /// When overridden, can enable vertical dragging to resize.
    /// </summary>
    public virtual bool AllowVerticalResize => false;

    /// <summary>
    /// Hosts can override this to impose a maximum allowed height (in vertical units).
    /// </summary>
    public virtual int MaximumHeightUnits => 10;

    /// <summary>
    /// True if this attributes provides a user-interface button.
    /// </summary>
    public bool ShowUiButton { get; }

    /// <summary>
    /// Height of the host, expressed in vertical units.
    /// </summary>
    public int VerticalUnits
    {
        get => _verticalUnits;
        set
        {
            // Lower bound is 2 units when vertical resizing is allowed, otherwise 1; the upper
            // bound is at least 2. With resizing off and a maximum of 10, a value of 0 becomes 1
            // and 15 becomes 10.
            value = value.Clip(AllowVerticalResize ? 2 : 1, Math.Max(MaximumHeightUnits, 2));
            // Skipping unchanged values avoids rewriting CustomValues and invalidating layout for
            // nothing.
            if (_verticalUnits == value) return;
            _verticalUnits = value;
            Owner.CustomValues.Set("VerticalUnits", value);
            InvalidateLayout();
        }
    }

    float HostingWidth
    {
        get => _hostingWidth;
        set
        {
            // A NaN value never takes the early return, so resetting to NaN is always stored.
            if (!float.IsNaN(value) && _hostingWidth.Equals(value)) return;
            _hostingWidth = value;
            // Stored as double to match the double read back in the constructor.
            Owner.CustomValues.Set("HostingWidth", (double)value);
        }
    }

    /// <summary>
    /// Pixel size of the host region; the height is VerticalUnits × 20.
    /// </summary>
    SizeF IResizableAttributes.Size
    {
        get => new(HostingWidth, VerticalUnits * 20);
        set
        {
            // Truncates, so a height of 59 gives 2 units, which the setter then clips.
            VerticalUnits = (int)(value.Height / 20f);
            HostingWidth = value.Width;
            // Needed because the HostingWidth setter does not invalidate layout itself.
            InvalidateLayout();
        }
    }

    /// <inheritdoc/>
    protected override void PivotMoved(PointF oldPivot, PointF newPivot)
    {
        base.PivotMoved(oldPivot, newPivot);
        if (Stack.Count > 0)
        {
            // Reports the host rectangle as it is currently stored, before the invalidated layout
            // recomputes it; Layout reports again if the rectangle then differs.
            HostingBoundsChanged(Stack[IxHost]);
        }

        InvalidateLayout();
    }

    /// <inheritdoc/>
    public override void InvalidateLayout() => _layoutValid = false;

    /// <inheritdoc/>
    public override void Layout(Shape shape)
    {
        if (_layoutValid) return;
        // Set before any work so a nested call returns at once; the NaN branch clears it
        // explicitly to force one recursive pass.
        _layoutValid = true;

        Editor.Instance?.Canvas._layoutProcess.Start();

        var oldHostingBounds = RectangleF.Empty;
        // The previous host rectangle is reused only when the stack holds all five slots;
        // otherwise the comparison below starts from Empty.
        if (Stack.Count > 4) oldHostingBounds = Stack[IxHost];

        // First layout without a stored width: lay out once at the minimum width, then widen the
        // host so the whole node is about 240 wide. With a minimum of 100 and an inner node width
        // of 200, wA is 40, HostingWidth becomes 140, and layout continues below with that width.
        if (float.IsNaN(HostingWidth))
        {
            HostingWidth = MinimumHostingWidth;
            _layoutValid = false;
            // HostingWidth is no longer NaN, so this inner call does not recurse again.
            Layout(shape);

            // Ensure that the node's bounds will be at least ~240 wide.
            var wA = 240f - Bounds.Width;
            // The node is already wide enough, so the inner layout's result stands.
            if (wA <= 0) return;

            HostingWidth += wA;
        }

        // Each slot contributes only a width; their zero heights are replaced by the common
        // vertical extent set with WithVertical.
        var modsSize = ComputeModsSize();
        var nameSize = ComputeNameSize(shape);
        var butnSize = ComputeButnSize();
        var hostSize = ComputeHostSize();
        var gripSize = ComputeGripSize(shape);

        var pivot = Pivot.Round();
        var height = (VerticalUnits * 20);
        // All slots share a top at the pivot and a height of the unit height plus the outline
        // thickness, so 3 units with thickness 2 give 62.
        Stack = StackF.CreateFromTopLeft(pivot, modsSize, nameSize, butnSize, hostSize, gripSize)
            .WithVertical(pivot.Y, height + shape.Thickness);
        Bounds = Stack.Bounds;

        var newHostingBounds = Stack[IxHost];
        // Subclasses are told only when the host rectangle actually changed.
        if (newHostingBounds != oldHostingBounds)
        {
            HostingBoundsChanged(newHostingBounds);
        }

        Editor.Instance?.Canvas._layoutProcess.Stop();
    }

    SizeF ComputeModsSize() => SizeF.Empty;

    /// <summary>
    /// Name slot width is the measured text rounded up, plus 8, with a minimum of 40. Text 25.3
    /// wide gives 26, then 34, then 40. A null name is measured as empty and also gets 40.
    /// </summary>
    SizeF ComputeNameSize(Shape shape)
    {
        var name = Owner.DisplayName;
        var nameSize = shape.FontWord.MeasureString(name ?? string.Empty);
        nameSize = nameSize.Ceiling();
        nameSize.Height = 0;
        nameSize.Width += 8;
        nameSize.Width = Math.Max(nameSize.Width, 40);
        return nameSize;
    }

    /// <summary>
    /// Fixed 14 px slot when the UI button is shown, otherwise zero width.
    /// </summary>
    SizeF ComputeButnSize() => ShowUiButton ? new SizeF(14, 0) : SizeF.Empty;

    /// <summary>
    /// A stored width below the minimum, for example after dragging the grip left, is raised to
    /// MinimumHostingWidth here.
    /// </summary>
    SizeF ComputeHostSize() => new(Math.Max(HostingWidth, MinimumHostingWidth), 0);

    SizeF ComputeGripSize(Shape shape) => new(shape.Corners.RightGripWidth, 0);

    /// <summary>
    /// Hosts can override this to respond when the content site's window changes.
    /// </summary>
    protected virtual void HostingBoundsChanged(RectangleF newBounds) { }

    /// <summary>
    /// Bounds of the hosting content region.
    /// </summary>
    protected RectangleF HostingBounds => Stack.Count < 4 ? RectangleF.Empty : Stack[IxHost];

    #endregion

    /// <summary>
    /// If <see cref="ShowUiButton"/> is true, overrides should invoke a dialog or menu.
    /// </summary>
    protected virtual void ShowUi() { }

    /// <inheritdoc/>
    public Responses Responder => _responder;

    /// <summary>
    /// Converts canvas events into transitions of _state; Capture keeps events coming to this node
    /// and Release ends the gesture.
    /// </summary>
    sealed class UserInputResponder : Responses
    {
        readonly UserInputAttributes<T> Atts;
        public UserInputResponder(UserInputAttributes<T> atts)
        : base(CoordinateSystem.Content) => Atts = atts;

        public override Response MouseDown(ResponseMouseArgs e)
        {
            // Kept so that a press outside the button, grip and host can resume an ongoing
            // gesture.
            var previous = Atts._state;
            Atts._state = null;

            // Checked before the mouse-button test, so any button pressed on the UI button opens
            // the UI.
            if (Atts.ShowUiButton
            && Atts.Stack[IxButn].Contains(e.ContentLocation, 0))
            {
                Atts.ShowUi();
                return Response.Handled;
            }

            if (e.Buttons == MouseButtons.Primary)
            {
                // Inside the grip, the top bar is tested first, then the bottom bar; anywhere else
                // in the grip resizes the width.
                if (Atts.Stack[IxGrip].Contains(e.ContentLocation, 0))
                {
                    if (Atts.AllowVerticalResize && Atts.ResizeBarTop.Contains(e.ContentLocation, 0))
                    {
                        Atts._state = new State(Mode.ResizeTop, e.ContentLocation, Atts);
                    }
                    else if (Atts.AllowVerticalResize && Atts.ResizeBarBottom
                        .Contains(e.ContentLocation, 0))
                    {
                        Atts._state = new State(Mode.ResizeBottom, e.ContentLocation, Atts);
                    }
                    else
                    {
                        Atts._state = new State(Mode.ResizeWidth, e.ContentLocation, Atts);
                    }

                    return Response.Capture;
                }
            }

            // Capture from the host starts Host mode with a fresh snapshot, Release clears it, and
            // any other response is returned with _state still cleared.
            var host = Atts.Stack[IxHost];
            if (host.Contains(e.ContentLocation, 0))
            {
                var response = Atts.HostMouseDown(e);
                if (response == Response.Capture)
                {
                    Atts._state = new State(Mode.Host, e.ContentLocation, Atts);
                }
                else if (response == Response.Release)
                {
                    Atts._state = null;
                }

                return response;
            }

            // A press elsewhere ends a Host gesture if it falls outside the node's bounds;
            // otherwise the earlier gesture is restored and capture continues.
            if (previous != null)
            {
                if (previous.Mode == Mode.Host && !Atts.Bounds.Contains(e.ContentLocation))
                {
                    Atts._state = null;
                    return Response.Release;
                }

                Atts._state = previous;
                return Response.Capture;
            }

            return Response.Ignored;
        }

        public override Response MouseDrag(ResponseMouseArgs e)
        {
            if (Atts._state != null)
            {
                // An active gesture takes every drag, wherever the mouse is.
                switch (Atts._state.Mode)
                {
                    case Mode.Host:
                        var response = Atts.HostMouseDrag(e);
                        if (response == Response.Release) Atts._state = null;
                        return response;

                    case Mode.ResizeWidth: return Atts.ResizeWidth(e);
                    case Mode.ResizeTop: return Atts.ResizeTop(e);
                    case Mode.ResizeBottom: return Atts.ResizeBottom(e);
                }
            }

            // Without a gesture, a drag over the host can still start Host mode if the host
            // captures.
            var host = Atts.Stack[IxHost];
            if (host.Contains(e.ContentLocation, 0))
            {
                var response = Atts.HostMouseDrag(e);
                if (response == Response.Capture)
                {
                    Atts._state = new State(Mode.Host, e.ContentLocation, Atts);
                }

                return response;
            }

            return Response.Ignored;
        }

        public override Response MouseUp(ResponseMouseArgs e)
        {
            if (Atts._state != null)
            {
                switch (Atts._state.Mode)
                {
                    case Mode.Host:
                        var response = Atts.HostMouseUp(e);
                        if (response == Response.Release) Atts._state = null;
                        return response;

                    case Mode.ResizeWidth:
                    case Mode.ResizeTop:
                    case Mode.ResizeBottom:
                    // An undo entry is recorded only if the width or unit count differs from the
                    // snapshot; the action pushed is the one State created at mouse-down.
                    if (Atts._state.HostingWidth != Atts.HostingWidth
                    || Atts._state.VerticalUnits != Atts.VerticalUnits)
                    {
                        Atts.Owner?.Document.Undo.Do(("Resize", Atts.Owner.Nomen.Name),
                            Atts._state.Undo);
                    }

                    // Clears the snap guides that ResizeWidth may have set during the drag.
                    Editor.Instance!.Canvas.SnapXAction = null;
                    Editor.Instance.Canvas.SnapYAction = null;
                    Atts._state = null;
                    return Response.Release;
                }
            }

            // Without a gesture, MouseUp also answers Release.
            return Response.Release;
        }

        /// <summary>
        /// Capture enters Host mode, any other non-Ignored response clears the gesture, and Ignored
        /// leaves _state unchanged.
        /// </summary>
        public override Response MouseSingleClick(ResponseMouseArgs e)
        {
            var host = Atts.Stack[IxHost];
            if (host.Contains(e.ContentLocation, 0))
            {
                var response = Atts.HostMouseSingleClick(e);
                if (response == Response.Capture)
                {
                    Atts._state = new State(Mode.Host, e.ContentLocation, Atts);
                }
                else if (response != Response.Ignored)
                {
                    Atts._state = null;
                }

                return response;
            }

            return Response.Ignored;
        }

        public override Response MouseDoubleClick(ResponseMouseArgs e)
        {
            var host = Atts.Stack[IxHost];
            if (host.Contains(e.ContentLocation, 0))
            {
                var response = Atts.HostMouseDoubleClick(e);
                if (response == Response.Capture)
                {
                    Atts._state = new State(Mode.Host, e.ContentLocation, Atts);
                }
                else if (response != Response.Ignored)
                {
                    Atts._state = null;
                }

                return response;
            }

            return Response.Ignored;
        }

        /// <summary>
        /// Keys are handled only while focused; in Host mode they go to the host, and during a
        /// width resize a plain S toggles object snapping, which ResizeWidth reads on the next
        /// drag.
        /// </summary>
        public override Response KeyDown(KeyEventArgs e)
        {
            if (HasFocus)
            {
                if (Atts._state != null && Atts._state.Mode == Mode.Host)
                {
                    var response = Atts.HostKeyDown(e);
                    if (response == Response.Release) Atts._state = null;
                    return response;
                }
                else if (Atts._state != null
                && Atts._state.Mode == Mode.ResizeWidth && e.Key == Keys.S && e.Modifiers == Keys.None)
                {
                    Settings.CanvasSnapToObjects.Value = !Settings.CanvasSnapToObjects.Value;
                    e.Handled = true;
                    return Response.Handled;
                }
            }

            return Response.Ignored;
        }

        public override Response KeyUp(KeyEventArgs e)
        {
            if (HasFocus && Atts._state != null && Atts._state.Mode == Mode.Host)
            {
                var response = Atts.HostKeyUp(e);
                if (response == Response.Release) Atts._state = null;
                return response;
            }

            return Response.Ignored;
        }

        /// <summary>
        /// Hover and leave are forwarded to the host regardless of where the mouse is.
        /// </summary>
        public override void MouseOver(ResponseMouseArgs e) => Atts.HostMouseOver(e);
        public override void MouseLeave() => Atts.HostMouseLeave();

        public override Response Rotation(ResponseRotationArgs e)
        {
            var host = Atts.Stack[IxHost];
            // Rotation events are forwarded only when located inside the host region.
            if (host.Contains(e.ContentLocation, 0)) return Atts.HostRotation(e);

            return Response.Ignored;
        }
    }

    /// <summary>
    /// Snapshot taken at the start of a gesture; the resize handlers compute from these values on
    /// every drag instead of adding increments.
    /// </summary>
    class State
    {
        public State(Mode mode, PointF mouse, UserInputAttributes<T> atts)
        {
            Mode = mode;
            MouseDown = mouse;
            PivotDown = atts.Pivot;
            BoundsDown = atts.Bounds;
            HostingWidth = atts.HostingWidth;
            VerticalUnits = atts.VerticalUnits;
            Undo = new ResizeAction(atts.Owner);
        }

        public Mode Mode { get; }
        public PointF MouseDown { get; }
        public PointF PivotDown { get; }
        public int VerticalUnits { get; }
        public float HostingWidth { get; }
        public RectangleF BoundsDown { get; }
        public Grasshopper2.Undo.Action Undo { get; }
    }

    /// <summary>
    /// New width is the starting width plus the horizontal offset from the press: 150 dragged 30
    /// right gives 180. No minimum is applied here; ComputeHostSize applies it during layout.
    /// </summary>
    Response ResizeWidth(ResponseMouseArgs args)
    {
        // Adjust our host's width.
        float dX = args.ContentLocation.X - _state!.MouseDown.X;
        HostingWidth = _state.HostingWidth + dX;
        InvalidateLayout();

        if (Settings.CanvasSnapToObjects)
        {
            // Only allow attempts to snap the right edge of our content area.
            var snapping = SnappingSettings.Current;
            if (snapping.AlignRightEdges || snapping.SpaceHorizontalGaps)
            {
                // Rules for left edges, middles, top and bottom edges, vertical gaps and wires are
                // removed, so only right-edge and horizontal-gap rules remain.
                snapping = snapping.WithoutRules(SnappingRule.AlignLeftEdges
                | SnappingRule.AlignMiddles
                | SnappingRule.AlignTopEdges
                | SnappingRule.AlignBottomEdges
                | SnappingRule.SpaceVerticalGaps
                | SnappingRule.AlignWires);

                // Lays out immediately so the snapping below sees the bounds for the width just
                // set.
                Layout(Shape.Default);

                // The node's own id is excluded so it is not snapped against itself.
                var snapConstraint = SnappingConstraints.CreateFromDocument(Owner!.Document,
                    true, true, new HashSet<Guid> { Owner!.InstanceId, });

                SnappingAction? snapX;
                snapConstraint.SnapObject(Owner!, snapping,
                    Editor.Instance!.Canvas.VisibleFrame, out snapX, out _);

                if (snapX != null)
                {
                    var newWidth = HostingWidth + snapX.ΔX;
                    // The snap offset is applied only if the resulting width does not drop below
                    // the minimum.
                    if (newWidth >= MinimumHostingWidth)
                    {
                        HostingWidth = newWidth;
                        InvalidateLayout();
                    }
                }

                // Stored even when null, so the canvas shows only the current snap; MouseUp clears
                // it.
                Editor.Instance!.Canvas.SnapXAction = snapX;
            }
        }

        return Response.Handled;
    }

    Response ResizeTop(ResponseMouseArgs args)
    {
        // Pull up/down to change host's height.
        // (Y increases going down the screen.)
        var ΔY = (int)Math.Round(-(args.ContentLocation.Y - _state!.MouseDown.Y) / 20f);
        var oldUnits = VerticalUnits;
        VerticalUnits = _state.VerticalUnits + ΔY;
        // Read back after the setter, because clipping can make the actual count differ from the
        // requested one.
        var newUnits = VerticalUnits;

        // If our height changed, shift our pivot vertically to compensate.
        if (newUnits != oldUnits)
        {
            // Moves the pivot by the height difference so the bottom edge stays fixed: going from
            // 3 to 5 units moves it up by 40.
            Pivot = Pivot.Move(0, (oldUnits - newUnits) * 20);
            InvalidateLayout();
        }

        return Response.Handled;
    }

    Response ResizeBottom(ResponseMouseArgs args)
    {
        // Pull up/down to change host's height.
        // (Y increases going down the screen.)
        var ΔY = (int)Math.Round((args.ContentLocation.Y - _state!.MouseDown.Y) / 20f);
        var oldUnits = VerticalUnits;
        VerticalUnits = _state.VerticalUnits + ΔY;
        if (VerticalUnits != oldUnits) InvalidateLayout();

        return Response.Handled;
    }

    /// <summary>
    /// Hosts can override this to provide hosting.
    /// </summary>
    protected virtual Response HostMouseDown(ResponseMouseArgs e) => Response.Ignored;

    /// <summary>
    /// Hosts can override this to handle mouse dragging.
    /// </summary>
    protected virtual Response HostMouseDrag(ResponseMouseArgs e) => Response.Ignored;

    /// <summary>
    /// Hosts can override this to handle mouse ups.
    /// </summary>
    protected virtual Response HostMouseUp(ResponseMouseArgs e) => Response.Ignored;

    /// <summary>
    /// Hosts can override this to handle mouse single clicks.
    /// </summary>
    protected virtual Response HostMouseSingleClick(ResponseMouseArgs e) => Response.Ignored;

    /// <summary>
    /// Hosts can override this to handle mouse double clicks.
    /// </summary>
    protected virtual Response HostMouseDoubleClick(ResponseMouseArgs e) => Response.Ignored;

    /// <summary>
    /// Hosts can override this to handle key down events.
    /// </summary>
    protected virtual Response HostKeyDown(KeyEventArgs e) => Response.Ignored;

    /// <summary>
    /// Hosts can override this to handle key up events.
    /// </summary>
    protected virtual Response HostKeyUp(KeyEventArgs e) => Response.Ignored;

    /// <summary>
    /// Hosts can override this to handle rotation events.
    /// </summary>
    protected virtual Response HostRotation(ResponseRotationArgs e) => Response.Ignored;

    /// <summary>
    /// Hosts can override this to handle mouse over events.
    /// </summary>
    protected virtual void HostMouseOver(ResponseMouseArgs e) { }

    /// <summary>
    /// Hosts can override this to handle mouse leave events.
    /// </summary>
    protected virtual void HostMouseLeave() { }

    /// <inheritdoc/>
    public override bool ShowTooltipAt(PointF point)
    {
        // The button tooltip is used only when the button slot exists and has width; it keeps the
        // default icon, text and pinning but replaces the subtext.
        if (Stack.Count >= 3)
        {
            if (Stack[IxButn].Width > 0 && Stack[IxButn].Contains(point))
            {
                DefaultTooltipContent(point, out var icon,
                    out var text, out var subtext, out var hyperlink,
                    out var pinned, out var separate);
                Frame.Show(icon, text, "Open the editor.", pinned, separate);
                return true;
            }
        }

        return base.ShowTooltipAt(point);
    }

    Cursor? ICursorAwareAttributes.CursorAt(PointF point)
    {
        // Same precedence as the grip test in MouseDown, so the cursor shows which resize a press
        // would start.
        if (Stack.Count >= 5 && Stack[IxGrip].Contains(point, 0))
        {
            if (AllowVerticalResize && ResizeBarTop.Contains(point, 0))
            {
                return Cursors.SizeTop;
            }
            else if (AllowVerticalResize && ResizeBarBottom.Contains(point, 0))
            {
                return Cursors.SizeBottom;
            }
            else
            {
                return Cursors.SizeRight;
            }
        }

        return HostCursorAt(point);
    }

    /// <summary>
    /// Hosts override this to provide a hosting cursor.
    /// </summary>
    protected virtual Cursor? HostCursorAt(PointF point) => null;

    #region Drawing

    /// <summary>
    /// Hosts can override this to draw the hosted control after the
    /// node outline and grip instead of before.
    /// </summary>
    protected virtual bool DrawOnTop => false;

    /// <summary>
    /// Hosts implement this to draw the hosted control.
    /// </summary>
    protected abstract void DrawHostedControl(Context context, Skin skin, RectangleF bounds);

    /// <inheritdoc/>
    public override void Draw(Context context, Skin skin)
    {
        // Ensures the stack is current; this does nothing when the layout is still valid.
        Layout(skin.Shape);

        var shape = skin.Shape;
        var shade = skin.Shades[Owner];

        // Draw our capsule.
        var caps = new Capsule(new SlabF(Bounds, shape.Thickness, shape.Corners), 0);
        Editor.Instance?.Canvas._capsRendering.Start();
        if (HasInlet) caps.AddInputPlug(Inlet.Y, GripKind.Normal);
        if (HasOutlet) caps.AddOutputPlug(Outlet.Y, GripKind.Normal);
        caps.Draw(context.Graphics, Parts.TypicalBackground, shade, skin);
        Editor.Instance?.Canvas._capsRendering.Stop();

        // Draw our name, if any.
        Editor.Instance?.Canvas._textRendering.Start();
        DrawName(context, skin, shade, shape);
        Editor.Instance?.Canvas._textRendering.Stop();

        // Fill the host background.
        var host = Stack[IxHost];
        // The host fill is always painted first; the hosted control is drawn here or, when
        // DrawOnTop is set, after the grip.
        context.Graphics.FillEditRegion(host);
        if (!DrawOnTop) DrawHost(context, skin, host);

        // Frame-in the host.
        context.Graphics.FrameEditRegion(host, shade.Edge);

        // Draw UI button, if any.
        if (ShowUiButton) DrawButn(context, skin, Stack[IxButn]);

        // Draw overall outline.
        caps.Draw(context.Graphics, Parts.Edge, shade, skin);

        // Draw graphics on our grip bar.
        DrawGrip(context, shade);

        // Complete host drawing.
        if (DrawOnTop) DrawHost(context, skin, host);
    }

    void DrawName(Context context, Skin skin, Shade shade, Shape shape)
    {
        var name = Owner.DisplayName;
        // Nothing is drawn for a blank name, fully faded text or a zero-width name slot.
        if (string.IsNullOrWhiteSpace(name)) return;
        if (skin.Fades.Text <= 0) return;
        var bounds = Stack[IxName];
        if (bounds.Width <= 0) return;

        var color = shade.Text;
        // A partial fade scales the text alpha, so a fade of 0.5 halves it.
        if (skin.Fades.Text < 1) color = color.WithA(color.A * skin.Fades.Text);

        context.Graphics.DrawCenteredText(bounds.Center, shape.FontWord, color, name);
    }

    void DrawButn(Context context, Skin skin, RectangleF bounds)
    {
        if (bounds.Width <= 0) return;

        var slab = new SlabF(bounds, skin.Shape.Thickness, 0);
        var shade = skin.Shades[Owner];

        context.Graphics.DrawShape(slab, shade.Edge);
        // The dot radius is 20% of the button width, 2.8 px for the 14 px slot.
        context.Graphics.FillCircle(shade.Edge.Contrast(0.8f),
            new CircleF(bounds.Center, bounds.Width * 0.2f));
    }

    void DrawGrip(Context context, Shade shade)
    {
        // Grip decorations are skipped below half zoom.
        if (context.Zoom < 0.5f) return;

        // Paint grip dots.
        var grip = Stack[IxGrip];
        context.Graphics.DrawBarDimples(grip.Center, true);

        // Arrow marks are drawn on the top and bottom bars only when vertical resizing is
        // possible.
        if (AllowVerticalResize)
        {
            var topBounds = ResizeBarTop;
            var botBounds = ResizeBarBottom;
            context.Graphics.DrawArrowDimples(topBounds.Center, 0);
            context.Graphics.DrawArrowDimples(botBounds.Center, 1);
        }
    }

    void DrawHost(Context context, Skin skin, RectangleF bounds)
    {
        Editor.Instance?.Canvas._capsRendering.Start();
        // The transform state is saved and restored around the subclass call, so transforms it
        // applies do not carry into the outline and grip drawing.
        using (context.Graphics.SaveTransformState())
        {
            DrawHostedControl(context, skin, bounds);
        }

        Editor.Instance?.Canvas._capsRendering.Stop();
    }

    #endregion
}
