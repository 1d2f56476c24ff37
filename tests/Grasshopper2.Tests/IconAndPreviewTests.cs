/*
 * Tests of an icon atlas, building vector icons and exporting them to SVG, and storing icon
 * shapes, names and crystal edges. Icons are drawn through a Builder, wrapped in a VectorIcon and
 * exported with ToSvgXml, and the tests search the exported text for expected path data. Stored
 * objects are written to a Node and read back, either through their node constructor or through
 * the node's typed getter.
 */
using System.Globalization;
using System.IO;
using Eto.Drawing;
using Grasshopper2;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.UI;
using Grasshopper2.UI.Crystallography;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;
using GrasshopperIO.DataBase;

namespace Grasshopper2Tests
{
  /// <summary>Icon atlas, vector icons and their SVG export, stored descriptors and crystal previews.</summary>
  public class IconAndPreviewTests
  {
    public IconAndPreviewTests() => Core.Start();

    [Fact]
    public void AtlasWhoseFolderCannotBeMadeStillWorksInMemory()
    {
      // A file where the cache folder should be keeps the folder from being created.
      var caches = Path.Combine(Folders.LocalAppDataFolder, "Icon Caches");
      Directory.CreateDirectory(caches);
      File.WriteAllText(Path.Combine(caches, "blocked"), "");

      // The atlas must still return an icon when its cache folder cannot be created, and using
      // disposes it when the test ends.
      using var atlas = new IconAtlas("blocked", new Size(24, 24));
      Assert.NotNull(atlas.GetOrCreate("dot", StandardIcons.AnimatedSphere()));
    }

    [Fact]
    public void SvgUsesDecimalPointsUnderACommaCulture()
    {
      var builder = new Builder(24);
      using (builder.WithEdge(Colors.Black, 1.5f))
      {
        builder.Line(1.5, 2.5, 20.5, 21.5);
        builder.Arc(new ArcF(new PointF(12.5f, 12.5f), 6.5f, 0f, 90f));
      }
      var icon = new VectorIcon(builder);

      var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
      // A culture that writes 1.5 as 1,5, so any number formatted with the current culture would
      // show a comma.
      culture.NumberFormat.NumberDecimalSeparator = ",";
      var saved = CultureInfo.CurrentCulture;
      CultureInfo.CurrentCulture = culture;
      string svg;
      // The finally block restores the culture even if the export throws, so later code on this
      // thread sees the original culture.
      try { svg = icon.ToSvgXml(); }
      finally { CultureInfo.CurrentCulture = saved; }

      Assert.Contains("M 1.5 2.5 L 20.5 21.5", svg);
      Assert.Contains("A 6.5 6.5", svg);
      // No comma may appear at all, neither in decimals nor between coordinates.
      Assert.DoesNotContain(",", svg);
    }

    [Fact]
    public void SpanPolylineAtStateZeroExportsToSvg()
    {
      var builder = new Builder(24);
      builder.State(new IconState("grow", 0, 1, 0));
      using (builder.WithEdge(Colors.Black, 1f))
        builder.Polyline(Run.Make("grow", new PointF(2, 2), new PointF(12, 2), new PointF(12, 12)));

      // At a state value of 0 the run has no length, so the export must contain no path element,
      // and it must not fail.
      Assert.DoesNotContain("<path", new VectorIcon(builder).ToSvgXml());
    }

    [Fact]
    public void StateDrivenBoxReachesTheFullSize()
    {
      var builder = new Builder(24);
      builder.State("open");
      using (builder.WithEdge(Colors.Black, 1f))
        builder.Box(new RectangleF(2, 4, 20, 16), "open");

      // The exported path is the full rectangle, x from 2 to 22 and y from 4 to 20.
      Assert.Contains("M 2 4 L 22 4 L 22 20 L 2 20 Z", new VectorIcon(builder).ToSvgXml());
    }

    [Fact]
    public void ThreePointCircleLoadsAgain()
    {
      var node = Node.Create();
      // A circle through (0, 0), (4, 0) and (2, 2) has centre (2, 0) and radius 2.
      node.Storable("Circle", Cir.Make3Pt(new PointF(0, 0), new PointF(4, 0), new PointF(2, 2)));

      var circle = node.Storable<Cir>("Circle");
      Assert.Equal(2f, circle.Value.Radius, 4);
    }

    [Fact]
    public void LoadedNomenEqualsTheStoredOne()
    {
      var nomen = new Nomen("Area", "Compute the area.", "Surface", "Analysis");
      var node = Node.Create();
      nomen.Store(node);

      var loaded = new Nomen(node);
      Assert.Equal(nomen.ToString(), loaded.ToString());
      // Both the text and Equals must agree with the stored name.
      Assert.True(nomen.Equals(loaded));
    }

    [Fact]
    public void RenamedNomenSortsUnderTheNewName()
    {
      var nomen = new Nomen("Area", "Compute the area.", "Surface", "Analysis").WithName("Volume");
      // SortKey follows the name given by WithName.
      Assert.Equal("Volume", nomen.SortKey);
    }

    [Fact]
    public void LoadedCrystalEdgeKeepsItsVisibility()
    {
      var edge = new CrystalEdge(new Locus(0, 0), new Locus(1, 0), new Locus(0, 0, 1), new Locus(0, 1, 1));
      var node = Node.Create();
      edge.Store(node);

      // The Front visibility must survive Store and the node constructor.
      Assert.Equal(CrystalVisibility.Front, new CrystalEdge(node).Visibility);
    }
  }
}
