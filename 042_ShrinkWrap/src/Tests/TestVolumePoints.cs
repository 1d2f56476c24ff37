/*
 * Hidden command that turns one selected point cloud into a mesh by building a volume from spheres
 * placed at its points. The cloud's colors are used when it has any. The volume is built on a
 * background task that Esc can cancel. The resulting mesh is added as a new object, and the cloud
 * stays in the document.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ShrinkWrap.Tests
{
    [CommandStyle(Style.Hidden)]
    public class TestVolumePoints : Command
    {
        public override string EnglishName => "TestVolumePoints";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var go = new GetObject();
            go.SetCommandPrompt("Select point cloud");
            go.GeometryFilter = Rhino.DocObjects.ObjectType.PointSet;
            // Exactly one point cloud must be selected.
            go.GetMultiple(1, 1);

            if (go.CommandResult() != Result.Success)
            {
                return go.CommandResult();
            }

            var point_cloud = go.Object(0).PointCloud();
            if (point_cloud is null)
            {
                return Result.Failure;
            }

            var vp = new VolumeParameters(ShrinkWrapPlugin.Instance.Settings);
            var rc = vp.Get();
            if (rc != Result.Success)
            {
                return rc;
            }

            // Every point gets the same sphere radius, 1.6 voxels rounded to five decimals; for
            // example, a voxel size of 0.5 gives 0.8.
            var min_radius = Math.Round(vp.VoxelSize * 1.6, 5);
            var radius = Enumerable.Repeat(min_radius, point_cloud.Count).ToArray();

            var gc = new GetCancel();
            gc.SetCommandPrompt("Meshing points. Press Esc to cancel");

            // Chooses the colored overload when the cloud carries colors, so the volume can hold
            // point colors. Otherwise positions alone are used.
            var task = point_cloud.ContainsColors ?
                Task.Run(() => Volume.CreateFromPoints(point_cloud.GetPoints(), point_cloud.GetColors(), radius, vp.VoxelSize, vp.InteriorBandWidth, gc.Token)) :
                Task.Run(() => Volume.CreateFromPoints(point_cloud.GetPoints(), radius, vp.VoxelSize, vp.InteriorBandWidth, gc.Token));

            rc = gc.Wait(task, doc);
            // task.Result is read only after a successful wait, so a cancelled or failed task is
            // not read. A null volume simply adds nothing.
            if (rc == Result.Success && task.Result is Volume volume)
            {
                RhinoApp.WriteLine("Finalizing, please wait.");
                var remeshed_mesh = volume.ToMesh(vp.IsoValue, vp.Adaptivity);
                RhinoApp.WriteLine("Done!");
                if (remeshed_mesh != null)
                {
                    // The mesh is added as a new object rather than replacing the cloud.
                    _ = doc.Objects.AddMesh(remeshed_mesh);
                }
            }
            else if (rc != Result.Success)
            {
                RhinoApp.WriteLine("Unable to mesh points.");
            }

            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
