/*
 * Renders topology illustrations as bitmap files, one image per method tagged with a Painter
 * attribute that receives the output path. Each painter creates a new TopologyDiagram, changes
 * some entries in its per-element colour arrays or adds its own geometry, and calls the diagram's
 * face, edge and vertex drawing methods in back-to-front order. It then disposes the Graphics,
 * saves the Bitmap to the path and disposes the Bitmap, in that order. Colour changes persist on
 * the diagram, so each element's look depends on when it is set relative to the draw call. The
 * non-manifold non-fault image comes from two helpers that paint onto one shared diagram.
 */
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Eto.Drawing;
using Eto.Forms;
using static Grasshopper2.Extensions.GraphicsExtensionMethods;

namespace Grasshopper2.Documentation
{
    internal static partial class Painter
    {
        /// <summary>
        /// Read once, from the primary screen, when the class is first initialised; later changes
        /// in screen settings are not picked up.
        /// </summary>
        private static readonly float _scale = Screen.PrimaryScreen.LogicalPixelSize;
        internal static int PreviewScale = 6;
        internal static int ExampleScaling = 3;

        /// <summary>
        /// Converts a coordinate into the normalized parameter of the domain's X interval and
        /// narrows the double result to float; NormalizedY does the same with the Y interval.
        /// </summary>
        private static float NormalizedX(float x, ref DiagramDomain domain) => (float)domain.IntervalX.NormalizedParameterAt(x);
        private static float NormalizedY(float y, ref DiagramDomain domain) => (float)domain.IntervalY.NormalizedParameterAt(y);

        /// <summary>
        /// Draws the standard diagram under a soft green halo along a closed freeform loop, with
        /// faces labelled D and E. A dotted outline and an ε label trace a path built from existing
        /// line and arc edges.
        /// </summary>
        [Painter("TopologicalDiagramNakedEdgesFixed")]
        private static void TopologicalDiagramNakedEdgesFixed(string path)
        {
            var diagram = new TopologyDiagram(100);

            // The loop's point list starts and ends on (2.5, 3.5), so the curve closes on itself
            // without an explicit CloseFigure.
            using var ellipticalLoop = new GraphicsPath();
            Color saturatedPaleGreen = Colors.PaleGreen.SetSaturation(0.15f);

            var epsilonCurve = new PointF[] { diagram.Position(2.5f, 3.5f), diagram.Position(3, 1.5f), diagram.Position(6, 1.5f), diagram.Position(8, 0.5f), diagram.Position(10, 1), diagram.Position(14.5f, 0.5f), diagram.Position(16.5f, 1.5f), diagram.Position(19, 2.5f), diagram.Position(18.8f, 5.5f), diagram.Position(19, 8.5f), diagram.Position(17, 8.5f), diagram.Position(13, 9.5f), diagram.Position(10, 9), diagram.Position(8, 9.5f), diagram.Position(5, 9), diagram.Position(4, 7.5f), diagram.Position(1.5f, 7), diagram.Position(1, 5), diagram.Position(2.5f, 3.5f) };
            // Tension 0.5 gives a softened cardinal spline through every listed point rather than
            // a polyline.
            ellipticalLoop.AddCurve(epsilonCurve, 0.5f);

            // Stacks translucent strokes whose widths grow by 2 each pass. With Thickness 1 the
            // widths are 1, 3, …, 19, ten strokes in all: the loop's centre line gets ten 5%
            // layers and the outer rim only one, so the halo fades outward.
            for (float i = 1; i < diagram.Thickness * 20; i += 2)
            {
                using var ep = new Pen(saturatedPaleGreen.WithA(0.05f), i);
                diagram.Graphics.DrawPath(ep, ellipticalLoop);
            }

            // The same path is passed twice: once with a pale fill and label D, and once with a
            // transparent fill and label E placed at arc edge 6's centre, so the second call keeps
            // the first call's colour.
            diagram.DrawFace(ellipticalLoop, saturatedPaleGreen, Colors.ForestGreen, diagram.Position(4, 2.5f), "D");
            diagram.DrawFace(ellipticalLoop, Colors.Transparent, Colors.ForestGreen, diagram.ArcEdge(6).Centre, "E");

            // Chains line edges 0 and 3, arc edges 7 and 8, then line edges 4 and 1, and closes
            // the figure, so the marker follows a ring of existing diagram edges.
            using (var epsilonMarker = new GraphicsPath())
            {
                epsilonMarker.AddLine(diagram.LineEdge(0));
                epsilonMarker.AddLine(diagram.LineEdge(3));
                epsilonMarker.AddArc(diagram.ArcEdge(7));
                epsilonMarker.AddArc(diagram.ArcEdge(8));
                epsilonMarker.AddLine(diagram.LineEdge(4));
                epsilonMarker.AddLine(diagram.LineEdge(1));
                epsilonMarker.CloseFigure();
                // Dash and gap are scaled by the pen width. The wide dashed green stroke (26×
                // thickness) is partly covered by the 24× pale stroke drawn next, so only a thin
                // band of dashes stays visible on each side as a dotted border. Swapping the two
                // strokes would hide the dashes.
                using (var ep = new Pen(Colors.ForestGreen, diagram.Thickness * 26)
                {
                    LineJoin = PenLineJoin.Round,
                    LineCap = PenLineCap.Square,
                })
                {
                    ep.SetDash(0.1f, 0.1f);
                    diagram.Graphics.DrawPath(ep, epsilonMarker);
                }

                using (var ep = new Pen(saturatedPaleGreen, diagram.Thickness * 24)
                {
                    LineJoin = PenLineJoin.Round,
                })
                {
                    diagram.Graphics.DrawPath(ep, epsilonMarker);
                }

                // A filled disc of radius 20 behind the ε glyph keeps the dotted outline from
                // showing through the letter at (1.5, 5).
                diagram.Graphics.FillCircle(saturatedPaleGreen, new CircleF(diagram.Position(1.5f, 5), 20));

                diagram.Graphics.DrawCenteredText(diagram.Position(1.5f, 5), diagram.Font, Colors.ForestGreen, "ε");
            }

            // The standard layers are painted last, so faces, loops, edges and vertices sit above
            // the halo and the marker.
            diagram.DrawFaces();
            diagram.DrawLoops();
            diagram.DrawEdges();
            diagram.DrawVertices();

            // Graphics is disposed before the bitmap is saved; the bitmap is disposed only after
            // saving.
            diagram.Graphics.Dispose();
            diagram.Bitmap.Save(path);
            diagram.Bitmap.Dispose();
        }


