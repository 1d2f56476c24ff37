/*
 * Drives the host example's Main with scripted command lines and captures the console. Tests
 * import SVG, export a mesh to XAML, show the IGES dialogs and attempt an IGES export. Each then
 * checks the printed result against the active document, the written file or the dialogs caught
 * through Eto styles.
 */
using System;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

// The file plug-ins 017 (IGES), 044 (XAML) and 052 (SVG), run by the host example's Import and Export.
public class FileIOPluginsTests
{
    /// <summary>
    /// Each string in lines is one command for the host. An empty standard input means any console
    /// read finds the end at once instead of waiting. The optional handler is attached only while
    /// Main runs, so a test can fill the document the host creates; the finally detaches it, so
    /// later tests are not affected.
    /// </summary>
    static string RunHost(EventHandler<DocumentEventArgs> newDocument, params string[] lines)
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        Console.SetIn(new StringReader(string.Empty));
        if (newDocument != null)
            RhinoDoc.NewDocument += newDocument;
        try
        {
            Host.Program.Main(lines);
        }
        finally
        {
            Console.SetOut(console);
            if (newDocument != null)
                RhinoDoc.NewDocument -= newDocument;
        }
        return output.ToString();
    }

    [Fact]
    public void ImportsSvgRectAndPathAsCurves()
    {
        var svg = Path.Combine(Directory.CreateTempSubdirectory().FullName, "shapes.svg");
        File.WriteAllText(svg, "<svg xmlns=\"http://www.w3.org/2000/svg\"><rect x=\"10\" y=\"10\" width=\"30\" height=\"20\"/><path d=\"M 0 0 L 10 0 L 10 10\"/></svg>");
        // The path is quoted so that spaces in the temporary folder stay within one argument.
        var text = RunHost(null, $"Import \"{svg}\"");
        Assert.Contains("Import: Success", text);
        // The document is read after Main returns, from the host's active document.
        var curves = RhinoDoc.ActiveDoc.Objects.GetObjectList(ObjectType.Curve).Select(o => (Curve)o.Geometry).ToList();
        Assert.Equal(2, curves.Count);
        // SVG's y axis points down; the document's points up.
        var rect = curves.Single(c => c.IsClosed);
        // The rect spans x 10 to 40 and y 10 to 30; with y flipped, this becomes -30 to -10.
        Assert.Equal(new BoundingBox(new Point3d(10, -30, 0), new Point3d(40, -10, 0)), rect.GetBoundingBox(true));
        var path = curves.Single(c => !c.IsClosed);
        Assert.Equal(new Point3d(0, 0, 0), path.PointAtStart);
        // The path's last point (10, 10) flips to (10, -10).
        Assert.Equal(new Point3d(10, -10, 0), path.PointAtEnd);
    }

    [Fact]
    public void ExportsMeshToXaml()
    {
        var xaml = Path.Combine(Directory.CreateTempSubdirectory().FullName, "mesh.xaml");
        // Runs when the host creates its document, so the mesh is there before Export.
        EventHandler<DocumentEventArgs> addMesh = (sender, e) =>
        {
            var mesh = new Mesh();
            mesh.Vertices.Add(0, 0, 0);
            mesh.Vertices.Add(2, 0, 0);
            mesh.Vertices.Add(2, 3, 0);
            mesh.Vertices.Add(0, 3, 0);
            mesh.Faces.AddFace(0, 1, 2, 3);
            e.Document.Objects.AddMesh(mesh);
        };
        var text = RunHost(addMesh, $"Export \"{xaml}\"");
        Assert.Contains("Export: Success", text);
        var geometry = System.Xml.Linq.XDocument.Load(xaml).Descendants().Single(e => e.Name.LocalName == "MeshGeometry3D");
        // Positions follow the order in which the vertices were added.
        Assert.Equal("0,0,0 2,0,0 2,3,0 0,3,0", (string)geometry.Attribute("Positions"));
        // The quad is written as two triangles.
        Assert.Equal(2, ((string)geometry.Attribute("TriangleIndices")).Split(' ').Length);
    }

    [Fact]
    public void IgesDetailedDialogListsTheExportTypes()
    {
        Eto.Forms.Dialog<export_IGES.IgesDialogResult> dialog = null;
        // Registering a style with a null name catches every dialog of this type as it is styled,
        // so the test can inspect it after Main returns.
        Eto.Style.Add<Eto.Forms.Dialog<export_IGES.IgesDialogResult>>(null, d => dialog = d);
        var text = RunHost(null, "TestExportIGESPlugInDetailedDialog");
        // No screen here: the dialog closes at once with its default result.
        Assert.Contains("TestExportIGESPlugInDetailedDialog: Cancel", text);
        Assert.Equal("IGES Export Detailed Options", dialog.Title);
        // The types the plug-in names in its options table, read back from the options objects.
        var types = dialog.Children.OfType<Eto.Forms.DropDown>().First();
        var names = types.Items.Select(i => i.Text).ToList();
        Assert.Equal(62, names.Count);
        Assert.Equal(new[] { "Default", "IGES 143", "IGES 144" }, names.Take(3));
        // Each of the 62 type names appears only once.
        Assert.Equal(names.Count, names.Distinct().Count());
        Assert.Equal("Default", types.SelectedValue.ToString());
        Assert.Equal(export_IGES.IgesOptions.Eol.Lf, export_IGES.ExportIgesPlugIn.Instance.OptionsTable[1].EolType);
    }

    [Fact]
    public void IgesSimpleDialogConfirmedWithEnterKeepsItsChoice()
    {
        var shown = new System.Collections.Generic.List<Eto.Forms.Dialog<export_IGES.IgesDialogResult>>();
        // Picks out the string-type list as the drop-down whose last item is BIG5.
        Eto.Forms.DropDown Strings(Eto.Forms.Dialog d) => d.Children.OfType<Eto.Forms.DropDown>().Single(l => l.Items.LastOrDefault()?.Text == "BIG5");
        Eto.Style.Add<Eto.Forms.Dialog<export_IGES.IgesDialogResult>>(null, d =>
        {
            shown.Add(d);
            // Only the first dialog changes its choice; the second is left alone, so its index
            // shows what was stored.
            if (shown.Count == 1)
                d.Shown += (sender, e) => Strings(d).SelectedIndex = 1; // the user picks BIG5
        });
        // The first command is confirmed with Enter and the second dismissed with Escape; the
        // Success line comes from the first.
        var text = RunHost(null, "TestExportIGESPlugInSimpleDialog _Enter", "TestExportIGESPlugInSimpleDialog _Escape");
        Assert.Contains("TestExportIGESPlugInSimpleDialog: Success", text);
        // The dialog shown again starts on the string type confirmed.
        Assert.Equal(1, Strings(shown[1]).SelectedIndex);
    }

    [Fact]
    public void IgesExportFailsWithoutHostDocument()
    {
        var igs = Path.Combine(Directory.CreateTempSubdirectory().FullName, "model.igs");
        // No mesh handler is attached here, so the export runs on the host's empty document.
        var text = RunHost(null, $"Export \"{igs}\"");
        // The options reach the writer, which cannot read the host's native document here.
        Assert.Contains("Export: Failure", text);
        Assert.False(File.Exists(igs));
    }
}
