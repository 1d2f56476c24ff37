/*
 * Turns a surface, Brep or SubD into wireframe curves, sorted into naked, creased and smooth edges
 * plus u and v isocurves, and also merged into one combined list. Process casts the input through
 * SurfaceBroker and converts a plain surface to a Brep. AppendEdges then sorts the edges, and for
 * Breps only, AppendIsoCurves walks each face's knot spans. Each category list is created only
 * when the density includes that category or its own hidden output is shown, and the append
 * methods skip null lists. The combined output gathers the lists in the fixed order naked,
 * creased, smooth, U, V, as far as the density reaches.
 */
using System;
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace SurfaceComponents.Analysis
{
    [IoId("00000000-d2c0-405a-86f7-0e641de5be5a")]
    [Author("AlexM")]
    public sealed class SurfaceWireframe : ModularComponent, IPinCushion
    {
        #region Constructors

        /// <summary>
        /// Construct a new instance of this component.
        /// </summary>
        public SurfaceWireframe()
          : base(new Nomen("Surface Wireframe", "Extract the wireframe curves of a surface.", "Surface", "Analysis", 19)) { }

        /// <summary>
        /// Deserialize this component from storage. (Do not modify)
        /// </summary>
        public SurfaceWireframe(GrasshopperIO.IReader reader)
          : base(reader) { }

        #endregion

        protected override void AddInputs(ModularInputAdder inputs)
        {
            // The default input is a 4 by 4 square profile from (-2,-2) to (2,2) whose corner at
            // (2,-2) is replaced by a quarter arc of radius 2 around the origin. The arc leaves
            // (2,0) along -Y and arrives at (0,-2) along -X, so both arc joins are tangent, while
            // the other three corners are right angles.
            PolyCurve profile = new PolyCurve();
            profile.Append(new Line(0.0, -2.0, 0.0, -2.0, -2.0, 0.0));
            profile.Append(new Line(-2.0, -2.0, 0.0, -2.0, 2.0, 0.0));
            profile.Append(new Line(-2.0, 2.0, 0.0, 2.0, 2.0, 0.0));
            profile.Append(new Line(2.0, 2.0, 0.0, 2.0, 0.0, 0.0));
            profile.Append(new Arc(profile.PointAtEnd, -Vector3d.YAxis, profile.PointAtStart));

            // Extruded 4 units with caps, the profile becomes a closed, capped solid.
            Brep example = Extrusion.Create(profile, 4.0, true).ToBrep();

            inputs.RegularAdder
              .AddSurface
              (
                "Surface", "Sf",
                "Surface for wireframe extraction.",
                Access.Item
              )
              .Set(example);

            // The enum is read back as a plain int in Process; the default Edges (0) yields naked,
            // creased and smooth edges without isocurves.
            inputs.RegularAdder
              .AddEnum<WireframeDensity>
              (
                "Density", "Ds",
                "Wireframe density. Values -2, -1, and 0 have special meaning, " +
                "while positive integers determine the isocurve density.",
                WireframeDensity.Edges
              );
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            // Output order matters: Process checks visibility and writes by index 0 to 5, and the
            // icon lines below address indices 1 to 5, so reordering these calls requires updating
            // both.
            outputs.AddCurve("Wireframe", "Wf",
              "Complete wireframe containing all the curves implied by the given density.",
              "Wireframe", OpenColor.Gray5, Access.Twig);

            // The five category outputs start hidden; a hidden output is never written, and its
            // list is only collected if the density needs it.
            outputs.AddHiddenCurve("Naked Edges", "En",
              "All the naked edges in the wireframe.",
              "Edges", OpenColor.Pink7, Access.Twig);
            outputs.AddHiddenCurve("Creased Edges", "Ec",
              "All the sharp interior edges in the wireframe.",
              "Edges", OpenColor.Blue6, Access.Twig);
            outputs.AddHiddenCurve("Tangent Edges", "Et",
              "All the smooth interior edges in the wireframe.",
              "Edges", OpenColor.Cyan6, Access.Twig);
            outputs.AddHiddenCurve("U Curves ", "Cu",
              "All isocurves in the u-direction in the wireframe.",
              "Isocurves", OpenColor.Red6, Access.Twig);
            outputs.AddHiddenCurve("V Curves", "Cv",
              "All isocurves in the v-direction in the wireframe.",
              "Isocurves", OpenColor.Lime6, Access.Twig);

            outputs[1].CustomValues.Set("__icon", "WireframeNaked");
            outputs[2].CustomValues.Set("__icon", "WireframeCreased");
            outputs[3].CustomValues.Set("__icon", "WireframeEdges");
            outputs[4].CustomValues.Set("__icon", "WireframeIsoU");
            outputs[5].CustomValues.Set("__icon", "WireframeIsoV");
        }

        /// <summary>
        /// Gets the pins supported by this component.
        /// </summary>
        public IEnumerable<Guid> SupportedPins
        {
            // Only the angular tolerance pin is advertised; Process reads an Angle through
            // access.GetTolerance and uses it only for the Brep crease test.
            get
            {
                yield return AngularTolerancePin.Id;
            }
        }
        protected override void Process(IDataAccess access)
        {
            // Inputs
            Angle angularTolerance = default;
            object surfaceGoo; access.GetItem(0, out surfaceGoo);
            // Density arrives as the enum's integer, so values above 1 pass straight through as
            // isocurve subdivisions per span.
            int density; access.GetItem(1, out density);

            access.GetTolerance(out angularTolerance);

            // Computation
            Surface surface;
            Brep surfaceB;
            SubD surfaceD;

            // CastOrConvert reports which of the three out values it filled; any kind other than
            // Surf, Brep or SubD matches no case and leaves every output unset.
            SurfaceLikeType surfaceType = SurfaceBroker.CastOrConvert(surfaceGoo, out surface, out surfaceB, out surfaceD);
            switch (surfaceType)
            {
              case SurfaceLikeType.Surf:
              case SurfaceLikeType.Brep:
                  // Plain surfaces join the Brep path by conversion, so both kinds share one edge
                  // and isocurve routine.
                  if (surfaceType == SurfaceLikeType.Surf)
                      surfaceB = surface.ToBrep();

                  // A list exists when its category is within the density or its own output is
                  // visible. For example, density -1 creates the naked and creased lists, while
                  // the smooth and isocurve lists stay null unless outputs 3, 4 or 5 are shown.
                  var naked_b = density >= -2 || ModularOutputs.IsVisible(1) ? new List<Curve>() : null;
                  var creases_b = density >= -1 || ModularOutputs.IsVisible(2) ? new List<Curve>() : null;
                  var edges_b = density >= 0 || ModularOutputs.IsVisible(3) ? new List<Curve>() : null;
                  var isosU_b = density >= 1 || ModularOutputs.IsVisible(4) ? new List<Curve>() : null;
                  var isosV_b = density >= 1 || ModularOutputs.IsVisible(5) ? new List<Curve>() : null;

                  AppendEdges
                  (
                    surfaceB, angularTolerance.Radians,
                    naked_b, creases_b, edges_b
                  );
                  // Math.Max keeps the density at least 1 here, so with density -2 and the U
                  // output visible, AppendIsoCurves still adds curves at interior span knots.
                  if (isosU_b != null || isosV_b != null)
                  {
                      foreach (BrepFace face in surfaceB.Faces)
                          AppendIsoCurves
                          (
                            face, isosU_b, isosV_b,
                            Math.Max(1, density)
                          );
                  }

                  // Each AddRange uses the same threshold that created its list, so no null list
                  // reaches AddRange; the per-output writes below rely on visibility alone being
                  // enough to create a list.
                  if (ModularOutputs.IsVisible(0))
                  {
                      var comp_b = new List<Curve>();
                      if (density >= -2)
                          comp_b.AddRange(naked_b);
                      if (density >= -1)
                          comp_b.AddRange(creases_b);
                      if (density >= 0)
                          comp_b.AddRange(edges_b);
                      if (density >= 1)
                          comp_b.AddRange(isosU_b);
                      if (density >= 1)
                          comp_b.AddRange(isosV_b);

                      access.SetTwig(0, comp_b.TwigFromList());
                  }
                  if (ModularOutputs.IsVisible(1)) access.SetTwig(1, naked_b.TwigFromList());
                  if (ModularOutputs.IsVisible(2)) access.SetTwig(2, creases_b.TwigFromList());
                  if (ModularOutputs.IsVisible(3)) access.SetTwig(3, edges_b.TwigFromList());
                  if (ModularOutputs.IsVisible(4)) access.SetTwig(4, isosU_b.TwigFromList());
                  if (ModularOutputs.IsVisible(5)) access.SetTwig(5, isosV_b.TwigFromList());

                  break;
              // SubD input yields edges only: outputs 4 and 5 stay unset, and any density of 1 or
              // more gives the same combined result as 0.
              case SurfaceLikeType.SubD:
                  var naked_d = density >= -2 || ModularOutputs.IsVisible(1) ? new List<Curve>() : null;
                  var creases_d = density >= -1 || ModularOutputs.IsVisible(2) ? new List<Curve>() : null;
                  var edges_d = density >= 0 || ModularOutputs.IsVisible(3) ? new List<Curve>() : null;

                  // The SubD overload takes no angular tolerance and relies on each edge's tag
                  // instead of a geometric test.
                  AppendEdges(surfaceD, naked_d, creases_d, edges_d);

                  if (ModularOutputs.IsVisible(0))
                  {
                      var comp_d = new List<Curve>();
                      if (density >= -2)
                          comp_d.AddRange(naked_d);
                      if (density >= -1)
                          comp_d.AddRange(creases_d);
                      if (density >= 0)
                          comp_d.AddRange(edges_d);

                      access.SetTwig(0, comp_d.TwigFromList());
                  }
                  if (ModularOutputs.IsVisible(1)) access.SetTwig(1, naked_d.TwigFromList());
                  if (ModularOutputs.IsVisible(2)) access.SetTwig(2, creases_d.TwigFromList());
                  if (ModularOutputs.IsVisible(3)) access.SetTwig(3, edges_d.TwigFromList());

                  break;
            }
        }

        /// <summary>
        /// Sorts each Brep edge by its number of adjacent faces. One face means naked, more than
        /// two means creased, and exactly two triggers a concavity test; edges with no adjacent
        /// face are dropped. A null list skips that category. DuplicateCurve returns copies, so
        /// output curves are independent of the Brep.
        /// </summary>
        public static void AppendEdges
        (
          Brep brep,
          double angularTolerance,
          List<Curve> naked, List<Curve> creases, List<Curve> edges
        )
        {
            for (int i = 0; i < brep.Edges.Count; ++i)
            {
                BrepEdge brepEdge = brep.Edges[i];
                int[] adjacentFaces = brepEdge.AdjacentFaces();
                if (adjacentFaces.Length == 1)
                    naked?.Add(brepEdge.DuplicateCurve());
                else if (adjacentFaces.Length == 2)
                {
                    bool seemsSharp = false;
                    // The edge counts as sharp if the faces meet convexly or concavely beyond the
                    // tolerance at any sampled parameter; it goes to the smooth list only when no
                    // sample does.
                    foreach (double t in brepEdge.CreateSpanParameters(10))
                    {
                        Concavity concavity = brepEdge.ConcavityAt(t, angularTolerance);
                        if (concavity == Concavity.Convex || concavity == Concavity.Concave)
                            seemsSharp = true;
                    }
                    if (seemsSharp)
                        creases?.Add(brepEdge.DuplicateCurve());
                    else
                        edges?.Add(brepEdge.DuplicateCurve());
                }
                else if (adjacentFaces.Length > 2)
                    creases?.Add(brepEdge.DuplicateCurve());
            }
        }

        /// <summary>
        /// For one face, adds isocurves at the interior knots of each span vector, plus density - 1
        /// evenly spaced curves inside every span. isosV receives curves at constant u (direction
        /// 1) and isosU curves at constant v, each limited by the trims and possibly split into
        /// pieces. For example, u knots 0, 1, 2 with density 2 give V curves at 0.5, 1 and 1.5.
        /// </summary>
        public static void AppendIsoCurves
        (
          BrepFace face,
          List<Curve> isosU, List<Curve> isosV,
          int density
        )
        {
            if (density <= 0)
                return;

            if (isosV != null)
            {
                double[] us = face.GetSpanVector(0);
                for (int i = 0; i < us.Length - 1; ++i)
                {
                    // i > 0 skips the domain start, and the loop bound already excludes the domain
                    // end, so boundary isocurves that lie on face edges are not added.
                    if (i > 0)
                    {
                        Curve[] curves = face.TrimAwareIsoCurve(1, us[i]);
                        if (!ArrayEx.IsNullOrEmpty(curves))
                            isosV.AddRange(curves);
                    }

                    if (density > 1)
                    {
                        // For example, density 2 on span [0, 1] gives the parameters 0, 0.5 and 1,
                        // and only the inner 0.5 is used. In general density - 1 curves are added
                        // per span, so the span ends are not repeated.
                        double[] uss = us[i].ArrayTo(us[i + 1], density);
                        for (int j = 1; j < uss.Length - 1; ++j)
                        {
                            Curve[] curves = face.TrimAwareIsoCurve(1, uss[j]);
                            if (!ArrayEx.IsNullOrEmpty(curves))
                                isosV.AddRange(curves);
                        }
                    }
                }
            }

            if (isosU != null)
            {
                double[] vs = face.GetSpanVector(1);
                for (int i = 0; i < vs.Length - 1; ++i)
                {
                    if (i > 0)
                    {
                        Curve[] curves = face.TrimAwareIsoCurve(0, vs[i]);
                        if (!ArrayEx.IsNullOrEmpty(curves))
                            isosU?.AddRange(curves);
                    }

                    if (density > 1)
                    {
                        double[] vss = vs[i].ArrayTo(vs[i + 1], density);
                        for (int j = 1; j < vss.Length - 1; ++j)
                        {
                            Curve[] curves = face.TrimAwareIsoCurve(0, vss[j]);
                            if (!ArrayEx.IsNullOrEmpty(curves))
                                isosU?.AddRange(curves);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sorts SubD edges by face count like the Brep version, but decides creased versus smooth
        /// from the edge tag. A two-face edge whose tag is neither Crease, Smooth nor SmoothX is
        /// dropped. The surface mesh cache is refreshed before any edge is converted with
        /// ToNurbsCurve.
        /// </summary>
        public static void AppendEdges
        (
          SubD subd,
          List<Curve> naked, List<Curve> creases, List<Curve> edges
        )
        {
            subd.UpdateSurfaceMeshCache(true);
            foreach (SubDEdge subdEdge in subd.Edges)
            {
                if (subdEdge.FaceCount == 1)
                    naked?.Add(subdEdge.ToNurbsCurve(true));
                else if (subdEdge.FaceCount == 2)
                {
                    if (subdEdge.Tag == SubDEdgeTag.Crease)
                        creases?.Add(subdEdge.ToNurbsCurve(true));
                    else if (subdEdge.Tag == SubDEdgeTag.Smooth || subdEdge.Tag == SubDEdgeTag.SmoothX)
                        edges?.Add(subdEdge.ToNurbsCurve(true));
                }
                else if (subdEdge.FaceCount > 2)
                    creases?.Add(subdEdge.ToNurbsCurve(true));
            }
        }
    }

    /// <summary>
    /// Process compares the density as an integer against thresholds -2, -1, 0 and 1 with &gt;=, so
    /// each level includes all lower ones and the numeric values must stay in this order. Integers
    /// above 1 are valid even though no member names them.
    /// </summary>
    public enum WireframeDensity
    {
        [UiName("Naked Edges"), UiInfo("Only include naked edges in the wireframe."), UiTint("Gray6")]
        Naked = -2, // -----> Only include naked edges in the wireframe,

        [UiName("Creased Edges"), UiInfo("Include naked edges and interior creases in the wireframe."), UiTint("Blue5")]
        Creases = -1, // ---> Include naked edges and interior creases in the wireframe.

        [UiName("Smooth Edges"), UiInfo("Include all surface edges in the wireframe."), UiTint("Cyan5")]
        Edges = 0, // --------> Include all edges in the wireframe,

        [UiName("Isocurves"), UiInfo("Include all edges and surface uv-span transitions in the wireframe."), UiTint("Lime5")]
        Isocurves = 1 // -----> Include all edges and surface uv-span transitions in the wireframe.
    }
}
