/*
 * Builds script projects end to end and runs what they produce. A test writes scripts to a fresh
 * temp folder and adds them to a PriviZaProjectEditable as commands or as Grasshopper definitions.
 * It stores the project as .rhproj and often reopens it through RhinoCode.ProjectServers, then
 * packages it for a host. The built .rhp or .gha is loaded into the default load context, and its
 * commands are run against a headless document or its components solved, with console output
 * captured. The remaining tests cover target specs, the legacy file format and projects without
 * public commands.
 */
using System;
using System.IO;
using System.Runtime.Loader;
using Rhino;
using Rhino.Commands;
using Result = Rhino.Commands.Result;
using Rhino.PlugIns;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using RhinoCodePlatform.Projects;
using RhinoCodePlatform.PriviZa.Projects;
using RhinoCodePlatform.PriviZa.Projects;
using RhinoCodePlatform.GH1;
using RhinoCodePlatform.GH1.IO;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino.Runtime.Code.Languages;
using System.Linq;

namespace RhinoCodePlatformProjects.Tests;

public class ProjectBuildTests
{
  /// <summary>
  /// Every test builds into a folder of its own, so build outputs never mix.
  /// </summary>
  static string NewFolder() => Directory.CreateTempSubdirectory("rhproj_").FullName;

  /// <summary>
  /// Console.Out is swapped for the whole process while the action runs and restored in finally
  /// even if it throws; scripts' prints and build messages are read from it.
  /// </summary>
  static string Capture(Action action)
  {
    var console = Console.Out;
    var output = new StringWriter();
    Console.SetOut(output);
    try { action(); }
    finally { Console.SetOut(console); }
    return output.ToString();
  }

  /// <summary>
  /// The script's file name without its extension becomes the command name, and adding "Tools"
  /// gives the project name. For "HelloProject.cs" that is command HelloProject and, on a Rhino 8
  /// host, build/rh8/HelloProjectTools.rhp, although the project file itself is HelloTools.rhproj.
  /// </summary>
  [Theory]
  [InlineData("HelloProject.cs", "// #! csharp\nusing System;\nConsole.WriteLine(\"Hello from a project command\");\n")]
  [InlineData("HelloPython3.py", "#! python 3\nprint('Hello from a project command')\n")]
  public void ProjectIsSavedOpenedAndBuiltIntoAPlugInWhoseCommandRuns(string name, string source)
  {
    ScriptingPlatform.Start();
    var dir = NewFolder();
    var script = Path.Combine(dir, name);
    var title = Path.GetFileNameWithoutExtension(name);
    File.WriteAllText(script, source);
    var project = new PriviZaProjectEditable();
    project.Identity.Name = title + "Tools";
    project.Add(new PriviZaCommand(PriviZaCommandKind.Normal, new Uri(script)));
    var file = Path.Combine(dir, "HelloTools.rhproj");
    project.Store(new Uri(file).GetStorage());

    // Reopening from storage makes the rest of the test check what was written, not the in-memory
    // project.
    var opened = (PriviZaProject)RhinoCode.ProjectServers.CreateProject(new Uri(file).GetStorage());
    var command = Assert.Single(opened.GetCommands());
    Assert.Equal(title, command.Title);
    // The build uses the settings the project stored.
    opened.Package(new Host("PriviZa", new HostVersion(RhinoApp.Version)), opened.Settings.PackageBuild, new ProgressReporter(false));

    var rhp = Path.Combine(dir, "build", $"rh{RhinoApp.Version.Major}", title + "Tools.rhp");
    Assert.True(File.Exists(rhp));
    var assembly = AssemblyLoadContext.Default.LoadFromAssemblyPath(rhp);
    // Loading registers the plug-in's commands, which is why Command.Find can see the command
    // afterwards.
    Assert.Equal(LoadReturnCode.Success, PlugIn.HostLoad(assembly, out var plugIn, out _));
    Assert.Contains(plugIn.GetCommands(), c => c.EnglishName == title);
    // Set beforehand because it is assigned inside the lambda.
    Result result = Result.Nothing;
    var output = Capture(() => result = Command.Find(title).Execute(RhinoDoc.CreateHeadless(null), RunMode.Interactive));
    Assert.Equal(Result.Success, result);
    Assert.Contains("Hello from a project command", output);
  }

