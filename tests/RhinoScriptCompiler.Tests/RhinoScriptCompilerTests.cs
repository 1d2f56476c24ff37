/*
 * Runs the script compiler's entry point in this process with a script and a project path. It then
 * checks the .rhp that the compiler writes: its informational version, its load as a plug-in with
 * one command named after the script, and the script embedded in its resources.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Rhino.PlugIns;

public class RhinoScriptCompilerTests
{
    [Fact]
    public void CompilesTheProjectNamedOnTheCommandLineIntoAPlugIn()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "RhinoScriptCompiler.Tests." + Guid.NewGuid())).FullName;
        var script = Path.Combine(folder, "hello.py");
        File.WriteAllText(script, "print('hello')");
        var project = Path.Combine(folder, "tools.rhc");
        File.WriteAllText(project,
            "<RhinoScriptCompilerProject><Plugin><PluginName>Tools</PluginName><AuthorName>Ann</AuthorName>" +
            "<OutputPath>bin</OutputPath><SemanticVersion>1.2</SemanticVersion></Plugin>" +
            "<Commands><Command><Path>hello.py</Path></Command></Commands></RhinoScriptCompilerProject>");
        // The assembly is found by name and its EntryPoint is called through reflection, so the
        // test needs no public API of the compiler.
        var main = Assembly.Load("RhinoScriptCompiler").EntryPoint;
        // Saved because the compiler can change the current directory; finally restores it.
        var directory = Environment.CurrentDirectory;

        int rc;
        try
        {
            // The first existing .rhc among the arguments is compiled; other files are passed over.
            rc = (int)main.Invoke(null, new object[] { new[] { script, project } });
        }
        finally
        {
            Environment.CurrentDirectory = directory;
        }

        Assert.Equal(0, rc);
        // Read into bytes before loading, so the file stays free for the Directory.Delete below.
        var plugin = Assembly.Load(File.ReadAllBytes(Path.Combine(folder, "bin", "Tools.rhp")));
        // The project's SemanticVersion "1.2" is expected as the three-part "1.2.0".
        Assert.Equal("1.2.0", plugin.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion);
        // HostLoad must return Success and yield the loaded plug-in, whose commands are read next.
        Assert.Equal(LoadReturnCode.Success, PlugIn.HostLoad(plugin, out var loaded, out _));
        Assert.Equal("hello", loaded.GetCommands().Single().EnglishName);
        // The script is embedded under the command's name, encrypted.
        using (var resources = new ResourceReader(plugin.GetManifestResourceStream("ScriptCode.resources")))
        {
            // Single requires exactly one resource named "hello", the command's name, and fails on
            // none or on several.
            var embedded = (string)resources.Cast<System.Collections.DictionaryEntry>().Single(entry => (string)entry.Key == "hello").Value;
            Assert.NotEqual("print('hello')", embedded);
            Assert.NotEmpty(embedded);
        }
        Directory.Delete(folder, true);
    }
}
