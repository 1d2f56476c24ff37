/*
 * Runs an interactive Rhino command-line session that collects curves. Depending on the
 * CurvePickerTypes flags, the user either picks existing curves, Brep or SubD edges and polycurve
 * segments, or draws lines, polylines, triangles, rectangles, circles and arcs. Get loops over a
 * GetObject prompt. A picked object is copied into _items with Rhino id metadata in _metas. A
 * chosen option hands off to a Get* drawing loop, which adds shapes with null metadata and
 * previews them through _display. ToTree or ToCurveTree then turns the two parallel lists into a
 * one-branch tree, and Dispose removes the preview.
 */
using System;
using System.Collections.Generic;

using Eto.Drawing;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Grasshopper.Types.Shapes;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Commands = Rhino.Commands;

namespace Grasshopper.Parameters.Pickers
{
    /// <summary>
    /// Recreates classic Rhino curve picking behaviour.
    /// </summary>
    public sealed class CurvePicker : IDisposable
    {
        #region Private fields

        /// <summary>
        /// Viewport preview of shapes the user has drawn so far; it is filled by the Get* drawing
        /// loops and cleared in Dispose.
        /// </summary>
        private readonly CustomDisplay _display;
        /// <summary>
        /// Holds a mix of Curve copies and boxed geometry structs (Line, Polyline, Triangle,
        /// Rectangle3d, Circle, Arc); every add is paired with one add to _metas, so both lists
        /// stay the same length and index-aligned.
        /// </summary>
        private readonly List<object> _items = new List<object>();
        /// <summary>
        /// Metadata matching _items by index: a Rhino object id (plus a component index for edges
        /// and segments) for picked geometry, null for drawn shapes.
        /// </summary>
        private readonly List<MetaData> _metas = new List<MetaData>();

        #endregion Private fields

        /// <summary>
        /// Initialises a new instance of the <see cref="CurvePicker"/> class.
        /// </summary>
        /// <param name="allowMultiple">If true, allow the user to select more than one curve.</param>
        /// <param name="types">Curve Picker Types</param>
        public CurvePicker(bool allowMultiple, CurvePickerTypes types = CurvePickerTypes.All)
        {
            Types = types;
            AllowMultiple = allowMultiple;
            // The display is created once here and reused across every Get call until Dispose.
            _display = new CustomDisplay(AllowMultiple);
        }

        #region Public methods

        /// <inheritdoc />
        public void Dispose()
        {
            // The preview is switched off and emptied before disposal, and the active document is
            // then redrawn so the drawn shapes vanish from the viewports.
            _display.Enabled = false;
            _display.Clear();
            _display.Dispose();
            RhinoDoc.ActiveDoc.Redraw(true, true, true, false);
        }

        #endregion Public methods

        #region Public properties

        /// <summary>
        /// Gets the default text to use as the command line prompt.
        /// </summary>
        // ReSharper disable once IdentifierTypo
        public string DefaultPrompt
        {
            get
            {
                // Builds the verb from the enabled flags: picking verbs for existing objects,
                // drawing verbs for the shape options, joined by " or " only when both are
                // present.
                string pickPrompt = string.Empty;
                if (SupportsCurveObjects || SupportsEdgeObjects)
                    pickPrompt = "pick";

                string drawPrompt = string.Empty;
                if (SupportsLines || SupportsPolylines || SupportsTriangles || SupportsRectangles || SupportsCircles || SupportsArcs)
                    drawPrompt = "draw";

                string orPrompt = string.Empty;
                if (!string.IsNullOrEmpty(pickPrompt) && !string.IsNullOrEmpty(drawPrompt))
                    orPrompt = " or ";

                // Example: Curves and Lines enabled with AllowMultiple true gives "pick or draw"
                // before sentence casing, followed by "one or more curves to reference."
                string verbPrompt = Prose.ToSentenceCase($"{pickPrompt}{orPrompt}{drawPrompt}");
                string objectPrompt = AllowMultiple ? "one or more curves" : "a curve";

                return $"{verbPrompt} {objectPrompt} to reference.";
            }
        }

        /// <summary>
        /// Gets or sets the text to use as the command line prompt.
        /// </summary>
        public string Prompt { get; set; }

        /// <summary>
        /// Gets a value indicating whether multiple curves can be selected.
        /// </summary>
        public bool AllowMultiple { get; }

        /// <summary>
        /// Gets the curve picking types that are enabled.
        /// </summary>
        // ReSharper disable once IdentifierTypo
        public CurvePickerTypes Types { get; }

        /// <summary>
        /// Gets a value indicating whether existing curve objects can be picked.
        /// </summary>
        private bool SupportsCurveObjects => Types.HasFlag(CurvePickerTypes.Curves);

