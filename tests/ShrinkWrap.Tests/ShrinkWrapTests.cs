/*
 * Loads the ShrinkWrap plug-in headlessly, adds a vertex-coloured 10-unit box mesh to a new active
 * document, and runs the ShrinkWrap command in scripted mode on queued answers. It then checks
 * that the single new object is a closed, outward-facing mesh around the box, offset by half a
 * unit, whose vertices take the colour of the nearest side.
 */
using System.Drawing;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.PlugIns;
using ShrinkWrap;

public class ShrinkWrapTests
{
    [Fact]
    public void ScriptedShrinkWrapEnclosesAColouredBoxInAClosedMeshOfItsColours()
    {
        Eto.Headless.Platform.Start();
        Assert.Equal(LoadReturnCode.Success, PlugIn.HostLoad(typeof(ShrinkWrapPlugin).Assembly, out _, out _));
        // The headless document is both made active and passed to the command.
        var doc = RhinoDoc.ActiveDoc = RhinoDoc.CreateHeadless(null);
        var box = Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 10, 10, 10), 1, 1, 1);
        // Red on the side at x = 0, blue on the side at x = 10.
        foreach (var v in box.Vertices.ToPoint3dArray())
            box.VertexColors.Add(v.X < 5 ? Color.Red : Color.Blue);
        // The box's id tells it apart from the wrap added later.
        var id = doc.Objects.AddMesh(box);

        // Select the box, offset the wrap by half a unit, keep the vertex colours, then Enter.
        HostInput.Enqueue(id.ToString());
        HostInput.Enqueue("Offset=0.5");
        HostInput.Enqueue("VertexColors=On");
        HostInput.Enqueue("");
        var rc = Command.Find("ShrinkWrap").Execute(doc, RunMode.Scripted);

        Assert.Equal(Result.Success, rc);
        // Single requires exactly one object besides the box.
        var wrap = Assert.IsType<Mesh>(doc.Objects.Single(o => o.Id != id).Geometry);
        Assert.True(wrap.IsClosed);
        // SolidOrientation gives +1 for a closed mesh whose normals point outward, -1 inward, 0 if
        // not solid.
        Assert.Equal(1, wrap.SolidOrientation());
        // Tolerance 0 with strictly-inside true: corners on the wrap's surface would fail.
        Assert.All(box.Vertices.ToPoint3dArray(), corner => Assert.True(wrap.IsPointInside(corner, 0, true)));
        var bbox = wrap.GetBoundingBox(true);
        // The box spans 0 to 10, so an offset of 0.5 puts the wrap at -0.5 and 10.5, checked to
        // one decimal place.
        Assert.Equal(-0.5, bbox.Min.X, 1);
        Assert.Equal(10.5, bbox.Max.Z, 1);

        Assert.Equal(wrap.Vertices.Count, wrap.VertexColors.Count);
        var points = wrap.Vertices.ToPoint3dArray();
        var colors = wrap.VertexColors.ToList();
        // Vertices with x below 0 lie beyond the red side at x = 0; those above 10 lie beyond the
        // blue side.
        var red = Enumerable.Range(0, points.Length).Where(i => points[i].X < 0).Select(i => colors[i]).ToList();
        var blue = Enumerable.Range(0, points.Length).Where(i => points[i].X > 10).Select(i => colors[i]).ToList();
        Assert.NotEmpty(red);
        Assert.All(red, c => Assert.Equal(Color.Red.ToArgb(), c.ToArgb()));
        Assert.NotEmpty(blue);
        Assert.All(blue, c => Assert.Equal(Color.Blue.ToArgb(), c.ToArgb()));
    }
}
