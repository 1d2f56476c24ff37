/*
 * Shows an editable graph of functions inside a canvas object, and can open a floating window with
 * a larger, separate copy of the same functions. The window's control works on duplicates of the
 * owner's function UIs. Whenever the functions in the window change, fresh duplicates replace the
 * owner's editor content under the owner's lock, are written to persistent data, and the solution
 * is expired. Pan and zoom gestures on the canvas move the owner's editor frame, then push that
 * frame into the floating control if a window is open.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using GrasshopperIO;
using Grasshopper.UI;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.TabbedPanel;
using System;
using System.ComponentModel;
using Layout = Grasshopper.UI.TabbedPanel.Layout;
using TabControl = Grasshopper.UI.TabbedPanel.TabControl;

namespace Grasshopper.Parameters.Special;

sealed class FunctionEditorAttributes(FunctionEditorObject owner) : UserInputAttributes<FunctionEditorObject>(owner, 6)
    , INestedNavigation
{
    /// <summary>
    /// Holds the floating control only while its window is open; null otherwise, and it is what
    /// stops a second window from opening.
    /// </summary>
    private FunctionEditorControl? _editor = null;
    public override bool AllowVerticalResize => true;

    protected override void ShowUi()
    {
        // A second request while the window is open does nothing.
        if (_editor is not null) return;

        var top = CreateFunctionTabs();
        _editor = CreateFunctionEditor();

        var content = new StackLayout
        {
            Orientation = Orientation.Vertical,
            VerticalContentAlignment = VerticalAlignment.Top,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Items =
            {
                new StackLayoutItem(top, false),
                new StackLayoutItem(_editor, true)
            }
        };

        // The window starts with the size of the editor frame's boundary, or with the canvas
        // screen bounds when an editor instance exists.
        var bounds = Owner.Editor.Frame; var display = bounds.Boundary;
        if (Editor.Instance is { } editor) display = editor.Canvas.ScreenBounds;

        var form = new Form
        {
            Title = "Function Editor",
            ShowInTaskbar = false,
            Bounds = display.ToRectangle(),
            Content = content,
            Owner = Editor.ThisOrRhino
        };

        // The floating control starts on the same visible X and Y range as the canvas editor.
        _editor.SetFrameLimits(bounds.X.Min, bounds.X.Max, bounds.Y.Min, bounds.Y.Max);
        // Clearing the field on close lets the next ShowUi call build a new window.
        form.Closing += (_, _) => { _editor = null; };
            
        form.Show();
        Owner.Selection = Doc.ObjectSelection.Unselected;
    }
    private FunctionEditorControl CreateFunctionEditor()
    {
        var editor = new FunctionEditorControl();

        // The window gets duplicates, so its edits reach the owner only through
        // FunctionsChangedHandler.
        foreach (var ui in Owner.Editor.All) editor.Add(ui.Duplicate());

        editor.DisplayChanged += DisplayChangedHandler;
        editor.FunctionsChanged += FunctionsChangedHandler;

        return editor;
    }
    private TabControl CreateFunctionTabs()
    {
        var composition = Composition.FromItems(
            FunctionProxies.Proxies,
            p => p.Nomen,
            p => p.Icon,
            p => p.Id);

        var ps = new TabControl("FunctionTabs", 1, FunctionProxies.DefaultRules)
        {
            Organisation = composition, Height = Layout.HeightOfControl(2)
        };

        return ps;
    }

    // hosting
    private void DisplayChangedHandler(object? sender, EventArgs e)
    {
        if (sender is FunctionEditorControl control)
        {
            var frame = control.EditorFrame;
            // Copies the window's visible range to the canvas editor, so panning or zooming in the
            // window also moves the canvas view.
            Owner.Editor.SetFrameLimits(frame.X.Min, frame.X.Max, frame.Y.Min, frame.Y.Max);
        }

        Owner.OnDisplayChanged();
    }
    private void FunctionsChangedHandler(object? sender, FunctionsChangedEventArgs e)
    {
        // The owner gets its own copies, independent of the window's objects, with grips and
        // selection cleared so the canvas shows no editing state.
        var duplicates = e.All.Convert(u => u.Duplicate());

        foreach (var duplicate in duplicates)
        {
            duplicate.GripsOn = false;
            duplicate.Selected = false;
        }

        // EditorLock is also taken by AssignFunctionsToPersistentData and Store, so neither of
        // them can see the editor half-rebuilt between Clear and Add.
        lock (Owner.EditorLock)
        {
            Owner.Editor.Clear();
            Owner.Editor.Add(duplicates);

            Owner.AssignFunctionsToPersistentData();
        }

        DisplayChangedHandler(sender, e);
        Owner.Document?.Solution.DelayedExpire(Owner);
    }

    // bounds
    RectangleF INestedNavigation.MotionBoundary => HostingBounds;
    MotionType INestedNavigation.MotionTypes =>
        MotionType.PanHorizontal |
        MotionType.PanVertical |
        MotionType.Zoom;

    // panning
    bool INestedNavigation.BeginPan(PointF from, out object state)
    {
        // Captures the frame at the start of the gesture, so each ContinuePan applies the total
        // drag from that start rather than adding steps: a drag of 10 then 15 units gives a frame
        // panned by 15 from the initial one, not 25.
        state = Owner.Editor.Frame;
        return true;
    }
    bool INestedNavigation.ContinuePan(PointF from, float dx, float dy, object state)
    {
        var initial = (FrameF) state;
        var to = from.Move(dx, dy);
        Owner.Editor.Frame = initial.Pan(from, to);
        SynchroniseFloatingEditorProjection();
        return true;
    }

    // zoom
    bool INestedNavigation.BeginZoom(PointF from, out object state)
    {
        state = Owner.Editor.Frame;
        return true;
    }
    bool INestedNavigation.ContinueZoom(PointF from, float dy, object state)
    {
        var initial = (FrameF) state;
        // Zoom uses only the vertical drag distance.
        var to = from.Move(0, dy);
        Owner.Editor.Frame = initial.Zoom(from, to);
        SynchroniseFloatingEditorProjection();
        return true;
    }

    private void SynchroniseFloatingEditorProjection()
    {
        if (_editor is not { } control) return;

        var frame = Owner.Editor.Frame;
        // Detaching the handler while the limits are set means a DisplayChanged raised by this
        // update is not handled, so the frame is not copied back into the owner in the middle of a
        // gesture.
        control.DisplayChanged -= DisplayChangedHandler;
        control.SetFrameLimits(frame.X.Min, frame.X.Max, frame.Y.Min, frame.Y.Max);
        control.DisplayChanged += DisplayChangedHandler;
        control.InvalidateSafe();
    }

    /// <summary>
    /// Keeps the editor's drawing boundary equal to the hosted rectangle.
    /// </summary>
    protected override void HostingBoundsChanged(RectangleF newBounds) => Owner.Editor.SetFrameBoundary(newBounds);
    protected override void DrawHostedControl(Context context, Skin skin, RectangleF bounds)
    {
        // The clip stops curves that run outside the hosted rectangle from being drawn over the
        // rest of the object.
        context.Graphics.SetClip(bounds);
        Owner.Editor.Draw(context);
        context.Graphics.ResetClip();
    }
}
