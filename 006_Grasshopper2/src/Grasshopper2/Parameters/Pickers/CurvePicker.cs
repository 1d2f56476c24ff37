using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Shapes;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Parameters.Pickers;

public sealed class CurvePicker : IDisposable
{
    public CurvePicker(bool allowMultiple, CurvePickerTypes types = CurvePickerTypes.All)
    {
        Types = types;
        AllowMultiple = allowMultiple;
        this._display = new CustomDisplay(AllowMultiple);
    }

    public void Dispose()
    {
        _display.Enabled = false;
        _display.Clear();
        _display.Dispose();
        RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
    }

    public string DefaultPrompt
    {
        get
        {
            string part1 = string.Empty;
            if (SupportsCurveObjects || SupportsEdgeObjects)
                part1 = "pick";
            string part2 = string.Empty;
            if (SupportsLines
                || SupportsPolylines
                || SupportsTriangles
                || SupportsRectangles
                || SupportsCircles
                || SupportsArcs)
            {
                part2 = "draw";
            }

            string part3 = string.Empty;
            if (!string.IsNullOrEmpty(part1) && !string.IsNullOrEmpty(part2))
                part3 = " or ";

            string first = Prose.ToSentenceCase(part1 + part3 + part2);
            string second = AllowMultiple ? "one or more curves" : "a curve";

            return first + " " + second + " to reference.";
        }
    }

    public string? Prompt { get; set; }

    public bool AllowMultiple { get; }
    public CurvePickerTypes Types { get; }

    bool SupportsCurveObjects => Types.HasFlag(CurvePickerTypes.Curves);
    bool SupportsEdgeObjects => Types.HasFlag(CurvePickerTypes.Edges);
    bool SupportsLines => Types.HasFlag(CurvePickerTypes.Lines);
    bool SupportsPolylines => Types.HasFlag(CurvePickerTypes.Polylines);
    bool SupportsTriangles => Types.HasFlag(CurvePickerTypes.Triangles);
    bool SupportsRectangles => Types.HasFlag(CurvePickerTypes.Rectangles);
    bool SupportsCircles => Types.HasFlag(CurvePickerTypes.Circles);
    bool SupportsArcs => Types.HasFlag(CurvePickerTypes.Arcs);

