
/*
 * Wraps a mixed set of shapes in a single mesh with Rhino's Mesh.ShrinkWrap. The sorting loop
 * splits inputs into points, curves and volumes, and grows one shared bounding box over all of
 * them. That box must be complete before the default edge length and its lower limit are derived
 * from its diagonal. Points and curves are turned into sphere and pipe meshes, sized from the
 * offset and edge length, before everything goes to ShrinkWrap. Shapes of unsupported types are
 * skipped with a warning.
 */
using Rhino.Geometry;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;

using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

using GrasshopperIO;

using System;
using System.Collections.Generic;
using t = Rhino.Geometry;
using vc = System.Collections.Generic;

namespace MeshComponents.Modifiers
{

    /// <summary>
    /// Shrinkwrap component - performs a ShrinkWrap operation on a given geometry
    /// </summary>
    [IoId("00000000-22EC-4571-A7EC-2E7CCD5A6364")]
    [Author("ChrisM")]
    public sealed class ShrinkWrap : ModularComponent
    {
        public ShrinkWrap()
            : base
        (
            new Nomen
            (
                "Shrinkwrap",
                "Shrinkwrap geometry with a mesh.",
                "Mesh",
                "Freeform",
                3,
                Rank.Obscure
            )
        )
        { }

        public ShrinkWrap(IReader reader)
            : base(reader)
        { }

        protected override void AddInputs(ModularInputAdder inputs)
        {
            // Two overlapping example boxes: a 6×4×3 box at the origin, and a 4×4×6 box rotated
            // 45° about Z and centred near (3,-1,0).
            t.Box sampleBox = new t.Box(t.Plane.WorldXY, new t.Interval(-3, 3), new t.Interval(-2, 2), new t.Interval(0, 3));
            t.Box sampleBox2 = new t.Box(new t.Plane(new t.Point3d(3, -1, 0), new t.Vector3d(1, -1, 0), new t.Vector3d(1, 1, 0)), new t.Interval(-2, 2), new t.Interval(-2, 2), new t.Interval(0, 6));

            // Generic access accepts any type, and Process sorts the items by their runtime type.
            inputs.RegularAdder.AddGeneric("Shapes", "Sh", "Shapes to wrap.", Access.Twig).Set(sampleBox, sampleBox2);
            inputs.AddNumber("Offset", "Of", "Inwards or outwards offset distance of the wrap.", "Shape", Grasshopper2.Eto.Drawing.OpenColor.Yellow5).Set(0);
            IntegerParameter smoothing = inputs.AddInteger("Smoothing", "Sm", "Number of smoothing iterations to perform.", "Shape", Grasshopper2.Eto.Drawing.OpenColor.Yellow6);
            smoothing.Set(1);
            // The UI hint starts at 1 and offers 0 to 100, while Process separately clamps the
            // value to 0 to 1000.
            smoothing.Hint = new UiInteger(1, 0, 100);
            // The value is given as 0 to 1 but is sent to ShrinkWrap as an integer percentage.
            inputs.AddHiddenNumber("Optimisation", "Op", "Polygon optimisation factor between 0 and 1. Lower values give better feature preservation at the cost of a higher facet count.", "Shape", Grasshopper2.Eto.Drawing.OpenColor.Yellow7).Set(0.1);
            inputs.AddHiddenBoolean("Fill Holes", "Fh", "If true, holes in the input are filled before wrapping.", "Shape", Grasshopper2.Eto.Drawing.OpenColor.Yellow8).Set(true);
            // This is the only input that may be missing. When it is absent, Process uses a
            // fraction of the bounding box diagonal.
            inputs.AddHiddenNumber("Edge Length", "Ed", "Optional target edge length for wrapping mesh. If omitted, a fraction of the bounding box is used.", "Density", Grasshopper2.Eto.Drawing.OpenColor.Blue5, Access.Item, Requirement.MayBeMissing);
            inputs.AddHiddenNumber("Meshing Density", "Md", "Meshing density factor between 0 and 1 to use when meshing input surfaces.", "Density", Grasshopper2.Eto.Drawing.OpenColor.Blue6).Set(0.5);

            // The icon keys are set by input index, which follows the order of the Add calls
            // above. Reordering those calls requires updating these indices.
            inputs[0].Display = Grasshopper2.Doc.ObjectDisplay.Visible;
            inputs[1].CustomValues.Set("__icon", "ShrinkOffset");
            inputs[2].CustomValues.Set("__icon", "ShrinkSmooth");
            inputs[3].CustomValues.Set("__icon", "ShrinkOptimise");
            inputs[4].CustomValues.Set("__icon", "ShrinkFillHoles");
            inputs[5].CustomValues.Set("__icon", "ShrinkEdgeLength");
            inputs[6].CustomValues.Set("__icon", "ShrinkDensity");
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            outputs.RegularAdder.AddMesh("Mesh", "Ms", "Resulting ShrinkWrap mesh.");
        }

