/*
 * Drives the entry grid's private entry list by reflection: it sets the caret and block positions,
 * then feeds keys to HandleKeyPress. It also checks mouse state history and deleting in the
 * function editor. The helpers find fields, nested types and methods by name, so renaming them
 * breaks these tests. In the tree grid, entry 0 is the path and entry 1 is the item.
 */
using System;
using System.Linq;
using System.Reflection;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI.EntryGrid;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Graphing;
using Rhino.Geometry;

namespace Grasshopper2Tests
{
  /// <summary>Entry grid editing, mouse history and function editor deletion.</summary>
  public class EditorUiTests
  {
    public EditorUiTests() => Core.Start();

    /// <summary>
    /// Covers public and private, instance and static members for the reflection lookups below.
    /// </summary>
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    static object Entries(GridControl grid) => typeof(GridControl).GetField("_entries", Any)!.GetValue(grid)!;

    static GridEntry Entry(object entries, int index) => (GridEntry)entries.GetType().GetProperty("Item")!.GetValue(entries, new object[] { index })!;

    static void Select(object entries, int entry, string field, int caret, string blockField, int block)
    {
      var type = entries.GetType();
      // Builds a Pos from the entry index, a Field value parsed from its name, and a character
      // offset.
      object Pos(string f, int c) => Activator.CreateInstance(type.GetNestedType("Pos")!, entry, Enum.Parse(type.GetNestedType("Field")!, f), c)!;
      // Caret and Block are set as the two ends of the selection.
      type.GetField("Caret")!.SetValue(entries, Pos(field, caret));
      type.GetField("Block")!.SetValue(entries, Pos(blockField, block));
    }

    static void Press(object entries, Keys key) => entries.GetType().GetMethod("HandleKeyPress")!.Invoke(entries, new object[] { new KeyEventArgs(key, KeyEventType.KeyDown) });

    static object TreeGrid(out GridControl grid)
    {
      // One path {0} holding the single text value "abcd".
      grid = new GridControl(Garden.TreeFromTwigs(new Paths(new Path(0)), new[] { Garden.TwigFromValues("abcd") }));
      return Entries(grid);
    }

    [Fact]
    public void DeleteKeyRemovesTheCharacterAfterTheCaretAndBackspaceNeverMergesAnItemIntoItsPath()
    {
      var entries = TreeGrid(out _);
      var path = Entry(entries, 0).Item.Text;
      var item = Entry(entries, 1).Item.Text;

      // Caret and block both sit at offset 1 of the item, so Delete removes the character at index
      // 1.
      Select(entries, 1, "Item", 1, "Item", 1);
      Press(entries, Keys.Delete);
      Assert.Equal(item.Remove(1, 1), Entry(entries, 1).Item.Text);

      Select(entries, 1, "Item", 0, "Item", 0);
      // Backspace at offset 0 of the item must leave both the path and the item text as they were.
      Press(entries, Keys.Backspace);
      Assert.Equal(path, Entry(entries, 0).Item.Text);
      Assert.Equal(item.Remove(1, 1), Entry(entries, 1).Item.Text);
    }

    [Fact]
    public void NewPathEntryAtTheEndGetsAMakeEntryBeforeIt()
    {
      var entries = TreeGrid(out _);
      // Index 2 is past the last entry. Adding a path entry there must succeed.
      Assert.True((bool)entries.GetType().GetMethod("MakePathEntry")!.Invoke(entries, new object[] { 2 })!);

      // A MakeEntry is placed at 2, which pushes the new PathEntry to 3.
      Assert.Equal("MakeEntry", Entry(entries, 2).GetType().Name);
      Assert.Equal("PathEntry", Entry(entries, 3).GetType().Name);
    }

    [Fact]
    public void DeletingASelectionFromNameIntoItemKeepsEachPartInItsField()
    {
      var grid = new GridControl(MetaData.Empty.Add(MetaName.Create(true, "Tag"), 12345));
      var entries = Entries(grid);
      var name = Entry(entries, 0).Name.Text;
      var item = Entry(entries, 0).Item.Text;

      // The selection runs from offset 1 of the name to offset 2 of the item in the same entry.
      Select(entries, 0, "Name", 1, "Item", 2);
      Press(entries, Keys.Delete);

      // The name keeps its first character and the item keeps its text from offset 2, with nothing
      // moved across fields.
      Assert.Equal(name.Substring(0, 1), Entry(entries, 0).Name.Text);
      Assert.Equal(item.Substring(2), Entry(entries, 0).Item.Text);
    }

    [Fact]
    public void CuttingTextRaisesStateModified()
    {
      var entries = TreeGrid(out var grid);
      int modified = 0;
      grid.StateModified += (_, _) => modified++;

      Select(entries, 1, "Item", 1, "Item", 3);
      // Ctrl+X cuts the characters between offsets 1 and 3 of the item.
      Press(entries, Keys.Control | Keys.X);

      Assert.NotEqual(0, modified);
    }

    [Fact]
    public void DoubleClickWordBlockStartsAtTheWordAndIgnoresPointsPastTheEnd()
    {
      var find = typeof(GridControl).Assembly.GetType("Grasshopper2.UI.EntryGrid.GridEntries")!.GetMethod("FindWordBlock", Any)!;
      // The text, the position, and two out slots the method fills.
      var args = new object[] { "ab cd", 3, 0, 0 };

      Assert.True((bool)find.Invoke(null, args)!);
      // In "ab cd", position 3 lies in the word "cd", which spans indices 3 to 5. The outs come
      // back as 5, then 3.
      Assert.Equal((5, 3), ((int)args[2], (int)args[3]));
      // Position 5 is past the end of the five-character text, so no block is found.
      Assert.False((bool)find.Invoke(null, new object[] { "ab cd", 5, 0, 0 })!);
    }

    [Fact]
    public void ClearingByALaterTimeKeepsOnlyTheFirstMouseState()
    {
      var history = new MouseStateHistory();
      for (int i = 0; i < 3; i++)
        history.Add(new MouseState(new PointF(i, 0), new PointF(i, 0), MouseButtons.Primary));

      // Every state was added before a time one minute ahead, but one state must remain.
      history.Clear(DateTime.UtcNow.AddMinutes(1));

      Assert.Equal(1, history.Count);
    }

    [Fact]
    public void DeleteKeyKeepsFunctionsWhenDeletionIsOffButStillRemovesSelectedGrips()
    {
      var editor = new FunctionEditorBase { AllowDelete = false };
      // A blend with three control points.
      var ui = new BlendFunction(BlendFunction.Kind.Cubic, new Point2d(0, 0), new Point2d(0.5, 0.5), new Point2d(1, 1)).Ui;
      ui.GripsOn = true;
      editor.Add(ui);
      ui.Selected = true;
      // Both the function and its first grip are selected before Delete is pressed.
      ui.Arguments.AllVectors.First().Selected = true;

      editor.Responder.KeyDown(new KeyEventArgs(Keys.Delete, KeyEventType.KeyDown));

      // AllowDelete = false keeps the function. Its selected grip is still removed, leaving 3 - 1
      // = 2 vectors.
      Assert.Equal(1, editor.Count);
      Assert.Equal(2, ui.Arguments.VectorCount);
    }
  }
}