        /// <summary>
        /// Adds crimson edges j (diagram vertex 2 to v8) and k (v8 to v9) before the standard
        /// layers. It then re-strokes k as a thinner dashed line and marks an unconnected vertex 7
        /// plus vertices 8 and 9 in crimson.
        /// </summary>
        [Painter("TopologicalDiagramRedundancyFault")]
        private static void TopologicalDiagramRedundancyFault(string path)
        {
            var diagram = new TopologyDiagram(100);

            PointF faultyVertex = diagram.Position(13, 1);
            PointF v8 = diagram.Position(4, 9);
            PointF v9 = diagram.Position(2.5f, 3.5f);
            diagram.DrawEdge(new LineF(diagram.Vertex(2), v8), Colors.Crimson, "j");
            diagram.DrawEdge(new LineF(v8, v9), Colors.Crimson, "k");
            diagram.DrawFaces();
            diagram.DrawEdges();
            diagram.DrawVertices();

            // The pen is 0.5 narrower than the edge thickness, and the dash pattern 2, 2 is scaled
            // by that width.
            using (var ep = new Pen(Colors.Crimson, diagram.Thickness - 0.5f))
            {
                ep.SetDash(2, 2);
                diagram.Graphics.DrawLine(ep, new LineF(v8, v9));
            }
            // faultyVertex at (13, 1) has no edges attached; only its marker is drawn.
            diagram.DrawVertexMarker(faultyVertex, Colors.Crimson, Colors.Pink, "7");
            diagram.DrawVertexMarker(v8, Colors.Crimson, Colors.Pink, "8");
            diagram.DrawVertexMarker(v9, Colors.Crimson, Colors.Pink, "9");
            diagram.Graphics.Dispose();
            diagram.Bitmap.Save(path);
            diagram.Bitmap.Dispose();
        }


