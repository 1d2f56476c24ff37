/*
 * Turns a surface-like input into a mesh, reading thirteen inputs into a MeshingParameters object
 * and a SubD display setting before the geometry is examined. Boxes, spheres and tubes are caught
 * first and meshed from division counts worked out here from the tolerance, grid or edge inputs,
 * so most meshing parameters never reach them. Anything else goes through SurfaceBroker, which
 * reports whether it became a surface, a Brep or a SubD; surfaces and Breps are meshed with the
 * parameters, SubDs with the density, and an unrecognised value raises an error and sets no
 * output.
 */
using System;
using Grasshopper2;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;

namespace MeshComponents.Freeform
{
    /// <summary>Grasshopper2 component that creates trimmed meshes.</summary>
    [GrasshopperIO.IoId("00000000-37ad-4bf7-9d44-d55f75962b22")]
    [Author("ObleDor")]
    public sealed class MeshFromSurface : ModularComponent
    {
        #region constructors

        /// <summary>Create a new instance of this component.</summary>
        public MeshFromSurface()
            : base(new Nomen("Mesh From UV", "Create a discrete mesh approximation of a surface.",
                             "Mesh", "Freeform", 1, Rank.Obscure))
        { }

        /// <summary>Create an instance of this component from an IReader source.</summary>
        /// <param name="reader">
        /// Reader instance containing the storage which should be used to create the object.
        /// </param>
        public MeshFromSurface(GrasshopperIO.IReader reader) : base(reader) { }

        #endregion

        /// <inheritdoc/>
        protected override void AddInputs(ModularInputAdder inputs)
        {
            // Process reads inputs by position 0 to 12 and the icon assignments below also address
            // them by index, so inserting or reordering an input means updating both; the default
            // sphere of radius 3 takes the sphere shortcut in Process.
            inputs.RegularAdder.AddSurface("Surface", "Sf", "Surface to mesh.", Access.Item)
                  .Set(new Sphere(Plane.WorldXY, 3.0));

            inputs.AddNumber("Tolerance", "Tl", "Optional absolute tolerance to use during approximation.",
                             "Accuracy", OpenColor.Lime7, Access.Item, Requirement.MayBeMissing)
                  .Hint = new UiNumber(4, 0.0m, 0.0m, 0.1m);

            inputs.AddHiddenBoolean("Planes", "Pl", "If true, nice planar surfaces will result in the simplest possible meshes.", "Accuracy", OpenColor.Lime6).Set(false);
            inputs.AddHiddenBoolean("Jagged", "Jg", "If true, meshes belonging to different surface faces will not be stitched together along edges.", "Accuracy", OpenColor.Lime5).Set(false);

            inputs.AddHiddenBoolean("Precise", "Pr", "If true, the mesh vertices will use high precision coordinates.", "Process", OpenColor.Yellow8).Set(true);
            inputs.AddHiddenBoolean("Repair", "Rp", "If true, attempts will be made to close the mesh if it isn't yet but should be.", "Process", OpenColor.Yellow7).Set(true);

            inputs.AddHiddenNumber("Minimum Edge", "E-", "Optional minimum allowed edge length. This places a lower limit on the subdivision density.", "Limits", OpenColor.Orange7, Access.Item, Requirement.MayBeMissing);
            inputs.AddHiddenNumber("Maximum Edge", "E+", "Optional maximum allowed edge length. This places limits on the allowed size of long mesh edges.", "Limits", OpenColor.Orange6, Access.Item, Requirement.MayBeMissing);

            inputs.AddHiddenBoolean("Refine Grid", "Rf", "If true, the initial sampling grid can be refined to better fit local conditions.", "Grid", OpenColor.Red7).Set(true);
            inputs.AddHiddenInteger("Minimum Grid", "G-", "Optional minimum number of quads in the initial sampling grid.", "Grid", OpenColor.Red6, Access.Item, Requirement.MayBeMissing);
            inputs.AddHiddenInteger("Maximum Grid", "G+", "Optional maximum number of quads in the initial sampling grid.", "Grid", OpenColor.Red5, Access.Item, Requirement.MayBeMissing);
            inputs.AddHiddenNumber("Grid Aspect", "As", "Optional limits on the aspect ratio of quads in the initial sampling grid.", "Grid", OpenColor.Red4, Access.Item, Requirement.MayBeMissing);

            inputs.AddHiddenInteger("SubD Density", "Ds", "Optional density for subdivision surfaces.", "Subdivision", OpenColor.Pink7, Access.Item, Requirement.MayBeMissing);

            // Index map: 1 Tolerance, 2 Planes, 3 Jagged, 6 and 7 the edge limits, 8 to 11 the
            // grid inputs; Surface, Precise, Repair and SubD Density get no icon.
            inputs[1].CustomValues.Set("__icon", "MeshParamTolerance");
            inputs[2].CustomValues.Set("__icon", "MeshParamPlanes");
            inputs[3].CustomValues.Set("__icon", "MeshParamJagged");
            inputs[6].CustomValues.Set("__icon", "MeshParamMinEdge");
            inputs[7].CustomValues.Set("__icon", "MeshParamMaxEdge");
            inputs[8].CustomValues.Set("__icon", "MeshParamRefineGrid");
            inputs[9].CustomValues.Set("__icon", "MeshParamMinGrid");
            inputs[10].CustomValues.Set("__icon", "MeshParamMaxGrid");
            inputs[11].CustomValues.Set("__icon", "MeshParamAspect");
        }

