/*
 * Hidden command that merges exactly two selected meshes by converting each to a voxel volume,
 * unioning the volumes and meshing the result. Voxel settings come from VolumeParameters. The two
 * conversions run in parallel under one cancel token. The merged mesh takes the place of the first
 * selected object, and the second is deleted.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System.Threading.Tasks;

namespace ShrinkWrap.Tests
{
    [CommandStyle(Style.Hidden)]
    public class TestVolumeBooleanUnion : Command
    {
        public override string EnglishName => "TestVolumeBooleanUnion";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var gm = new GetObject();
            gm.SetCommandPrompt("Select two meshes to union");
            gm.GeometryFilter = Rhino.DocObjects.ObjectType.Mesh;

            // Minimum and maximum are both 2, so the command proceeds only when exactly two meshes
            // are selected.
            gm.GetMultiple(2, 2);
            if (gm.CommandResult() != Result.Success)
            {
                return gm.CommandResult();
            }

            // Order follows the selection: the first selected object receives the result and the
            // second is removed.
            var objects = new RhinoObject[2] { gm.Object(0).Object(), gm.Object(1).Object() };
            var meshes = new Mesh[2] { gm.Object(0).Mesh(), gm.Object(1).Mesh() };
            for (int i = 0; i < 2; i++)
            {
                if (objects[i] is null || meshes[i] is null)
                {
                    return Result.Failure;
                }
            }

            // Stops early, with nothing changed, when the parameter prompt is cancelled or fails.
            var vp = new VolumeParameters(ShrinkWrapPlugin.Instance.Settings);
            var rc = vp.Get();
            if (rc != Result.Success)
            {
                return rc;
            }

            var tasks = new Task<Volume>[2];
            var gc = new GetCancel();
            gc.SetCommandPrompt("Unioning meshes. Press Esc to cancel");
            for (int i = 0; i < 2; i++)
            {
                // A per-iteration copy ensures each lambda converts its own mesh and not one read
                // through a changing counter.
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

            // Both tasks must finish, or the user must cancel, before the command continues. Any
            // non-success result exits without changing the document.
            rc = gc.WaitAll(tasks, doc);
            if (rc != Result.Success)
            {
                return rc;
            }

            var volumes = new Volume[2];
            for (int i = 0; i < 2; i++)
            {
                // Faulted or cancelled tasks leave a null slot, and the following loop converts
                // that into Result.Failure.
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

            var volume = Volume.CreateFromBooleanUnion(volumes[0], volumes[1]);
            if (volume is null)
            {
                RhinoApp.WriteLine("Unable to compute union.");
                return Result.Failure;
            }

            // The iso value and adaptivity from the parameters control where the surface is
            // extracted and how much the output mesh is simplified.
            var remeshed_mesh = volume.ToMesh(vp.IsoValue, vp.Adaptivity);
            if (remeshed_mesh is null)
            {
                return Result.Failure;
            }

            doc.Objects.Replace(objects[0].Id, remeshed_mesh);
            _ = doc.Objects.Delete(objects[1]);

            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