        /// <summary>
        /// Gets a value indicating whether existing edge objects can be picked.
        /// </summary>
        private bool SupportsEdgeObjects => Types.HasFlag(CurvePickerTypes.Edges);

        /// <summary>
        /// Gets a value indicating whether lines can be picked.
        /// </summary>
        private bool SupportsLines => Types.HasFlag(CurvePickerTypes.Lines);

        /// <summary>
        /// Gets a value indicating whether polylines can be picked.
        /// </summary>
        // ReSharper disable once IdentifierTypo
        private bool SupportsPolylines => Types.HasFlag(CurvePickerTypes.Polylines);

        /// <summary>
        /// Gets a value indicating whether triangles can be picked.
        /// </summary>
        private bool SupportsTriangles => Types.HasFlag(CurvePickerTypes.Triangles);

        /// <summary>
        /// Gets a value indicating whether rectangles can be picked.
        /// </summary>
        private bool SupportsRectangles => Types.HasFlag(CurvePickerTypes.Rectangles);

        /// <summary>
        /// Gets a value indicating whether circles can be picked.
        /// </summary>
        private bool SupportsCircles => Types.HasFlag(CurvePickerTypes.Circles);

        /// <summary>
        /// Gets a value indicating whether arcs can be picked.
        /// </summary>
        private bool SupportsArcs => Types.HasFlag(CurvePickerTypes.Arcs);

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Prompts the user for curve picking.
        /// </summary>
        /// <returns>True if at least 1 curve was collected.</returns>
        public bool Get()
        {
            // Each pass either ends the call (Enter, cancel, or picked objects) or runs a drawing
            // option and loops; the loop condition keeps multiple mode prompting and stops single
            // mode once any item exists.
            do
            {
                // A fresh GetObject is built on each pass, so the prompt can gain the Enter hint
                // once items have been collected.
                GetObject go = new GetObject();
                string prompt = Prompt ?? DefaultPrompt;
                if (AllowMultiple && _items.Count > 0) prompt += " Or press Enter to accept the current curves.";

                go.SetCommandPrompt(prompt);
                // Accepting nothing lets Enter finish the call, returning whether anything was
                // collected.
                go.AcceptNothing(true);
                go.EnablePreSelect(true, true);

                // The geometry filter is combined from the flags; with neither Curves nor Edges
                // set it stays None and only the drawing options remain useful.
                ObjectType force = ObjectType.None;
                if (SupportsCurveObjects)
                    force |= ObjectType.Curve;
                if (SupportsEdgeObjects)
                    force |= ObjectType.EdgeFilter;
                go.GeometryFilter = force;

                // Options are named in plural or singular to match AllowMultiple; both forms share
                // their first three letters, which the dispatch below relies on.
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

                // Show me the options!!!
                GetResult res = AllowMultiple ? go.GetMultiple(1, 0) : go.Get();
                // Enter with nothing selected returns true only if earlier drawing passes already
                // added items.
                if (res == GetResult.Nothing) return (_items.Count > 0);
                // A successful pick ends the call even in multiple mode, because GetMultiple (at
                // least one, no upper limit) returns all selected objects at once.
                if (res == GetResult.Object)
                {
                    foreach (ObjRef objRef in go.Objects())
                    {
                        ComponentIndex index = objRef.GeometryComponentIndex;
                        // The component index decides which piece of the object was picked;
                        // component types not listed in this switch are skipped.
                        switch (index.ComponentIndexType)
                        {
                            case ComponentIndexType.SubdEdge:
                                // The SubD is fetched from the document by id, and the edge is
                                // then found by the picked component index.
                                if (!(objRef.Document.Objects.Find(objRef.ObjectId)?.Geometry is SubD subdPicked)) continue;

                                SubDEdge subdEdge = subdPicked.Edges.Find(index.Index);
                                if (subdEdge == null) continue;

                                // The edge is converted to a NURBS curve; metadata records both
                                // the object id and the edge index.
                                _items.Add(subdEdge.ToNurbsCurve(true));
                                _metas.Add(MetaData.Empty.AddRhinoId(objRef.ObjectId, index.Index));
                                break;
                            // Trims and edges are both resolved through objRef.Edge(), so metadata
                            // stores the Brep edge index rather than the trim index.
                            case ComponentIndexType.BrepEdge:
                            case ComponentIndexType.BrepTrim:
                                BrepEdge brepEdge = objRef.Edge();
                                if (brepEdge == null) continue;

                                _items.Add(brepEdge.DuplicateCurve());
                                _metas.Add(MetaData.Empty.AddRhinoId(objRef.ObjectId, brepEdge.EdgeIndex));
                                break;
                            case ComponentIndexType.PolycurveSegment:
                                if (!(objRef.Document.Objects.Find(objRef.ObjectId)?.Geometry is Curve poly)) continue;

                                // The polycurve is split into its segments and the picked index
                                // selects one of them.
                                Curve segment = poly.DuplicateSegments()[index.Index];
                                if (segment == null) continue;

                                _items.Add(segment);
                                _metas.Add(MetaData.Empty.AddRhinoId(objRef.ObjectId, index.Index));
                                break;
                            case ComponentIndexType.InvalidType:
                            case ComponentIndexType.NoType:
                                Curve curve = objRef.Curve();
                                if (curve == null) continue;

                                // A whole curve object is duplicated, so the stored curve is a
                                // copy separate from the document object.
                                _items.Add(curve.DuplicateCurve());
                                _metas.Add(MetaData.Empty.AddRhinoId(objRef.ObjectId));
                                break;
                        }
                    }

                    // Returns false if every picked reference was skipped.
                    return (_items.Count > 0);
                }

                // Any other result, such as a cancel, ends the call.
                if (res != GetResult.Option) return false;

                // ReSharper disable once PossibleNullReferenceException
                string option = go.Option().EnglishName.Substring(0, 3).ToLowerInvariant();
                // Dispatch uses the lower-cased first three letters of the option's English name,
                // e.g. "Polylines" or "Polyline" both give "pol". The Get* return value is not
                // used here; the loop condition decides what happens next.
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
                }
            } while (AllowMultiple || _items.Count <= 0);

