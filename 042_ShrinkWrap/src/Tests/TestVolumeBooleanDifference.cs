/*
 * Hidden command that subtracts one mesh from another by converting both to voxel volumes and
 * meshing the difference. The two meshes are picked one after the other. Volume settings come from
 * VolumeParameters. Both conversions run as parallel tasks that share one cancel token. The result
 * replaces the first object, and the second object is deleted from the document.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System.Linq;
using System.Threading.Tasks;

namespace ShrinkWrap.Tests
{
    [CommandStyle(Style.Hidden)]
    public class TestVolumeBooleanDifference : Command
    {
        public override string EnglishName => "TestVolumeBooleanDifference";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Slot 0 holds the mesh subtracted from and slot 1 the mesh subtracted. This order
            // sets the difference operands and decides which object is replaced and which is
            // deleted.
            var objects = new RhinoObject[2];
            var meshes = new Mesh[2];
            var gm = new GetObject();
            gm.SetCommandPrompt("Select mesh to subtract from");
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

            gm.SetCommandPrompt("Select mesh to subtract with");
            // Preselected objects are not accepted for the second pick, so the first mesh is not
            // returned again. Because the selection is not cleared, the first mesh stays
            // highlighted while the second is chosen.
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

            // If the parameter prompt does not succeed, the command stops before any conversion
            // starts and the document is unchanged.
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
                // The mesh is copied into a loop-local variable so each lambda captures its own
                // mesh. Capturing meshes[i] would capture the changing counter instead.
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

            // Blocks until both tasks finish or the user presses Esc. A non-success result returns
            // before the document is touched.
            rc = gc.WaitAll(tasks, doc);
            if (rc != Result.Success)
            {
                return rc;
            }

            var volumes = new Volume[2];
            for (int i = 0; i < 2; i++)
            {
                // A faulted or cancelled task leaves its slot null, and the next loop turns that
                // into a failure.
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

            // The result is volumes[0] minus volumes[1], so swapping the arguments would subtract
            // the wrong way.
            var volume = Volume.CreateFromBooleanDifference(volumes[0], volumes[1]);
            if (volume is null)
            {
                RhinoApp.WriteLine("Unable to compute difference.");
                return Result.Failure;
            }

            var remeshed_mesh = volume.ToMesh(vp.IsoValue, vp.Adaptivity);
            if (remeshed_mesh is null)
            {
                return Result.Failure;
            }

            // The first object keeps its id and only its geometry is swapped for the remeshed
            // result.
            doc.Objects.Replace(objects[0].Id, remeshed_mesh);
            _ = doc.Objects.Delete(objects[1]);


            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
