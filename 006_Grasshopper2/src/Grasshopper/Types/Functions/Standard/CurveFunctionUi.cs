/*
 * Edits a curve-backed function by exposing the control points of its curve, read as NURBS, as
 * draggable 2D grips. UpdateGrips rebuilds the grip list from the Curve property.
 * CreateFromArguments writes grip locations back into a NURBS curve, rebuilding it when the point
 * count differs, and stores the result as the new Curve. Menu commands pick a curve or edge from
 * the Rhino document, bake the current curve, or rebuild it at degree 1, 2 or 3. Each of these
 * replaces Curve, regenerates grips and then calls OnFunctionChanged, in that order.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using GrasshopperIO;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Input;
using Rhino.Runtime;

namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-0712-4b8f-9cb3-a26bccdf4802")]
    class CurveFunctionUi : FunctionUi<CurveFunction>
    {
        public CurveFunctionUi(CurveFunction function) : base(function, AbstractIcon.FromResource(typeof(CurveFunction)))
        {
            Curve = function.Curve;
            UpdateGrips();
        }

        /// <summary>
        /// Restores only the stored Curve; unlike the other constructor it does not call
        /// UpdateGrips here.
        /// </summary>
        public CurveFunctionUi(IReader reader) : base(reader)
        {
            Curve = reader.CommonObject("Curve") as Curve;
        }

        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.CommonObject("Curve", Curve);
        }

        protected override IEnumerable<Point2d[]> GraphSegments(FunctionGraphics graphics)
        {
            return base.GraphSegments(graphics);
        }

        public override void PopulateMenu(ContextMenu menu, Point2d coordinate, Argument parameter)
        {
            base.PopulateMenu(menu, coordinate, parameter);

            menu.AddSeparator();

            menu.AddItem(Cmd.Create("Pick new Curve", "Pick a new curve from the Rhino document.", PickCurveHandler));
            menu.AddItem(Cmd.Create("Bake current Curve", "Bake the current curve to the Rhino document.", BakeCurveHandler));

            SubMenuItem rebuild = new SubMenuItem() { Text = "Rebuild Curve" };

            // Each command is inserted at index 0, so later entries appear above earlier ones and
            // the degree 3 group, added last, sits at the top. Start values 2, 3 and 4 match the
            // d+1 control points a degree d NURBS curve needs at least. The Tag carries the point
            // count that the handlers read back.
            foreach (int n in 2.ArrayTo(10))
            {
                Command rebuild2 = Cmd.Create($"Degree 1, N={n}", $"Rebuild the curve with {n} control points.", RebuildDegree1Handler);
                rebuild.Items.Add(rebuild2, 0);
                rebuild2.Tag = n;
            }

            rebuild.Items.AddSeparator(0);

            foreach (int n in 3.ArrayTo(10))
            {
                Command rebuild2 = Cmd.Create($"Degree 2, N={n}", $"Rebuild the curve with {n} control points.", RebuildDegree2Handler);
                rebuild.Items.Add(rebuild2, 0);
                rebuild2.Tag = n;
            }

            rebuild.Items.AddSeparator(0);

            foreach (int n in 4.ArrayTo(10))
            {
                Command rebuild2 = Cmd.Create($"Degree 3, N={n}", $"Rebuild the curve with {n} control points.", RebuildDegree3Handler);
                rebuild.Items.Add(rebuild2, 0);
                rebuild2.Tag = n;
            }

            menu.Items.Add(rebuild);
        }

        /// <summary>
        /// If Rebuild yields null the current curve is kept, but grips are still regenerated and
        /// the change is still signalled.
        /// </summary>
        void RebuildDegree1Handler(object sender, EventArgs e)
        {
            if (sender is Command cmd)
            {
                Curve = Curve.Rebuild((int)cmd.Tag, 1, true) ?? Curve;
                UpdateGrips();
                OnFunctionChanged();
            }
        }
        void RebuildDegree2Handler(object sender, EventArgs e)
        {
            if (sender is Command cmd)
            {
                Curve = Curve.Rebuild((int)cmd.Tag, 2, true) ?? Curve;
                UpdateGrips();
                OnFunctionChanged();
            }
        }
        void RebuildDegree3Handler(object sender, EventArgs e)
        {
            if (sender is Command cmd)
            {
                Curve = Curve.Rebuild((int)cmd.Tag, 3, true) ?? Curve;
                UpdateGrips();
                OnFunctionChanged();
            }
        }

        /// <summary>
        /// Prompts for a curve or a brep edge. A plain curve is checked first and wins over an
        /// edge. Either one passes through CurveFunction.ProcessCurve before replacing Curve. A
        /// cancelled or failed pick changes nothing.
        /// </summary>
        void PickCurveHandler(object sender, EventArgs e)
        {
            if (RhinoGet.GetOneObject("Curve to convert into function.", false, ObjectType.Curve | ObjectType.EdgeFilter, out ObjRef objref) == Rhino.Commands.Result.Success)
            {

                if (null != objref.Curve())
                {
                    Curve = CurveFunction.ProcessCurve(objref.Curve());
                    UpdateGrips();
                    OnFunctionChanged();
                    return;
                }

                if (null != objref.Edge())
                {
                    Curve = CurveFunction.ProcessCurve(objref.Edge());
                    UpdateGrips();
                    OnFunctionChanged();
                    return;
                }
            }
        }

        /// <summary>
        /// Adds the current curve to the active document and leaves it as the only selected object.
        /// Does nothing when there is no active document.
        /// </summary>
        void BakeCurveHandler(object sender, EventArgs e)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            if (null != doc)
            {
                doc.Objects.UnselectAll();
                Guid id = doc.Objects.AddCurve(Curve);
                _ = doc.Objects.Select(id);
                doc.Redraw();
            }
        }

        Curve Curve { get; set; }

        public override bool CanInsertVector(Point2d location, out Point2d actualLocation)
        {
            return base.CanInsertVector(location, out actualLocation);
        }
        protected override bool CanRemoveVector(VectorArgument vector)
        {
            return base.CanRemoveVector(vector);
        }
        public override bool TryInsertVector(Point2d location)
        {
            return base.TryInsertVector(location);
        }
        public override bool TryRemoveVectors(VectorArgument[] vectors)
        {
            return base.TryRemoveVectors(vectors);
        }
        /// <summary>
        /// Draws the control polygon by joining each grip to the one before it, in orange when
        /// either end is selected. Any pair where one argument is not a vector is skipped.
        /// </summary>
        public override void DrawGripFlourishes(FunctionGraphics graphics)
        {
            base.DrawGripFlourishes(graphics);

            for (int v = 1; v < Arguments.VectorCount; v++)
            {
                if (Arguments[v - 1].AsVector(out var prv) && Arguments[v].AsVector(out var def))
                {
                    Color colour = Colour;
                    if (prv.Selected || def.Selected)
                    {
                        colour = Colors.DarkOrange;
                    }
                    graphics.DrawLine(prv.Location, def.Location, graphics.FlourishPen(colour));
                }
            }
        }

        /// <summary>
        /// Clears all arguments, then adds one grip per control point, indexed from 0, using only X
        /// and Y so Z is dropped. Curves that are not NURBS are converted first. Example: a degree
        /// 3 curve with 4 control points yields grips CP[0] to CP[3].
        /// </summary>
        void UpdateGrips()
        {
            Arguments.Clear();

            NurbsCurve nurbs = Curve as NurbsCurve;
            if (nurbs == null)
            {
                nurbs = Curve.ToNurbsCurve();
            }
            NurbsCurvePointList cp = nurbs.Points;
            for (int c = 0; c < cp.Count; c++)
            {
                Point2d location2d = new Point2d(cp[c].X, cp[c].Y);
                Nomen nomen = new Nomen($"CP[{c}]", $"{(c + 1).ToEnglishOrdinal()} nurbs control point.");
                Arguments.AddVector(c, int.MinValue, nomen, location2d, GripShape.OpenDisc, GripFlourish.LineFromParent);
            }
        }

        protected override CurveFunction CreateFromArguments()
        {
            // One 3D point per grip, in grip order, so grip c drives control point c.
            Point3d[] cp = new Point3d[Arguments.VectorCount];

            for (int c = 0; c < cp.Length; c++)
            {
                var point = Arguments[c].ToVector();
                cp[c] = point.To3d();
            }

            // When Curve is already NURBS it is duplicated, so Curve stays untouched until the
            // edit succeeds.
            NurbsCurve nurbs = (Curve as NurbsCurve)?.Duplicate() as NurbsCurve;
            if (nurbs == null)
            {
                nurbs = Curve.ToNurbsCurve();
            }

            // Example: 5 grips against a 4-point curve triggers Rebuild(5, degree, true), which
            // keeps the curve's own degree.
            if (nurbs.Points.Count != cp.Length)
            {
                nurbs = nurbs.Rebuild(cp.Length, nurbs.Degree, true);
            }

            // If the rebuild failed or gave the wrong count, the function falls back to the
            // unchanged Curve.
            if (nurbs == null || nurbs.Points.Count != cp.Length)
            {
                return new CurveFunction(Curve);
            }

            for (int c = 0; c < cp.Length; c++)
            {
                nurbs.Points.SetPoint(c, cp[c]);
            }

            // Saving the edited curve keeps later grip updates and storage in step with the
            // function just returned.
            Curve = nurbs;

            return new CurveFunction(nurbs);
        }
    }
}
