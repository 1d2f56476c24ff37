using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH1.IO;
using RhinoCodePluginGH.Components;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RhinoCodePluginGHTests;

/// <summary>One test a job of part 029: the C# script component in an older-editor document.</summary>
public class JobTests
{
  // The scripting platform keeps its settings under the user's folders: the tests get folders of their own.
  [ModuleInitializer]
  internal static void IsolateSettings()
  {
    var folder = Directory.CreateTempSubdirectory("gh1-scripts-").FullName;
    System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(folder, "config"));
    System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(folder, "data"));
    Eto.Headless.Platform.Start();
    // The older editor runs the plug-in's priority loader when it loads the plug-in: it starts the scripting platform.
    new RhinoCodePluginGH.AssemblyPriority().PriorityLoad();
  }

  const string AddScript = "// Grasshopper Script\nusing System;\n\na = (double)x + (double)y;\n";

  /// <summary>A document with number parameters holding 2.5 and 4 wired to the C# script component's x and y.</summary>
  static GH_Document ScriptDocument(out CSharpComponent component)
  {
    var doc = new GH_Document();
    component = CSharpComponent.Create("Add", AddScript);
    var x = new Param_Number();
    x.SetPersistentData(2.5);
    var y = new Param_Number();
    y.SetPersistentData(4.0);
    doc.AddObject(x, false);
    doc.AddObject(y, false);
    doc.AddObject(component, false);
    component.Params.Input[0].AddSource(x);
    component.Params.Input[1].AddSource(y);
    return doc;
  }

  /// <summary>The values of the script's output a (the standard output "out" comes first).</summary>
  static object[] A(GH_Component component) =>
    component.Params.Output.Single(p => p.NickName == "a").VolatileData.AllData(false).Select(g => g?.ScriptVariable()).ToArray();

  [Fact]
  public void CSharpScriptComponentAddsItsTwoWiredInputs()
  {
    var doc = ScriptDocument(out var component);
    doc.NewSolution(false);
    var errors = component.RuntimeMessages(GH_RuntimeMessageLevel.Error);
    Assert.True(errors.Count == 0, string.Join("\n", errors));
    Assert.Equal(6.5, Assert.Single(A(component)));
  }

  [Fact]
  public void ScriptComponentWrittenToAnArchiveAndReadBackKeepsItsScript()
  {
    var doc = ScriptDocument(out var component);
    var archive = new GH_Archive();
    Assert.True(archive.AppendObject(doc, "Definition"));
    var read = new GH_Archive();
    Assert.True(read.Deserialize_Binary(archive.Serialize_Binary()));
    var doc2 = new GH_Document();
    Assert.True(read.ExtractObject(doc2, "Definition"));

    // The plug-in builder reads script components out of such an archive through part 061: script and parameters.
    var script = Assert.Single(GH_ArchiveIO.GetScripts(read));
    Assert.True(script.HasScript);
    Assert.Equal(AddScript, script.Text);
    Assert.Equal(new[] { "x", "y" }, script.Inputs.Select(p => p.VariableName));
    Assert.Equal(new[] { "a" }, script.Outputs.Select(p => p.VariableName));

    var component2 = Assert.IsType<CSharpComponent>(doc2.FindObject(component.InstanceGuid, true));
    Assert.Equal(AddScript, ((IScriptComponent)component2).Text);
    doc2.NewSolution(false);
    Assert.Equal(6.5, Assert.Single(A(component2)));
  }
}