        /// <summary>
        /// Replaces standard edge 2 with a three-edge path j, k, m through v8 and v9. It lightens
        /// and shades the face it bounds, then redraws only edge 2 in crimson over everything, with
        /// crimson vertices 1 and 2.
        /// </summary>
        [Painter("TopologicalDiagramNonManifoldFault")]
        private static void TopologicalDiagramNonManifoldFault(string path)
        {
            var diagram = new TopologyDiagram(100);

            PointF v8 = diagram.Position(8.5f, 0.5f);
            PointF v9 = diagram.Position(8.5f, 9.5f);

            diagram.DrawFaces();
            // Making edge 2 transparent before the first DrawEdges leaves a gap that the
            // replacement path fills.
            diagram.EdgeFill[2] = Colors.Transparent;
            diagram.EdgeText[2] = Colors.Transparent;
            diagram.DrawEdges();

            using (var gp = new GraphicsPath())
            {
                gp.AddLines(diagram.Vertex(1), v8, v9, diagram.Vertex(2));
                // The open path from vertex 1 through v8 and v9 to vertex 2 is filled as face D,
                // using face 0's colour lightened by 0.4.
                diagram.DrawFace(gp, diagram.FaceFill[0].Lighten(0.4f), diagram.FaceText[0], diagram.Position(7.75f, 5), "D");

                PointF startTop = diagram.Position(8.5f, 2);
                PointF topEnd = diagram.Position(10, 2);
                PointF bottomEnd = diagram.Position(10, 8);
                // The colour runs from 20% opaque dark blue at x = 8.5 to fully clear at x = 10,
                // giving a left-to-right shadow strip.
                using var gradient = new LinearGradientBrush(new Color(0, 0, 0.5f, 0.2f), new Color(0, 0, 0.5f, 0), startTop, topEnd);
                // FromSides takes left, top, right and bottom, so the strip spans grid x 8.5–10
                // and y 2–8.
                diagram.Graphics.FillRectangle(gradient, RectangleF.FromSides(startTop.X, startTop.Y, bottomEnd.X, bottomEnd.Y));
            }

            diagram.DrawEdge(new LineF(diagram.Vertex(1), v8), diagram.EdgeFill[0], "j");
            diagram.DrawEdge(new LineF(v8, v9), diagram.EdgeFill[0], "k");
            diagram.DrawEdge(new LineF(v9, diagram.Vertex(2)), diagram.EdgeFill[0], "m");

            // With every edge colour cleared except index 2, the second DrawEdges repaints only
            // edge 2, now crimson, on top of the new geometry.
            diagram.EdgeFill.SetAll(Colors.Transparent);
            diagram.EdgeText.SetAll(Colors.Transparent);
            diagram.EdgeFill[2] = Colors.Crimson;
            diagram.EdgeText[2] = Colors.Crimson;
            diagram.DrawEdges();

            diagram.VertexFill[1] = Colors.Crimson;
            diagram.VertexText[1] = Colors.Pink;
            diagram.VertexFill[2] = Colors.Crimson;
            diagram.VertexText[2] = Colors.Pink;
            diagram.DrawVertices();

            // VertexFill[0] and VertexText[0] were not changed above, so markers 7 and 8 match
            // ordinary vertices.
            diagram.DrawVertexMarker(v8, diagram.VertexFill[0], diagram.VertexText[0], "7");
            diagram.DrawVertexMarker(v9, diagram.VertexFill[0], diagram.VertexText[0], "8");
            diagram.Graphics.Dispose();
            diagram.Bitmap.Save(path);
            diagram.Bitmap.Dispose();
        }


        /// <summary>
        /// Paints two figures side by side without the standard face, edge or vertex layers. A
        /// occupies grid x 1–10 and B roughly x 9.6–19.4.
        /// </summary>
        [Painter("TopologicalDiagramNonManifoldNonFault")]
        private static void TopologicalDiagramNonManifoldNonFault(string path)
        {
            var diagram = new TopologyDiagram(100);
            DrawATopology(diagram);
            DrawBTopology(diagram);

            diagram.Graphics.Dispose();
            diagram.Bitmap.Save(path);
            diagram.Bitmap.Dispose();
        }

