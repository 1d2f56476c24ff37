/*
 * Drives the editor canvas through its own key callbacks and drag responders, and checks canvas
 * shapes, the snapping settings control and choice regions. Most tests share the single editor
 * canvas and its document. Those that add objects select everything and delete it again in a
 * finally block, so the next test starts on an empty canvas. Private members are reached by
 * reflection by name, so renaming them breaks these tests.
 */
using System.Linq;
using System.Reflection;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Canvas.Shapes;
using Grasshopper2.UI.Flex;

namespace Grasshopper2Tests
{
  /// <summary>Canvas keys, drags and windows, canvas shapes, snapping settings and choice regions.</summary>
  public class CanvasTests
  {
    public CanvasTests() => Core.Start();

    /// <summary>
    /// Reuses the open editor when there is one, and otherwise shows it. This is why all canvas
    /// tests work on the same document.
    /// </summary>
    static Canvas EditorCanvas() => (Editor.Instance ?? Editor.ShowEditor(true, null)).Canvas;

    static void PressKey(Control control, Keys key, char? keyChar = null)
    {
      // Raising KeyDown through the control's callback sends the key through the control's own
      // handling, as a real key press would.
      var callback = (Control.ICallback)((Eto.ICallbackSource)control).Callback;
      callback.OnKeyDown(control, new KeyEventArgs(key, KeyEventType.KeyDown, keyChar));
    }

    [Fact]
    public void UndoHistoryWindowClosesFromCode()
    {
      var canvas = EditorCanvas();
      canvas.ShowUndoHistory = true;
      Assert.True(canvas.ShowUndoHistory);

      canvas.ShowUndoHistory = false;
      Assert.False(canvas.ShowUndoHistory);
    }

    [Fact]
    public void DeleteTypedAsCharacterKeepsObjectsWhenDeletionIsDisallowed()
    {
      var canvas = EditorCanvas();
      var doc = canvas.Document;
      var number = new NumberParameter();
      doc.Objects.Add(number);
      doc.Methods.SelectAll();
      // Deletion is turned off before the key press. The finally block turns it back on so the
      // cleanup can remove the parameter.
      canvas.AllowedActions.AllowDeleteObject = false;
      try
      {
        PressKey(canvas, Keys.Delete, '\u007f');
        Assert.NotNull(doc.Objects.Find(number.InstanceId));
      }
      finally
      {
        canvas.AllowedActions.AllowDeleteObject = true;
        doc.Methods.SelectAll();
        canvas.DeleteSelection();
      }
    }

    [Fact]
    public void EscapeDuringDragPutsObjectsBack()
    {
      var canvas = EditorCanvas();
      var doc = canvas.Document;
      var number = new NumberParameter();
      doc.Objects.Add(number);
      // The pivot starts where the drag begins, so any difference after the move comes from the
      // drag.
      number.Attributes.Pivot = new PointF(100, 100);
      doc.Methods.SelectAll();
      try
      {
        var drag = new ObjectDragInteraction(canvas, doc, new PointF(100, 100));
        // The target (160, 140) is given in content coordinates and mapped to control coordinates,
        // because mouse events carry control coordinates.
        var move = new MouseEventArgs(MouseButtons.Primary, Keys.None, canvas.Map(new PointF(160, 140), CoordinateSystem.Content, CoordinateSystem.Control));
        drag.Responder.MouseDrag(new ResponseMouseArgs(move, canvas));
        Assert.NotEqual(new PointF(100, 100), number.Attributes.Pivot);

        // Escape must put the pivot back at its starting point.
        drag.Responder.KeyDown(new KeyEventArgs(Keys.Escape, KeyEventType.KeyDown));
        Assert.Equal(new PointF(100, 100), number.Attributes.Pivot);
      }
      finally
      {
        doc.Methods.SelectAll();
        canvas.DeleteSelection();
      }
    }

    [Fact]
    public void ArcOfCollinearPointsIsBoundedByItsChord()
    {
      // Three points on one straight line make a degenerate arc. Its bounds must still cover both
      // ends of the chord from 0 to 100.
      var arc = new ArcShape(new PointF(0, 0), new PointF(50, 0), new PointF(100, 0));
      var bounds = arc.Bounds(new Style(OpenColor.Family.Blue, false, 2f));

      Assert.True(bounds.Contains(new PointF(0, 0)) && bounds.Contains(new PointF(100, 0)), bounds.ToString());
    }

    [Fact]
    public void NumberBeyondTheDecimalRangeIsNoSliderValue()
    {
      // A private static method found by name. GetMethod returns null if it is renamed.
      var parse = typeof(PopupInstantiatorForm).GetMethod("ParseNumberIncludingDecimals", BindingFlags.NonPublic | BindingFlags.Static);
      // The text to parse, followed by two out slots the call fills.
      var args = new object[] { "1e30", null, null };
      // 1e30 is beyond the range of decimal, about 7.9e28, so parsing must fail.
      Assert.False((bool)parse.Invoke(null, args));
    }

    [Fact]
    public void StraightWiresCheckboxReportsItsChange()
    {
      SnappingSettings reported = null;
      // The callback records the settings it receives. It stays null if toggling the box raises
      // nothing.
      var control = SnappingSettings.SettingsControl(SnappingSettings.Default, s => reported = s);
      var wires = ((Container)control).Children.OfType<CheckBox>().Single(c => c.Text == "Straight Wires");

      wires.Checked = !wires.Checked;

      Assert.NotNull(reported);
      // The reported settings must match the box's new state.
      Assert.Equal(wires.Checked, reported.AlignWires);
    }

    [Fact]
    public void TabInChoiceRegionsWithoutActionsDoesNotThrow()
    {
      // The control is internal to the plug-in; the migration dialog lists its levels with it.
      var type = typeof(Editor).Assembly.GetType("Grasshopper2.UI.ChoiceRegions");
      // The single constructor argument is null, which gives regions with no actions.
      var regions = (Control)System.Activator.CreateInstance(type, new object[] { null });
      PressKey(regions, Keys.Tab);
      // Pressing Tab with no actions must not throw, and focus stays at index 0.
      Assert.Equal(0, type.GetProperty("FocusedIndex").GetValue(regions));
    }
  }
}
