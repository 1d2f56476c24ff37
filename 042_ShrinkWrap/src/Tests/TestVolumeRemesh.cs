/*
 * Hidden command that remeshes one or more selected meshes by converting each to a voxel volume
 * and extracting a new surface. One task per mesh runs in parallel under a shared cancel token.
 * Each successful result replaces its source object in place. Meshes whose conversion or
 * extraction yields nothing are left unchanged.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System;
using System.Threading.Tasks;

namespace ShrinkWrap.Tests
{
    [CommandStyle(Style.Hidden)]
    public class TestVolumeRemesh : Command
    {
        public override string EnglishName => "TestVolumeRemesh";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var gm = new GetObject();
            gm.SetCommandPrompt("Select meshes to remesh");
            gm.GeometryFilter = Rhino.DocObjects.ObjectType.Mesh;

            // A minimum of 1 and a maximum of 0 means at least one mesh and no upper limit.
            gm.GetMultiple(1, 0);
            if (gm.CommandResult() != Result.Success)
            {
                return gm.CommandResult();
            }

            var vp = new VolumeParameters(ShrinkWrapPlugin.Instance.Settings);
            var rc = vp.Get();
            if (rc != Result.Success)
            {
                return rc;
            }

            var count = gm.ObjectCount;
            // objects and meshes share indices with tasks and remeshed_volumes, so result i always
            // replaces object i.
            var objects = new RhinoObject[count];
            var meshes = new Mesh[count];
            for (int i = 0; i < count; i++)
            {
                // A single unreadable selection fails the whole command before any task is
                // started.
                var obj = gm.Object(i).Object();
                var mesh = gm.Object(i).Mesh();
                if (obj is null || mesh is null)
                {
                    return Result.Failure;
                }
                objects[i] = obj;
                meshes[i] = mesh;
            }

            var tasks = new Task<Volume>[count];
            var gc = new GetCancel();
            gc.SetCommandPrompt("Remeshing. Press Esc to cancel");
            for (int i = 0; i < count; i++)
            {
                // Copied per iteration so each task's lambda holds its own mesh rather than
                // reading meshes[i] later through a shifted counter.
                var mesh = meshes[i];
                var task = Task.Run(() => Volume.CreateFromMesh(
                    mesh,
                    true,
                    vp.VoxelSize,
                    vp.ExteriorBandWidth,
                    vp.InteriorBandWidth,
                    Volume.MeshToVolumeFlags.None,
                    gc.Token));

                tasks[i] = task;
            }

            // If the user cancels or the wait fails, the command returns before any object is
            // replaced.
            rc = gc.WaitAll(tasks, doc);
            if (rc != Result.Success)
            {
                return rc;
            }

            var remeshed_volumes = new Volume[count];
            for (int i = 0; i < count; i++)
            {
                // Tasks that faulted or were cancelled leave a null entry, which the next loop
                // skips.
                if (tasks[i] != null && tasks[i].Status == TaskStatus.RanToCompletion)
                {
                    remeshed_volumes[i] = tasks[i].Result;
                }
            }
            RhinoApp.WriteLine("Finalizing, please wait.");
            for (int i = 0; i < count; i++)
            {
                if (remeshed_volumes[i] is null)
                {
                    continue;
                }
                // Surface extraction runs here, one mesh at a time on the command thread, which is
                // why a "please wait" message is printed first.
                var remeshed_mesh = remeshed_volumes[i].ToMesh(vp.IsoValue, vp.Adaptivity);
                if (remeshed_mesh != null)
                {
                    doc.Objects.Replace(objects[i].Id, remeshed_mesh);
                }
            }
            RhinoApp.WriteLine("Done!");
            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
