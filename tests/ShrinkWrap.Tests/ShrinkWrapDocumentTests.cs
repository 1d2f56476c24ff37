using System.Collections.Generic;
using System.Threading;
using Rhino;
using Rhino.Geometry;
using Rhino.PlugIns;
using ShrinkWrap;

// These tests and ShrinkWrapTests set the host's active document: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Part 042's scripting service, as the host hands it out through the plug-in's GetPlugInObject.
public class ShrinkWrapDocumentTests
{
    [Fact]
    public void InflatedWrapWithoutActiveDocumentGivesNoMesh()
    {
        Eto.Headless.Platform.Start();
        Assert.Equal(LoadReturnCode.Success, PlugIn.HostLoad(typeof(ShrinkWrapPlugin).Assembly, out _, out _));
        // The service class is the plug-in's own: a script reaches its public methods through the object alone.
        var service = ShrinkWrapPlugin.Instance.GetPlugInObject();
        var wrap = service.GetType().GetMethod("ShrinkWrap", new[] { typeof(IEnumerable<GeometryBase>), typeof(ShrinkWrapParameters), typeof(MeshingParameters), typeof(CancellationToken) });
        var box = Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 10, 10, 10), 1, 1, 1);
        var parameters = new ShrinkWrapParameters { TargetEdgeLength = 1, InflateVerticesAndPoints = true };
        var active = RhinoDoc.ActiveDoc;
        RhinoDoc.ActiveDoc = null;
        try
        {
            // Cleaning the input up needs the active document's tolerance: without one the input cannot be read.
            Assert.Null(wrap.Invoke(service, new object[] { new GeometryBase[] { box }, parameters, new MeshingParameters(), CancellationToken.None }));
        }
        finally
        {
            RhinoDoc.ActiveDoc = active;
        }
    }
}
