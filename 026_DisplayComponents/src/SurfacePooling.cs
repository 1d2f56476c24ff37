/*
 * Simulates rain on a mesh to find where water would pool, and outputs lake meshes plus shore
 * polylines. Process first conditions the input with Flow.PrepareForDesinking and caches the
 * result per input mesh reference. It then runs Flow.DeSinkQueue, which splits the mesh into a dry
 * part, a desinked top surface, lake bottoms and lake tops. AssignLakeShores turns the naked edges
 * of the bottoms into closed polylines for output 1. AssignLakeMeshes picks, colours and shades
 * the meshes for output 0 according to the chosen kind.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI;
using Rhino.Geometry;
using Rhino.UI;
using IReader = GrasshopperIO.IReader;

namespace DisplayComponents;

[Author("ObleDor")]
[IoId("00000000-526a-4ada-8bad-5fae22e27dfe")]
public sealed class SurfacePooling : Component
{
    /// <summary>
    /// Selects what AssignLakeMeshes writes to the mesh output. None, shown as "Shores", writes
    /// nothing there, so only the shore curves are produced.
    /// </summary>
    public enum PoolingSurfaceKind
    {
        [UiName("Shores"), UiInfo("Only the water shore curves."), UiTint("Pink2")]
        None,

        [UiName("Dry Parts"), UiInfo("Only the dry parts of the mesh."), UiTint("Yellow8")]
        DryOnly,

        [UiName("Top Surface"), UiInfo("The dry portions plus the lake surfaces."), UiTint("Lime7")]
        UpperSurface,

        [UiName("Projected Top Surface"), UiInfo("The original mesh projected to the top surface."), UiTint("Pink7")]
        DesinkedSurface,

        [UiName("Lake Tops"), UiInfo("Only the lake surfaces of the mesh."), UiTint("Cyan5")]
        LakeTops,

        [UiName("Lake Bottoms"), UiInfo("Only the lake bottoms of the mesh."), UiTint("Cyan7")]
        LakeBottoms,

        [UiName("Lake Volumes"), UiInfo("Only the lakes as closed meshes with volume."), UiTint("Cyan8")]
        LakeVolumes,
    }

    /// <summary>
    /// Cache of the last input mesh and its prepared form. Both fields are read and written under a
    /// lock on the component. A hit needs the same object reference, so an equal but distinct mesh
    /// is prepared again.
    /// </summary>
    private Mesh? _lastInputMesh;
    private Mesh? _lastFixedMesh;

    public SurfacePooling()
        : base(new Nomen(
            "Surface Pooling",
            "Douse a mesh in rain and fill all depressions.",
            "Display",
            "Analysis",
            3,
            Rank.Obscure))
    {
    }

    public SurfacePooling(IReader reader)
        : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        // The default terrain is simplex noise plus a Gaussian dip at the origin scaled by -40,
        // lifted by 5. This gives a basin around the origin that can hold water.
        GaussianFunction fct = new GaussianFunction(0.0, 3.0, 1.0);
        PointChargeField chargeField = new PointChargeField(new[] { Point3d.Origin }, fct);
        SimplexScalarField baseField = new SimplexScalarField(0.0, 1.0, 5.0);
        // The grid covers 20 by 20 units with 40 by 40 faces, so it has 41 × 41 = 1681 vertices.
        Mesh mesh = Mesh.CreateFromPlane(Plane.WorldXY,
            new Interval(-10.0, 10.0), new Interval(-10.0, 10.0), 40, 40);
        for (int i = 0; i < mesh.Vertices.Count; i++)
        {
            Point3d pt = mesh.Vertices.Point3dAt(i);
            double z = baseField.ScalarAt(pt) + (-40.0 * chargeField.ScalarAt(pt)) + 5.0d;
            pt.Z = z;
            mesh.Vertices.SetVertex(i, pt);
        }
        // Normals are rebuilt because every vertex was moved off the flat plane.
        mesh.RebuildNormals();

        inputs.AddMesh("Mesh", "Ms", "Mesh to douse.")
            .Set(mesh);
        inputs.AddEnum("Results", "Rs", "Output surface type.", PoolingSurfaceKind.LakeTops);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddMesh("Mesh", "Ms", "Mesh results of pooling analysis.", Access.Twig);
        outputs.AddPolyline("Lake Shores", "Lk", "Boundary curves of all shores.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out Mesh? mesh);
        access.GetItem(1, out PoolingSurfaceKind kind);

        Mesh? fixedMesh = null;
        lock (this)
        {
            // Preparation is skipped when the very same mesh instance arrived last time.
            if (ReferenceEquals(mesh, _lastInputMesh))
            {
                fixedMesh = _lastFixedMesh;
            }
        }

        if (fixedMesh is null)
        {
            // Messages from preparation are passed on to the component. A null result stops
            // processing with no outputs, and the cache is not touched.
            fixedMesh = Flow.PrepareForDesinking(mesh!, out Message[]? msgs);
            if (!msgs.IsNullOrEmpty())
            {
                foreach (Message msg in msgs!)
                {
                    access.AddMessage(msg);
                }
            }

            if (fixedMesh is null)
            {
                return;
            }

            // The cache is updated only after preparation succeeds, so a failed mesh never
            // replaces a good entry.
            lock (this)
            {
                _lastInputMesh = mesh;
                _lastFixedMesh = fixedMesh;
            }
        }

        // The point and line outputs of DeSinkQueue are discarded. On failure, the two strings are
        // shown as separate warnings when they are not blank, and nothing is output.
        bool success = Flow.DeSinkQueue(fixedMesh,
            OpenColor.Yellow7, OpenColor.Cyan5,
            out Mesh? dry,
            out Mesh? desinked,
            out Point3d[] _,
            out Line[] _,
            out Mesh[]? bottoms,
            out Mesh[]? tops,
            out string shBh,
            out string fBh,
            access.Solution.Token);

        if (!success)
        {
            if (!string.IsNullOrWhiteSpace(shBh))
            {
                access.AddWarning("Suspicious Pooling", shBh);
            }

            if (!string.IsNullOrWhiteSpace(fBh))
            {
                access.AddWarning("Faulty Pooling", fBh);
            }

            return;
        }

        // Shore curves come from the lake bottoms whatever kind is chosen, so output 1 is filled
        // even when output 0 stays empty.
        AssignLakeShores(access, bottoms!);
        AssignLakeMeshes(access, kind, dry!, desinked!, bottoms!, tops!);
    }

    /// <summary>
    /// Writes one polyline per naked-edge loop of each lake bottom, tagged with that lake's index.
    /// A lake with several loops contributes several entries with the same tag.
    /// </summary>
    private static void AssignLakeShores(IDataAccess access, Mesh[] bottoms)
    {
        if (bottoms.IsNullOrEmpty())
        {
            return;
        }

        List<Pear<Polyline>> prims = new List<Pear<Polyline>>(bottoms.Length);
        for (int i = 0; i < bottoms.Length; i++)
        {
            if (bottoms[i] is null)
            {
                continue;
            }

            // The index is the bottom's position in the array, so shores can be matched to the
            // meshes of the Lake Bottoms or Lake Volumes output.
            MetaData deco = MetaData.Empty.Add((MetaName)"Lake.Index", i);
            Polyline[] borders = bottoms[i].GetNakedEdges();
            if (borders.IsNullOrEmpty())
            {
                access.AddWarning("Missing Shore", "A lake shore curve could not be extracted.");
                // A null entry takes the place of the missing shore, and the warning is added once
                // for each such lake.
                prims.Add(null!);
                continue;
            }

            foreach (Polyline pLine in borders)
            {
                // Open borders are closed by repeating their first point at the end.
                if (!pLine.IsClosed)
                {
                    pLine.Add(pLine[0]);
                }

                prims.Add(Garden.Pear(pLine, deco));
            }
        }

        access.SetTwig(1, Garden.TwigFromPears(prims));
    }

    private static void AssignLakeMeshes(
        IDataAccess access,
        PoolingSurfaceKind kind,
        Mesh dry, Mesh desink,
        Mesh[] bottoms, Mesh[] tops)
    {
        switch (kind)
        {
            // Shores, and any value not listed, leave the mesh output empty.
            case PoolingSurfaceKind.None:
            default:
                return;

            // The dry mesh is coloured yellow and shaded with a light direction of (-1, 1, 1)
            // before output.
            case PoolingSurfaceKind.DryOnly:
                if (dry is not null)
                {
                    dry.VertexColors.CreateMonotoneMesh(OpenColor.Yellow7.ToSystemDrawing());
                    dry.Shade360(new Vector3f(-1.0f, 1.0f, 1.0f), 0.6f, 0.6f);
                    access.SetTwig(0, Garden.TwigFromOneValue(dry));
                }
                break;

            // Lake tops are coloured cyan and appended onto the dry mesh. A missing dry part
            // starts from an empty mesh, which stays unshaded.
            case PoolingSurfaceKind.UpperSurface:
                if (dry is null)
                {
                    dry = new Mesh();
                }
                else
                {
                    dry.VertexColors.CreateMonotoneMesh(OpenColor.Yellow7.ToSystemDrawing());
                    dry.Shade360(new Vector3f(-1.0f, 1.0f, 1.0f), 0.6f, 0.6f);
                }

                // tops and append

                if (tops is not null)
                    foreach (Mesh mPeaks in tops)
                    {
                        if (mPeaks is null)
                        {
                            continue;
                        }

                        access.Solution.Token.ThrowIfCancellationRequested();
                        mPeaks.VertexColors.CreateMonotoneMesh(OpenColor.Cyan5.ToSystemDrawing());
                        dry.Append(mPeaks);
                    }

                // The check on the vertex count (more than 2) drops the output when there were no
                // dry faces and no usable tops.
                if (dry.Vertices.Count > 2)
                {
                    access.SetTwig(0, Garden.TwigFromOneValue(dry));
                }

                break;

            // The desinked surface is shaded but keeps the colours that DeSinkQueue gave it.
            case PoolingSurfaceKind.DesinkedSurface:
                if (desink is not null)
                {
                    desink?.Shade360(new Vector3f(-1.0f, 1.0f, 1.0f), 0.6f, 0.6f);
                    access.SetTwig(0, Garden.TwigFromOneValue(desink));
                }
                break;

            // The tops list goes out as it is, including any null entries, after each non-null
            // mesh is coloured cyan.
            case PoolingSurfaceKind.LakeTops:
                if (!tops.IsNullOrEmpty())
                {
                    foreach (Mesh mesh in tops)
                    {
                        mesh?.VertexColors.CreateMonotoneMesh(OpenColor.Cyan5.ToSystemDrawing());
                    }

                    access.SetTwig(0, Garden.TwigFromList(tops));
                }
                break;

            case PoolingSurfaceKind.LakeBottoms:
                if (!bottoms.IsNullOrEmpty())
                {
                    foreach (Mesh mLake in bottoms)
                    {
                        mLake?.VertexColors.CreateMonotoneMesh(OpenColor.Cyan6.ToSystemDrawing());
                        mLake?.Shade360(new Vector3f(-1.0f, 1.0f, 1.0f), 0.6f, 0.6f);
                    }

                    access.SetTwig(0, Garden.TwigFromList(bottoms));
                }
                break;

            // Each bottom is paired by index with the top at the same index. A null bottom becomes
            // an empty mesh, so a lake with only a top is still produced.
            case PoolingSurfaceKind.LakeVolumes:
                if (bottoms.IsNullOrEmpty() || tops.IsNullOrEmpty())
                {
                    break;
                }

                Mesh[] filledLakes = new Mesh[bottoms.Length];
                for (int i = 0; i < bottoms.Length; i++)
                {
                    access.Solution.Token.ThrowIfCancellationRequested();
                    Mesh mBot = bottoms[i] ?? new Mesh();
                    mBot.VertexColors.CreateMonotoneMesh(OpenColor.Cyan6.ToSystemDrawing());
                    mBot.Shade360(new Vector3f(-1.0f, 1.0f, 1.0f), 0.6f, 0.6f);
                    if (tops[i] is not null)
                    {
                        // Coplanar faces of the flat top are merged into ngons at a 1e-12
                        // tolerance.
                        tops[i]!.Ngons.AddPlanarNgons(1e-12);
                        tops[i]!.VertexColors.CreateMonotoneMesh(OpenColor.Cyan5.ToSystemDrawing());
                        mBot.Append(tops[i]);
                        // Stale face normals are cleared so that the normals are computed again
                        // over the combined bottom and top.
                        mBot.FaceNormals.Clear();
                        mBot.Normals.ComputeNormals();
                        mBot.FaceNormals.ComputeFaceNormals();
                        mBot.UnifyNormals();
                        // In RhinoCommon, -1 from SolidOrientation marks a closed mesh whose
                        // normals point inwards, so the mesh is flipped to face outwards.
                        if (mBot.SolidOrientation() == -1)
                        {
                            mBot.Flip(true, true, true);
                        }
                    }

                    filledLakes[i] = mBot;
                }

                access.SetTwig(0, Garden.TwigFromList(filledLakes));
                break;
        }
    }
}
