using System;
using System.IO;
using Rhino;
using Rhino.Geometry;

public class HostTests
{
    [Fact]
    public void LoadsPlugInsAndRunsTypedCommands()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var square = Path.Combine(folder, "square.obj");
        var copy = Path.Combine(folder, "copy.obj");
        File.WriteAllText(square, "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nf 1 2 3 4\n");
        // The host makes its document, then reads typed lines; a block instance is put in it to edit.
        EventHandler<DocumentEventArgs> newDocument = (sender, e) =>
        {
            var index = e.Document.InstanceDefinitions.Add("Box", "", Point3d.Origin, new GeometryBase[] { new Point(new Point3d(1, 2, 3)) }, null);
            var block = e.Document.Objects.AddInstanceObject(index, Transform.Identity);
            Console.SetIn(new StringReader($"-BlockEdit Open {block}\n-BlockEdit\nOpen\nNoSuchCommand\n-BlockEdit DiscardAndCancel\nImport \"{square}\" Export \"{copy}\"\n"));
        };
        RhinoDoc.NewDocument += newDocument;
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Host.Program.Main(Array.Empty<string>());
        }
        finally
        {
            Console.SetOut(console);
            RhinoDoc.NewDocument -= newDocument;
        }
        var text = output.ToString();
        Assert.Contains("Loaded plug-in BlockEdit (commands: ", text);
        Assert.Contains("BlockEdit already running.", text);
        Assert.Contains("Unknown command: NoSuchCommand", text);
        Assert.Contains("BlockEdit: Success" + Environment.NewLine + "Command: Import", text);
        Assert.EndsWith("Export: Success" + Environment.NewLine + "Command: " + Environment.NewLine, text);
        Assert.Contains("\nf ", File.ReadAllText(copy));
    }
}
