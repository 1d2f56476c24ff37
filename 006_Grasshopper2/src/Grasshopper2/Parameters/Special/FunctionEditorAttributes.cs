/*
 * Canvas attributes that embed a function graph editor inside the function editor object. Primary
 * mouse input goes to the editor's responder. An alternate click on an axis label is captured and
 * opens an axis menu on release. Nested pan and zoom rebuild the editor frame from the frame
 * captured when the gesture began, then mirror it into the separate editor form. The form talks
 * back through the host interface, which takes edited functions and frame changes, records an undo
 * step and expires the solution.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Skinning;
using GrasshopperIO;
using Eto.Drawing;
using Eto.Forms;
using Attributes = Grasshopper2.Doc.Attributes;

namespace Grasshopper2.Parameters.Special
{
  internal sealed class FunctionEditorAttributes : UserInputAttributes<FunctionEditorObject>, INestedNavigation, IFunctionEditorHost
  {
    private readonly FunctionEditorForm _editorForm;
    private bool _axisMenuPending;

    public FunctionEditorAttributes(FunctionEditorObject owner)
      : base(owner, 6)
    {
      // The form is created once per attributes instance and shown again each time ShowUi runs.
      _editorForm = new FunctionEditorForm(this);
    }

    public override bool AllowVerticalResize => true;

    protected override void ShowUi()
    {
      _editorForm.Show();
    }

    #region IFunctionEditorHost

    string IFunctionEditorHost.Title => "Function Editor";
    FunctionUi[] IFunctionEditorHost.Functions => Owner.Editor.All;
    FrameF IFunctionEditorHost.Frame => Owner.Editor.Frame;
    double IFunctionEditorHost.Ratio => Owner.Editor.CurrentRatio();

    void IFunctionEditorHost.FunctionsEdited(FunctionUi[] functions, FrameF frame)
    {
      // Duplicates are stored rather than the form's instances, so later edits in the form do not
      // change the parameter. The copies are also deselected.
      var copies = functions.Convert(IO.Duplicate);
      foreach (var copy in copies) copy.Selected = false;

      // BeginFunctionEdit must come before the editor is cleared, because the pending undo action
      // snapshots the functions as they are at that moment.
      Owner.BeginFunctionEdit();
      lock (Owner.EditorLock)
      {
        Owner.Editor.Clear();
        Owner.Editor.Add(copies);
        Owner.AssignFunctionsToPersistentData();
      }
      // Commit adds the undo record only after the new functions and persistent data are in place.
      Owner.CommitFunctionEdit();
      ((IFunctionEditorHost)this).FrameChanged(frame);
      Owner.Document?.Solution.DelayedExpire(Owner);
    }

    void IFunctionEditorHost.FrameChanged(FrameF frame)
    {
      Owner.Editor.AdoptProjection(frame);
      Owner.OnLayoutChanged();
    }

    /// <summary>
    /// Opening the form clears the object's canvas selection.
    /// </summary>
    void IFunctionEditorHost.Opened()
    {
      Owner.Selection = ObjectSelection.Unselected;
    }

    #endregion

    protected override Response HostMouseDown(ResponseMouseArgs e)
    {
      // Alternate clicks on the axis labels open the axis menu, and primary clicks go to the graph.
      var onLabel = Owner.Editor.XLabelBox.Contains(e.ContentLocation) || Owner.Editor.YLabelBox.Contains(e.ContentLocation);
      if (e.Buttons == MouseButtons.Alternate && onLabel)
      {
        // The flag keeps the whole click inside this object until release, so drags in between do
        // not reach the graph.
        _axisMenuPending = true;
        return Response.Capture;
      }
      if (e.Buttons == MouseButtons.Primary) return Owner.Editor.Responder.MouseDown(e);
      return Response.Ignored;
    }

    protected override Response HostMouseDrag(ResponseMouseArgs e)
    {
      if (_axisMenuPending) return Response.Handled;
      return Owner.Editor.Responder.MouseDrag(e);
    }

    protected override Response HostMouseUp(ResponseMouseArgs e)
    {
      if (_axisMenuPending)
      {
        // The flag is cleared on any release, but the menu opens only when the released button is
        // still the alternate one.
        _axisMenuPending = false;
        if (e.Buttons == MouseButtons.Alternate) ShowAxisContextMenu();
        return Response.Release;
      }
      return Owner.Editor.Responder.MouseUp(e);
    }

    protected override Cursor HostCursorAt(PointF point) => Owner.Editor.CursorAt(point);

    public override bool ShowTooltipAt(PointF point)
    {
      if (Owner.Editor.ShowAxisTooltipAt(point)) return true;
      return base.ShowTooltipAt(point);
    }

    private void ShowAxisContextMenu()
    {
      var menu = new ContextMenu();
      Owner.Editor.PopulateAxisMenu(menu);

      // The menu is shown over the canvas when an editor instance exists, and otherwise without a
      // parent control.
      var canvas = Editor.Instance?.Canvas;
      if (canvas != null) menu.Show(canvas);
      else menu.Show();
    }

    #region INestedNavigation

    RectangleF INestedNavigation.MotionBoundary => HostingBounds;
    MotionType INestedNavigation.MotionTypes => MotionType.PanHorizontal | MotionType.PanVertical | MotionType.Zoom;

    bool INestedNavigation.BeginPan(PointF from, out object state)
    {
      // The frame at the start of the gesture is handed back as state, so each step is computed
      // from that frame and not from the previous step.
      state = Owner.Editor.Frame;
      return true;
    }

    bool INestedNavigation.ContinuePan(PointF from, float dx, float dy, object state)
    {
      var frame = (FrameF)state;
      Owner.Editor.Frame = frame.Pan(from, from.Move(dx, dy));
      // After the frame changes the editor is reprojected and the form is synchronised, so both
      // views show the same region.
      Owner.Editor.Reproject();
      _editorForm.SynchroniseProjection(Owner.Editor.Frame);

      return true;
    }

    bool INestedNavigation.BeginZoom(PointF from, out object state)
    {
      state = Owner.Editor.Frame;
      return true;
    }

    bool INestedNavigation.ContinueZoom(PointF from, float dy, object state)
    {
      var frame = (FrameF)state;
      // Zooming uses only vertical mouse motion.
      Owner.Editor.Frame = frame.Zoom(from, from.Move(0, dy));
      Owner.Editor.Reproject();
      _editorForm.SynchroniseProjection(Owner.Editor.Frame);

      return true;
    }

    #endregion

    protected override void HostingBoundsChanged(RectangleF newBounds)
    {
      // Keeps the editor's frame boundary in step with the space the object gives the graph.
      Owner.Editor.SetFrameBoundary(newBounds);
    }

    protected override void DrawHostedControl(Context context, Skin skin, RectangleF bounds)
    {
      // The clip keeps graph drawing inside the hosted bounds, and it is reset afterwards so later
      // canvas drawing is not clipped.
      context.Graphics.SetClip(bounds);
      Owner.Editor.Draw(context);
      context.Graphics.ResetClip();
    }
  }
}