        protected override void Process(IDataAccess access)
        {
            // Get the inputs.
            access.GetITwig(0, out ITwig shapesTwig);
            // Points and curves are held apart because they cannot be meshed until the sphere and
            // pipe radius is known, and that radius depends on inputs read later.
            vc.List<Point3d> pointsList = new vc.List<Point3d>();
            vc.List<Curve> curvesList = new vc.List<Curve>();
            vc.List<GeometryBase> otherGeoList = new vc.List<GeometryBase>();
            // The box starts empty and each accepted shape is unioned into it, so it covers all
            // the geometry that will be wrapped.
            BoundingBox bb = BoundingBox.Empty;

            foreach (object obj in shapesTwig.NonNullItems)
            {
                // 2D points are lifted to 3D and treated like any other point.
                if (obj is Point2d pt2d)
                {
                    pointsList.Add(pt2d.To3d());
                    bb.Union(pt2d.To3d());
                }
                else if (obj is Point3d pt3d)
                {
                    pointsList.Add(pt3d);
                    bb.Union(pt3d);
                }
                else if (obj is Curve c1)
                {
                    curvesList.Add(c1);
                    bb.Union(c1.GetBoundingBox(true));
                }
                else if (obj is Mesh m)
                {
                    // Meshes, SubDs, surfaces and Breps are passed to ShrinkWrap as they are.
                    otherGeoList.Add(m);
                    bb.Union(m.GetBoundingBox(false));
                }
                else if (obj is SubD s)
                {
                    otherGeoList.Add(s);
                    bb.Union(s.GetBoundingBox(false));
                }
                else if (obj is Surface surface)
                {
                    otherGeoList.Add(surface);
                    bb.Union(surface.GetBoundingBox(true));
                }
                else if (obj is Brep b)
                {
                    otherGeoList.Add(b);
                    bb.Union(b.GetBoundingBox(true));
                }
                else
                {
                    // Any other type is first tried as a curve and then as a surface. If a
                    // converter exists but returns null, the shape is dropped without a warning.
                    ICurveAssistant assistant = TypeAssistantServer.FindCurveAssistant(obj);
                    if (assistant != null)
                    {
                        Curve c = assistant.ConvertToRhinoCurve(obj);
                        if (c != null)
                        {
                            curvesList.Add(c);
                            bb.Union(c.GetBoundingBox(true));
                        }
                    }
                    else
                    {
                        ISurfaceAssistant surfAssistant = TypeAssistantServer.FindSurfaceAssistant(obj);
                        if (surfAssistant != null)
                        {
                            Brep sb = surfAssistant.ConvertToBrep(obj);
                            if (sb != null)
                            {
                                otherGeoList.Add(sb);
                                bb.Union(sb.GetBoundingBox(true));
                            }
                        }
                        else
                            access.AddWarning("Invalid Shape", "Shapes of type '" + Naming.Format(obj.GetType()) + "' cannot be shrinkwrapped.");
                    }
                }
            }

            access.GetItem(1, out double offset);
            access.GetItem(2, out int iterations);
            access.GetItem(3, out double optimisation);
            access.GetItem(4, out bool fillholes);

            // GetItem reports whether a value was supplied, so the clamp to 0.001–1000 applies
            // only to a user value.
            bool targetedgelengthset = access.GetItem(5, out double targetedgelength);
            if (targetedgelengthset)
                access.RectifyDomain(ref targetedgelength, (0.001, 1000), "target edge length");

            access.GetItem(6, out double density);

            // Out-of-range values are pulled back into range by RectifyDomain rather than stopping
            // the component.
            access.RectifyDomain(ref iterations, (0, 1000), "smoothing iterations");
            access.RectifyDomain(ref optimisation, (0, 1), "optimisation factor");
            access.RectifyDomain(ref density, (0, 1), "meshing density");

            // The default is 1/40 of the box diagonal; for example, a diagonal of 20 gives an edge
            // length of 0.5.
            if (!targetedgelengthset)
                targetedgelength = bb.Diagonal.Length / 40;

            // for the user to have some idea about how big the input geometry will look like after the wrapping, we add a sphere for each point and a pipe for each curve
            double radius = Math.Max(Math.Abs(offset), targetedgelength) / 3.0;
            // For example, an offset of -0.6 with an edge length of 0.5 gives a radius of 0.2.
            // Each point becomes a quad sphere of that radius.
            foreach (Point3d pt in pointsList)
                otherGeoList.Add(Mesh.CreateQuadSphere(new Sphere(pt, radius), 1));
            if (curvesList.Count > 0)
            {
                foreach (Curve c in curvesList)
                {
                    // Each curve becomes an uncapped pipe. Curves whose pipe cannot be built are
                    // silently left out.
                    Mesh pipeMesh = Mesh.CreateFromCurvePipe(c, radius, 8, 80, MeshPipeCapStyle.None, false);
                    if (pipeMesh != null)
                        otherGeoList.Add(pipeMesh);
                }
            }

            // This floor also applies to a user-supplied length. With a diagonal of 20, the
            // minimum is 0.04, so a request of 0.01 is raised to 0.04 with a warning.
            double minedgelength = bb.Diagonal.Length / 500.0;
            if (targetedgelength < minedgelength)
            {
                access.AddWarning("Edge Length Limit", "The target edge length was deemed too short and has been adjusted upwards.");
                targetedgelength = minedgelength;
            }

            // Optimisation 0.1 becomes 10. Vertex and point inflation is off because points have
            // already been turned into spheres above.
            ShrinkWrapParameters wrapparams = new ShrinkWrapParameters()
            {
                Offset = offset,
                TargetEdgeLength = targetedgelength,
                SmoothingIterations = iterations,
                PolygonOptimization = (int)Math.Round(100.0 * optimisation),
                FillHolesInInputObjects = fillholes,
                InflateVerticesAndPoints = false
            };

            // Meshing density controls how non-mesh inputs are meshed. The solution token lets the
            // operation be cancelled along with the solution.
            Mesh m2 = Mesh.ShrinkWrap(otherGeoList, wrapparams, new MeshingParameters(density), access.Solution.Token);
            access.SetItem(0, m2);
        }
    }
}