  // A command whose script names Python 2 runs on the platform's IronPython language, which reports ready once
  // its runtime is deployed.
  [Fact]
  public void Python2CommandOfABuiltPlugInRuns()
  {
    ScriptingPlatform.Start();
    var dir = NewFolder();
    var script = Path.Combine(dir, "Hello2.py");
    var said = Path.Combine(dir, "said.txt");
    // The script writes to a file rather than to the console. The r'' string keeps the path's
    // backslashes literal, and 6 * 7 is computed by the script, so reading back 42 shows it really
    // ran.
    File.WriteAllText(script, $"#! python 2\nwith open(r'{said}', 'w') as f:\n  f.write('Hello from a Python 2 command %d' % (6 * 7))\n");
    var project = new PriviZaProjectEditable();
    project.Identity.Name = "HelloTools2";
    project.Add(new PriviZaCommand(PriviZaCommandKind.Normal, new Uri(script)));
    project.Store(new Uri(Path.Combine(dir, "HelloTools2.rhproj")).GetStorage());
    project.Package(new Host("PriviZa", new HostVersion(RhinoApp.Version)), project.Settings.PackageBuild, new ProgressReporter(false));

    var rhp = Path.Combine(dir, "build", $"rh{RhinoApp.Version.Major}", "HelloTools2.rhp");
    Assert.Equal(LoadReturnCode.Success, PlugIn.HostLoad(AssemblyLoadContext.Default.LoadFromAssemblyPath(rhp), out _, out _));
    Assert.Equal(Result.Success, Command.Find("Hello2").Execute(RhinoDoc.CreateHeadless(null), RunMode.Interactive));
    Assert.Equal("Hello from a Python 2 command 42", File.ReadAllText(said));
  }

  // The build packs the command's script as it is (scripts are compiled when they run), so a script that
  // does not compile builds; running its command reports the compiler's error and fails.
  [Fact]
  public void ScriptThatDoesNotCompileIsReportedWhenItsCommandRuns()
  {
    ScriptingPlatform.Start();
    var dir = NewFolder();
    var script = Path.Combine(dir, "BrokenProject.cs");
    // The string literal never closes, so the C# compiler reports a newline in a constant.
    File.WriteAllText(script, "// #! csharp\nusing System;\nConsole.WriteLine(\"unterminated);\n");
    var project = new PriviZaProjectEditable();
    project.Identity.Name = "BrokenTools";
    project.Add(new PriviZaCommand(PriviZaCommandKind.Normal, new Uri(script)));
    var file = Path.Combine(dir, "BrokenTools.rhproj");
    project.Store(new Uri(file).GetStorage());

    var opened = (PriviZaProject)RhinoCode.ProjectServers.CreateProject(new Uri(file).GetStorage());
    // The command's Id is kept for the error message checked below.
    var command = Assert.Single(opened.GetCommands());
    opened.Package(new Host("PriviZa", new HostVersion(RhinoApp.Version)), opened.Settings.PackageBuild, new ProgressReporter(false));

    var rhp = Path.Combine(dir, "build", $"rh{RhinoApp.Version.Major}", "BrokenTools.rhp");
    // The plug-in loads even though its script is broken.
    Assert.Equal(LoadReturnCode.Success, PlugIn.HostLoad(AssemblyLoadContext.Default.LoadFromAssemblyPath(rhp), out _, out _));
    Result result = Result.Nothing;
    var output = Capture(() => result = Command.Find("BrokenProject").Execute(RhinoDoc.CreateHeadless(null), RunMode.Interactive));
    Assert.Equal(Result.Failure, result);
    // The failure names the command by its Id and carries the compiler's message.
    Assert.Contains($"Error occurred running command \"{command.Id}\"", output);
    Assert.Contains("Newline in constant", output);
  }

