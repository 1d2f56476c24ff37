/*
 * Draws graph paper in the viewports: each Process call builds a grid over a boundary rectangle,
 * samples the input functions across the grid's domain and keeps the resulting curves for display.
 * Process appends one FunctionGraph per call to a list held in the component's CustomData under
 * "grids", guarded by a lock; DisplayWires reads that same list and draws each grid trimmed to the
 * viewport, together with its curves. FunctionGraph does the sampling, breaking curves where a
 * function returns NaN or infinity and mapping points from normalized grid coordinates onto the
 * boundary. Curve colours come from item metadata or an optional display gradient pin.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Display;
using Rhino.Geometry;
using Grasshopper2.Types;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Colour;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;

namespace DisplayComponents.Graphing
{
    ///<summary>Draw two-dimensional graph paper in the Rhino viewports.</summary>
    [IoId("00000000-0371-4d52-92be-216bd37d952a")]
    [Author("ObleDor")]
    public sealed class GraphPaper : Component, IPinCushion
    {
        /// <summary>
        /// Serialises the read-append-write of the shared "grids" list, so that if Process runs on
        /// several threads, two calls cannot each start a fresh list and lose the other's graph.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Holds one grid and its sampled curves; Graphs and Colours are parallel arrays, entry i
        /// of each describing the same polyline, and both are empty rather than null when there are
        /// no functions.
        /// </summary>
        private sealed class FunctionGraph
        {
            public readonly GridPlane3d Grid;
            public readonly Polyline[] Graphs;
            public readonly Color[] Colours;
            public readonly BoundingBox Bounds;
            public FunctionGraph(GridPlane3d grid, Twig<Function> twig, Gradient gradient)
            {
                Grid = grid;
                Bounds = grid.Boundary.BoundingBox;
                if (twig != null && twig.ItemCount > 0)
                {
                    List<Polyline> listF = new List<Polyline>();
                    List<Color> listC = new List<Color>();
                    // Remapping to 0..ItemCount-1 spreads item indices over the gradient; e.g. 5
                    // functions give 0..4, and a single function gives 0..1, so the range is never
                    // empty.
                    if (gradient != null) gradient = gradient.Remap(0, Math.Max(1, twig.ItemCount - 1));
                    for (int i = 0; i < twig.LeafCount; i++)
                    {
                        if (twig.NullAt(i)) continue;
                        MetaData meta = twig.MetaAt(i);
                        Color colour = Colors.Transparent;
                        Color tint = default;
                        Color c = default;
                        // Colour precedence is a graph tint in the metadata, then a display colour
                        // under either spelling, then Transparent; a gradient, when present,
                        // overrides all three.
                        if (meta.TryGet(StandardNames.Display.GraphTint, out tint)) colour = tint;
                        else if (meta.TryGet(StandardNames.Display.Colour, StandardNames.Display.Color, out c))
                            colour = c;
                        if (gradient != null)
                            colour = gradient.ColourAt(i);
                        Function function = twig.ItemAt(i);
                        // The x values come from ArrayTo across the domain from T0 to T1, and ys
                        // is read at the same index j.
                        double[] xs = grid.Domain.T0.ArrayTo(grid.Domain.T1, 1000);
                        double[] ys = function.YYYY(xs);
                        Polyline polyline = new Polyline(xs.Length);
                        for (int j = 0; j < xs.Length; j++)
                        {
                            double x = xs[j];
                            double y = ys[j];
                            if (double.IsNaN(y) || double.IsInfinity(y))
                            {
                                Split(grid, listF, listC, ref polyline, colour);
                                continue;
                            }
                            // Points are kept in normalized grid space, 0 to 1 across the domain
                            // and codomain; y is clipped to ±100, so values far outside the
                            // codomain still give bounded coordinates.
                            double px = grid.Domain.NormalizedParameterAt(x);
                            double py = grid.Codomain.NormalizedParameterAt(y).Clip(-100, 100);
                            polyline.Add(px, py, 0.0);
                        }
                        // Flushes the last run once sampling ends.
                        Split(grid, listF, listC, ref polyline, colour);
                    }
                    Graphs = listF.ToArray();
                    Colours = listC.ToArray();
                }
                if (Graphs == null) Graphs = Array.Empty<Polyline>();
                if (Colours == null) Colours = Array.Empty<Color>();
            }

            private void Split(GridPlane3d grid, List<Polyline> listF, List<Color> listC, ref Polyline polyline, Color colour)
            {
                // A run of zero or one point cannot form a segment and is discarded.
                if (polyline.Count <= 1)
                {
                    polyline.Clear();
                    return;
                }
                // The run is cut by SplitAtY at normalized heights 0 and 1, the codomain ends, and
                // each piece is then mapped from normalized coordinates onto the boundary
                // rectangle through PointAt.
                foreach (Polyline subline in polyline.SplitAtY(0, 1))
                {
                    for (int i = 0; i < subline.Count; i++)
                    {
                        double x = subline[i].X;
                        double y = subline[i].Y;
                        subline[i] = grid.Boundary.PointAt(x, y);
                    }
                    listF.Add(subline);
                    // The colour is appended with each piece so that Colours stays aligned with
                    // Graphs.
                    listC.Add(colour);
                }
                // A fresh polyline replaces the flushed one through the ref parameter, so the
                // caller goes on adding to an empty run.
                polyline = new Polyline();
            }
        }
        public GraphPaper()
          : base(new Nomen("Graph Paper", "Draw two-dimensional graph paper in the Rhino viewports.", "Display", "Visuals", 2))
        {

        }

        public GraphPaper(IReader reader)
          : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            // The default boundary is a 20 by 20 square on the world XY plane, centred at the
            // origin.
            Rectangle3d rectangle = new Rectangle3d(Plane.WorldXY, new Interval(-10, 10), new Interval(-10, 10));
            inputs.AddRectangle("Boundary", "Bn", "Graph boundary.", Access.Item).Set(new[] { rectangle });
            inputs.AddInterval("Domain", "Dx", "Optional domain of graph along the boundary X direction.", Access.Item, Requirement.MayBeMissing);
            inputs.AddInterval("Codomain", "Dy", "Optional codomain of graph along the boundary Y direction.", Access.Item, Requirement.MayBeMissing);
            inputs.AddFunction("Functions", "Fn", "Optional functions to display in the graph.", Access.Twig, Requirement.MayBeMissing);
        }

        /// <summary>
        /// The component has no outputs; it only draws.
        /// </summary>
        protected override void AddOutputs(OutputAdder outputs)
        {

        }

        //Ask for a display gradient :)
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                // Process reads this pin by its Id, and a non-null gradient from it overrides the
                // metadata colours.
                yield return(DisplayGradientPin.Id);
            }
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Rectangle3d boundary);
            bool writtenDomain = access.GetItem(1, out Interval H);
            bool writtenCodomain = access.GetItem(2, out Interval V);
            access.GetTwig(3, out Twig<Function> twig);
            access.GetItem(DisplayGradientPin.Id, out Gradient gradient);
            // Without a Domain or Codomain input, the grid spans the boundary's own X and Y
            // intervals.
            if(writtenDomain == false)
                H = boundary.X;
            if(writtenCodomain == false)
                V = boundary.Y;
            lock (_lock)
            {
                // The list persists in CustomData across Process calls, so each call adds one
                // grid; when no list is stored yet, a new one is started.
                access.CustomData.Get("grids", out List<FunctionGraph> grids);
                if (grids == null)
                {
                    grids = new List<FunctionGraph>();
                }
                grids.Add(new FunctionGraph(new GridPlane3d(boundary, H, V), twig, gradient));
                // Set runs even when the list already existed, which also stores a newly created
                // list the first time.
                access.CustomData.Set("grids", grids);
            }
        }

        public override void DisplayWires(DisplayPipeline pipeline, Guises guises, ref BoundingBox extents)
        {
            base.DisplayWires(pipeline, guises, ref extents);
            // Drawing happens only when a list of grids was stored and is not null.
            if (State.Data.CustomData.Get("grids", out List<FunctionGraph> grids) && grids != null)
            {
                Color colour;
                float stroke;
                // Selection picks the guise for both grid and curves: the selected guise recolours
                // every curve, while the standard one keeps the metadata or gradient colours.
                if (Selected)
                {
                    colour = guises.Selected.Curves.Colour;
                    stroke = guises.Selected.Curves.Stroke;
                }
                else
                {
                    colour = guises.Standard.Curves.Colour;
                    stroke = guises.Standard.Curves.Stroke;
                }
                RhinoViewport viewport = pipeline.Viewport;
                foreach (FunctionGraph graph in grids)
                {
                    // Each grid is trimmed to the viewport; a null result skips that grid
                    // entirely, including its curves.
                    GridPlane3d grid = graph.Grid.TrimToView(viewport);
                    if (grid == null) continue;
                    // Extents grow by the trimmed boundary only, not by the curves.
                    extents.Union(grid.Boundary.BoundingBox);
                    // A second stroke width is passed alongside the main one, at half its size but
                    // never below 1.
                    grid.Draw(pipeline, colour, stroke, Math.Max(1, stroke / 2), 20, 50, true);
                    if (Selected)
                    {
                        for (int i = 0; i < graph.Graphs.Length; i++)
                            pipeline.DrawPolyline(graph.Graphs[i], colour.ToGdi(), (int)stroke);
                    }
                    else
                    {
                        for (int i = 0; i < graph.Graphs.Length; i++)
                        {
                            // Transparent marks a curve with no colour of its own, which falls
                            // back to the component's curve colour.
                            if (graph.Colours[i] == Colors.Transparent)
                                pipeline.DrawPolyline(graph.Graphs[i], colour.ToGdi(), (int)stroke);
                            else
                                pipeline.DrawPolyline(graph.Graphs[i], graph.Colours[i].ToGdi(), (int)stroke);
                        }
                            
                    }
                }
            }
        }
    }
}
