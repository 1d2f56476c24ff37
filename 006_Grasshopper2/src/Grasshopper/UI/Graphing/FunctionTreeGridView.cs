/*
 * Shows a function editor's functions in a three-column tree grid: a hierarchy label, a name and a
 * custom-drawn value column. The value column draws a slider for each scalar argument and a small
 * grid with a grip for each vector argument. A mouse press in the value column starts a drag: the
 * press point, cell and slider grip are recorded, each move turns the offset from the press into a
 * slider move or a vector adjustment, and release ends the drag. Expanding or collapsing a
 * function row switches its grips on or off and notifies the editor, which the store hears through
 * DisplayChanged.
 */
using Grasshopper.Extensions;
using System;

namespace Grasshopper.UI.Graphing;

public sealed class FunctionTreeGridView : Eto.Forms.TreeGridView
{
  /// <summary>
  /// Drag state set on mouse down; _downCell being null means no drag is active, so move and up
  /// events are ignored.
  /// </summary>
  private Eto.Drawing.PointF _downPoint;
  private Eto.Drawing.PointF _downSlider;
  private Eto.Forms.TreeGridCell _downCell;

  public FunctionTreeGridView(FunctionEditorBase editor)
  {
    Editor = editor ?? throw new ArgumentNullException(nameof(editor));
    RowHeight = 28;
    Columns.Add(new Eto.Forms.GridColumn()
    {
      HeaderText = "Hierarchy",
      DataCell = new Eto.Forms.TextBoxCell(0),
      AutoSize = true,
      Resizable = false
    });
    Columns.Add(new Eto.Forms.GridColumn()
    {
      HeaderText = "Name",
      DataCell = new Eto.Forms.TextBoxCell(1),
      AutoSize = true,
      Resizable = false
    });

    // Value column has no bound text; PaintCell draws it from the row item.
    var cell = new Eto.Forms.DrawableCell();
    cell.Paint += PaintCell;
    Columns.Add(new Eto.Forms.GridColumn()
    {
      HeaderText = "Value",
      DataCell = cell,
      AutoSize = false,
      Resizable = false,
      Width = 200
    });

    CellFormatting += GridCellFormattingHandler;
    MouseDown += GridMouseDownHandler;
    MouseMove += GridMouseMoveHandler;
    MouseUp += GridMouseUpHandler;
    KeyDown += GridKeyDownHandler;

    // Built after the columns exist; the store subscribes to the editor's events in its
    // constructor.
    Store = new FunctionEditorStore(editor, this);
    DataStore = Store;
    Expanded += NodeExpandedHandler;
    Collapsed += NodeCollapsedHandler;
  }

  private void NodeExpandedHandler(object sender, Eto.Forms.TreeGridViewItemEventArgs e)
  {
    if (e.Item is FunctionGridItem fgi)
    {
      // Grip visibility follows row expansion; OnDisplayChanged lets listeners such as the store
      // react to the change.
      fgi.Ui.GripsOn = true;
      Editor.OnDisplayChanged();
    }
  }

  private void NodeCollapsedHandler(object sender, Eto.Forms.TreeGridViewItemEventArgs e)
  {
    if (e.Item is FunctionGridItem fgi)
    {
      fgi.Ui.GripsOn = false;
      Editor.OnDisplayChanged();
    }
  }

  public FunctionEditorBase Editor { get; }
  public FunctionEditorStore Store { get; }

  private void GridMouseDownHandler(object sender, Eto.Forms.MouseEventArgs e)
  {
    _downPoint = e.Location;
    _downCell = GetCellAt(e.Location);
    if (_downCell == null)
      return;
    // Only the Value column (index 2) starts a drag.
    if (_downCell.ColumnIndex != 2)
    {
      _downCell = null;
      return;
    }

    if (_downCell.Item is ScalarArgumentItem sai)
    {
      // Referenced scalars are painted as text only, so they cannot be dragged.
      if (sai.Argument.IsReferenced)
      {
        _downCell = null;
        return;
      }

      // The press is re-aimed at the first grip's locus so the slider always sees a hit on its
      // grip, wherever in the cell the user clicked.
      _downSlider = sai.Slider.Layout.Grips[0].Locus;
      var @event = new Eto.Forms.MouseEventArgs(
        e.Buttons,
        e.Modifiers,
        _downSlider,
        e.Delta,
        e.Pressure);
      var response = sai.Slider.RespondToMouseDown(@event);
      // None or Release means the slider did not take the press; clearing _downCell makes later
      // moves do nothing.
      if (response == Flex.Response.None || response == Flex.Response.Release)
      {
        _downCell = null;
        return;
      }

      e.Handled = true;
      return;
    }

    if (_downCell.Item is VectorArgumentItem vai)
    {
      // Called once on press, before any AdjustVectors call made during the drag.
      vai.Ui.Arguments.UpdateSavedStates();
      e.Handled = true;
    }

  }

