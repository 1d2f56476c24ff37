using System;
using System.IO;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.PlugIns;
using ShrinkWrap;

public class ShrinkWrapTests
{
    [Fact]
    public void ScriptedShrinkWrapFailsWithoutTheNativeLibrary()
    {
        Eto.Headless.Platform.Start();
        Assert.Equal(LoadReturnCode.Success, PlugIn.HostLoad(typeof(ShrinkWrapPlugin).Assembly, out _, out _));
        var doc = RhinoDoc.ActiveDoc = RhinoDoc.CreateHeadless(null);
        var box = doc.Objects.AddMesh(Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 10, 10, 10), 1, 1, 1));

        // Select the box, then Enter to accept the options.
        HostInput.Enqueue(box.ToString());
        HostInput.Enqueue("");
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        Result rc;
        try
        {
            rc = Command.Find("ShrinkWrap").Execute(doc, RunMode.Scripted);
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.Equal(Result.Failure, rc);
        Assert.Contains("DllNotFoundException", output.ToString());
        Assert.Contains("ShrinkWrap failed to generate a mesh", output.ToString());
        Assert.Single(doc.Objects);
    }
}
