/*
 * Checks that adding a path suffix keeps a tree's paths sorted and still paired with their twigs,
 * and that removing metadata clears it from every twig.
 */
using System.Linq;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;

namespace Grasshopper2Tests
{
  /// <summary>Paths, trees and metadata of the data core.</summary>
  public class DataAndDisplayTests
  {
    public DataAndDisplayTests() => Core.Start();

    [Fact]
    public void PathSuffixKeepsPathsSortedAndPairedWithTheirTwigs()
    {
      // Paths {0} and {0;0} hold 1.0 and 2.0.
      var tree = Garden.TreeFromTwigs(new Paths(new Path(0), new Path(0, 0)),
        new[] { Garden.TwigFromValues(1.0), Garden.TwigFromValues(2.0) });

      var suffixed = tree.WithPathSuffix(1);

      // Adding 1 gives {0;1} and {0;0;1}. Sorting puts {0;0;1} first, so its value 2.0 must come
      // first as well.
      Assert.Equal(new[] { new Path(0, 0, 1), new Path(0, 1) }, suffixed.Paths.ToArray());
      Assert.Equal(new[] { 2.0, 1.0 }, suffixed.AllItems.ToArray());
    }

    [Fact]
    public void RemovingMetaFromSeveralTwigsRemovesItFromAll()
    {
      var name = MetaName.Create(true, "Tag");
      var meta = MetaData.Empty.Add(name, 1);
      // Two twigs with one value each, both carrying the same Tag metadata.
      var twigs = new[] { 0, 1 }.Select(i => Garden.TwigFromList(new[] { 1.0 }, new[] { meta })).ToArray();
      var tree = Garden.TreeFromTwigs(new Paths(new Path(0), new Path(1)), twigs);

      // After removal the count must be 0, with none left on either twig.
      Assert.Equal(0, Garden.RemoveMeta(tree, name).MetaCount);
    }
  }
}
