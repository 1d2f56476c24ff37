using System;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Documentation
{
    internal static partial class Painter
    {
        /// <summary>
        /// Builds the base topology picture: 3 faces, 4 loops, 9 edges and 7 vertices, laid out on
        /// a 20 by 10 unit field. The arrays are sized to match the index switches below, and a
        /// larger index throws IndexOutOfRangeException. The caller must dispose Graphics before
        /// saving, and must dispose Bitmap afterwards. Copies of this struct share the same arrays,
        /// bitmap and graphics.
        /// </summary>
        private struct TopologyDiagram
        {
            private readonly int f;
            
            public readonly Color[] FaceFill;
            public readonly Color[] FaceText;
            public readonly string[] FaceId;

            public readonly Color[] LoopFill;
            public readonly Color[] LoopText;
            public readonly string[] LoopId;

            public readonly Color[] EdgeFill;
            public readonly Color[] EdgeText;
            public readonly string[] EdgeId;

            public readonly Color[] VertexFill;
            public readonly Color[] VertexText;
            public readonly string[] VertexId;

            public TopologyDiagram(int factor)
            {
                // f is the number of pixels per diagram unit. All positions are multiplied by it.
                f = factor;
                var blue = Color.FromArgb(165, 180, 255, 255);
                Thickness = 4;

                var font = StandardFonts.Mono(FontSize.Normal, FontStyle.Bold);
                // The font size is a quarter of a unit.
                font = font.Resize(factor * 0.25f);
                Font = font;
                
                // ExamplePadding is 10, which gives a field 20 units wide and 10 units tall.
                Bitmap = new Bitmap(factor * 20, factor * ExamplePadding, PixelFormat.Format32bppRgba);
                Graphics = new Graphics(Bitmap);
                Graphics.Clear();
                
                FaceFill = ArrayEx.Create(blue, 3);
                FaceText = ArrayEx.Create(Colors.Navy, 3);
                FaceId = "ABC".ToStringArray();

                LoopFill = ArrayEx.Create(blue.Lighten(0.8f), 4);
                LoopText = ArrayEx.Create(blue.Lighten(0.8f), 4);
                LoopId = "αβγδ".ToStringArray();

                // Edges 0 to 5 are straight lines (LineEdge) and edges 6 to 8 are arcs (ArcEdge).
                // DrawEdges relies on this split.
                EdgeFill = ArrayEx.Create(Colors.Navy, 9);
                EdgeText = ArrayEx.Create(Colors.Navy, 9);
                EdgeId = "abcdefghi".ToStringArray();
                
                VertexFill = ArrayEx.Create(Colors.Navy, 7);
                VertexText = ArrayEx.Create(Colors.Lavender, 7);
                VertexId = "0123456".ToStringArray();
            }

            public Font Font { get; }
            
            public Bitmap Bitmap { get; }
            
            public Graphics Graphics { get; }

            public float Thickness { get; set; }

            public PointF Vertex(int index)
            {
                switch (index)
                {
                    case 0: return new PointF(f * 2, f * 5);
                    case 1: return new PointF(f * 7, f * 2);
                    case 2: return new PointF(f * 7, f * 8);
                    case 3: return new PointF(f * 15, f * 2);
                    case 4: return new PointF(f * 15, f * 8);
                    // Vertex 5 lies on the arc of edge 6 at 45 degrees, which is that arc's
                    // starting angle.
                    case 5: return ArcEdge(6).PointAt(45);
                    case 6: return new PointF(f * 18, f * 5);
                    default: throw new IndexOutOfRangeException();
                }
            }

            public LineF LineEdge(int index)
            {
                switch (index)
                {
                    case 0: return new LineF(Vertex(0), Vertex(1));
                    case 1: return new LineF(Vertex(2), Vertex(0));
                    case 2: return new LineF(Vertex(2), Vertex(1));
                    case 3: return new LineF(Vertex(1), Vertex(3));
                    case 4: return new LineF(Vertex(4), Vertex(2));
                    case 5: return new LineF(Vertex(3), Vertex(4));
                    default: throw new IndexOutOfRangeException();
                }
            }

            public ArcF ArcEdge(int index)
            {
                switch (index)
                {
                    // Edge 6 is a full circle of radius 1 unit starting at 45 degrees, which forms
                    // the inner hole of face B. Edges 7 and 8 are the two quarter arcs that bulge
                    // face C out to the right.
                    case 6: return new ArcF(new PointF(f * 12, f * 5), f, 45, 360);
                    case 7: return new ArcF(new PointF(f * 15, f * 5), f * 3, -90, 90);
                    case 8: return new ArcF(new PointF(f * 15, f * 5), f * 3, 0, 90);
                    default: throw new IndexOutOfRangeException();
                }
            }

            public GraphicsPath Face(int index)
            {
                var path = new GraphicsPath();
                switch (index)
                {
                    case 0:
                        // The triangle ends at the start of line 1, which is vertex 2. Closing the
                        // figure returns to vertex 0.
                        path.AddLines(LineEdge(0).Start, LineEdge(0).End, LineEdge(1).Start);
                        break;
                    case 1:
                        path.AddLines(LineEdge(3).Start, LineEdge(3).End, LineEdge(4).Start, LineEdge(4).End);
                        path.AddArc(ArcEdge(6));
                        break;
                    case 2:
                        // Line 5 is traced from its end to its start so the outline continues
                        // without a break into arcs 7 and 8.
                        path.AddLine(LineEdge(5).End, LineEdge(5).Start);
                        path.AddArc(ArcEdge(7));
                        path.AddArc(ArcEdge(8));
                        break;
                    default: throw new IndexOutOfRangeException();
                }
                
                path.CloseFigure();
                return path;
            }

            /// <summary>
            /// Returns one or two path pieces for a loop. Loops that pass a vertex are split so
            /// that a gap is left around it.
            /// </summary>
            public GraphicsPath[] Loop(int index)
            {
                GraphicsPath a = null;
                GraphicsPath b = null;

                // g insets a loop from its edges, and h is the corner radius allowance used by the
                // tangent arcs.
                float g = f * 0.35f;
                float h = f * 0.85f;
                
                switch (index)
                {
                    case 0:
                        var ll0 = new LineF(f * 4.944f, f * 3.642f, f * 5.893f, f * 3.073f);
                        var ll1 = new LineF(f * 7 - g, f * 3.501f, f * 7 - g, f * 5 - g);
                        var ll2 = new LineF(f * 7 - g, f * 5 + g, f * 7 - g, f * 6.499f);
                        var ll3 = new LineF(f * 5.893f, f * 6.927f, f * 3.395f, f * 5.429f);
                        var ll4 = new LineF(f * 3.395f, f * 4.571f, f * 4.344f, f * 4.002f);

                        var aa0 = ArcF.CreateThreePoint(ll0.End, new PointF(f * 6.15f, f * 3), ll1.Start);
                        var aa1 = ArcF.CreateThreePoint(ll2.End, new PointF(f * 6.15f, f * 7), ll3.Start);
                        var aa2 = ArcF.CreateThreePoint(ll3.End, new PointF(f * 3.15f, f * 5), ll4.Start);

                        a = new GraphicsPath();
                        a.AddLine(ll0);
                        a.AddArc(aa0);
                        a.AddLine(ll1);
                        b = new GraphicsPath();
                        b.AddLine(ll2);
                        b.AddArc(aa1);
                        b.AddLine(ll3);
                        b.AddArc(aa2);
                        b.AddLine(ll4);
                        break;
                    case 1:
                        var lr0 = new LineF(f * 7 + g, f * 5 - g, f * 7 + g, f * 2 + h);
                        var lr1 = new LineF(f * 7 + h, f * 2 + g, f * 15 - h, f * 2 + g);
                        var lr2 = new LineF(f * 15 - g, f * 2 + h, f * 15 - g, f * 8 - h);
                        var lr3 = new LineF(f * 15 - h, f * 8 - g, f * 7 + h, f * 8 - g);
                        var lr4 = new LineF(f * 7 + g, f * 8 - h, f * 7 + g, f * 5 + g);

                        var ar0 = ArcF.CreateTangent(lr0.End, lr1.Start, new SizeF(0, -1));
                        var ar1 = ArcF.CreateTangent(lr1.End, lr2.Start, new SizeF(1, 0));
                        var ar2 = ArcF.CreateTangent(lr2.End, lr3.Start, new SizeF(0, 1));
                        var ar3 = ArcF.CreateTangent(lr3.End, lr4.Start, new SizeF(-1, 0));

                        a = new GraphicsPath();
                        a.AddLine(lr0);
                        a.AddArc(ar0);
                        a.AddLine(lr1);
                        a.AddArc(ar1);
                        a.AddLine(lr2);
                        a.AddArc(ar2);
                        a.AddLine(lr3);
                        a.AddArc(ar3);
                        a.AddLine(lr4);
                        break;
                    case 2:
                        a = new GraphicsPath();
                        a.AddArc(ArcF.CreateThreePoint(new PointF(f * 13.3f, f * 5 + g), new PointF(f * 11 - g, f * 5), new PointF(f * 13.3f, f * 5 - g)));
                        break;
                    case 3:
                        var ar = new[]
                        {
                            new PointF(f * 17.54f, f * 4.23f),
                            new PointF(f * 17.65f, f * 5),
                            new PointF(f * 16.05f, f * 7.43f),
                            new PointF(f * 15.56f, f * 7.38f),
                            new PointF(f * 15 + g, f * 6.97f),
                            new PointF(f * 15 + g, f * 5 + g),
                            new PointF(f * 15 + g, f * 5 - g),
                            new PointF(f * 15 + g, f * 3.03f),
                            new PointF(f * 15.56f, f * 2.62f),
                            new PointF(f * 16.05f, f * 2.57f),
                            new PointF(f * 16.74f, f * 3),
                            new PointF(f * 17.25f, f * 3.59f)
                        };
                        a = new GraphicsPath();
                        a.AddArc(ArcF.CreateThreePoint(ar[0], ar[1], ar[2]));
                        a.AddArc(ArcF.CreateThreePoint(ar[2], ar[3], ar[4]));
                        a.AddLine(ar[4], ar[5]);
                        
                        b = new GraphicsPath();
                        b.AddLine(ar[6], ar[7]);
                        b.AddArc(ArcF.CreateThreePoint(ar[7], ar[8], ar[9]));
                        b.AddArc(ArcF.CreateThreePoint(ar[9], ar[10], ar[11]));
                        break;
                    default: throw new IndexOutOfRangeException();
                }

                if (b is null)
                    return new[] { a };

                return new[] { a, b };
            }

            public void DrawFaces()
            {
                for (int i = 0; i < FaceId.Length; i++)
                {
                    using (GraphicsPath path = Face(i))
                        DrawFace(path, FaceFill[i], FaceText[i], FaceLabelPoint(i), FaceId[i]);
                }
            }

            private PointF FaceLabelPoint(int index)
            {
                switch (index)
                {
                    case 0: return new PointF(f * 5.5f, f * 5);
                    case 1: return new PointF(f * 9.5f, f * 5);
                    case 2: return new PointF(f * 16.5f, f * 5);
                    default: throw new IndexOutOfRangeException();
                }
            }

            public void DrawFace(GraphicsPath face, Color fill, Color text, PointF label, string code)
            {
                Graphics.FillPath(fill, face);
                
                // Face labels use a font 1.5 times the base size. This temporary font is disposed
                // after each label.
                using (Font f = new Font(Font.Typeface, Font.Size * 1.5f))
                    Graphics.DrawCenteredText(label, f, text, code);
            }

            public void DrawLoops()
            {
                for (int i = 0; i < LoopId.Length; i++)
                {
                    GraphicsPath[] paths = Loop(i);
                    using (Pen pen = new Pen(LoopFill[i], Thickness))
                    {
                        pen.SetDash(2, 2);
                        DrawLoop(paths, pen, LoopText[i], LoopLabelPoint(i), LoopId[i]);
                    }
                }
            }
            
            private PointF LoopLabelPoint(int index)
            {
                switch (index)
                {
                    case 0: return new PointF(f * 4.64f, f * 3.82f);
                    case 1: return new PointF(f * 7.35f, f * 5f);
                    case 2: return new PointF(f * 13.34f, f * 5f);
                    case 3: return new PointF(f * 17.39f, f * 3.91f);
                    default: throw new IndexOutOfRangeException();
                }
            }

            public void DrawLoop(GraphicsPath[] loops, Pen pen, Color text, PointF label, string code)
            {
                foreach (GraphicsPath l in loops)
                    Graphics.DrawPath(pen, l);

                Graphics.DrawCenteredText(label, Font, text, code);
            }

            public void DrawEdges()
            {
                // Lines 0 to 5 first, then arcs from index 6 to the last edge id.
                for (int i = 0; i < 6; i++)
                    DrawEdge(LineEdge(i), EdgeFill[i], EdgeText[i], EdgeId[i]);

                for (int i = 6; i < EdgeId.Length; i++)
                    DrawEdge(ArcEdge(i), EdgeFill[i], EdgeText[i], EdgeId[i]);
            }

            public void DrawEdge(LineF edge, Color fill, string code)
            {
                DrawEdge(edge, fill, fill, code);
            }
            
            public void DrawEdge(LineF edge, Color fill, Color text, string code)
            {
                using (Pen pen = new Pen(fill, Thickness))
                    DrawEdge(edge, pen, text, code);
            }
            
            public void DrawEdge(LineF edge, Pen pen, Color text, string code)
            {
                Graphics.DrawLine(pen, edge);
                // The label sits at the middle of the edge. The pointer follows the direction from
                // start to end.
                DrawEdgeMarker(edge.PointAt(0.5f), new SizeF(edge.TangentX, edge.TangentY), text, code);
            }

            public void DrawEdge(ArcF edge, Color fill, string code)
            {
                DrawEdge(edge, fill, fill, code);
            }
            
            public void DrawEdge(ArcF edge, Color fill, Color text, string code)
            {
                using (Pen pen = new Pen(fill, Thickness))
                    DrawEdge(edge, pen, text, code);
            }
            
            public void DrawEdge(ArcF edge, Pen pen, Color text, string code)
            {
                Graphics.DrawArc(pen, edge);
                // The label point is halfway through the arc's sweep. The tangent there gives the
                // direction of travel.
                DrawEdgeMarker(edge.PointAt(edge.Start + 0.5f * edge.Sweep), edge.TangentAt(edge.Start + 0.5f * edge.Sweep), text, code);
            }

            public void DrawEdgeMarker(PointF point, SizeF tangent, Color colour, string code)
            {
                // Negating the height makes the angle measured with y pointing up. The following
                // line converts it to degrees with the sign flipped for the y-down screen.
                double r = System.Math.Atan2(-tangent.Height, tangent.Width);
                r *= -180 / System.Math.PI;
                
                // The label is offset 0.3 units perpendicular to the edge, rotated 90 degrees from
                // the pointer direction.
                PointF ip = new PointF(f * 0.3f, 0);
                ip.Rotate((float)r - 90);
                ip = ip.Move(point.X, point.Y);
                
                Graphics.DrawPointer(colour, point, f * 0.5f, (float)r, f * -0.25f);
                Graphics.DrawCenteredText(ip, Font, colour, code);
            }

            public void DrawVertices()
            {
                for (int i = 0; i < VertexId.Length; i++)
                    DrawVertexMarker(i);
            }

            public void DrawVertexMarker(int index)
            {
                DrawVertexMarker(Vertex(index), VertexFill[index], VertexText[index], VertexId[index]);
            }

            public void DrawVertexMarker(PointF point, Color dot, Color text, string code)
            {
                // The vertex dot has a radius of 0.2 units. Its text is centred on the dot.
                Graphics.FillCircle(dot, new CircleF(point, f * 0.2f));
                Graphics.DrawCenteredText(point, Font, text, code);
            }

            public PointF Position(float x, float y) => new PointF(f * x, f * y);
        }
    }
}
