using System;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.Runtime.Code.Remote.Client;
using Rhino.Runtime.Code.Remote.Requests;
using Rhino.Runtime.Code.Storage;
using RhinoCodePlatform.Projects;
using RhinoCodePlatform.Projects.Surrogates;

// Part 066's script server (StartScriptServer, part 063's pipe server started by part 003) in the host example, and a
// script project's plug-in loaded through part 053's proxy plug-in. The client is part 063's PipeClient, which the
// rhinocode program (part 037) calls for its list and script commands.
public class ScriptServerTests
{
    /// <summary>The script server of the host running in <paramref name="folder"/> (its working folder), as rhinocode list finds it
    /// (asked again while its thread does not listen: the client waits 50 ms to connect).</summary>
    static PipeClient ServerOfHostIn(string folder)
    {
        for (int i = 0; i < 600; i++)
        {
            var server = PipeClient.GetServerInstances().SingleOrDefault(s => new DirectoryInfo($"/proc/{s.ProcessId}/cwd").LinkTarget == folder);
            if (server != null)
                return new PipeClient(server.Id);
            System.Threading.Thread.Sleep(100);
        }
        throw new TimeoutException("No script server of the host in " + folder);
    }

    /// <summary>Sends the script as rhinocode does, again while the server thread does not listen.</summary>
    static void Execute(PipeClient server, string script)
    {
        for (int i = 0; i < 600 && server.Execute(new ScriptExecRequest { Location = script }) is null; i++)
            System.Threading.Thread.Sleep(100);
    }

    [Fact]
    public void StartScriptServerServesScriptsThatRunWhenTheHostIsIdle()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var script = Path.Combine(folder, "hello.cs");
        File.WriteAllText(script, "// #! csharp\nusing System;\nConsole.WriteLine(\"Hello from \" + (6 * 7));\n");
        using var host = new HostSession(folder);

        Assert.Contains("Script server is ready", host.Type("StartScriptServer"));
        Execute(ServerOfHostIn(folder), script);

        // The host runs the script when it waits for input again.
        Assert.Contains("Hello from 42", host.Type(""));
    }

    [Fact]
    public void AScriptThatDoesNotCompileIsReportedAndTheHostGoesOn()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var script = Path.Combine(folder, "broken.cs");
        File.WriteAllText(script, "// #! csharp\nConsole.WriteLine(undeclared);\n");
        using var host = new HostSession(folder);

        Execute(ServerOfHostIn(folder), script);

        var output = host.Type("");
        Assert.Contains("Script server execute error", output);
        Assert.Contains("The name 'undeclared' does not exist", output);
        Assert.Contains("StartScriptServer: Success", host.Type("StartScriptServer"));
    }

    [Fact]
    public void APython3ScriptRunsAndItsErrorIsReportedWithItsLine()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var script = Path.Combine(folder, "hello.py");
        var failing = Path.Combine(folder, "failing.py");
        File.WriteAllText(script, "print('Hello from Python', 6 * 7)\n");
        File.WriteAllText(failing, "x = 6 * 7\ny = x + undefined\n");
        using var host = new HostSession(folder);

        var server = ServerOfHostIn(folder);
        Execute(server, script);
        Assert.Contains("Hello from Python 42", host.Type(""));
        Execute(server, failing);
        var output = host.Type("");
        Assert.Contains("ExecuteException: name 'undefined' is not defined", output);
        Assert.Contains($"File \"{failing}\", line 2", output);
    }

    // The code editor's "Build and Load": the project is built into a plug-in, which the project server
    // (PriviZaProjectServer.TryPreview) loads through the proxy plug-in; its command then runs from the prompt.
    [Fact]
    public void ProjectPlugInLoadedThroughTheProxyRunsItsCommandFromThePrompt()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "Hello.cs"), "// #! csharp\nusing System;\nConsole.WriteLine(\"Hello from a project command, \" + (6 * 7));\n");
        File.WriteAllText(Path.Combine(folder, "HelloTools.rhproj"), "{ \"host\": { \"name\": \"PriviZa\", \"version\": \"9.3\" }, \"id\": \"" + Guid.NewGuid() +
            "\", \"identity\": { \"name\": \"HelloTools\" }, \"settings\": { \"buildTarget\": { \"title\": \"PriviZa (9.*)\", \"host\": { \"name\": \"PriviZa\", " +
            "\"version\": { \"version\": \"9.*\" } }, \"slug\": \"rh9\" } }, \"codes\": [ { \"uri\": \"Hello.cs\", \"title\": \"Hello\", \"language\": \"*.*.csharp\" } ] }");
        // Built as the rhinocode program builds it ("rhinocode project build HelloTools.rhproj"), with its stand-in languages.
        Rhino.Runtime.Code.RhinoCode.Languages.Register(new SurrogateCSharp());
        var project = (PriviZaProject)new SurrogateProjectServer().CreateProject(new Uri(Path.Combine(folder, "HelloTools.rhproj")).GetStorage());
        project.Package(new Rhino.Runtime.Code.Platform.Host("PriviZa", RhinoApp.Version), project.Settings.PackageBuild, new Progress<Rhino.Runtime.Code.ProgressReport>());
        var rhp = Path.Combine(folder, "build", "rh9", "HelloTools.rhp");
        var load = Path.Combine(folder, "load.cs");
        File.WriteAllText(load, "// #! csharp\nusing System;\nvar server = Type.GetType(\"RhinoCodePlatform.PriviZa.Projects.PriviZaProjectServer, RhinoCodePlatform.PriviZa\");\n" +
            $"Console.WriteLine(\"Loaded: \" + server.GetMethod(\"TryPreview\").Invoke(server.GetProperty(\"Instance\").GetValue(null), new object[] {{ \"{rhp}\", \"{Path.ChangeExtension(rhp, ".Components.gha")}\" }}));\n");
        using var host = new HostSession(folder);

        Assert.Contains("Unknown command: Hello", host.Type("Hello"));
        Execute(ServerOfHostIn(folder), load);
        var loaded = host.Type("");
        Assert.Contains("Registered Commmand: 'Hello'", loaded);
        Assert.Contains("Loaded: True", loaded);

        var output = host.Type("Hello");
        Assert.Contains("Hello from a project command, 42", output);
        Assert.Contains("Hello: Success", output);
    }
}
