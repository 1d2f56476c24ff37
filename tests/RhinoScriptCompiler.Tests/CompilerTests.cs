/*
 * Writes a compiler project whose description has double quotes and runs the compiler's entry
 * point in this process. It then loads the produced .rhp and checks that AssemblyDescription keeps
 * the quotes.
 */
using System;
using System.IO;
using System.Reflection;

public class CompilerTests
{
    // A description with double quotes compiles into the plug-in's description.
    [Fact]
    public void DescriptionWithQuotesCompiles()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "RhinoScriptCompiler.Tests." + Guid.NewGuid())).FullName;
        File.WriteAllText(Path.Combine(folder, "hello.py"), "print('hello')");
        var project = Path.Combine(folder, "quoted.rhc");
        File.WriteAllText(project,
            "<RhinoScriptCompilerProject><Plugin><PluginName>Quoted</PluginName><AuthorName>Ann</AuthorName>" +
            "<Description>Says \"hello\"</Description><OutputPath>bin</OutputPath></Plugin>" +
            "<Commands><Command><Path>hello.py</Path></Command></Commands></RhinoScriptCompilerProject>");
        var directory = Environment.CurrentDirectory;
        int rc;
        try
        {
            // The string array is wrapped in an object array so that it reaches Main as its single
            // args parameter.
            rc = (int)Assembly.Load("RhinoScriptCompiler").EntryPoint.Invoke(null, new object[] { new[] { project } });
        }
        finally
        {
            // The entry point can change the current directory, so it is restored in finally, even
            // when the compiler throws.
            Environment.CurrentDirectory = directory;
        }

        Assert.Equal(0, rc);
        // Loading from bytes leaves the .rhp file free, so the folder can be deleted afterwards.
        var plugin = Assembly.Load(File.ReadAllBytes(Path.Combine(folder, "bin", "Quoted.rhp")));
        Assert.Equal("Says \"hello\"", plugin.GetCustomAttribute<AssemblyDescriptionAttribute>().Description);
        Directory.Delete(folder, true);
    }
}