  // A definition holding a C# script component builds into a component plug-in (.gha), loaded beside the project's
  // plug-in (.rhp) as the editor's "Build and Load" loads them: its component is found (as the node editor finds the
  // components of a plug-in) and solves its script through the project server.
  [Fact]
  public void DefinitionScriptBuildsIntoAComponentPlugInWhoseComponentSolvesIt()
  {
    ScriptingPlatform.Start();
    var dir = NewFolder();
    var archive = new GH_Archive();
    var component = archive.GetRootNode.CreateChunk(GH_ArchiveIO.DEFINITION).CreateChunk(GH_ArchiveIO.DEFINITION_OBJECTS).CreateChunk("Object", 0);
    component.SetGuid(GH_ArchiveIO.GUID, GH_ArchiveIO.GH1ScriptComponentCSharp);
    var container = component.CreateChunk(GH_ArchiveIO.CONTAINER);
    container.SetGuid("InstanceGuid", Guid.NewGuid());
    container.SetString("Name", "Greet");
    container.SetString("NickName", "G");
    container.SetString("Description", "Greets");
    container.SetScript("Script", new ScriptTemplate { Title = "greet.cs", Text = "using System;\nConsole.WriteLine(\"Solved by \" + 6 * 7);\n", LanguageSpec = LanguageSpec.CSharp });
    var definition = Path.Combine(dir, "Greet.ghx");
    File.WriteAllText(definition, archive.Serialize_Xml());
    var project = new PriviZaProjectEditable();
    project.Identity.Name = "GreetTools";
    // added to the project's components folder, as the editor adds a definition
    var components = ((IProject)project).Traverse().GetPaths().Single(p => p.Id == PriviZaProject.GrasshopperPathId);
    project.Add(components, new PriviZaComponentSource(new PriviZaCommand(PriviZaCommandKind.Normal, new Uri(definition))));
    var script = Path.Combine(dir, "GreetCommand.cs");
    File.WriteAllText(script, "// #! csharp\nSystem.Console.WriteLine(\"Hello\");\n");
    // A public command is added as well: without one no .rhp is built, so there would be nothing
    // to load beside the .gha.
    project.Add(new PriviZaCommand(PriviZaCommandKind.Normal, new Uri(script)));
    var file = Path.Combine(dir, "GreetTools.rhproj");
    project.Store(new Uri(file).GetStorage());

    var opened = (PriviZaProject)RhinoCode.ProjectServers.CreateProject(new Uri(file).GetStorage());
    opened.Package(new Host("PriviZa", new HostVersion(RhinoApp.Version)), opened.Settings.PackageBuild, new ProgressReporter(false));

    AssemblyLoadContext.Default.LoadFromAssemblyPath(Path.Combine(dir, "build", $"rh{RhinoApp.Version.Major}", "GreetTools.rhp"));
    var gha = AssemblyLoadContext.Default.LoadFromAssemblyPath(Path.Combine(dir, "build", $"rh{RhinoApp.Version.Major}", "GreetTools.Components.gha"));
    // The library takes the project's Id, and its name is the project name followed by
    // ".Components".
    var library = (GH_AssemblyInfo)Activator.CreateInstance(gha.GetExportedTypes().Single(t => t.IsSubclassOf(typeof(GH_AssemblyInfo))));
    Assert.Equal((opened.Id, "GreetTools.Components"), (library.Id, library.Name));
    var greet = (GH_Component)Activator.CreateInstance(gha.GetExportedTypes().Single(t => t.IsSubclassOf(typeof(GH_Component)) && !t.IsAbstract));
    // The component keeps the definition's name and nickname, and its category is the project
    // name.
    Assert.Equal(("Greet", "G", "GreetTools"), (greet.Name, greet.NickName, greet.Category));
    var document = new GH_Document();
    document.AddObject(greet, false);
    // Solving runs the component's script, whose Console.WriteLine lands in the capture; "Solved
    // by 42" shows the script computed 6 * 7.
    var output = Capture(() => document.NewSolution(false));
    Assert.Empty(greet.RuntimeMessages(GH_RuntimeMessageLevel.Error));
    Assert.Contains("Solved by 42", output);
  }

