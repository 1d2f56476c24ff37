/*
 * Shows a list of complex numbers as draggable grips on a pannable, zoomable grid and writes every
 * edit back to the owner. UpdateGripsFromOwner turns Owner.Values into a ComplexGrip array. The
 * mouse handlers edit that array, then rebuild Owner.Values from it in the same order and request
 * a delayed expiry of the owner. The grid view (Origin, Scale) and the snap toggle are kept in the
 * owner's CustomValues, so they persist with the owner. Drawing sets up the shared grid and places
 * each grip's handles, and both the mouse handlers and the hit tests rely on the geometry from the
 * latest draw.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Text;
using Grasshopper.Doc;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Grid;
using Grasshopper.UI.Icon;
using Rhino.Geometry;
using Skinning = Grasshopper.UI.Skinning;
using Flex = Grasshopper.UI.Flex;

namespace Grasshopper.Parameters.Special
{
    using Animated_float = Animated<float>;

    /// <summary>
    /// Implementing INestedNavigation lets pan and zoom gestures over the control change Origin and
    /// Scale of the inner grid.
    /// </summary>
    public sealed class ComplexPickerAttributes : UserInputAttributes<ComplexPickerObject>, INestedNavigation
    {
        /// <summary>
        /// One grid instance is shared by drawing and mouse handling, so ControlToGrid in the mouse
        /// handlers uses whatever Setup the last DrawHostedControl call gave it.
        /// </summary>
        private readonly OrthoGrid _grid = OrthoGrid.DefaultTight;
        /// <summary>
        /// Cached copies of the persisted view and snap settings; always change them through the
        /// properties below so CustomValues stays in step.
        /// </summary>
        private PointF _origin;
        private float _scale;
        private bool _snap;

        /// <summary>
        /// Non-null only between a mouse down that returned Capture and the matching mouse up.
        /// </summary>
        private DragData _drag;
        private const int IconSize = 12;
        /// <summary>
        /// Holds one grip per owner value, in the same order, so Owner.Values can be rebuilt
        /// directly from this array.
        /// </summary>
        private ComplexGrip[] _grips;

        /// <summary>
        /// Drives the balloon that shows the current drag delta; the balloon is drawn only while
        /// its animated value is above zero.
        /// </summary>
        private Animated_float _balloonUx = Animators.Finished(0f, Duration.Normal, Motion.Bounce);
        private string _balloonText;
        private readonly IIcon _addIcon = AbstractIcon.FromName("AddComplexGrip");
        private readonly IIcon _snapOnIcon = AbstractIcon.FromName("SnapComplexGripOn");
        private readonly IIcon _snapOffIcon = AbstractIcon.FromName("SnapComplexGripOff");
        private readonly IIcon _removeOnIcon = AbstractIcon.FromName("RemoveComplexGripOn");
        private readonly IIcon _removeOffIcon = AbstractIcon.FromName("RemoveComplexGripOff");

        /// <summary>
        /// Reads the persisted settings, falling back to an empty origin offset, a scale of 20 and
        /// snapping on. The scale is stored as a double and cast back to float here.
        /// </summary>
        public ComplexPickerAttributes(ComplexPickerObject owner) : base(owner, 8)
        {
            _origin = Owner.CustomValues.Get("ComplexOrigin", PointF.Empty);
            _scale = (float)Owner.CustomValues.Get("ComplexScale", 20.0);
            _snap = Owner.CustomValues.Get("ComplexSnap", true);

            UpdateGripsFromOwner();
        }

        /// <summary>
        /// Rebuilds every grip from the owner's current values, which drops any selection. An empty
        /// value list gives an empty grip array.
        /// </summary>
        public void UpdateGripsFromOwner()
        {
            var value = Owner.Values;

            _grips = new ComplexGrip[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                _grips[i] = ComplexGrip.FromRI(value[i].Real, value[i].Imaginary);
            }
        }

        #region Properties

        public override bool AllowVerticalResize => true;
        public override int MaximumHeightUnits => 20;

        /// <summary>
        /// The setter writes CustomValues on every assignment, so each pan step is persisted
        /// immediately.
        /// </summary>
        public PointF Origin
        {
            get => _origin;
            set
            {
                _origin = value;
                Owner.CustomValues.Set("ComplexOrigin", value);
            }
        }

        /// <summary>
        /// Stored as a double, matching the cast in the constructor.
        /// </summary>
        public float Scale
        {
            get => _scale;
            set
            {
                _scale = value;
                Owner.CustomValues.Set("ComplexScale", (double)value);
            }
        }

        public bool Snap
        {
            get => _snap;
            set
            {
                _snap = value;
                Owner.CustomValues.Set("ComplexSnap", value);
            }
        }

        #endregion
        #region INestedNavigation

        MotionType INestedNavigation.MotionTypes => MotionType.PanHorizontal | MotionType.PanVertical | MotionType.Zoom;
        RectangleF INestedNavigation.MotionBoundary => HostingBounds;

        /// <summary>
        /// Captures Origin at the start of the pan; ContinuePan offsets this snapshot, so dx and dy
        /// act as the total movement since the pan began.
        /// </summary>
        bool INestedNavigation.BeginPan(PointF from, out object state)
        {
            state = Origin;
            return true;
        }

        bool INestedNavigation.ContinuePan(PointF from, float dx, float dy, object state)
        {
            var og = (PointF)state;
            Origin = og.Move(dx, dy);
            Invalidate();

            return true;
        }

        bool INestedNavigation.BeginZoom(PointF from, out object state)
        {
            state = new Flex.Projection(Origin, Scale);
            return true;
        }

        /// <summary>
        /// A zoom factor is turned into a vertical dolly drag of 2 × factor pixels below the start
        /// point, measured relative to the control's centre. For example, a factor of 5 moves `to`
        /// 10 pixels down. The resulting zoom is kept between 0.0001 and 10000.
        /// </summary>
        bool INestedNavigation.ContinueZoom(PointF from, float factor, object state)
        {
            var projection = (Flex.Projection)state;
            var to = from.Move(0.0f, 2.0f * factor);
            var center = HostingBounds.Center;
            projection = projection.PerformDollyZoom(from - center, to - center, 0.0001f, 10000f);

            Origin = projection.Origin;
            Scale = projection.Zoom;

            return true;
        }

        #endregion
        #region HostMouse

        /// <summary>
        /// The corner buttons are tested before the grips, so a grip lying under a button cannot be
        /// picked there. A press on a grip or on the add button captures the mouse and starts a
        /// drag.
        /// </summary>
        protected override Response HostMouseDown(MouseEventArgs e)
        {
            _drag = null;

            if (e.Buttons != MouseButtons.Primary)
                return Response.Ignored;

            if (SnapBox.Contains(e.Location))
            {
                Snap = !Snap;
                Invalidate();
                return Response.Handled;
            }
            if (RemoveBox.Contains(e.Location))
            {
                // Deletes every selected grip and writes the remaining values back in order.
                _grips = _grips.RemoveAll(g => g.Selected);
                Owner.Values = _grips.Convert(g => new Complex(g.R, g.I));
                Owner.Document?.Solution.DelayedExpire(Owner);
                Invalidate();

                return Response.Handled;
            }
            if (AddBox.Contains(e.Location))
            {
                // The new value is placed at the grid coordinate under the cursor, inside the add
                // button in the top-left corner.
                _grid.ControlToGrid(e.Location.X, e.Location.Y, out var x, out var y);
                Owner.Values = Owner.Values.Append(new Complex(x, y));

                // The new grip becomes the only selected grip, so the drag that starts here moves
                // it alone.
                foreach (var g in _grips)
                    g.Selected = false;

                var pt = ComplexGrip.FromRI(x, y);
                pt.Selected = true;

                _grips = _grips.Append(pt);
                // Sub-index 0 is the origin handle, so the new value follows the cursor until
                // release.
                _drag = new DragData(_grips.Length - 1, 0, e.Location, _grips);

                return Response.Capture;
            }

            // Grips are scanned from last to first, so on equal distances the later grip, drawn on
            // top, wins. A distance of zero means a direct hit and ends the search.
            var bestDistance = float.MaxValue;
            var index = -1;
            var subIndex = -1;

            for (int i = _grips.Length - 1; i >= 0; i--)
            {
                var grip = _grips[i];
                var result = grip.GripAt(e.Location, out var distance);
                // A negative result means the grip reported no candidate handle.
                if (result < 0 || distance >= bestDistance)
                    continue;

                bestDistance = distance;
                subIndex = result;
                index = i;

                if (distance <= 0f)
                    break;
            }

            // Clicking empty space in Promote mode clears the selection. If nothing was selected,
            // Ignored lets the click go on to other handlers. In the other modes the click is
            // handled with no change.
            if (index < 0)
            {
                switch (KeyboardExtensionMethods.SelectionMode(Editor.Instance.Canvas))
                {
                    case SelectionMode.Promote:
                    {
                        var any = false;
                        foreach (var g in _grips)
                        {
                            if (!g.Selected)
                                continue;

                            any = true;
                            g.Selected = false;
                        }

                        if (!any)
                            return Response.Ignored;

                        break;
                    }
                }

                return Response.Handled;
            }

            // The drag remembers the hit grip, which of its handles was hit, the press location
            // and a duplicate of the grip array.
            _drag = new DragData(index, subIndex, e.Location, _grips);

            switch (KeyboardExtensionMethods.SelectionMode(Editor.Instance.Canvas))
            {
                // Clicking an unselected grip makes it the only selection. Clicking one that is
                // already selected keeps the group, so every selected grip moves together.
                case SelectionMode.Promote:
                    if (!_grips[index].Selected)
                    {
                        foreach (var g in _grips)
                        {
                            g.Selected = _grips[index] == g;
                        }
                    }
                    break;

                case SelectionMode.Include:
                    _grips[index].Selected = true;
                    break;

                case SelectionMode.Exclude:
                    _grips[index].Selected = false;
                    break;

                case SelectionMode.Inverse:
                    _grips[index].Selected = !_grips[index].Selected;
                    break;
            }
            return Response.Capture;
        }

        /// <summary>
        /// The press point and the current point are both converted with the current grid. The
        /// resulting transform is applied to the grips stored at mouse down, not to the live grips,
        /// so each move replaces the previous result instead of adding to it.
        /// </summary>
        protected override Response HostMouseMove(MouseEventArgs e)
        {
            if (_drag != null)
            {
                _grid.ControlToGrid(_drag.MouseDown.X, _drag.MouseDown.Y, out var ax, out var ay);
                _grid.ControlToGrid(e.Location.X, e.Location.Y, out var bx, out var by);

                // The snap step is the mean of the grid's x and y snap sizes, for example 0.5 and
                // 0.5 give 0.5. It stays 0 when snapping is off or cannot be resolved, and
                // ComplexGrip.Snap treats 0 as no snapping.
                var snap = 0.0;
                if (Snap && _grid != null)
                {
                    if (_grid.ResolveSnapping(out var xSnap, out var ySnap))
                        snap = 0.5 * xSnap + 0.5 * ySnap;
                }

                _drag.Transform = _drag.Grips[_drag.GripIndex].Drag
                    (_drag.GripSubIndex, new Point2d(ax, ay), new Point2d(bx, by), snap);

                _balloonUx += 1f;
                // The balloon shows the delta in text form, for example "r:+1.250 i:-0.500".
                _balloonText = _drag.Transform.ToString();

                // Only grips selected in the drag's array are moved. After an Exclude click the
                // grip under the cursor is deselected and so does not move itself.
                for(int i = 0; i < _grips.Length; i++)
                {
                    if(!_drag.Grips[i].Selected)
                        continue;

                    _grips[i] = _drag.Grips[i].Transform(_drag.Transform);
                }

                // The owner is updated on every move, not only on release.
                Owner.Values = _grips.Convert(g => new Complex(g.R, g.I));
                Owner.Document?.Solution.DelayedExpire(Owner);

                return Response.Handled;
            }

            return Response.Ignored;
        }

        protected override Response HostMouseUp(MouseEventArgs e)
        {
            _balloonUx += 0f;
            if (_drag != null)
            {
                _drag = null;
                // Release ends the capture taken on mouse down.
                return Response.Release;
            }

            return Response.Ignored;
        }

        /// <summary>
        /// The corner buttons take precedence over the base tooltip.
        /// </summary>
        public override bool ShowTooltipAt(PointF point)
        {
            if (AddBox.Contains(point))
            {
                Tooltip.Frame.Show(_addIcon, "Add Complex Grip", "Click and drag from here to add a new complex grip.", false, false);
                return true;
            }

            if (RemoveBox.Contains(point))
            {
                Tooltip.Frame.Show(_removeOnIcon, "Remove Complex Grips", "Click here to remove all selected grips.", false, false);
                return true;
            }

            if (SnapBox.Contains(point))
            {
                if (Snap)
                    Tooltip.Frame.Show(_snapOnIcon, "Snap To Grid", "Click here to disable complex grip snapping.", false, false);
                else
                    Tooltip.Frame.Show(_snapOnIcon, "Snap To Grid", "Click here to enable complex grip snapping.", false, false);

                return true;
            }

            return base.ShowTooltipAt(point);
        }

        #endregion
        #region HostControl

        /// <summary>
        /// Each button is a 12-pixel square in a corner of HostingBounds: snap bottom-left, add
        /// top-left, remove top-right. The same rectangles serve both hit testing and drawing.
        /// </summary>
        private RectangleF SnapBox => new RectangleF
            (HostingBounds.BottomLeft.Move(0.0f, -IconSize), new SizeF(IconSize, IconSize));

        private RectangleF AddBox => new RectangleF
            (HostingBounds.TopLeft, new SizeF(IconSize, IconSize));

        private RectangleF RemoveBox => new RectangleF
            (HostingBounds.TopRight.Move(-IconSize, 0.0f), new SizeF(IconSize, IconSize));

        protected override void DrawHostedControl(Context context, Skinning.Skin skin, RectangleF bounds)
        {
            // Clipping keeps the grid and grips inside the control; it is reset further down so
            // the balloon and corner buttons are not clipped.
            context.Graphics.SetClip(bounds);

            var shade = skin.Shades[Owner];
            var normal = skin.Shades[Owner, false];
            var selected = skin.Shades[Owner, true];

            if (Owner.Selected)
                context.Graphics.FillRectangle(normal.Apex, bounds);

            // Origin is applied as an offset from the centre of bounds, and Scale sets both grid
            // cell dimensions.
            _grid.Setup(HostingBounds, Origin + bounds.Center, new SizeF(Scale, Scale));
            _grid.Draw(context, GridElements.All);

            foreach (var g in _grips)
            {
                // Handle positions are recomputed on every draw; GripAt tests against these
                // positions.
                g.PlaceGrips(_grid);
                if (g.Selected)
                    g.DrawGrips(context, Origin + bounds.Center, selected);
                else
                    g.DrawGrips(context, Origin + bounds.Center, normal);
            }

            context.Graphics.ResetClip();

            var ux = context.Animate(_balloonUx);
            if (ux > 0f && !string.IsNullOrEmpty(_balloonText))
                context.Graphics.DrawBalloonLabel(HostingBounds.MiddleTop, _balloonText, StandardFonts.Mono(), skin.Shades[Skinning.ShadeKind.Normal], default, ux);

            DrawAddIcon(context, shade);
            DrawDeleteIcon(context, shade);
            DrawSnapIcon(context, shade);
        }

        /// <summary>
        /// Fills a tab shape behind the add button, then draws the icon inside the same box.
        /// </summary>
        private void DrawAddIcon(Context context, Skinning.Shade shade)
        {
            using (var path = new GraphicsPath())
            {
                var rx = AddBox;

                path.AddArcUpperLeft(rx.Right(), 3.0f);
                path.AddArcLowerRight(rx, 2.0f, true);
                path.AddArcUpperLeft(rx.Down(), 3.0f);
                path.AddLine(path.CurrentPoint, rx.TopLeft);
                path.CloseFigure();

                context.Graphics.FillPath(shade.Edge, path);
            }

            var ip = new IconContext(context, AddBox, shade.Edge);
            _addIcon.Draw(ip);
        }

        private void DrawDeleteIcon(Context context, Skinning.Shade shade)
        {
            using (var path = new GraphicsPath())
            {
                var rx = RemoveBox;

                path.AddArcUpperRight(rx.Down(), 3.0f);
                path.AddArcLowerLeft(rx, 2.0f, true);
                path.AddArcUpperRight(rx.Left(), 3.0f);
                path.AddLine(path.CurrentPoint, rx.TopRight);
                path.CloseFigure();

                context.Graphics.FillPath(shade.Edge, path);
            }

            var ip = new IconContext(context, RemoveBox, shade.Edge);
            // The remove icon shows its active state when at least one grip is selected.
            foreach (var g in _grips)
            {
                if (!g.Selected)
                    continue;

                _removeOnIcon.Draw(ip);
                return;
            }

            _removeOffIcon.Draw(ip);
        }

        private void DrawSnapIcon(Context context, Skinning.Shade shade)
        {
            using (var path = new GraphicsPath())
            {
                var rx = SnapBox;

                path.AddArcLowerLeft(rx.Up(), 3.0f);
                path.AddArcUpperRight(rx, 2.0f, true);
                path.AddArcLowerLeft(rx.Right(), 3.0f);
                path.AddLine(path.CurrentPoint, rx.BottomLeft);
                path.CloseFigure();

                context.Graphics.FillPath(shade.Edge, path);
            }

            var ip = new IconContext(context, SnapBox, shade.Edge);

            if (Snap)
                _snapOnIcon.Draw(ip);
            else
                _snapOffIcon.Draw(ip);
        }

        #endregion
        #region Painter classes

        /// <summary>
        /// Holds the state of one drag: the hit grip and handle, the press point in control space,
        /// the grips as they stood at mouse down, and the latest transform, which is reassigned on
        /// every move.
        /// </summary>
        sealed class DragData
        {
            public readonly int GripIndex;
            public readonly int GripSubIndex;
            public readonly PointF MouseDown;
            public readonly ComplexGrip[] Grips;

            public ComplexGripTransform Transform;

            public DragData(int index, int subIndex, PointF point, ComplexGrip[] grips)
            {
                GripIndex = index;
                GripSubIndex = subIndex;
                MouseDown = point;
                Grips = grips.Duplicate();
            }
        }
        /// <summary>
        /// A delta in real, imaginary, magnitude and angle. A NaN argument marks that component as
        /// absent: its Has flag is cleared and its delta is stored as 0. Drag always produces at
        /// most one kind of change.
        /// </summary>
        readonly struct ComplexGripTransform
        {
            public readonly double ΔR;
            public readonly double ΔI;
            public readonly double ΔM;
            public readonly double ΔA;

            public readonly bool HasR;
            public readonly bool HasI;
            public readonly bool HasM;
            public readonly bool HasA;

            public ComplexGripTransform(double r, double i, double m, double a)
            {
                HasR = !double.IsNaN(r);
                HasI = !double.IsNaN(i);
                HasM = !double.IsNaN(m);
                HasA = !double.IsNaN(a);

                ΔR = HasR ? r : 0.0;
                ΔI = HasI ? i : 0.0;
                ΔM = HasM ? m : 0.0;
                ΔA = HasA ? a : 0.0;
            }

            /// <summary>
            /// Real and imaginary labels take priority over magnitude, which takes priority over
            /// angle. When no component is present the result is empty, and the balloon is then
            /// skipped.
            /// </summary>
            public override string ToString()
            {
                if (HasR && !HasI)
                    return "r:" + F(ΔR);
                if (HasI && !HasR)
                    return "i:" + F(ΔI);

                if (HasR && HasI)
                    return "r:" + F(ΔR) + " i:" + F(ΔI);

                if (HasM)
                    return "m:" + F(ΔM);
                if (HasA)
                    return "a:" + A(ΔA);

                return string.Empty;
            }

            /// <summary>
            /// Writes an explicit sign and three decimals, for example -0.25 becomes "-0.250".
            /// </summary>
            private static string F(double x)
            {
                return (x < 0.0 ? "-" : "+") + Math.Abs(x).ToString("0.000");
            }
            /// <summary>
            /// Converts radians to degrees with one decimal, for example π/36 becomes "+5.0°".
            /// </summary>
            private static string A(double x)
            {
                x *= (180.0 / System.Math.PI);
                return (x < 0.0 ? "-" : "+") + Math.Abs(x).ToString("0.0°");
            }
        }
        /// <summary>
        /// One value as real and imaginary parts, with its angle in radians and its magnitude
        /// stored alongside. The five handle positions are control-space points that stay valid
        /// only until the next PlaceGrips call.
        /// </summary>
        class ComplexGrip
        {
            public readonly double R;
            public readonly double I;
            public readonly double A;
            public readonly double M;

            public PointF OGrip
            {
                get;
                private set;
            }
            public PointF RGrip
            {
                get;
                private set;
            }
            public PointF IGrip
            {
                get;
                private set;
            }
            public PointF MGrip
            {
                get;
                private set;
            }
            public PointF AGrip
            {
                get;
                private set;
            }
            /// <summary>
            /// Handle order: 0 origin, 1 angle, 2 magnitude, 3 real, 4 imaginary. This matches the
            /// indices returned by GripAt and the cases in Drag. Any other index gives a NaN point.
            /// </summary>
            public PointF this[int index]
            {
                get
                {
                    switch (index)
                    {
                        case 0:
                            return OGrip;
                        case 1:
                            return AGrip;
                        case 2:
                            return MGrip;
                        case 3:
                            return RGrip;
                        case 4:
                            return IGrip;
                    }

                    return new PointF(float.NaN, float.NaN);
                }
            }

            public bool Selected
            {
                get;
                set;
            }

            private ComplexGrip(double r, double i, double a, double m)
            {
                R = r;
                I = i;
                A = a;
                M = m;
            }

            /// <summary>
            /// Atan2 gives an angle in (-π, π]. For example, (3, 4) gives magnitude 5 and angle of
            /// about 0.927, and (0, 0) gives angle 0 and magnitude 0.
            /// </summary>
            public static ComplexGrip FromRI(double real, double imaginary)
            {
                return new ComplexGrip(real, imaginary, Math.Atan2(imaginary, real), Math.Sqrt(real * real + imaginary * imaginary));
            }
            /// <summary>
            /// The angle and magnitude are stored as given, so a negative magnitude is kept as is
            /// while the real and imaginary parts point the opposite way.
            /// </summary>
            public static ComplexGrip FromAM(double angle, double magnitude)
            {
                return new ComplexGrip(magnitude * Math.Cos(angle), magnitude * Math.Sin(angle), angle, magnitude);
            }


            const int OGripRadius = 4;
            const int AGripRadius = 2;

            /// <summary>
            /// Returns the hit handle index with distance 0 when the point lies within 5 pixels of
            /// the origin disc or within 2 pixels of another handle or its arrow line. Otherwise it
            /// returns the handle of the best near miss recorded in the search, with that distance.
            /// The four secondary handles are tested only while the grip is selected, and handles
            /// are checked in order, so an earlier exact hit wins.
            /// </summary>
            public int GripAt(PointF point, out float distance)
            {
                distance = 0.0f;

                var search = new Maths.MinimumSearch<int>((0.0, 8.0));
                var test = point.Distance(OGrip);
                if (test <= OGripRadius + 1.0f)
                    return 0;

                search.Consider(test, 0);

                if (Selected)
                {
                    test = point.Distance(RGrip);
                    if (test <= AGripRadius)
                        return 3;
                    search.Consider(test, 3);

                    test = new LineF(OGrip, RGrip).ClosestPoint(point).Distance(point);
                    if (test <= AGripRadius)
                        return 3;
                    search.Consider(test, 3);

                    test = point.Distance(IGrip);
                    if (test <= AGripRadius)
                        return 4;
                    search.Consider(test, 4);

                    test = new LineF(OGrip, IGrip).ClosestPoint(point).Distance(point);
                    if (test <= AGripRadius)
                        return 4;
                    search.Consider(test, 4);

                    test = point.Distance(AGrip);
                    if (test <= AGripRadius)
                        return 1;
                    search.Consider(test, 1);

                    test = point.Distance(MGrip);
                    if (test <= AGripRadius)
                        return 2;
                    search.Consider(test, 2);

                    test = new LineF(OGrip, MGrip).ClosestPoint(point).Distance(point);
                    if (test <= AGripRadius)
                        return 2;
                    search.Consider(test, 2);
                }

                if (search.HasInstance)
                {
                    distance = (float)search.Boundary;
                    return search.Instance;
                }

                return -1;
            }

            /// <summary>
            /// From and to are grid coordinates. Each case returns a transform with a single kind
            /// of change. An index below 0 or above 4 gives an empty transform.
            /// </summary>
            public ComplexGripTransform Drag(int index, Point2d from, Point2d to, double snap)
            {
                if (index >= 0)
                {
                    var dx = to.X - from.X;
                    var dy = to.Y - from.Y;

                    switch (index)
                    {
                        case 0:
                            // The origin handle jumps to the snapped cursor position, not by the
                            // cursor delta. For example, with this grip at (1, 1), the cursor at
                            // (2.2, 0.9) and a snap of 0.5, the delta is (1.0, -0.5). Other
                            // selected grips shift by the same amount.
                            var xr = Snap(to.X, snap);
                            var xi = Snap(to.Y, snap);
                            return new ComplexGripTransform(xr - R, xi - I, double.NaN, double.NaN);

                        case 1:
                            // The angle change is the difference in polar angle of the two points
                            // seen from the grid origin. With snapping on it is rounded to steps
                            // of π/36, which is 5 degrees.
                            var start = Math.Atan2(from.Y, from.X);
                            var distance = Math.Atan2(to.Y, to.X) - start;

                            if (snap > 0)
                                distance = Snap(distance, System.Math.PI / 36.0);

                            return new ComplexGripTransform(double.NaN, double.NaN, double.NaN, distance);

                        case 2:
                            // Both points are projected onto the line from zero through this
                            // value. The magnitude changes by the distance between the
                            // projections, with a negative sign when the cursor moved back toward
                            // zero.
                            var line = new Line(0.0, 0.0, 0.0, R, I, 0.0);
                            var mk = line.ClosestParameter(from.To3d());
                            var mc = line.ClosestParameter(to.To3d());
                            var ml = line.PointAt(mk);
                            var mm = line.PointAt(mc);

                            var dm = Snap(ml.DistanceTo(mm), snap);
                            if (mc < mk)
                                dm *= -1.0;

                            return new ComplexGripTransform(double.NaN, double.NaN, dm, double.NaN);

                        case 3:
                            return new ComplexGripTransform(Snap(dx, snap), double.NaN, double.NaN, double.NaN);

                        case 4:
                            return new ComplexGripTransform(double.NaN, Snap(dy, snap), double.NaN, double.NaN);
                    }
                }

                return new ComplexGripTransform(double.NaN, double.NaN, double.NaN, double.NaN);
            }
            /// <summary>
            /// Rounds to the nearest multiple of the step. For example, 1.3 with a step of 0.5
            /// gives round(2.6) × 0.5 = 1.5. Math.Round rounds halves to even, so 1.25 gives
            /// round(2.5) = 2, which is 1.0.
            /// </summary>
            private static double Snap(double x, double snap)
            {
                if (snap <= 0)
                    return x;

                x = Math.Round(x / snap);
                return x * snap;
            }
            /// <summary>
            /// Returns a new grip that keeps the selection state. A real or imaginary change takes
            /// precedence over magnitude or angle. An empty transform returns this same instance.
            /// </summary>
            public ComplexGrip Transform(ComplexGripTransform transform)
            {
                if(transform.HasR || transform.HasI)
                {
                    var grip = FromRI(R + transform.ΔR, I + transform.ΔI);
                    grip.Selected = Selected;
                    return grip;
                }
                else if (transform.HasM || transform.HasA)
                {
                    var grip = FromAM(A + transform.ΔA, M + transform.ΔM);
                    grip.Selected = Selected;
                    return grip;
                }

                return this;
            }

            /// <summary>
            /// The origin handle sits at the value's position on the grid. The real and imaginary
            /// handles are fixed 16 pixels right and up. The magnitude handle lies 30 pixels from
            /// the value, pointing away from the grid origin, or on the value itself when it lies
            /// at the grid origin. The angle handle sits halfway between the value and the grid
            /// origin.
            /// </summary>
            public void PlaceGrips(OrthoGrid grid)
            {
                grid.GridToControl(R, I, out var px, out var py);
                grid.GridToControl(0.0, 0.0, out var ox, out var oy);

                OGrip = new PointF((float)px, (float)py);
                RGrip = OGrip.Move(16.0f, 0.0f);
                IGrip = OGrip.Move(0.0f, -16.0f);

                var size = new SizeF((float)(px - ox), (float)(py - oy));
                if (size.IsZero)
                    MGrip = OGrip;
                else
                {
                    size = size.Unitize();
                    MGrip = OGrip + 30.0f * size;
                }

                AGrip = OGrip.MoveTo(new PointF((float)ox, (float)oy), 0.5f);
            }

            /// <summary>
            /// A selected grip also gets a dashed line from the passed origin point, arrows to its
            /// magnitude, real and imaginary handles, and a dot for the angle handle. Every grip
            /// draws its origin as a ring: an outer disc of radius 4 and an inner disc of radius 2.
            /// </summary>
            public void DrawGrips(Context context, PointF origin, Skinning.Shade shade)
            {
                if (Selected)
                {
                    using (var pen = new Pen(shade.Text.WithA(0.5f), 1.0f))
                    {
                        pen.SetDash(2.0f, 2.0f);
                        context.Graphics.DrawLine(pen, origin, OGrip);
                    }

                    context.Graphics.DrawArrow(shade.Text, 1.0f, new LineF(OGrip, MGrip), 2.0f);
                    context.Graphics.DrawArrow(shade.Text, 1.0f, new LineF(OGrip, RGrip), 2.0f);
                    context.Graphics.DrawArrow(shade.Text, 1.0f, new LineF(OGrip, IGrip), 2.0f);
                    context.Graphics.FillCircle(shade.Text, new CircleF(AGrip, AGripRadius));
                }

                context.Graphics.FillCircle(shade.Edge, new CircleF(OGrip, OGripRadius));
                context.Graphics.FillCircle(shade.Apex, new CircleF(OGrip, OGripRadius - 2.0f));
            }
        }

        #endregion
    }
}