        /// <summary>
        /// Draws a figure from sixteen points: indices 0–7 form the outer outline, and 8–15 lie on
        /// the inside. Faces are filled first, then dashed guide lines, then labelled edges a–u,
        /// then vertex markers 0–11. Edges c and d and vertices 2, 3, 8 and 9 are crimson. Marker
        /// labels do not follow array indices; for example, v[7] is labelled 1 and v[1] is labelled
        /// 6.
        /// </summary>
        private static void DrawATopology(TopologyDiagram diagram)
        {
            PointF[] figureVertices;

            #region Generate figure vertices

            var v = new PointF[]
            {
                diagram.Position(1, 8), diagram.Position(1, 6), diagram.Position(4, 3.5f), diagram.Position(7, 1), diagram.Position(10, 2), diagram.Position(10, 4), diagram.Position(7, 6.5f),
                diagram.Position(4, 9),
                diagram.Position(2.714f, 6.571f), diagram.Position(4, 5.5f), diagram.Position(5.714f, 4.071f), diagram.Position(7, 3),
                diagram.Position(8.286f, 3.429f), diagram.Position(7, 4.5f), diagram.Position(5.286f, 5.929f), diagram.Position(4, 7),
            };

            #endregion

            #region Fill faces and draw internal edges

            // Faces darkened by 0.1 alternate with plain ones so that neighbouring faces stay
            // distinguishable.
            figureVertices = new PointF[] { v[1], v[3], v[11], v[8] };
            diagram.Graphics.FillPolygon(diagram.FaceFill[0].Darken(0.1f), figureVertices);

            figureVertices = new PointF[] { v[3], v[4], v[12], v[11] };
            diagram.Graphics.FillPolygon(diagram.FaceFill[0], figureVertices);

            figureVertices = new PointF[] { v[2], v[13], v[14], v[9] };
            diagram.Graphics.FillPolygon(diagram.FaceFill[0], figureVertices);

            figureVertices = new PointF[] { v[1], v[15], v[7], v[0] };
            diagram.Graphics.FillPolygon(diagram.FaceFill[0], figureVertices);

            figureVertices = new PointF[] { v[15], v[4], v[5], v[7] };
            diagram.Graphics.FillPolygon(diagram.FaceFill[0].Darken(0.1f), figureVertices);

            // Dashed half-transparent lines are drawn before the solid edges, so any solid edge
            // crossing them paints over them.
            using (var ep = new Pen(Colors.Crimson.WithA(0.5f), diagram.Thickness))
            {
                ep.SetDash(2, 2);
                diagram.Graphics.DrawLine(ep, v[14], v[6]);
            }

            using (var ep2 = new Pen(diagram.EdgeFill[0].WithA(0.5f), diagram.Thickness))
            {
                ep2.SetDash(2, 2);
                diagram.Graphics.DrawLine(ep2, v[0], v[8]);
                diagram.Graphics.DrawLine(ep2, v[9], v[10]);
                diagram.Graphics.DrawLine(ep2, v[12], v[5]);
            }

            #endregion

            #region Draw edges and vertices

            // Each call passes a fresh LineF between two array points plus an edge letter. The
            // endpoints, not the letter order, decide where the edge lies.
            diagram.DrawEdge(new LineF(v[0], v[1]), diagram.EdgeFill[0], "a");
            diagram.DrawEdge(new LineF(v[7], v[15]), diagram.EdgeFill[0], "b");
            diagram.DrawEdge(new LineF(v[9], v[2]), Colors.Crimson, "c");
            diagram.DrawEdge(new LineF(v[6], v[13]), Colors.Crimson, "d");
            diagram.DrawEdge(new LineF(v[11], v[3]), diagram.EdgeFill[0], "e");
            diagram.DrawEdge(new LineF(v[5], v[4]), diagram.EdgeFill[0], "f");
            diagram.DrawEdge(new LineF(v[1], v[2]), diagram.EdgeFill[0], "g");
            diagram.DrawEdge(new LineF(v[2], v[3]), diagram.EdgeFill[0], "h");
            diagram.DrawEdge(new LineF(v[3], v[4]), diagram.EdgeFill[0], "i");
            diagram.DrawEdge(new LineF(v[13], v[4]), diagram.EdgeFill[0], "j");
            diagram.DrawEdge(new LineF(v[15], v[13]), diagram.EdgeFill[0], "k");
            diagram.DrawEdge(new LineF(v[1], v[15]), diagram.EdgeFill[0], "m");
            diagram.DrawEdge(new LineF(v[8], v[9]), diagram.EdgeFill[0], "n");
            diagram.DrawEdge(new LineF(v[10], v[11]), diagram.EdgeFill[0], "o");
            diagram.DrawEdge(new LineF(v[11], v[12]), diagram.EdgeFill[0], "p");
            diagram.DrawEdge(new LineF(v[5], v[6]), diagram.EdgeFill[0], "q");
            diagram.DrawEdge(new LineF(v[6], v[7]), diagram.EdgeFill[0], "r");
            diagram.DrawEdge(new LineF(v[7], v[0]), diagram.EdgeFill[0], "s");
            diagram.DrawEdge(new LineF(v[2], v[13]), diagram.EdgeFill[0], "t");
            diagram.DrawEdge(new LineF(v[9], v[14]), diagram.EdgeFill[0], "u");
            diagram.DrawVertexMarker(v[0], diagram.VertexFill[0], diagram.VertexText[0], "0");
            diagram.DrawVertexMarker(v[7], diagram.VertexFill[0], diagram.VertexText[0], "1");
            diagram.DrawVertexMarker(v[9], Colors.Crimson, Colors.Pink, "2");
            diagram.DrawVertexMarker(v[6], Colors.Crimson, Colors.Pink, "3");
            diagram.DrawVertexMarker(v[11], diagram.VertexFill[0], diagram.VertexText[0], "4");
            diagram.DrawVertexMarker(v[5], diagram.VertexFill[0], diagram.VertexText[0], "5");
            diagram.DrawVertexMarker(v[1], diagram.VertexFill[0], diagram.VertexText[0], "6");
            diagram.DrawVertexMarker(v[15], diagram.VertexFill[0], diagram.VertexText[0], "7");
            diagram.DrawVertexMarker(v[2], Colors.Crimson, Colors.Pink, "8");
            diagram.DrawVertexMarker(v[13], Colors.Crimson, Colors.Pink, "9");
            diagram.DrawVertexMarker(v[3], diagram.VertexFill[0], diagram.VertexText[0], "10");
            diagram.DrawVertexMarker(v[4], diagram.VertexFill[0], diagram.VertexText[0], "11");

            #endregion
        }


