/*
 * Exercises components of the text plug-in and one mesh component. Each test sets inputs with
 * Solve's In helper, or leaves the component's defaults, solves it in a new document through
 * Solve.Run, and reads the outputs back.
 */
using System;
using System.Linq;
using AnnotationComponents.Analysis;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using Rhino.Geometry;
using TextComponents;
using TextComponents.Analysis;
using TextComponents.Create;
using TextComponents.Operators;

namespace TextComponentsTests
{
  public class TextTests
  {
    [Fact]
    public void PluginLoadsAndEmitsUppercase()
    {
      // Start returns at once after its first call, so the core is loaded before the plug-in is
      // scoped here.
      Solve.Start();
      var assembly = typeof(TextComponentsPluginInfo).Assembly;
      PluginServer.ScopePlugin(assembly.Location);
      // If loading fails, the failure's reason becomes the assertion message.
      Assert.True(PluginServer.LoadPlugin(assembly.Location, assembly, out var failure), failure?.Reason);

      var upper = ObjectProxies.TryEmit<Component>(new Guid("00000000-671f-4466-bc37-4a67db506e93"));
      Assert.IsType<Uppercase>(upper);
      Assert.Equal("ABCDEF", Solve.Run(upper).Out<string>(0).Single());
    }

    [Fact]
    public void AnalysisParsesNumbersOutOfText()
    {
      var parse = Solve.Run(new ParseNumbers());
      Assert.Equal(new[] { "5", "100.5" }, parse.OutObjects(0).Take(2).Select(n => n.ToString()));
    }

    [Fact]
    public void CreateJoinsFragmentsWithSeparatorAndSplitsWords()
    {
      var join = new TextJoin();
      // The null item still takes a slot, so two separators appear: "A" + "-" + "" + "-" + "B".
      join.In(0, "A", null, "B");
      join.In(1, "-");
      Solve.Run(join);
      Assert.Empty(join.Errors());
      Assert.Equal("A--B", join.Out<string>(0).Single());

      var words = Solve.Run(new TextSplitWords()).OutObjects(0);
      Assert.Equal("Point", words.First());
    }

    [Fact]
    public void OperatorsReplaceTextAndGrowLSystems()
    {
      var replace = Solve.Run(new ReplaceText());
      Assert.Empty(replace.Errors());
      // Both outputs are compared at once as a tuple.
      Assert.Equal(("[a]BC___G", 4), (replace.Out<string>(0).Single(), replace.Out<int>(1).Single()));

      var lsys = new LSystemGrowth();
      lsys.In(0, "A");
      lsys.In(1, "A->AB", "B->A");
      lsys.In(2, 4);
      // Four generations from "A": AB, ABA, ABAAB, ABAABABA.
      Assert.Equal("ABAABABA", Solve.Run(lsys).Out<string>(0).Single());
    }

    // "Apricot, banana, lemon." trimmed to the default limit of 10 in the middle.
    [Fact]
    public void TextTrimmingInTheMiddleKeepsTheLimit()
    {
      var trim = new TextTrimming();
      trim.In(2, (int)TrimmingMethod.TrimMiddle, (int)TrimmingMethod.EllipsisMiddle);
      // Ten characters kept in the middle: "Apric" + "emon.", or "Apri" + the ellipsis + "emon.".
      Assert.Equal(new[] { "Apricemon.", "Apri\u2026emon." }, Solve.Run(trim).Out<string>(0));
    }

    [Fact]
    public void VolumeCentroidMeasuresClosedMesh()
    {
      var centroid = new VolumeCentroid();
      var box = new Box(Plane.WorldXY, new Interval(0, 2), new Interval(0, 3), new Interval(0, 4));
      ((Parameter)centroid.Parameters.Input(0)).Set(Mesh.CreateFromBox(box, 1, 1, 1));
      Solve.Run(centroid);
      // A 2 by 3 by 4 box has volume 24, checked to six decimal places, and its centroid is at
      // half of each side.
      Assert.Equal(24.0, centroid.Out<double>(0).Single(), 6);
      Assert.True(centroid.Out<Point3d>(1).Single().DistanceTo(new Point3d(1, 1.5, 2)) < 1e-9);
    }
  }
}
