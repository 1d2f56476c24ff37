/*
 * Lays out a tab panel with items in slots 0 and 1 and reads its private column count by
 * reflection. It also runs a text writer given empty text and checks that the file it overwrote
 * ends up empty.
 */
using System;
using System.IO;
using System.Reflection;
using Grasshopper2.Components.Standard;
using Grasshopper2.Doc;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.TabbedPanel;

namespace Grasshopper2Tests
{
  /// <summary>Tab panel column layout and the text file writer.</summary>
  public class TabPanelAndTextFileTests : IDisposable
  {
    readonly string _dir = Directory.CreateTempSubdirectory("g2tab-").FullName;
    public void Dispose() => Directory.Delete(_dir, true);

    public TabPanelAndTextFileTests() => Core.Start();

    /// <summary>
    /// Every item shares chapter and section; only the slot differs.
    /// </summary>
    static CompositionItem Item(int slot) => new CompositionItem(new Nomen("Item", "Info.", "Chapter", "Section", slot), null, Guid.NewGuid(), true);

    [Fact]
    public void SlotAfterAFullColumnTakesTheNextColumn()
    {
      var panel = new TabPanel(new CompositionSection("Section", null, new CompositionSlot(0, Item(0)), new CompositionSlot(1, Item(1))));
      panel.LayoutItems();

      // ColumnCount is non-public, so reflection reads it; renaming that property breaks this test
      // only at runtime.
      var columns = typeof(TabPanel).GetProperty("ColumnCount", BindingFlags.NonPublic | BindingFlags.Instance);
      Assert.Equal(2, (int)columns.GetValue(panel));
    }

    [Fact]
    public void EmptyTextWritesAnEmptyFile()
    {
      var file = Path.Combine(_dir, "kept.txt");
      // The file starts with text so the test can tell an emptied file from one left untouched.
      File.WriteAllText(file, "old");
      var doc = Document.NewInactiveDocument();
      var write = new WriteTextFile();
      ((TextParameter)write.Parameters.Input(0)).Set("");
      ((TextParameter)write.Parameters.Input(1)).Set(file);
      doc.Objects.Add(write);

      Assert.Equal(SolutionPhase.Completed, doc.Solution.StartWait().Phase);
      Assert.True(File.Exists(file));
      Assert.Equal("", File.ReadAllText(file));
    }
  }
}