        /// <summary>
        /// Draws three box-like shapes from 21 points. Each side gets either the darkened face
        /// colour, the plain face colour, or the face colour lightened by 0.5, and outlines are
        /// stroked last. No labels or vertex markers are drawn.
        /// </summary>
        private static void DrawBTopology(TopologyDiagram diagram)
        {
            #region Generate figure vertices

            var v = new PointF[]
            {
                diagram.Position(9.596f, 8.076f), diagram.Position(9.596f, 6.076f), diagram.Position(15.958f, 0.775f), diagram.Position(19.404f, 1.924f), diagram.Position(19.404f, 3.924f), diagram.Position(13.042f, 9.225f), diagram.Position(13.042f, 7.225f),
                diagram.Position(10, 6), diagram.Position(12.923f, 3.564f), diagram.Position(15.923f, 4.564f), diagram.Position(13, 7),
                diagram.Position(11.714f, 6.571f), diagram.Position(12.923f, 5.564f), diagram.Position(14.209f, 5.993f),
                diagram.Position(13.077f, 3.436f), diagram.Position(16, 1), diagram.Position(19, 2), diagram.Position(16.077f, 4.436f),
                diagram.Position(14.791f, 4.007f), diagram.Position(16, 3), diagram.Position(17.286f, 3.429f)
            };

            #endregion

            diagram.Graphics.FillPolygon(diagram.FaceFill[0].Darken(0.1f), new PointF[] { v[7], v[8], v[12], v[11] });
            diagram.Graphics.FillPolygon(diagram.FaceFill[0].Darken(0.1f), new PointF[] { v[14], v[15], v[19], v[18] });
            diagram.Graphics.FillPolygon(diagram.FaceFill[0].Darken(0.1f), new PointF[] { v[5], v[6], v[3], v[4] });
            diagram.Graphics.FillPolygon(diagram.FaceFill[0], new PointF[] { v[0], v[1], v[6], v[5] });
            diagram.Graphics.FillPolygon(diagram.FaceFill[0], new PointF[] { v[8], v[9], v[13], v[12] });
            diagram.Graphics.FillPolygon(diagram.FaceFill[0], new PointF[] { v[15], v[16], v[20], v[19] });

            using (var gp = new GraphicsPath())
            {
                // CloseFigure after each quad makes three separate subpaths, so one FillPath call
                // fills all three without joining them.
                gp.AddLines(v[1], v[2], v[3], v[6]); gp.CloseFigure();
                gp.AddLines(v[7], v[8], v[9], v[10]); gp.CloseFigure();
                gp.AddLines(v[14], v[15], v[16], v[17]); gp.CloseFigure();
                diagram.Graphics.FillPath(diagram.FaceFill[0].Lighten(0.5f), gp);
            }

            using (var ep = new Pen(diagram.EdgeFill[0], diagram.Thickness)
            {
                LineJoin = PenLineJoin.Round,
                LineCap = PenLineCap.Round
            })
            {
                // Returning to v[0] closes the six-point outer outline. The four two-segment
                // strokes that follow draw inner creases only.
                diagram.Graphics.DrawLines(ep, v[0], v[1], v[2], v[3], v[4], v[5], v[0]);
                diagram.Graphics.DrawLines(ep, v[11], v[12], v[13]);
                diagram.Graphics.DrawLines(ep, v[18], v[19], v[20]);
                diagram.Graphics.DrawLines(ep, v[7], v[10], v[9]);
                diagram.Graphics.DrawLines(ep, v[14], v[17], v[16]);
            }
        }


