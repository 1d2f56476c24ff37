/*
 * Stores a preset whose name holds a category before "::" and checks that the loaded copy splits
 * it back into category and name.
 */
using Grasshopper2.Parameters;
using GrasshopperIO.DataBase;

namespace Grasshopper2Tests
{
  /// <summary>Presets written and read back.</summary>
  public class PresetStorageTests
  {
    public PresetStorageTests() => Core.Start();

    [Fact]
    public void StoredPresetKeepsItsCategory()
    {
      var presets = new Presets<double>();
      presets.Add("Fine::Tight", null, 1e-6);
      var node = Node.Create();
      presets.Store(node);

      var loaded = new Presets<double>(node);

      Assert.Equal("Tight", loaded[0].Name);
      Assert.Equal("Fine", loaded[0].Category);
    }
  }
}