            // Reached when single mode leaves the loop after a drawing option has added an item.
            return true;
        }

        /// <summary>
        /// Adds a text dot to the active document at the mid-length point of every edge of a SubD
        /// object, labelled with the edge id; it does nothing if the id is not found or the object
        /// is not a SubD.
        /// </summary>
        private static void LabelSubdEdges(Guid id)
        {
            RhinoDoc rhino = RhinoDoc.ActiveDoc;
            RhinoObject rObj = rhino?.Objects.Find(id);
            if (rObj == null) return;

            if (rObj.Geometry is SubD subdObj)
            {
                foreach (SubDEdge subdEdge in subdObj.Edges)
                {
                    string edgeName = subdEdge.Id.ToString();

                    NurbsCurve curve = subdEdge.ToNurbsCurve(true);
                    Point3d midPt = curve.PointAtNormalizedLength(0.5);
                    rhino.Objects.AddTextDot(edgeName, midPt);
                }
            }
        }

        /// <summary>
        /// Draws lines one after another: each success is stored with null metadata and previewed,
        /// Enter returns the number drawn in this call, and any other result returns -1. In single
        /// mode it stops after one line.
        /// </summary>
        private int GetLines()
        {
            int count = 0;
            do
            {
                switch (RhinoGet.GetLine(out Line line))
                {
                    case Commands.Result.Success:
                        count++;
                        _items.Add(line);
                        _metas.Add(null);

                        // Each shape is added to the preview in blue with thickness 2, followed by
                        // a redraw, so earlier shapes stay visible while the next one is drawn.
                        _display.AddLine(line, OpenColor.Blue6.ToGdi(), 2);
                        RhinoDoc.ActiveDoc.Redraw(true, true, true, false);

                        break;

                    case Commands.Result.Nothing:
                        return count;

                    default:
                        return -1;
                }
            } while (AllowMultiple || count != 1);

            return count;
        }

        /// <summary>
        /// Same loop as GetLines, for polylines; the preview uses a NURBS conversion while _items
        /// keeps the Polyline struct.
        /// </summary>
        private int GetPolylines()
        {
            int count = 0;
            do
            {
                switch (RhinoGet.GetPolyline(out Polyline pline))
                {
                    case Commands.Result.Success:
                        count++;
                        _items.Add(pline);
                        _metas.Add(null);

                        _display.AddCurve(pline.ToNurbsCurve(), OpenColor.Blue6.ToGdi(), 2);
                        RhinoDoc.ActiveDoc.Redraw(true, true, true, false);

                        break;

                    case Commands.Result.Nothing:
                        return count;

                    default:
                        return -1;
                }
            } while (AllowMultiple || count != 1);

            return count;
        }

        /// <summary>
        /// Same loop as GetLines, for triangles drawn from three prompted points; the preview draws
        /// them as a closed polyline.
        /// </summary>
        private int GetTriangles()
        {
            int count = 0;
            do
            {
                switch (StandardPickers.GetTriangle(out Triangle tri, "Start of triangle base", "End of triangle base", "Third point of triangle"))
                {
                    case Commands.Result.Success:
                        count++;
                        _items.Add(tri);
                        _metas.Add(null);

                        _display.AddCurve(tri.ToPolyline().ToNurbsCurve(), OpenColor.Blue6.ToGdi(), 2);
                        RhinoDoc.ActiveDoc.Redraw(true, true, true, false);

                        break;

                    case Commands.Result.Nothing:
                        return count;

                    default:
                        return -1;
                }
            } while (AllowMultiple || count != 1);

            return count;
        }