        /// <summary>
        /// Makes face 1 transparent, hides edge 3, and adds an edge d from vertex 1 to a new
        /// crimson vertex 3 at (14, 1). A dashed crimson circle is drawn around that vertex.
        /// </summary>
        [Painter("TopologicalOpenLoopFault")]
        private static void TopologicalOpenLoopFault(string path)
        {
            var diagram = new TopologyDiagram(100);
            PointF v9 = diagram.Position(14, 1);

            diagram.FaceFill[1] = Colors.Transparent;
            diagram.EdgeFill[3] = Colors.Transparent;
            diagram.EdgeText[3] = Colors.Transparent;
            diagram.DrawFaces();
            using (var gp = new GraphicsPath())
            {
                // The first subpath goes through v9 and vertices 3, 4 and 2 and is closed. The arc
                // edge 6 forms a second closed subpath, and both are filled with face 0's colour.
                gp.AddLines(diagram.Vertex(1), v9, diagram.Vertex(3), diagram.Vertex(4), diagram.Vertex(2));
                gp.CloseFigure();
                gp.AddArc(diagram.ArcEdge(6));
                gp.CloseFigure();
                diagram.Graphics.FillPath(diagram.FaceFill[0], gp);
            }
            diagram.DrawEdges();
            diagram.DrawEdge(new LineF(diagram.Vertex(1), v9), diagram.EdgeFill[0], "d");
            diagram.VertexFill[3] = Colors.Crimson;
            diagram.VertexText[3] = Colors.Pink;
            diagram.DrawVertices();
            diagram.DrawVertexMarker(v9, Colors.Crimson, Colors.Pink, "3");
            using (var ep = new Pen(Colors.Crimson, diagram.Thickness))
            {
                ep.SetDash(2, 2);
                ep.LineCap = PenLineCap.Round;
                PointF center = diagram.Position(14.5f, 1.5f);
                // The radius is the on-image distance from the centre (14.5, 1.5) to v9 (14, 1),
                // scaled by 1.2. In grid units that distance is about 0.71, so with a uniform grid
                // the circle reaches about 0.85 units and encloses v9 with a margin.
                diagram.Graphics.DrawCircle(ep, new CircleF(center, center.Distance(v9) * 1.2f));
            }
            diagram.Graphics.Dispose();
            diagram.Bitmap.Save(path);
            diagram.Bitmap.Dispose();
        }


