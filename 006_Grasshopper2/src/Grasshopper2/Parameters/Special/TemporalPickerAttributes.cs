/*
 * Shows a TemporalPicker control inside a resizable canvas object and keeps it in step with the
 * owner's date. The picker shows one granularity per height unit, from Year down to Second. It is
 * rebuilt when the unit count changes and only re-framed when just the bounds move. Picker changes
 * write back to the owner and schedule a delayed expiry. Primary-button drags go to the picker. A
 * double-click opens an inline text editor that parses dates and records a single undo snapshot,
 * and its second callback puts the original date back.
 */
using GrasshopperIO;

using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.TimeLine;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;

using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper2.Parameters.Special;

public sealed class TemporalPickerAttributes : UserInputAttributes<TemporalPickerObject>
{
  /// <summary>
  /// Replaced by CreateNewPicker, which the constructor calls, so the mouse and draw handlers can
  /// use the null-forgiving operator.
  /// </summary>
  private TemporalPicker? _picker;
  /// <summary>
  /// The unit count and bounds the current picker was built or framed for; DrawHostedControl
  /// compares against them to choose between rebuilding and re-framing.
  /// </summary>
  private int _mostRecentUnits;
  private RectangleF _mostRecentFrame = RectangleF.Empty;
  /// <summary>
  /// The balloon label is drawn only while this animation yields an amount above zero.
  /// </summary>
  private Animated<float> _balloonUx = Animators.Finished(0.0f, Duration.Normal, Motion.Bounce);

  public TemporalPickerAttributes(TemporalPickerObject owner)
    : base(owner, 3)
  {
    CreateNewPicker();
  }

  private void CreateNewPicker()
  {
    // The owner's date is used only for the first picker; on a rebuild the old picker's date is
    // kept instead.
    DateTime originalDate = Owner.Date;

    if (null != _picker)
    {
      originalDate = _picker.Date;
      // Unhooking the old picker keeps it from writing dates back to the owner after it is
      // discarded.
      _picker.DateChanged -= PickerDateChanged;
      _picker = null;
    }

    TemporalGranularity[] granularity =
    [
      TemporalGranularity.Year,
      TemporalGranularity.Month,
      TemporalGranularity.Day,
      TemporalGranularity.Hour,
      TemporalGranularity.Minute,
      TemporalGranularity.Second,
    ];

    // The height in units picks how many granularities are shown, for example 3 units gives Year,
    // Month and Day; MaximumHeightUnits of 6 matches the six entries.
    _picker = new TemporalPicker(granularity.Slice(0, VerticalUnits));
    _picker.Date = originalDate;
    _picker.Frame = HostingBounds;
    _mostRecentFrame = HostingBounds;
    _mostRecentUnits = VerticalUnits;

    _picker.DateChanged += PickerDateChanged;
  }

  private void PickerDateChanged(object? sender, BeforeAfterEventArgs<TemporalPicker, DateTime> e)
  {
    Owner.Date = e.New;
    // A delayed expiry rather than an immediate one, so a run of drag updates need not each start
    // a solution.
    Owner?.Document.Solution.DelayedExpire(Owner);

    InvalidateLayout();
  }

  public override bool AllowVerticalResize => true;

  public override int MaximumHeightUnits => 6;

  protected override Response HostMouseDown(ResponseMouseArgs e)
  {
    // Capture is taken only when the picker accepts the drag start point; otherwise the event
    // falls through.
    if (e.Buttons == MouseButtons.Primary && _picker!.StartDrag(e.ContentLocation))
      return Response.Capture;

    return Response.Ignored;
  }

  protected override Response HostMouseDrag(ResponseMouseArgs e)
  {
    if (e.Buttons == MouseButtons.Primary)
    {
      _picker!.ContinueDrag(e.ContentLocation, true);
      return Response.Handled;
    }

    return Response.Ignored;
  }

  protected override Response HostMouseUp(ResponseMouseArgs e)
  {
    if (e.Buttons == MouseButtons.Primary && _picker!.EndDrag())
      return Response.Release;

    return Response.Ignored;
  }

  protected override Response HostMouseDoubleClick(ResponseMouseArgs e)
  {
    var editor = Editor.Instance?.Canvas;
    if (editor is null)
      return Response.Ignored;

    var originalDate = Owner.Date;
    // The snapshot is taken before any edit, so undo returns to the date from before the editor
    // opened.
    var undoSnapshot = new TemporalPickerObject.TemporalPickerUndoAction(Owner);
    bool undoRecorded = false;

    var initialText = originalDate.ToString("yyyy/MM/dd HH:mm:ss");
    editor.ShowInlineEditor(
      Stack[3],
      initialText,
      text =>
      {
        var result = Grasshopper2.Parsing.Interpret.Date(Grasshopper2.Parsing.Fragments.Create(text, Grasshopper2.Parsing.Fragmentation.Default));
        if (!result.Success)
          return result;

        var date = result.Value;
        // Unchanged or repeated parses add nothing; only the first real change adds the undo
        // record.
        if (Owner.Date != date)
        {
          Owner.Date = date;
          // Record undo once on first successful change
          if (!undoRecorded)
          {
            Owner.AddUndoRecord(new VerbNoun("Edit", "Date"), undoSnapshot);
            undoRecorded = true;
          }
        }

        return result;
      },
      () =>
      {
        if (Owner.Date != originalDate)
        {
          Owner.Date = originalDate;
        }
      });

    return Response.Handled;
  }

  public override bool ShowTooltipAt(PointF point)
  {
    return base.ShowTooltipAt(point);
  }

  protected override void DrawHostedControl(
    Grasshopper2.Eto.Drawing.Context context,
    Skin skin,
    RectangleF bounds)
  {

    // A changed unit count needs a new picker with a different granularity slice; moved bounds
    // only need the frame updated.
    if (_mostRecentUnits != VerticalUnits)
    {
      CreateNewPicker();
    }
    else if (_mostRecentFrame != bounds)
    {
      _mostRecentFrame = bounds;

      _picker!.Frame = bounds;
    }

    context.Graphics.SetClip(bounds);

    var shade = skin.Shades[Owner];

    if (Owner.Selected)
      context.Graphics.FillRectangle(shade.Apex, bounds);

    _picker!.Draw(context, shade.Text);
    context.Graphics.ResetClip();

    var dateText = _picker!.Date.ToString("yyyy/MMM/dd");
    float balloonAmount = context.Animate(_balloonUx);
    if (balloonAmount > 0)
    {
      context.Graphics.DrawBalloonLabel(
        HostingBounds.MiddleTop,
        dateText,
        Grasshopper2.Eto.Drawing.StandardFonts.Mono(),
        skin.Shades[ShadeKind.Normal],
        null,
        balloonAmount);
    }
  }
}