        /// <inheritdoc/>
        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            outputs.RegularAdder.AddMesh("Mesh", "Ms", "Mesh approximation of the surface.", Access.Item);
        }


        /// <inheritdoc/>
        protected override void Process(IDataAccess access)
        {
            // Get input values.
            access.GetItem(0, out object surface);

            // hasTol is false when the optional tolerance is absent, and every later use of tol is
            // guarded by it.
            bool hasTol = access.GetItem(1, out double tol);
            if (hasTol) access.RectifyDomain(ref tol, (0.000001, 1000.0), "tolerance");
            
            access.GetItem(2, out bool planes);
            access.GetItem(3, out bool jagged);
            access.GetItem(4, out bool precise);
            access.GetItem(5, out bool repair);

            bool hasEMin = access.GetItem(6, out double eMin);
            bool hasEMax = access.GetItem(7, out double eMax);
            if (hasEMin) access.RectifyDomain(ref eMin, (0.000001, 100000.0), "minimum edge length");
            // The lower bound follows the minimum edge so the maximum stays at least 1.5 times it;
            // with eMin = 2 any eMax below 3 falls outside the allowed domain.
            if (hasEMax) access.RectifyDomain(ref eMax, (eMin * 1.5, 1000000.0), "maximum edge length");

            access.GetItem(8, out bool refine);
            bool hasGMin = access.GetItem(9, out int gMin);
            bool hasGMax = access.GetItem(10, out int gMax);
            bool hasASp = access.GetItem(11, out double aSp);
            if (hasGMin) access.RectifyDomain(ref gMin, (4, 1000), "minimum grid count");
            // The maximum grid count may not drop below the minimum, so with gMin = 16 the allowed
            // range for gMax starts at 16.
            if (hasGMax) access.RectifyDomain(ref gMax, (gMin, 1000000), "maximum grid count");

            bool hasDens = access.GetItem(12, out int dens);
            // Density is limited to 0..6. It sets the SubD display parameters used by the SubD
            // mesher below.
            if (hasDens) access.RectifyDomain(ref dens, (0, 6), "subdivision density");
            
            // Prepare standard reconstruction parameters.
            var mp = MeshingParameters.Default;
            // Flags are always copied, whereas the optional limits below overwrite the defaults
            // only when present, so a missing input keeps the value from
            // MeshingParameters.Default.
            mp.JaggedSeams      = jagged;
            mp.SimplePlanes     = planes;
            mp.ComputeCurvature = false;
            mp.DoublePrecision  = precise;
            mp.ClosedObjectPostProcess = repair;

            if (hasTol)  mp.Tolerance          = tol.Clip(0.000001, 1000000.0);
            if (hasEMin) mp.MinimumEdgeLength  = eMin;
            if (hasEMax) mp.MaximumEdgeLength  = eMax;

            mp.RefineGrid = refine;
            if (hasGMin) mp.GridMinCount        = gMin;
            if (hasGMax) mp.GridMaxCount        = gMax;
            if (hasASp)  mp.GridAspectRatio     = aSp;

            // sp is always assigned because the SubD case at the end reads it, either from the
            // limited density or from the Fine preset.
            SubDDisplayParameters sp;
            if (hasDens)
                sp = SubDDisplayParameters.CreateFromAbsoluteDisplayDensity((uint)dens);
            else
                sp = SubDDisplayParameters.Fine();

            mp.SetSubDDisplayParameters(sp);

            // Shortcut for supported primitives, which can be meshed directly.
            if (surface is Box bx)
            {
                if (mp.SimplePlanes)
                {
                    access.SetItem(0, Mesh.CreateFromBox(bx, 1, 1, 1));
                    return;
                }

                // Scale face counts based on the box X/Y/Z dims.
                int bxX = 1, bxY = 1, bxZ = 1;
                // Each side is split into ceil(length / maximum edge) segments, with Abs covering
                // reversed intervals; a 10 x 4 x 2 box with a maximum edge of 3 gives 4, 2 and 1.
                if (hasEMax)
                {
                    bxX = (int)Math.Ceiling(Math.Abs(bx.X.Length) / mp.MaximumEdgeLength);
                    bxY = (int)Math.Ceiling(Math.Abs(bx.Y.Length) / mp.MaximumEdgeLength);
                    bxZ = (int)Math.Ceiling(Math.Abs(bx.Z.Length) / mp.MaximumEdgeLength);            
                }

                // A zero-length side makes the ceiling 0, so each count is held at 1 or more.
                bxX = Math.Max(1, bxX);
                bxY = Math.Max(1, bxY);
                bxZ = Math.Max(1, bxZ);

                access.SetItem(0, Mesh.CreateFromBox(bx, bxX, bxY, bxZ));
                return;
            }
            if (surface is Sphere sp_)
            {
                // Tolerance takes precedence over the grid maximum, which takes precedence over
                // the maximum edge; with none of them 32 by 16 divisions are used.
                int u = 32, v = 16;
                if (hasTol)
                {
                    // dab is the half-step angle at which a chord deviates from the circle by
                    // exactly tol, since r(1 - cos dab) = tol; u splits the full turn and v the
                    // half-turn meridian into steps of at most 2·dab. For r = 3 and tol = 0.1, dab
                    // ≈ 0.259, giving u = 13 and v = 7.
                    double dab = Math.Acos(1.0 - tol / sp_.Radius);
                    u = (int)Math.Ceiling(Math.PI / dab);
                    v = (int)Math.Ceiling(Math.PI / (2.0 * dab));
                }
                else if (hasGMax)
                {
                    // Keeping u = 2v makes u·v ≈ gMax: gMax = 200 gives v = 10 and u = 20, exactly
                    // 200 cells.
                    v = (int)Math.Ceiling(Math.Sqrt(gMax / 2.0));
                    u = 2 * v;
                }
                else if (hasEMax)
                {
                    // The meridian of length πr is split into pieces no longer than eMax; r = 3
                    // and eMax = 1 give v = 10 and u = 20.
                    v = (int)Math.Ceiling(sp_.Radius * Math.PI / eMax);
                    u = 2 * v;
                }

                // The floors apply after whichever branch ran, for instance when a large tolerance
                // yields tiny counts.
                u = Math.Max(u, 4);
                v = Math.Max(v, 2);

                access.SetItem(0, Mesh.CreateFromSphere(sp_, u, v));
                return;
            }
            if (surface is Tube tb)
            {
                // Tolerance changes only the circumferential count; v and vc leave 1 only in the
                // maximum edge branch.
                int u = 32, v = 1, vc = 1;
                if (hasTol)
                {
                    // Approximate based on end caps.
                    double dab = Math.Acos(1.0 - tol / Math.Max(tb.Radius1, tb.Radius2));
                    // Using the larger radius gives the finer angle step, so the smaller end is
                    // divided at least as finely as it needs.
                    u = (int)Math.Ceiling(Math.PI / dab);
                    v = 1;
                }
                else if (hasEMax)
                {
                    // With radii 2 and 1, slant height 5, wall 0.5 and eMax 1 this yields u = 7, v
                    // = 5 and vc = 1, where vc is based on the smaller of the wall and the larger
                    // radius.
                    u  = (int)Math.Ceiling(Math.Max(tb.Radius1, tb.Radius2) * Math.PI / eMax);
                    v  = (int)Math.Ceiling(tb.SlantHeight / eMax);
                    vc = Math.Max(1, (int)Math.Ceiling(Math.Min(tb.Wall, Math.Max(tb.Radius1, tb.Radius2)) / eMax));
                }

                u = Math.Max(u, 4);
                u = Math.Max(u, 1);

                access.SetItem(0, tb.ToMesh(u, v, vc));
                return;
            }

            // Each case below reads only the out value that matches the returned kind.
            var sl = SurfaceBroker.CastOrConvert(surface, out var surf, out var brep, out var sub);
            switch (sl)
            {
                case SurfaceLikeType.Surf:
                    var test = surf.ToMeshSafe(mp);
                    access.SetItem(0, test);
                    break;
                
                case SurfaceLikeType.Brep:
                    // A Brep gives a collection of meshes, which are appended into one so the
                    // output stays a single item.
                    var mshr = brep.ToMeshSafe(mp);
                    var msh = new Mesh();
                    foreach (var m in mshr)
                        msh.Append(m);

                    access.SetItem(0, msh);
                    break;
                
                case SurfaceLikeType.SubD:
                    // This path ignores mp and takes its density from sp as resolved for this
                    // particular SubD.
                    var mshd = Mesh.CreateFromSubD(sub, (int)sp.DisplayDensity(sub));
                    access.SetItem(0, mshd);
                    break;
            
                default:
                    // Returning here leaves the output unset.
                    access.AddError("Invalid Surface", "Surface value is not a recognised type.");
                    return;
            }
            
        }
    }
}
