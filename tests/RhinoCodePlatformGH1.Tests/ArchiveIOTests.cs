/*
 * Checks the older node editor's archive handling: scripts kept in archive chunks, format-keeping
 * writes and format detection on reads, finding script components in a definition, turning a
 * contextual definition into a script, and JSON round trips of scripts, metadata and parameters.
 * Archives are built in memory chunk by chunk. AddObject lays out one definition object; WriteRead
 * runs a writer inside a JSON object and returns a reader over the result, so each serializer test
 * writes and reads in one call.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using GH_IO.Serialization;
using GH_IO.Types;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Serialization.Json;
using Rhino.Runtime.Code.Storage;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Constraints;
using RhinoCodePlatform.GH1;
using RhinoCodePlatform.GH1.Exceptions;
using RhinoCodePlatform.GH1.IO;

namespace RhinoCodePlatformGH1.Tests;

public class ArchiveIOTests
{
  [Fact]
  public void ComponentScriptWrittenToItsChunkReadsBackEqual()
  {
    // Non-ASCII text, a file URI and mixed marshalling flags check that every field survives the
    // binary round trip.
    var script = new ScriptTemplate
    {
      Title = "offset.py",
      Text = "a = x + 1\nprint('é')",
      LanguageSpec = new LanguageSpec("teltera.pythonnet.python", "3.9.10"),
      Uri = new Uri("file:///scripts/offset.py"),
      MarshInputs = false,
      MarshOutputs = true,
      MarshGuids = false,
    };
    var archive = new GH_Archive();
    archive.GetRootNode.CreateChunk("Container").SetScript("Script", script);

    var stored = new GH_Archive();
    // Reading a deserialized copy, not the archive just built, makes the test pass through the
    // binary form.
    stored.Deserialize_Binary(archive.Serialize_Binary());
    var restored = new ScriptTemplate();
    Assert.True(stored.GetRootNode.FindChunk("Container").TryGetScript("Script", ref restored));

    Assert.Equal((script.Title, script.Text, script.Uri), (restored.Title, restored.Text, restored.Uri));
    Assert.Equal((false, true, false), (restored.MarshInputs, restored.MarshOutputs, restored.MarshGuids));
    // the stored spec reads back as its language family
    Assert.Equal(LanguageSpec.Python3, restored.LanguageSpec);
  }

  [Fact]
  public void ArchiveStorageKeepsItsFormat()
  {
    var archive = new GH_Archive();
    archive.GetRootNode.CreateChunk("Definition").SetString("Name", "keep");

    // the current state decides the format written: XML text stays XML, binary stays binary
    var xml = GH_ArchiveIO.WriteArchive(new StorageState(new Uri("file:///d/a.ghx"), Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><chunk name=\"Root\" />")), archive);
    // The current bytes are XML, so the written archive must be XML text too.
    Assert.StartsWith("<?xml", StorageCharData.GetCharacters(xml.Bytes));
    // Starting from binary bytes, the write must stay binary.
    var binary = GH_ArchiveIO.WriteArchive(new StorageState(new Uri("file:///d/a.gh"), archive.Serialize_Binary()), archive);
    Assert.True(GH_ArchiveIO.IsBinaryArchive(binary.Bytes));

    // read by extension, else by content; Base64-wrapped data is unwrapped first
    var wrapped = Encoding.ASCII.GetBytes(Convert.ToBase64String(binary.Bytes));
    // The first state is found by its .ghx extension; the second has no extension and holds Base64
    // text, so it is detected by content after unwrapping.
    foreach (var state in new[] { new StorageState(new Uri("file:///d/a.ghx"), xml.Bytes), new StorageState(new Uri("memory:///a"), wrapped) })
    {
      Assert.True(GH_ArchiveIO.TryReadArchive(state, out var read));
      Assert.Equal("keep", read.GetRootNode.FindChunk("Definition").GetString("Name"));
    }

    // The .gh extension picks binary reading, which fails on XML bytes: the result is false and
    // the archive null.
    Assert.False(GH_ArchiveIO.TryReadArchive(new StorageState(new Uri("file:///d/a.gh"), xml.Bytes), out var none));
    Assert.Null(none);
  }

  [Fact]
  public void ScriptComponentsOfADefinitionAreFound()
  {
    var archive = new GH_Archive();
    // Objects sit under the definition's objects chunk, each as an indexed Object chunk.
    var objects = archive.GetRootNode.CreateChunk(GH_ArchiveIO.DEFINITION).CreateChunk(GH_ArchiveIO.DEFINITION_OBJECTS);
    var id = Guid.NewGuid();
    // Only this component gets a Script chunk.
    var component = AddObject(objects, 0, GH_ArchiveIO.GH1ScriptComponentCSharp, id, "Area", "A");
    component.SetScript("Script", new ScriptTemplate { Title = "area.cs", Text = "a = w * h;", LanguageSpec = LanguageSpec.CSharp });
    // A string parameter is not a script component and must not be listed.
    AddObject(objects, 1, GH_ArchiveIO.GH1ParamString, Guid.NewGuid(), "Text", "T");
    // A Python 3 component without a Script chunk is still listed, with HasScript false.
    AddObject(objects, 2, GH_ArchiveIO.GH1ScriptComponentPython3, Guid.NewGuid(), "Empty", "E");

    var scripts = GH_ArchiveIO.GetScripts(archive).ToArray();

    // Two results in object order: the C# component first, the Python 3 one second.
    Assert.Equal(2, scripts.Length);
    Assert.Equal((id, "Area", "A", "a = w * h;", true), (scripts[0].Id, scripts[0].Name, scripts[0].NickName, scripts[0].Text, scripts[0].HasScript));
    Assert.Equal(LanguageSpec.CSharp, scripts[0].LanguageSpec);
    Assert.False(scripts[1].HasScript);
  }

  [Fact]
  public void ContextualDefinitionBecomesAScriptWithItsInputsAndOutputs()
  {
    var archive = new GH_Archive();
    var definition = archive.GetRootNode.CreateChunk(GH_ArchiveIO.DEFINITION);
    // The script's description comes from DefinitionProperties.
    definition.CreateChunk("DefinitionProperties").SetString("Description", "Offsets a curve");
    var objects = definition.CreateChunk(GH_ArchiveIO.DEFINITION_OBJECTS);
    // A number getter becomes an input named by its nickname d, with a number constraint from 0.5
    // to 10.
    var number = AddObject(objects, 0, GH_ArchiveIO.GH1GetParamNumber, Guid.NewGuid(), "Distance", "d");
    number.SetDouble("Minimum", 0.5);
    number.SetDouble("Maximum", 10);
    // A path-string getter becomes an input of kind PathString.
    AddObject(objects, 1, GH_ArchiveIO.GH1GetParamStringPath, Guid.NewGuid(), "File", "path");
    var outputId = Guid.NewGuid();
    // The print component's first input chunk gives the one output: its NickName becomes the
    // output's Name, its Name the PrettyName.
    var print = AddObject(objects, 2, GH_ArchiveIO.GH1ComponentContextPrint, Guid.NewGuid(), "Print", "P");
    var input = print.CreateChunk("param_input", 0);
    input.SetGuid("InstanceGuid", outputId);
    input.SetString("Name", "Result");
    input.SetString("NickName", "result");
    // The print component makes the definition contextual.
    Assert.True(GH_ArchiveIO.HasContextualComponent(archive));

    var id = Guid.NewGuid();
    var script = new ScriptTemplateCTX(id, "offset", archive);

    Assert.Equal("Offsets a curve", script.Description);
    Assert.Equal(new[] { "d", "path" }, script.Inputs.Select(p => p.Name));
    var distance = Assert.IsType<ConstraintNumber>(((ScriptParamCTX<IConstraint>)script.Inputs.First()).Constraint);
    Assert.Equal((0.5, 10.0), (distance.Start, distance.End));
    Assert.Equal(ScriptParamKind.PathString, script.Inputs.Last().Kind);
    var output = Assert.Single(script.Outputs);
    Assert.Equal(("result", "Result"), (output.Name, output.PrettyName));

    // the archive travels in the script's text and is read back with it
    var reader = WriteRead(w => new ScriptArchiveSerializer().TryWrite(w, script));
    // Equal text after reading shows the archive came back with the script.
    Assert.True(new ScriptArchiveSerializer().TryRead(reader, out var read));
    var ctx = Assert.IsType<ScriptTemplateCTX>(read);
    Assert.Equal((id, "offset", true), (ctx.Id, ctx.Title, read.IsContextual));
    Assert.Equal(script.Text, ctx.Text);
  }

  [Fact]
  public void ScriptArchiveSerializerRoundTripsAScript()
  {
    var script = new ScriptTemplate { Title = "area.cs", Text = "a = w * h;", LanguageSpec = LanguageSpec.CSharp, NickName = "A", Description = "Area" };
    // SubCategory and Exposure are set through the IScriptArchive interface.
    IScriptArchive archive = script;
    archive.SubCategory = "Mesh";
    archive.Exposure = ScriptExposure.Level3;

    var reader = WriteRead(w => Assert.True(new ScriptArchiveSerializer().TryWrite(w, script)));
    Assert.True(new ScriptArchiveSerializer().TryRead(reader, out var read));

    Assert.IsType<ScriptTemplate>(read);
    // The title reads back as Name, and the Id is kept.
    Assert.Equal((script.Id, "area.cs", "a = w * h;", "A", "Area"), (read.Id, read.Name, read.Text, read.NickName, read.Description));
    Assert.Equal(("Mesh", ScriptExposure.Level3, LanguageSpec.CSharp), (read.SubCategory, read.Exposure, read.LanguageSpec));
    Assert.False(read.MarshInputs);

    // an archive of an unknown type is not read
    Assert.False(new ScriptArchiveSerializer().TryRead(WriteRead(w => w.WriteString("type", "other")), out var other));
    // A failed read leaves the out value null.
    Assert.Null(other);
  }

  [Fact]
  public void ScriptMetadataUpdatesTheScriptsItNames()
  {
    var source = new ScriptTemplate { Title = "area.cs", NickName = "A" };
    ((IScriptArchive)source).SubCategory = "Mesh";
    ((IScriptArchive)source).Exposure = ScriptExposure.Level2;

    var reader = WriteRead(w => new ScriptMetadata(source).Write(w));
    // ScriptMetadata is made through its non-public parameterless constructor and then filled from
    // the reader.
    var metadata = (ScriptMetadata)Activator.CreateInstance(typeof(ScriptMetadata), nonPublic: true);
    metadata.Read(reader);
    IScriptArchive target = new ScriptTemplate { Title = "old", NickName = "O", Description = "kept" };
    metadata.UpdateScriptComponent(target);

    Assert.Equal(source.Id, metadata.Id);
    // Name, NickName, SubCategory and Exposure come from the metadata, while Description keeps the
    // target's "kept".
    Assert.Equal(("area.cs", "A", "kept", "Mesh", ScriptExposure.Level2), (target.Name, target.NickName, target.Description, target.SubCategory, target.Exposure));
  }

  [Fact]
  public void ScriptParamIsReadFromTheChunkOfAComponentParameter()
  {
    var hintId = Guid.NewGuid();
    var chunk = new GH_LooseChunk("param");
    chunk.SetString("Name", "Radius");
    chunk.SetString("NickName", "r");
    chunk.SetString("Description", "Circle radius");
    chunk.SetGuid("TypeHintID", hintId);
    // Stores the converter's data in the chunk; its value type GH_Interval1D must become the
    // param's value type.
    ScriptParamTemplate.SetConverterData(chunk, new IntervalConverter());
    chunk.SetInt32("ScriptParamAccess", (int)ScriptParamAccess.List);
    chunk.SetBoolean("Hidden", true);
    chunk.SetInt32("ScriptParameterVersion", 2);

    var param = new ScriptParamTemplate(chunk, optional: false);

    // The chunk's NickName becomes Name and its Name becomes PrettyName.
    Assert.Equal(("r", "Radius", "Circle radius", ScriptParamAccess.List), (param.Name, param.PrettyName, param.Description, param.Access));
    Assert.Equal(typeof(GH_Interval1D), param.ValueType.Type);
    // Expected: no preview, as the chunk is Hidden; not optional, as passed; and Expands true.
    Assert.Equal((false, false, true), (param.IsPreviewCapable, param.IsOptional, param.Expands));
    // The converter id read back is the TypeHintID on the chunk, not the converter's own new Guid.
    Assert.Equal(hintId, ((IScriptParameter)param).Converter.Id.Id);

    // parameters of archives older than version 2 are refused
    chunk.SetInt32("ScriptParameterVersion", 1);
    // Only the version differs from the chunk read above, so the version check alone makes it
    // throw.
    Assert.Throws<InvalidScriptParameterVersion>(() => new ScriptParamTemplate(chunk));
  }

  // An object of a definition: its type id, and its container with its id and names.
  static GH_IWriter AddObject(GH_IWriter objects, int index, Guid type, Guid id, string name, string nickName)
  {
    // Indexed Object chunks let several objects sit under one parent.
    var obj = objects.CreateChunk("Object", index);
    // The type id tells the archive reader what kind of object this is; the container holds its id
    // and names.
    obj.SetGuid(GH_ArchiveIO.GUID, type);
    var container = obj.CreateChunk(GH_ArchiveIO.CONTAINER);
    container.SetGuid("InstanceGuid", id);
    container.SetString("Name", name);
    container.SetString("NickName", nickName);
    container.SetString("Description", string.Empty);
    // Returns the container so a test can add a script or settings to it.
    return container;
  }

  static IReader WriteRead(Action<IWriter> write)
  {
    var stream = new MemoryStream();
    // Disposing the writer flushes it before the stream's bytes are read.
    using (var json = new Utf8JsonWriter(stream))
    {
      // All writes go inside one JSON object, whose root element the reader starts from.
      json.WriteStartObject();
      write(new JsonStreamWriter(json));
      json.WriteEndObject();
    }
    return new JsonStreamReader(JsonDocument.Parse(stream.ToArray()).RootElement);
  }

  sealed class IntervalConverter : ParamValueConverter
  {
    /// <summary>
    /// A new Guid each time, so the converter's own id never equals a hint id set on a chunk.
    /// </summary>
    public IntervalConverter() : base(new ParamConverterIdentity(Guid.NewGuid(), "Interval", "tests"), new ParamType(typeof(GH_Interval1D))) { }
  }
}
