/*
 * Checks that a component's description survives being built into a Grasshopper plug-in. The test
 * writes a definition holding one C# script component whose description has quotes, a backslash
 * and a line break, and adds it to a project's Grasshopper path. It then stores and packages the
 * project. Finally it loads the built .gha and creates its one concrete component to compare the
 * text.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using RhinoCodePlatform.Projects;
using RhinoCodePlatform.PriviZa.Projects;
using RhinoCodePlatform.GH1;
using RhinoCodePlatform.GH1.IO;
using GH_IO.Serialization;
using Grasshopper.Kernel;

namespace RhinoCodePlatformProjects.Tests;

public class PluginBuildTests
{
  // A component whose description holds quotes, a backslash and a line break builds and keeps that text.
  [Fact]
  public void ComponentDescriptionWithQuotesBackslashAndLineBreakBuilds()
  {
    // The platform is started before any project or archive call uses it.
    ScriptingPlatform.Start();
    var dir = Directory.CreateTempSubdirectory("rhproj_").FullName;
    const string description = "Greets \"everyone\"\nfrom C:\\temp";
    var archive = new GH_Archive();
    // The root holds the definition chunk, which holds the objects chunk, which holds the first
    // object.
    var component = archive.GetRootNode.CreateChunk(GH_ArchiveIO.DEFINITION).CreateChunk(GH_ArchiveIO.DEFINITION_OBJECTS).CreateChunk("Object", 0);
    // This GUID makes the object read as a C# script component; the name, nickname and description
    // sit in its container chunk.
    component.SetGuid(GH_ArchiveIO.GUID, GH_ArchiveIO.GH1ScriptComponentCSharp);
    var container = component.CreateChunk(GH_ArchiveIO.CONTAINER);
    container.SetGuid("InstanceGuid", Guid.NewGuid());
    container.SetString("Name", "Greet");
    container.SetString("NickName", "G");
    container.SetString("Description", description);
    container.SetScript("Script", new ScriptTemplate { Title = "greet.cs", Text = "System.Console.WriteLine(42);\n", LanguageSpec = LanguageSpec.CSharp });
    var definition = Path.Combine(dir, "Greet.ghx");
    File.WriteAllText(definition, archive.Serialize_Xml());
    var project = new PriviZaProjectEditable();
    project.Identity.Name = "QuoteTools";
    // Single fails the test unless the project has exactly one Grasshopper path.
    var components = ((IProject)project).Traverse().GetPaths().Single(p => p.Id == PriviZaProject.GrasshopperPathId);
    project.Add(components, new PriviZaComponentSource(new PriviZaCommand(PriviZaCommandKind.Normal, new Uri(definition))));
    project.Store(new Uri(Path.Combine(dir, "QuoteTools.rhproj")).GetStorage());
    // Packaging writes its output under the definition's folder in build/rh followed by the host's
    // major version.
    project.Package(new Host("PriviZa", new HostVersion(RhinoApp.Version)), project.Settings.PackageBuild, new ProgressReporter(false));

    var gha = AssemblyLoadContext.Default.LoadFromAssemblyPath(Path.Combine(dir, "build", $"rh{RhinoApp.Version.Major}", "QuoteTools.Components.gha"));
    // Single also proves the plug-in exports exactly one concrete component type.
    var greet = (GH_Component)Activator.CreateInstance(gha.GetExportedTypes().Single(t => t.IsSubclassOf(typeof(GH_Component)) && !t.IsAbstract));
    // Exact equality means no quote, backslash or line break was lost or altered on the way into
    // the built component.
    Assert.Equal(description, greet.Description);
  }
}
