/*
 * Draws the owner's gradient inside a canvas object, passes mouse events to the owner's grip
 * interaction, and can open a floating gradient window. The window's control has its own
 * interaction. When the control reports a change through an interaction that differs from the
 * owner's, that interaction is handed to the owner and a solution is started. The owner's visible
 * range, Parameter0 to Parameter1, is written by view changes in the window and by pan and zoom
 * gestures on the canvas. It is copied into the interaction before every draw.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Gradient;
using Grasshopper.UI.Skinning;
using System;

namespace Grasshopper.Parameters.Special;

sealed class GradientEditorAttributes(GradientEditorObject owner) : UserInputAttributes<GradientEditorObject>(owner, 2)
    , INestedNavigation
{
    // ui
    private Form? _form = null;
    protected override bool DrawOnTop => true;

    // ui
    protected override void ShowUi()
    {
        GradientControl? control;
        // Only one window at a time; a second request while it is open is ignored.
        if (_form is not null) return;

        control = new GradientControl();
        control.SetGradient(Owner.Gradient);
        control.GradientChanged += GradientChangedHandler;
        control.ViewChanged += ViewChangedHandler;

        _form = new Form
        {
            Title = "Gradient Editor",
            ShowInTaskbar = false,
            ClientSize = new Size(800, 200),
            Content = control
        };
        // Clearing the field on close lets ShowUi build a new window next time.
        _form.Closed += (_, _) => _form = null;
        _form.Owner = Editor.ThisOrRhino;
        _form.Show();

        void GradientChangedHandler(object? sender, GradientEventArgs _)
        {
            // Assigning only when the object differs avoids re-subscribing and rebuilding data on
            // every edit; the owner's setter also returns early for the same reference.
            if (!ReferenceEquals(Owner.Interaction, control.Interaction))
            {
                Owner.Interaction = control.Interaction;
                Owner.Document?.Solution.Start();
            }

            Owner.OnDisplayChanged();
        }
        void ViewChangedHandler(object? sender, EventArgs _)
        {
            // Copies the window's visible range to the owner, so the canvas shows the same span.
            Owner.Parameter0 = control.Parameter0;
            Owner.Parameter1 = control.Parameter1;
            Owner.OnDisplayChanged();
        }
    }

    // nested navigation
    MotionType INestedNavigation.MotionTypes =>
        MotionType.PanHorizontal |
        MotionType.Zoom;
    RectangleF INestedNavigation.MotionBoundary => HostingBounds;
    bool INestedNavigation.BeginPan(PointF from, out object state)
    {
        // Captures the range at gesture start as decimals, the type the Movement helpers take, and
        // each ContinuePan works from that start value rather than from the last step.
        state = ((decimal) Owner.Parameter0, (decimal) Owner.Parameter1);
        return true;
    }
    bool INestedNavigation.ContinuePan(PointF from, float dx, float dy, object state)
    {
        var (p0, p1) = ((decimal, decimal)) state;
        // The vertical drag is dropped, which matches MotionTypes leaving out vertical panning.
        var track = new TrackF(from, from.Move(dx, 0));
        (p0, p1) = Movement.HorizontalLimitPan(HostingBounds, track, (p0, p1));
        Owner.Parameter0 = (double) p0; Owner.Parameter1 = (double) p1;
        return true;
    }
    bool INestedNavigation.BeginZoom(PointF from, out object state)
    {
        state = ((decimal) Owner.Parameter0, (decimal) Owner.Parameter1);
        return true;
    }
    bool INestedNavigation.ContinueZoom(PointF from, float dy, object state)
    {
        var (p0, p1) = ((decimal, decimal)) state;
        // Zoom is driven by the vertical drag distance only.
        var track = new TrackF(from, from.Move(0, dy));
        (p0, p1) = Movement.LimitZoom(HostingBounds, track, (p0, p1));
        Owner.Parameter0 = (double) p0; Owner.Parameter1 = (double) p1;
        return true;
    }

    // draw
    protected override void DrawHostedControl(Context context, Skin skin, RectangleF bounds)
    {
        var interaction = Owner.Interaction;
        if (interaction is null) return;

        // The interaction draws from its own range and bounds, so the owner's current values are
        // pushed in before each draw.
        interaction.Parameter0 = Owner.Parameter0;
        interaction.Parameter1 = Owner.Parameter1;
        interaction.Bounds = bounds.AdjustSides(-0.5f);

        interaction.DrawGradient(context);
        interaction.DrawInterface(context);
    }

    /// <summary>
    /// Hit tests use the bounds and range set on the interaction at the last draw.
    /// </summary>
    protected override Response HostMouseDown(MouseEventArgs e) => Owner.Interaction.RespondToMouseDown(e);
    protected override Response HostMouseMove(MouseEventArgs e) => Owner.Interaction.RespondToMouseMove(e);
    protected override Response HostMouseUp(MouseEventArgs e) => Owner.Interaction.RespondToMouseUp(e);
}
