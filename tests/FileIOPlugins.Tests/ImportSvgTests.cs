using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.DocObjects;

// These tests and FileIOPluginsTests share the host, its console and its active document: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Part 052's SVG import: stylesheet rules by element name, and the import dialog's first confirmation.
public class ImportSvgTests
{
    static string RunHost(params string[] lines)
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        Console.SetIn(new StringReader(string.Empty));
        try
        {
            Host.Program.Main(lines);
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    [Fact]
    public void ElementSelectorsOfAStylesheetColourPathsRectsAndCircles()
    {
        var svg = Path.Combine(Directory.CreateTempSubdirectory().FullName, "styled.svg");
        File.WriteAllText(svg, "<svg xmlns=\"http://www.w3.org/2000/svg\"><style>path { fill: #ff0000 } rect { fill: #0000ff } circle { fill: #00ff00 }</style>"
            + "<path d=\"M 0 0 L 10 0 L 10 10\"/><rect x=\"20\" y=\"0\" width=\"5\" height=\"5\"/><circle cx=\"40\" cy=\"0\" r=\"2\"/></svg>");
        Assert.Contains("Import: Success", RunHost($"Import \"{svg}\""));
        var colors = RhinoDoc.ActiveDoc.Objects.GetObjectList(ObjectType.Curve).Select(o => o.Attributes.ObjectColor.ToArgb()).ToList();
        Assert.Equal(new[] { Color.Red.ToArgb(), Color.Blue.ToArgb(), Color.Lime.ToArgb() }, colors);
    }

    [Fact]
    public void FirstConfirmationWithDialogStillOnShowsNoTurnedOffNotice()
    {
        RunHost();
        var asked = new List<string>();
        Eto.Headless.Platform.DialogAnswer = title => { asked.Add(title); return ""; };
        try
        {
            // The import dialog confirmed with Enter, its "do not show again" box left unchecked.
            Assert.Equal(Rhino.Commands.Result.Success, Import_SVG.ImportSvgPlugIn.Instance.RunUi(IntPtr.Zero, true, false));
        }
        finally
        {
            Eto.Headless.Platform.DialogAnswer = null;
        }
        Assert.Single(asked);
    }
}
