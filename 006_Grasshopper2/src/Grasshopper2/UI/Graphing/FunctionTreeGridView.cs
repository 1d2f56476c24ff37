/*
 * A three-column tree grid lists a function editor's rows, and its third column is painted per row
 * and also works as a drag control. A press on that column over an unreferenced scalar argument is
 * passed on to the row's slider. Later moves are replayed relative to the slider's first grip. A
 * press over a vector argument instead turns screen movement into content-space displacement
 * through the editor's frame. The down, move and up handlers share `_downPoint`, `_downSlider` and
 * `_downCell`, and move and up do nothing unless a down stored a cell. Expanding or collapsing a
 * function row switches its grips and notifies the editor.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;
using DisplayFont = Eto.Drawing.Font;

namespace Grasshopper2.UI.Graphing {
  public sealed class FunctionTreeGridView : TreeGridView {
    public FunctionTreeGridView(FunctionEditorBase editor) {
      this.Editor = editor ?? throw new ArgumentNullException(nameof(editor));

      RowHeight = 28;

      this.Columns.Add(new GridColumn {
        HeaderText = "Hierarchy",
        DataCell = new TextBoxCell(0),
        AutoSize = true,
        Resizable = false
      });

      this.Columns.Add(new GridColumn {
        HeaderText = "Name",
        DataCell = new TextBoxCell(1),
        AutoSize = true,
        Resizable = false
      });

      // The value column has no text cell; `PaintCell` draws it, and the mouse handlers treat
      // column index 2 as this interactive column.
      var paint = new DrawableCell();
      paint.Paint += PaintCell;

      this.Columns.Add(new GridColumn {
        HeaderText = "Value",
        DataCell = paint,
        AutoSize = false,
        Resizable = false,
        Width = 200
      });

      this.CellFormatting += GridCellFormattingHandler;
      this.MouseDown += GridMouseDownHandler;
      this.MouseMove += GridMouseMoveHandler;
      this.MouseUp += GridMouseUpHandler;
      this.KeyDown += GridKeyDownHandler;

      // The store gets both the editor and this grid, and becomes the grid's data source.
      Store      = new FunctionEditorStore(editor, this);
      DataStore  = Store;
      
      Expanded  += NodeExpandedHandler;
      Collapsed += NodeCollapsedHandler;
    }

    /// <summary>
    /// Expanding a function row turns its grips on and asks the editor to refresh; collapsing does
    /// the reverse.
    /// </summary>
    private void NodeExpandedHandler(object sender, TreeGridViewItemEventArgs e) {
      if (e.Item is FunctionGridItem fgi) {
        fgi.Ui.GripsOn = true;
        Editor.OnDisplayChanged();
      }
    }

    private void NodeCollapsedHandler(object sender, TreeGridViewItemEventArgs e) {
      if (e.Item is FunctionGridItem fgi) {
        fgi.Ui.GripsOn = false;
        Editor.OnDisplayChanged();
      }
    }

    public FunctionEditorBase Editor { get; }
    public FunctionEditorStore Store { get; }

    /// <summary>
    /// Set on mouse-down and read by move and up. `_downCell` stays null while no drag is active.
    /// </summary>
    private PointF _downPoint;
    private PointF _downSlider;
    private TreeGridCell _downCell;

    private void GridMouseDownHandler(object sender, MouseEventArgs e) {
      _downPoint = e.Location;
      _downCell = GetCellAt(e.Location);
      if (_downCell is null) {
        return;
      }

      // Only the value column starts a drag, so clicks on the hierarchy or name cells are left to
      // the grid.
      if (_downCell.ColumnIndex != 2) {
        _downCell = null;
        return;
      }

      if (_downCell.Item is ScalarArgumentItem sai) {
        // Referenced arguments are drawn as "ref:" text, so there is no slider to drag.
        if (sai.Argument.IsReferenced) {
          _downCell = null;
          return;
        }

        // The press is replayed at the grip's own position rather than at the mouse, so the slider
        // always sees a hit on its grip wherever the cell was pressed.
        _downSlider = sai.Slider.Layout.Grips[0].Locus;
        var args = new MouseEventArgs(e.Buttons, e.Modifiers, _downSlider, e.Delta, e.Pressure);
        var rsp  = sai.Slider.Responder.MouseDown(new ResponseMouseArgs(args));
        // A slider that ignores or immediately releases the press ends the drag before it starts.
        if (rsp == Response.Ignored || rsp == Response.Release) {
          _downCell = null;
          return;
        }

        e.Handled = true;
      } else if (_downCell.Item is VectorArgumentItem vai) {
        // Saves the arguments' states when the drag begins, before any move adjusts them.
        vai.Ui.Arguments.UpdateSavedStates();
        e.Handled = true;
      }
    }

    private void GridMouseMoveHandler(object sender, MouseEventArgs e) {
      if (_downCell is null) {
        return;
      }

      if (_downCell.Item is ScalarArgumentItem sai) {
        // Offset is total movement since the press, added to the grip position. Example: grip at
        // (120,14), press at (40,10), mouse now at (50,12) gives (130,16).
        var location = _downSlider + (e.Location - _downPoint);
        var args = new MouseEventArgs(e.Buttons, e.Modifiers, location, e.Delta, e.Pressure);
        sai.Slider.Responder.MouseDrag(new ResponseMouseArgs(args));
        e.Handled = true;
      } else if (_downCell.Item is VectorArgumentItem vai) {
        var frame = Editor.Frame;
        // Both points go through `ToContent`, so displacement is in content units and measured
        // from the press, not from the previous move.
        var displace = frame.ToContent(e.Location) - frame.ToContent(_downPoint);
        // Only this row's argument index is passed, so only its vector moves.
        vai.Ui.Arguments.AdjustVectors(displace, new[] { vai.Argument.Index });
        e.Handled = true;
      }
    }

    private void GridMouseUpHandler(object sender, MouseEventArgs e) {
      if (_downCell is null) {
        return;
      }
      
      if (_downCell.Item is ScalarArgumentItem sai) {
        // The release is passed with the raw event location, not the grip-relative one used while
        // dragging.
        sai.Slider.Responder.MouseUp(new ResponseMouseArgs(e));
        _downCell = null;
        e.Handled = true;
      } else if (_downCell.Item is VectorArgumentItem) {
        _downCell = null;
        e.Handled = true;
      }
    }

    private void GridKeyDownHandler(object sender, KeyEventArgs e) {

    }

    private void GridCellFormattingHandler(object sender, GridCellFormatEventArgs e) {
      // Matched by header text, so renaming the "Name" header disables this styling.
      if (e.Column.HeaderText == "Name") {
        e.Font            = new DisplayFont(e.Font.Family, e.Font.Size, FontStyle.Italic).WithStyleOf(e.Font);
        // Blends the text colour halfway toward the background to dim the name column.
        e.ForegroundColor = e.ForegroundColor.MoveTo(e.BackgroundColor, 0.5f, false);
      }
    }

    internal static void PaintCell(object sender, CellPaintEventArgs e) {
      // Each cell is cleared to light grey, drawn by row type, then outlined.
      e.Graphics.Clear(new Color(0.95f, 0.95f, 0.95f, 1));
      if (e.Item is null) {
        e.Graphics.Clear(Colors.DeepPink);
      } else if (e.Item is FunctionGridItem fgi) {
        PaintFunctionCell(fgi, e);
      } else if (e.Item is ScalarArgumentItem sai) {
        PaintScalarCell(sai, e);
      } else if (e.Item is VectorArgumentItem vai) {
        PaintVectorCell(vai, e);
      }

      // Right and bottom sides are pulled in one pixel so the outline stays inside the clip area.
      e.Graphics.DrawRectangle(Colors.Black, e.ClipRectangle.AdjustSides(0, 0, -1, -1));
    }

    private static void PaintFunctionCell(FunctionGridItem item, CellPaintEventArgs e) {
      var f = item.Ui.Function;
    }
    
    private static void PaintScalarCell(ScalarArgumentItem item, CellPaintEventArgs e) {
      if (item.Argument.IsReferenced) {
        e.Graphics.DrawCenteredText(e.ClipRectangle.Center, StandardFonts.Sans(), Colors.Black, "ref: " + item.Argument.ReferentName);
        return;
      }

      var sl = item.Slider;
      sl.GripColour = item.Ui.TintFor(SystemColors.ControlBackground);
      sl.Bounds     = e.ClipRectangle.AdjustSides(-2, -2, -2, -3);
      // While the slider has focus it keeps its own value, so repainting mid-drag does not reset
      // it to the argument's number.
      if (!sl.Responder.HasFocus) {
        sl.Values.Assign(item.Argument.Number.Value);
      }

      sl.Draw(Context.CreateFromGraphics(e.Graphics, SystemColors.ControlBackground));
    }

    private static void PaintVectorCell(VectorArgumentItem item, CellPaintEventArgs e) {
      var box = e.ClipRectangle;

      using (var pen = new Pen(new Color(0, 0, 0, 0.1f), 1)) {
        // Faint 8-pixel background grid.
        for (var x = box.Left + 8; x < box.Right; x += 8) {
          e.Graphics.DrawLine(pen, x, box.Top, x, box.Bottom);
        }
        for (var y = box.Top + 8; y < box.Bottom; y += 8) {
          e.Graphics.DrawLine(pen, box.Left, y, box.Right, y);
        }
      }

      const double epsilon = 0.01;

      var p = item.Argument.Location;
      // Maps the cell onto a 0.02-wide square around the argument's location, so its grip is drawn
      // centred in the cell.
      var d = new FrameF(box, p.X - epsilon, p.X + epsilon, p.Y - epsilon, p.Y + epsilon);
      d = d.Normalise();
      var grx = new FunctionGraphics(Context.CreateFromGraphics(e.Graphics, SystemColors.ControlBackground), d);
      
      // Drawing may change the argument's `Bounds`, so they are restored afterwards.
      var bounds = item.Argument.Bounds;
      var colour = item.Ui.TintFor(SystemColors.ControlBackground);
      grx.DrawFlourish(item.Argument, item.Ui.Arguments, colour);
      grx.DrawGrip(item.Argument, item.Ui.Arguments, colour);
      item.Argument.Bounds = bounds;
    }
  }
}