        /// <summary>
        /// Hides edge labels, highlights face 2 in pink, and draws two trails of arrow pointers.
        /// The green trail enters along y = 2.25, turns down at x = 14.75 and leaves along y =
        /// 7.75. The crimson trail arcs in from the right, runs down at x = 15.25 and arcs back
        /// out.
        /// </summary>
        [Painter("TopologicalLoopOrientationFault")]
        private static void TopologicalLoopOrientationFault(string path)
        {
            var diagram = new TopologyDiagram(100);
            diagram.EdgeText.SetAll(Colors.Transparent);
            diagram.FaceFill[2] = Colors.Pink;
            diagram.FaceText[2] = Colors.Crimson;
            diagram.DrawFaces();
            diagram.DrawEdges();
            diagram.DrawVertices();

            // Closes over diagram. Pointer size is ten times the edge thickness, and the last
            // argument is 0.55 of that size, negated.
            void DrawPointer(float x, float y, int angle, float opacity)
            {
                Color opaque = diagram.EdgeFill[0].WithA(opacity);
                PointF position = diagram.Position(x, y);
                diagram.Graphics.DrawPointer(opaque, position, diagram.Thickness * 10, angle, -diagram.Thickness * 10 * 0.55f);
            }

            // Opacity rises 0.2, 0.4, 0.6, 0.8, 1 across the first five pointers, so the trail
            // fades in; the last five mirror this to fade out.
            DrawPointer(12, 2.25f, 0, 0.2f);
            DrawPointer(12.5f, 2.25f, 0, 0.4f);
            DrawPointer(13, 2.25f, 0, 0.6f);
            DrawPointer(13.5f, 2.25f, 0, 0.8f);
            DrawPointer(14, 2.25f, 0, 1);
            // 0 / 2 is integer division and yields 0, so x stays 14.5 and y stays 2.5 at this 45°
            // corner pointer.
            DrawPointer(14.5f + 0 / 2, 2.5f - 0 / 2, 45, 1);
            // The column pointers are shifted 0.25 right and 0.5 down from the listed base. For
            // example, 14.5 + 0.25 and 3 + 0.5 give (14.75, 3.5), one step below the first.
            DrawPointer(14.5f + 0.25f, 2.5f + 0.5f, 90, 1);
            DrawPointer(14.5f + 0.25f, 3 + 0.5f, 90, 1);
            DrawPointer(14.5f + 0.25f, 3.5f + 0.5f, 90, 1);
            DrawPointer(14.5f + 0.25f, 4 + 0.5f, 90, 1);
            DrawPointer(14.5f + 0.25f, 4.5f + 0.5f, 90, 1);
            DrawPointer(14.5f + 0.25f, 5 + 0.5f, 90, 1);
            DrawPointer(14.5f + 0.25f, 5.5f + 0.5f, 90, 1);
            DrawPointer(14.5f + 0.25f, 6 + 0.5f, 90, 1);
            DrawPointer(14.5f + 0.25f, 6.5f + 0.5f, 90, 1);
            DrawPointer(14.5f + 0 / 2, 7.5f + 0 / 2, 45 + 90, 1);
            DrawPointer(14, 7.75f, 180, 1);
            DrawPointer(13.5f, 7.75f, 180, 0.8f);
            DrawPointer(13, 7.75f, 180, 0.6f);
            DrawPointer(12.5f, 7.75f, 180, 0.4f);
            DrawPointer(12, 7.75f, 180, 0.2f);

            // Identical to DrawPointer except for the colour: crimson with the given opacity
            // instead of edge 0's colour.
            void DrawInversePointer(float x, float y, int angle, float opacity)
            {
                Color opaque = Colors.Crimson.WithA(opacity);
                PointF position = diagram.Position(x, y);
                diagram.Graphics.DrawPointer(opaque, position, diagram.Thickness * 10, angle, -diagram.Thickness * 10 * 0.55f);
            }

            // The three fading pointers step their angle from 225 to 205 while moving left,
            // approximating a curved approach before the 135° corner.
            DrawInversePointer(16.924f, 3.035f, 225, 0.2f);
            DrawInversePointer(16.511f, 2.702f, 215, 0.5f);
            DrawInversePointer(16.058f, 2.462f, 205, 0.7f);
            DrawInversePointer(15.5f, 2.5f, 135, 1);
            // These pointers also use angle 90, so along the strip between x = 14.75 and 15.25
            // both trails point the same way.
            DrawInversePointer(15.25f, 3, 90, 1);
            DrawInversePointer(15.25f, 3.5f, 90, 1);
            DrawInversePointer(15.25f, 4, 90, 1);
            DrawInversePointer(15.25f, 4.5f, 90, 1);
            DrawInversePointer(15.25f, 5, 90, 1);
            DrawInversePointer(15.25f, 5.5f, 90, 1);
            DrawInversePointer(15.25f, 6, 90, 1);
            DrawInversePointer(15.25f, 6.5f, 90, 1);
            DrawInversePointer(15.25f, 7, 90, 1);
            DrawInversePointer(15.5f, 7.5f, 45, 1);
            // The exit angles −25, −35 and −45 mirror the entry angles 205, 215 and 225, so the
            // crimson trail curves back out symmetrically.
            DrawInversePointer(16.058f, 7.538f, -45 + 20, 0.7f);
            DrawInversePointer(16.511f, 7.298f, -45 + 10, 0.5f);
            DrawInversePointer(16.924f, 6.965f, -45 + 0, 0.2f);

            diagram.Graphics.Dispose();
            diagram.Bitmap.Save(path);
            diagram.Bitmap.Dispose();
        }
    }
}