    public bool Get()
    {
        do
        {
            GetObject go = new GetObject();
            string prompt = Prompt ?? DefaultPrompt;
            if (AllowMultiple && _items.Count > 0)
                prompt += " Or press Enter to accept the current curves.";
            go.SetCommandPrompt(prompt);
            go.AcceptNothing(true);
            go.EnablePreSelect(true, true);
            ObjectType kind = 0;
            if (SupportsCurveObjects)
            {
                kind |= ObjectType.Curve;
            }
            if (SupportsEdgeObjects)
            {
                kind |= ObjectType.EdgeFilter;
            }
            go.GeometryFilter = kind;

            if (SupportsLines)
                go.AddOption(AllowMultiple ? "Lines" : "Line");
            if (SupportsPolylines)
                go.AddOption(AllowMultiple ? "Polylines" : "Polyline");
            if (SupportsTriangles)
                go.AddOption(AllowMultiple ? "Triangles" : "Triangle");
            if (SupportsRectangles)
                go.AddOption(AllowMultiple ? "Rectangles" : "Rectangle");
            if (SupportsCircles)
                go.AddOption(AllowMultiple ? "Circles" : "Circle");
            if (SupportsArcs)
                go.AddOption(AllowMultiple ? "Arcs" : "Arc");

            GetResult gr = AllowMultiple
                ? go.GetMultiple(minimumNumber: 1, maximumNumber: 0)
                : go.Get();

            if (gr == GetResult.Nothing)
            {
                return _items.Count > 0;
            }

            if (gr == GetResult.Cancel)
            {
                return false;
            }

            if (gr == GetResult.Object)
            {
                foreach (ObjRef objRef in go.Objects())
                {
                    ComponentIndex ci = objRef.GeometryComponentIndex;
                    switch (ci.ComponentIndexType)
                    {
                        case ComponentIndexType.SubdEdge:
                            {
                                var subd = objRef.Document!.Objects.Find(objRef.ObjectId)?.Geometry as SubD;
                                if (subd is null)
                                    continue;
                                SubDEdge? edge = subd.Edges.Find(ci.Index);
                                if (edge is null)
                                    continue;
                                _items.Add(edge.ToNurbsCurve(true));
                                _metas.Add(MetaData.Empty.AddRhinoId(objRef.ObjectId, ci.Index, objRef.Object().Attributes));

#if DEBUG
                                LabelSubdEdges(objRef.ObjectId);
#endif
                                break;
                            }
                        case ComponentIndexType.BrepEdge:
                        case ComponentIndexType.BrepTrim:
                            {
                                BrepEdge? edge = objRef.Edge();
                                if (edge is null)
                                    continue;
                                _items.Add(edge.DuplicateCurve());
                                _metas.Add(MetaData.Empty.AddRhinoId(objRef.ObjectId, edge.EdgeIndex, objRef.Object().Attributes));
                                break;
                            }
                        case ComponentIndexType.PolycurveSegment:
                            {
                                var curve = objRef.Document!.Objects.Find(objRef.ObjectId)?.Geometry as Curve;
                                if (curve is null)
                                    continue;
                                Curve[] segments = curve.DuplicateSegments();
                                Curve? segment = segments[ci.Index];
                                if (segment is null)
                                    continue;
                                _items.Add(segment);
                                _metas.Add(MetaData.Empty.AddRhinoId(objRef.ObjectId, ci.Index, objRef.Object().Attributes));
                                break;
                            }
                        case ComponentIndexType.InvalidType:
                        case ComponentIndexType.NoType:
                            {
                                Curve? curve = objRef.Curve();
                                if (curve is null)
                                    continue;
                                _items.Add(curve.DuplicateCurve());
                                _metas.Add(MetaData.Empty.AddRhinoId(objRef.ObjectId, objRef.Object().Attributes));
                                break;
                            }
                        default:
                            continue;
                    }
                }
                return _items.Count > 0;
            }

            if (gr == GetResult.Option)
            {
                string option = go.Option().EnglishName.Substring(0, 3).ToLowerInvariant();
                switch (option)
                {
                    case "lin":
                        GetLines();
                        break;
                    case "pol":
                        GetPolylines();
                        break;
                    case "tri":
                        GetTriangles();
                        break;
                    case "rec":
                        GetRectangles();
                        break;
                    case "cir":
                        GetCircles();
                        break;
                    case "arc":
                        GetArcs();
                        break;
                    default:
                        break;
                }
            }

            if (!AllowMultiple && _items.Count > 0)
                break;
        } while (true);

        return true;
    }

    static void LabelSubdEdges(Guid id)
    {
        RhinoDoc? doc = RhinoDoc.ActiveDoc;
        RhinoObject? obj = doc?.Objects.Find(id);
        if (obj is null)
            return;
        var subd = obj.Geometry as SubD;
        if (subd is not null)
        {
            foreach (SubDEdge edge in subd.Edges)
            {
                string text = edge.Id.ToString();
                Point3d p = edge.ToNurbsCurve(true).PointAtNormalizedLength(0.5);
                doc!.Objects.AddTextDot(text, p);
            }
        }
    }

    int GetLines()
    {
        int numItems = 0;
        do
        {
            Result gr = RhinoGet.GetLine(out Line line);
            if (gr == Result.Success)
            {
                numItems++;
                _items.Add(line);
                _metas.Add(null!);
                _display.AddLine(line, OpenColor.Blue6.ToGdi(), 2);
                RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
            }
            else if (gr == Result.Nothing)
            {
                return numItems;
            }
            else
                return -1;
        } while (AllowMultiple || numItems != 1);

        return numItems;
    }

    int GetPolylines()
    {
        int numItems = 0;
        do
        {
            Result gr = RhinoGet.GetPolyline(out Polyline poly);
            if (gr == Result.Success)
            {
                numItems++;
                _items.Add(poly);
                _metas.Add(null!);
                _display.AddCurve(poly.ToNurbsCurve(), OpenColor.Blue6.ToGdi(), 2);
                RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
            }
            else if (gr == Result.Nothing)
            {
                return numItems;
            }
            else
                return -1;
        } while (AllowMultiple || numItems != 1);

        return numItems;
    }

