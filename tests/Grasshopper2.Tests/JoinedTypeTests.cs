/*
 * Tests of a bake assistant that turns strings into layers of a headless Rhino document, and of a
 * parameter that holds its data back before passing it on. The bake test runs Add, Replace and
 * Clean in that order, because each step acts on the layers made by the step before.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Grasshopper2.Bake;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Rhino;

namespace Grasshopper2Tests
{
  /// <summary>The types joined into the core from the other version of part 006.</summary>
  public class JoinedTypeTests
  {
    public JoinedTypeTests() => Core.Start();

    [Fact]
    public void StringBakeAssistantBakesStringsAsLayersAndCleansThemUp()
    {
      var doc = RhinoDoc.CreateHeadless(null);
      IBakeAssistant assistant = new StringBakeAssistant_DEBUG(doc);
      // "Layers" is the category that Clean later matches, with a new process id.
      var key = new BakeKey("Layers", Guid.NewGuid(), 0, 0, 0);

      var id = Assert.Single(assistant.Add(key, Garden.Pear("Walls"), null));
      var layer = doc.Layers.FindName("Walls");
      // The returned id is the new layer's id as text.
      Assert.Equal(layer.Id.ToString(), id);
      // A blank string bakes nothing.
      Assert.Empty(assistant.Add(key, Garden.Pear("  "), null));

      // Replacing renames the layer that carries the key and bakes the string again.
      var replaced = assistant.Replace(key, Garden.Pear("Roofs"), null).ToArray();
      Assert.Equal(2, replaced.Length);
      Assert.Equal(id, replaced[0]);
      Assert.Equal("Roofs", layer.Name);

      // Cleaning deletes the layers of this process that are not kept.
      Assert.Equal(0, assistant.Clean("Layers", key.ProcessGuid, new HashSet<string>(replaced)));
      // A different category deletes nothing.
      Assert.Equal(0, assistant.Clean("Other", key.ProcessGuid, new HashSet<string>()));
      // Keeping no ids deletes both layers of this process, and the count returned is 2.
      Assert.Equal(2, assistant.Clean("Layers", key.ProcessGuid, new HashSet<string>()));
      Assert.DoesNotContain(doc.Layers, l => replaced.Contains(l.Id.ToString()));
    }

    [Fact]
    public void DelayingParameterPassesItsDataOnAfterFiveSeconds()
    {
      var doc = Document.NewInactiveDocument();
      var source = new NumberParameter();
      source.Set(3.0);
      var delay = new DelayingParameter();
      doc.Objects.Add(source);
      doc.Objects.Add(delay);
      Connections.Connect(source, delay);

      var clock = Stopwatch.StartNew();
      Assert.Equal(SolutionPhase.Completed, doc.Solution.StartWait().Phase);
      // Timed from the start of the solve; the 4.5 second limit leaves room for timer slack.
      Assert.True(clock.Elapsed.TotalSeconds > 4.5);
      // After the wait, the parameter holds the single value 3.
      Assert.Equal(3.0, Assert.Single(((Tree<double>)delay.State.Data.Tree()).AllItems));
    }
  }
}
