/*
 * Hidden command that keeps only the shared part of two meshes by converting each to a voxel
 * volume and meshing their intersection. The meshes are picked in two steps, and the voxel
 * settings come from VolumeParameters. Both conversions run as parallel tasks under one cancel
 * token. The result overwrites the first object and the second object is deleted.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System.Threading.Tasks;

namespace ShrinkWrap.Tests
{
    [CommandStyle(Style.Hidden)]
    public class TestVolumeBooleanIntersection : Command
    {
        public override string EnglishName => "TestVolumeBooleanIntersection";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Index 0 is the object whose id receives the result, and index 1 is the object that
            // gets deleted at the end.
            var objects = new RhinoObject[2];
            var meshes = new Mesh[2];
            var gm = new GetObject();
            gm.SetCommandPrompt("Select first mesh to intersect");
            gm.GeometryFilter = Rhino.DocObjects.ObjectType.Mesh;

            gm.Get();
            if (gm.CommandResult() != Result.Success)
            {
                return gm.CommandResult();
            }

            objects[0] = gm.Object(0).Object();
            meshes[0] = gm.Object(0).Mesh();
            if (objects[0] is null || meshes[0] is null)
            {
                return Result.Failure;
            }

            gm.SetCommandPrompt("Select second to intersect");
            // Preselection is ignored for the second pick so the already chosen first mesh cannot
            // be picked twice. Turning off deselection keeps it highlighted while the second is
            // picked.
            gm.EnablePreSelect(false, true);
            gm.DeselectAllBeforePostSelect = false;
            gm.Get();
            if (gm.CommandResult() != Result.Success)
            {
                return gm.CommandResult();
            }

            objects[1] = gm.Object(0).Object();
            meshes[1] = gm.Object(0).Mesh();
            if (objects[1] is null || meshes[1] is null)
            {
                return Result.Failure;
            }

            // A non-success result from the settings prompt ends the command before any work is
            // done.
            var vp = new VolumeParameters(ShrinkWrapPlugin.Instance.Settings);
            var rc = vp.Get();
            if (rc != Result.Success)
            {
                return rc;
            }

            var tasks = new Task<Volume>[2];
            var gc = new GetCancel();
            gc.SetCommandPrompt("Unioning meshes. Press Esc to cancel");
            gc.ProgressReporting = false;
            for (int i = 0; i < 2; i++)
            {
                // Each lambda needs its own mesh reference. Capturing the array element through i
                // would read whatever i holds when the task actually runs.
                var mesh = meshes[i];
                var task = Task.Run(() => Volume.CreateFromMesh(
                    mesh,
                    false,
                    vp.VoxelSize,
                    vp.ExteriorBandWidth,
                    vp.InteriorBandWidth,
                    Volume.MeshToVolumeFlags.None,
                    gc.Token));

                tasks[i] = task;
            }

            // Waits for both conversions or for Esc. A cancel or failure returns here, leaving
            // both objects as they were.
            rc = gc.WaitAll(tasks, doc);
            if (rc != Result.Success)
            {
                return rc;
            }

            var volumes = new Volume[2];
            for (int i = 0; i < 2; i++)
            {
                // Only tasks that ran to completion give a volume. Any other status leaves a null
                // that fails the command below.
                if (tasks[i] != null && tasks[i].Status == TaskStatus.RanToCompletion)
                {
                    volumes[i] = tasks[i].Result;
                }
            }
            for (int i = 0; i < 2; i++)
            {
                if (volumes[i] is null)
                {
                    return Result.Failure;
                }
            }

            // A null result is reported on the command line, and both input objects stay in the
            // document.
            var volume = Volume.CreateFromBooleanIntersection(volumes[0], volumes[1]);
            if (volume is null)
            {
                RhinoApp.WriteLine("Unable to compute intersection.");
                return Result.Failure;
            }

            var remeshed_mesh = volume.ToMesh(vp.IsoValue, vp.Adaptivity);
            if (remeshed_mesh is null)
            {
                return Result.Failure;
            }

            // Replace keeps the first object's id, and the second input is then removed so only
            // the intersection remains.
            doc.Objects.Replace(objects[0].Id, remeshed_mesh);
            _ = doc.Objects.Delete(objects[1]);

            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