        /// <summary>
        /// Same loop as GetLines, for rectangles built from the four returned corners.
        /// </summary>
        private int GetRectangles()
        {
            int count = 0;
            do
            {
                switch (RhinoGet.GetRectangle(out Point3d[] corners))
                {
                    case Commands.Result.Success:
                        count++;
                        // The plane starts at corner 0, with its X axis toward corner 1 and
                        // passing through corner 3; the rectangle spans from corner 0 to corner 2
                        // as the diagonal.
                        Rectangle3d rec = new Rectangle3d(new Plane(corners[0], corners[1], corners[3]), corners[0], corners[2]);
                        _items.Add(rec);
                        _metas.Add(null);

                        _display.AddCurve(rec.ToNurbsCurve(), OpenColor.Blue6.ToGdi(), 2);
                        RhinoDoc.ActiveDoc.Redraw(true, true, true, false);

                        break;

                    case Commands.Result.Nothing:
                        return count;

                    default:
                        return -1;
                }
            } while (AllowMultiple || count != 1);

            return count;
        }

        /// <summary>
        /// Same loop as GetLines, for circles; the preview draws the circle directly.
        /// </summary>
        private int GetCircles()
        {
            int count = 0;
            do
            {
                switch (RhinoGet.GetCircle(out Circle cir))
                {
                    case Commands.Result.Success:
                        count++;
                        _items.Add(cir);
                        _metas.Add(null);

                        _display.AddCircle(cir, OpenColor.Blue6.ToGdi(), 2);
                        RhinoDoc.ActiveDoc.Redraw(true, true, true, false);

                        break;

                    case Commands.Result.Nothing:
                        return count;

                    default:
                        return -1;
                }
            } while (AllowMultiple || count != 1);

            return count;
        }

        /// <summary>
        /// Same loop as GetLines, for arcs; the preview draws the arc directly.
        /// </summary>
        private int GetArcs()
        {
            int count = 0;
            do
            {
                switch (RhinoGet.GetArc(out Arc arc))
                {
                    case Commands.Result.Success:
                        count++;
                        _items.Add(arc);
                        _metas.Add(null);

                        _display.AddArc(arc, OpenColor.Blue6.ToGdi(), 2);
                        RhinoDoc.ActiveDoc.Redraw(true, true, true, false);

                        break;

                    case Commands.Result.Nothing:
                        return count;

                    default:
                        return -1;
                }
            } while (AllowMultiple || count != 1);

            return count;
        }

        /// <summary>
        /// Collect all curves picked using this curve picker, and turn it into a data tree.
        /// </summary>
        /// <returns>Data tree.</returns>
        public Tree<object> ToTree()
        {
            // Pairs each item with its metadata by index; this relies on _items and _metas being
            // the same length.
            Pear<object>[] pears = new Pear<object>[_items.Count];
            for (int i = 0; i < _items.Count; i++)
                pears[i] = new Pear<object>(_items[i], _metas[i]);

            // All items go into one twig placed at Paths.Zero, so the tree has a single branch in
            // collection order.
            return Garden.TreeFromTwigs(Paths.Zero, new[] { Garden.TwigFromPears(pears) });
        }

        /// <summary>
        /// Collect all curves picked using this curve picker, and turn it into a data tree.
        /// </summary>
        /// <returns>Data tree.</returns>
        // ReSharper disable once IdentifierTypo
        public Tree<Curve> ToCurveTree()
        {
            // Turns each stored value into a Curve: curves pass through, and each struct is
            // wrapped in its matching RhinoCommon curve type.
            Curve ToCurve(object value)
            {
                // Any Curve subtype, such as the NURBS edges or duplicated curves from picking, is
                // returned as is.
                if (typeof(Curve).IsAssignableFrom(value.GetType())) return (Curve)value;

                if (value is Line line) return new LineCurve(line);
                if (value is Polyline pline) return new PolylineCurve(pline);

                if (value is Triangle tri) return new PolylineCurve(tri.ToPolyline());
                if (value is Rectangle3d rec) return new PolylineCurve(rec.ToPolyline());
                if (value is Arc arc) return new ArcCurve(arc);
                if (value is Circle cir) return new ArcCurve(cir);

                // A value of any other type yields null here.
                return value as Curve;
            }

            // Same single-branch layout as ToTree, with each item converted to a Curve first.
            Pear<Curve>[] pears = new Pear<Curve>[_items.Count];
            for (int i = 0; i < _items.Count; i++)
                pears[i] = new Pear<Curve>(ToCurve(_items[i]), _metas[i]);

            return Garden.TreeFromTwigs(Paths.Zero, new[] { Garden.TwigFromPears(pears) });
        }

        #endregion Public methods
    }
}