  private void GridMouseMoveHandler(object sender, Eto.Forms.MouseEventArgs e)
  {
    if (_downCell == null)
      return;

    if (_downCell.Item is ScalarArgumentItem sai)
    {
      // Press offset is replayed from the grip: grip at (50,10), press at (120,14), mouse at
      // (130,14) sends (60,10) to the slider.
      Eto.Drawing.PointF location = _downSlider + (e.Location - _downPoint);
      var @event = new Eto.Forms.MouseEventArgs(
        e.Buttons, 
        e.Modifiers, 
        location, 
        e.Delta, 
        e.Pressure);
      sai.Slider.RespondToMouseMove(@event);
      e.Handled = true;
      return;
    }

    if (_downCell.Item is VectorArgumentItem vai)
    {
      var frame = Editor.Frame;
      // The offset is always the total since the press, converted to editor content coordinates,
      // not the step since the last move.
      var content0 = frame.ToContent(_downPoint);
      var content1 = frame.ToContent(e.Location);

      vai.Ui.Arguments.AdjustVectors(content1 - content0, vai.Argument.Index);

      e.Handled = true;
      return;
    }
  }

  private void GridMouseUpHandler(object sender, Eto.Forms.MouseEventArgs e)
  {
    if (_downCell == null)
      return;

    if (_downCell.Item is ScalarArgumentItem sai)
    {
      // The release is passed on unmodified, unlike press and move.
      sai.Slider.RespondToMouseUp(e);
      _downCell = null;
      e.Handled = true;
      return;
    }

    if (_downCell.Item is VectorArgumentItem _)
    {
      _downCell = null;
      e.Handled = true;
      return;
    }

  }

  private void GridKeyDownHandler(object sender, Eto.Forms.KeyEventArgs e)
  {

  }

  private void GridCellFormattingHandler(object sender, Eto.Forms.GridCellFormatEventArgs e)
  {
    // Matched by header text, so renaming the column header disables this styling.
    if (e.Column.HeaderText == "Name")
    {
      // Name text is drawn in italics.
      e.Font = new Eto.Drawing.Font(e.Font.Family, e.Font.Size, Eto.Drawing.FontStyle.Italic);
      e.ForegroundColor = e.ForegroundColor.MoveTo(e.BackgroundColor, 0.5f);
    }
  }

  internal static void PaintCell(object sender, Eto.Forms.CellPaintEventArgs e)
  {
    // Light grey background; a null item paints deep pink instead. The border is drawn last,
    // shrunk by one pixel on the right and bottom so it stays inside the cell.
    e.Graphics.Clear(new Eto.Drawing.Color(0.95f, 0.95f, 0.95f, 1f));

    if (e.Item == null)
      e.Graphics.Clear(Eto.Drawing.Colors.DeepPink);

    else if (e.Item is FunctionGridItem fui)
      PaintFunctionCell(fui, e);

    else if (e.Item is ScalarArgumentItem sui)
      PaintScalarCell(sui, e);

    else if (e.Item is VectorArgumentItem vui)
      PaintVectorCell(vui, e);

    e.Graphics.DrawRectangle(Eto.Drawing.Colors.Black, e.ClipRectangle.AdjustSides(0,0,-1,-1));
  }

  private static void PaintFunctionCell(FunctionGridItem item, Eto.Forms.CellPaintEventArgs e)
  {
    var transient = item.Ui.Function;
  }

  private static void PaintScalarCell(ScalarArgumentItem item, Eto.Forms.CellPaintEventArgs e)
  {
    if (item.Argument.IsReferenced)
    {
      e.Graphics.DrawCenteredText(
        e.ClipRectangle.Center,
        Eto.Drawing.StandardFonts.Sans(),
        Eto.Drawing.Colors.Black,
        "ref: " + item.Argument.ReferentName);
      return;
    }

    var slider = item.Slider;
    slider.GripColour = item.Ui.Colour;
    slider.Bounds = e.ClipRectangle.AdjustSides(-2,-2,-2,-3);
    // Unless the slider has focus during a drag, it is resynced from the argument so outside
    // changes show; while dragging, the slider's own value is kept.
    if (!slider.HasFocus)
      slider.Values.Assign(item.Argument.Number.Value);

    slider.Draw(Eto.Drawing.Context.CreateFromGraphics(e.Graphics));
  }

  private static void PaintVectorCell(VectorArgumentItem item, Eto.Forms.CellPaintEventArgs e)
  {
    var bounds = e.ClipRectangle;
    using (var pen = new Eto.Drawing.Pen(new Eto.Drawing.Color(0, 0, 0, 0.1f), 1))
    {
      // Faint lines every 8 pixels across the cell.
      for (float x = bounds.Left + 8; x < bounds.Right; x += 8)
        e.Graphics.DrawLine(pen, x, bounds.Top, x, bounds.Bottom);
      for (float y = bounds.Top + 8; y < bounds.Bottom; y += 8)
        e.Graphics.DrawLine(pen, bounds.Left, y, bounds.Right, y);
    }

    var location = item.Argument.Location;
    // A frame spanning 0.01 either side of the vector's location, mapped onto the cell, keeps its
    // grip centred.
    var frame = new Eto.Forms.FrameF(
      bounds,
      location.X - 0.01,
      location.X + 0.01,
      location.Y - 0.01,
      location.Y + 0.01);
    frame = frame.Normalise();

    var g = new FunctionGraphics(
      Eto.Drawing.Context.CreateFromGraphics(e.Graphics),
      frame);

    // Bounds is saved before drawing and restored afterwards, so painting this cell leaves the
    // argument's Bounds as it was.
    var flourishBounds = item.Argument.Bounds;
    g.DrawFlourish(item.Argument, item.Ui.Arguments, item.Ui.Colour);
    g.DrawGrip(item.Argument, item.Ui.Arguments, item.Ui.Colour);
    item.Argument.Bounds = flourishBounds;
  }

}
