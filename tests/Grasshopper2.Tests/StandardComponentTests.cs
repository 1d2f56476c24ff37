/*
 * Checks component parameter bookkeeping and two import formats. A requirement looked up by index
 * must match the one looked up by the input's instance id, and a modular output list must still
 * enumerate after an output is added. Undoing a recorded custom value action must restore a
 * component's active slot. ImportedMeta writes text into the per-instance temporary directory,
 * points an Import Coordinates component at the file, solves an inactive document and returns the
 * metadata of the first output item for the GeoJSON and KML tests.
 */
using System;
using System.IO;
using System.Linq;
using Grasshopper2.Components.Standard;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;

namespace Grasshopper2Tests
{
  /// <summary>Component parameters, modular lists and standard components.</summary>
  public class StandardComponentTests : IDisposable
  {
    readonly string _dir = Directory.CreateTempSubdirectory("g2std-").FullName;
    public void Dispose() => Directory.Delete(_dir, true);

    public StandardComponentTests() => Core.Start();

    [Fact]
    public void RequirementOfAnInputIdIsThatInputsRequirement()
    {
      var component = new ImportCoordinates();
      var input = component.Parameters.Input(0);
      Assert.Equal(component.Parameters.Requirement(0), component.Parameters.Requirement(input.InstanceId));
    }

    [Fact]
    public void ModularListEnumeratesAfterAnOutputIsAdded()
    {
      var component = new RhinoPipeline();
      // Counts visible modular outputs before and after adding a plain generic output; the
      // enumeration must not fail, and the count must stay the same.
      int visible = component.ModularOutputs.VisibleParameters.Count();
      component.Parameters.AddOutput(new GenericParameter());
      Assert.Equal(visible, component.ModularOutputs.VisibleParameters.Count());
    }

    [Fact]
    public void UndoingUseSlotRestoresTheActiveSlot()
    {
      var doc = Document.NewInactiveDocument();
      var component = new DataFromFile();
      doc.Objects.Add(component);
      // The action is recorded before ActiveSlot changes, so it holds slot A, and Undo must put A
      // back.
      doc.Undo.Do(new VerbNoun("Use", "Slot B"), new CustomValueAction(component, "ActiveSlot", Effects.ExpireSolution));
      component.ActiveSlot = FileSlot.B;
      doc.Undo.Undo();
      Assert.Equal(FileSlot.A, component.ActiveSlot);
    }

    // Imports the file with an Import Coordinates component and returns the metadata of the first point.
    MetaData ImportedMeta(string name, string text)
    {
      var file = System.IO.Path.Combine(_dir, name);
      File.WriteAllText(file, text);
      var doc = Document.NewInactiveDocument();
      var component = new ImportCoordinates();
      ((TextParameter)component.Parameters.Input(0)).Set(file);
      doc.Objects.Add(component);
      Assert.Equal(SolutionPhase.Completed, doc.Solution.StartWait().Phase);
      // First throws if the import produced no items, so an empty import fails the test here.
      return component.Parameters.Output(0).State.Data.Tree().AllPears.First().Meta;
    }

    [Fact]
    public void GeoJsonPropertyThatLooksLikeADateStaysAsWritten()
    {
      var meta = ImportedMeta("point.geojson",
        "{\"type\":\"Feature\",\"geometry\":{\"type\":\"Point\",\"coordinates\":[1,2]},\"properties\":{\"time\":\"2024-05-06T07:08:09Z\"}}");
      // A property string shaped like a timestamp must come back as the exact same text under the
      // capitalised key.
      Assert.True(meta.Get((MetaName)"Time", out string time));
      Assert.Equal("2024-05-06T07:08:09Z", time);
    }

    [Fact]
    public void KmlSimpleDataInsideSchemaDataIsImported()
    {
      var meta = ImportedMeta("point.kml",
        "<kml xmlns=\"http://www.opengis.net/kml/2.2\"><Placemark><ExtendedData><SchemaData schemaUrl=\"#s\">" +
        "<SimpleData name=\"height\">12</SimpleData></SchemaData></ExtendedData>" +
        "<Point><coordinates>1,2,0</coordinates></Point></Placemark></kml>");
      // SimpleData nested in SchemaData inside ExtendedData: its name, height, becomes the key
      // Height with the text 12.
      Assert.True(meta.Get((MetaName)"Height", out string height));
      Assert.Equal("12", height);
    }
  }
}