  // A project built for a Rhino 7 host (compiled against the host SDK's Rhino 7 packages) takes the Rhino 7
  // templates: its Python 2 command (a .py script is Python 3's unless its first line names Python 2) holds its
  // script and runs it with the host's Python.
  [Fact]
  public void Rhino7TargetBuildsAPlugInWhosePythonCommandRunsItsScript()
  {
    ScriptingPlatform.Start();
    var dir = NewFolder();
    var script = Path.Combine(dir, "Hello7.py");
    File.WriteAllText(script, "#! python 2\nprint('Hello from a Rhino %d command' % (3 + 4))\n");
    var project = new PriviZaProjectEditable();
    project.Identity.Name = "HelloTools7";
    project.Add(new PriviZaCommand(PriviZaCommandKind.Normal, new Uri(script)));
    project.Store(new Uri(Path.Combine(dir, "HelloTools7.rhproj")).GetStorage());
    // "7.*" targets all of Rhino 7, so the output goes to build/rh7 whatever the running host's
    // version.
    Assert.True(PriviZaProject.TryParseTargetSpec("7.*", out var target));
    project.Package(new Host("PriviZa", new HostVersion(RhinoApp.Version)), target, new ProgressReporter(false));

    var rhp = AssemblyLoadContext.Default.LoadFromAssemblyPath(Path.Combine(dir, "build", "rh7", "HelloTools7.rhp"));
    Assert.Equal(LoadReturnCode.Success, PlugIn.HostLoad(rhp, out var plugIn, out _));
    Assert.Contains(plugIn.GetCommands(), c => c.EnglishName == "Hello7");
    Result result = Result.Nothing;
    var output = Capture(() => result = Command.Find("Hello7").Execute(RhinoDoc.CreateHeadless(null), RunMode.Interactive));
    Assert.Equal(Result.Success, result);
    // The script computes 3 + 4, so "Rhino 7" in the output shows it ran.
    Assert.Contains("Hello from a Rhino 7 command", output);
  }

  // Build targets as `rhinocode project build --buildtarget` reads them: the suffix picks the operating
  // system, a missing minor version targets the whole major version.
  [Fact]
  public void TargetSpecsGiveHostVersionOperatingSystemAndSlug()
  {
    Assert.True(PriviZaProject.TryParseTargetSpec("8.*", out var any));
    // No minor version gives -1, and no suffix gives any OS.
    Assert.Equal(("rh8", TargetOS.Any, 8, -1), (any.Slug, any.Host.OS, any.Host.Version.Major, any.Host.Version.Minor));
    Assert.True(PriviZaProject.TryParseTargetSpec("8.8-macOS", out var mac));
    // The minor version and the OS suffix both go into the slug, as in rh8_8-mac.
    Assert.Equal(("rh8_8-mac", TargetOS.Mac), (mac.Slug, mac.Host.OS));
    // A spec with no version number is refused.
    Assert.False(PriviZaProject.TryParseTargetSpec("latest", out _));
  }

  // A project is written only as *.rhproj (the legacy *.rhc is only read); a project with no public command
  // builds no plug-in.
  [Fact]
  public void ProjectIsNotWrittenAsLegacyFileNorBuiltWithoutCommands()
  {
    ScriptingPlatform.Start();
    var dir = NewFolder();
    var host = new Host("PriviZa", new HostVersion(RhinoApp.Version));
    // Storing to an .rhc path throws instead of writing.
    var legacy = Assert.Throws<ProjectReadOnlyStorageException>(() => new PriviZaProjectEditable().Store(new Uri(Path.Combine(dir, "Old.rhc")).GetStorage()));
    Assert.Equal("Can not write legacy *.rhc format. Save as *.rhproj", legacy.Message);

    var script = Path.Combine(dir, "Private.cs");
    File.WriteAllText(script, "// #! csharp\n");
    var empty = new PriviZaProjectEditable();
    empty.Identity.Name = "EmptyTools";
    // The only command is private, so the project has no public command.
    empty.Add(new PriviZaCommand(PriviZaCommandKind.Normal, new Uri(script)) { Exposure = ProjectCodeExposure.Private });
    empty.Store(new Uri(Path.Combine(dir, "EmptyTools.rhproj")).GetStorage());
    var output = Capture(() => empty.Package(host, empty.Settings.PackageBuild, new ProgressReporter(false)));
    // The skip message is matched exactly as the build prints it.
    Assert.Contains("The are no commands in this project. Skipping Rhino plugin.", output);
    // No .rhp is written for that project.
    Assert.False(File.Exists(Path.Combine(dir, "build", $"rh{RhinoApp.Version.Major}", "EmptyTools.rhp")));
  }
}
