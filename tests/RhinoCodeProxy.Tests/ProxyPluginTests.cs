/*
 * A proxy plug-in is loaded from its own assembly and bound to a copy of this test assembly saved
 * as Echo.rhp. The ProxyEchoCommand in that copy is found under the proxy and run twice, once
 * while bound and once after Unbind. Console output captured during the test shows the
 * registration, the load context the command ran in, and the not-bound message.
 */
using System;
using System.IO;
using System.Runtime.Loader;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using RhinoCodeProxy;

/// <summary>The command of the published project: the test binds a copy of this assembly as the .rhp.</summary>
public class ProxyEchoCommand : Command
{
    public override string EnglishName => "ProxyEcho";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        // The test expects "ProxyPlugin[Echo]" here rather than the default context, which shows
        // the command ran from the bound copy.
        RhinoApp.WriteLine("ProxyEcho ran in " + AssemblyLoadContext.GetLoadContext(GetType().Assembly).Name);
        return Result.Success;
    }
}

public class ProxyPluginTests
{
    [Fact]
    public void BoundRhpCommandRunsThroughItsProxyUntilUnbound()
    {
        Assert.Equal(LoadReturnCode.Success, PlugIn.HostLoad(typeof(ProxyPlugin).Assembly, out var plugIn, out _));
        var proxy = Assert.IsType<ProxyPlugin>(plugIn);
        var rhp = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Echo.rhp");
        // The copy is a separate file at a new path, apart from the test assembly already loaded.
        File.Copy(typeof(ProxyEchoCommand).Assembly.Location, rhp);
        var doc = RhinoDoc.CreateHeadless(null);

        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        Result bound, unbound;
        try
        {
            Assert.True(proxy.TryBind(rhp));
            var command = Command.Find("ProxyEcho");
            Assert.Contains(command, plugIn.GetCommands());
            bound = command.Execute(doc, RunMode.Interactive);
            proxy.Unbind();
            // The same Command object found while bound is run again after Unbind, and it now
            // returns Cancel.
            unbound = command.Execute(doc, RunMode.Interactive);
        }
        finally
        {
            // Restored in finally so that a failing assertion does not leave the console
            // redirected.
            Console.SetOut(console);
        }

        Assert.Equal(Result.Success, bound);
        Assert.Equal(Result.Cancel, unbound);
        var text = output.ToString();
        Assert.Contains("Registered Commmand: 'ProxyEcho'", text);
        Assert.Contains("ProxyEcho ran in ProxyPlugin[Echo]", text);
        Assert.Contains("Command 'ProxyEcho' is not bound.", text);
    }
}
