using System;
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Components;
using static RhinoCodeEditor.Tests.EditorWindow;

namespace RhinoCodeEditor.Tests;

public class ControlsTests
{
  // The publish dialog's author field (ProjectIdentityBox) sets Toggled to the model's IsGroup once it is bound: the
  // swap panel then shows the toggled (multi-author grid) content.
  [Fact]
  public void SwapPanel_ToggledAfterConstruction_ShowsTheToggledContent()
  {
    var shown = OnUI(() =>
    {
      var toggled = new Panel();
      var swap = new SimpleSwapPanel(new Panel(), toggled) { Toggled = true };
      return swap.Content == toggled;
    });

    Assert.True(shown);
  }

  sealed class Tray(TrayTabs tabs) : TrayContainer(tabs);

  sealed class Splitter(Tray tray) : TraySplitter<TrayTabs>(TraySide.Panel2, tray, new Panel(), 100, 100);

  // The tray's tab strip reports its first size: the editor's splitters (EditorConsoleSplitter, EditorBrowserSplitter)
  // can read the sized task, and the collapsed tray keeps the tab strip in view.
  [Fact]
  public void TraySplitter_AfterTheTabsFirstSize_IsSizedAndShowsTheTabStrip()
  {
    var (sized, position) = OnUI(() =>
    {
      var tabs = new TrayTabs(Orientation.Horizontal) { Size = new Size(24, 24) };
      var splitter = new Splitter(new Tray(tabs));
      ((Control.ICallback)((Eto.ICallbackSource)tabs).Callback).OnSizeChanged(tabs, EventArgs.Empty);
      return (splitter.TraySizedTask.IsCompleted, splitter.RelativePosition);
    });

    Assert.True(sized);
    Assert.Equal(24, position);
  }

  sealed class TestsPanel : MainTests
  {
    sealed class Row(TreeGridView tree) : ItemDrawable(tree)
    {
      public void MoveTo(PointF location) => OnMouseMove(new MouseEventArgs(MouseButtons.None, Keys.None, location));
    }

    public static void MoveOverRowWithNoItem()
      => new Row(new TreeGridView()) { Width = 200, Height = 20 }.MoveTo(new PointF(50, 10));
  }

  // The mouse moves over a row of the tests tree that has no test item (a row being reused between items).
  [Fact]
  public void TestsTreeRow_MouseMoveWithNoItem_DoesNotThrow()
  {
    var error = OnUI(() => Record.Exception(TestsPanel.MoveOverRowWithNoItem));

    Assert.Null(error);
  }
}