    int GetTriangles()
    {
        int numItems = 0;
        do
        {
            var result = StandardPickers.GetTriangle(out Triangle tri, "Start of triangle base", "End of triangle base", "Third point of triangle");

            if (result == Result.Success)
            {
                numItems++;
                _items.Add(tri);
                _metas.Add(null!);
                Polyline poly = tri.ToPolyline();
                _display.AddCurve(poly.ToNurbsCurve(), OpenColor.Blue6.ToGdi(), 2);
                RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
            }
            else if (result == Result.Nothing)
            {
                return numItems;
            }
            else
                return -1;
        } while (AllowMultiple || numItems != 1);

        return numItems;
    }

    int GetRectangles()
    {
        int numItems = 0;
        do
        {
            Result gr = RhinoGet.GetRectangle(out Point3d[] pts);
            if (gr == Result.Success)
            {
                numItems++;
                var rect = new Rectangle3d(new Plane(pts[0], pts[1], pts[3]), pts[0], pts[2]);
                _items.Add(rect);
                _metas.Add(null!);
                _display.AddCurve(rect.ToNurbsCurve(), OpenColor.Blue6.ToGdi(), 2);
                RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
            }
            else if (gr == Result.Nothing)
            {
                return numItems;
            }
            else
                return -1;
        } while (AllowMultiple || numItems != 1);

        return numItems;
    }

    int GetCircles()
    {
        int numItems = 0;
        do
        {
            Result gr = RhinoGet.GetCircle(out Circle circle);
            if (gr == Result.Success)
            {
                numItems++;
                _items.Add(circle);
                _metas.Add(null!);
                _display.AddCircle(circle, OpenColor.Blue6.ToGdi(), 2);
                RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
            }
            else if (gr == Result.Nothing)
            {
                return numItems;
            }
            else
                return -1;
        } while (AllowMultiple || numItems != 1);

        return numItems;
    }

    int GetArcs()
    {
        int numItems = 0;
        do
        {
            Result gr = RhinoGet.GetArc(out Arc arc);
            if (gr == Result.Success)
            {
                numItems++;
                _items.Add(arc);
                _metas.Add(null!);
                _display.AddArc(arc, OpenColor.Blue6.ToGdi(), 2);
                RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
            }
            else if (gr == Result.Nothing)
            {
                return numItems;
            }
            else
                return -1;
        } while (AllowMultiple || numItems != 1);

        return numItems;
    }

    public Tree<object> ToTree()
    {
        Pear<object>[] pear = new Pear<object>[_items.Count];
        for (int i = 0; i < _items.Count; i++)
        {
            pear[i] = Pear<object>.Create(_items[i], _metas[i]);
        }
        return Garden.TreeFromTwigs(Paths.Zero, new[] { Garden.TwigFromPears(pear) });
    }

    public Tree<Curve?> ToCurveTree()
    {
        static Curve? ToCurve(object value)
        {
            // ReSharper disable once InvertIf
            if (!typeof(Curve).IsAssignableFrom(value.GetType()))
            {
                switch (value)
                {
                    case Line line:
                        return new LineCurve(line);
                    case Polyline polyline:
                        return new PolylineCurve(polyline);
                    case Triangle tri:
                        return new PolylineCurve(tri.ToPolyline());
                    case Rectangle3d rect:
                        return new PolylineCurve(rect.ToPolyline());
                    case Arc arc:
                        return new ArcCurve(arc);
                    case Circle circle:
                        return new ArcCurve(circle);
                    default:
                        return value as Curve;
                }
            }
            return (Curve)value;
        }

        Pear<Curve?>[] pear = new Pear<Curve?>[_items.Count];
        for (int i = 0; i < _items.Count; i++)
        {
            pear[i] = Pear<Curve?>.Create(ToCurve(_items[i]!), _metas[i]);
        }
        return Garden.TreeFromTwigs(Paths.Zero, new[] { Garden.TwigFromPears(pear) });
    }

    readonly List<object?> _items = [];
    private readonly CustomDisplay _display;
    readonly List<MetaData?> _metas = [];
}
