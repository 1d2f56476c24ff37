/*
 * Sorts objects into CurveType categories by their exact runtime type, unpacks them into one of
 * seven typed out slots, and turns curve-like values into RhinoCommon curves and back.
 * CastOrConvert is the usual entry point: it calls IsCurve and, on a recognised type, the private
 * Cast; otherwise it falls back on Convert, which runs the conversion server over each target type
 * in turn. ToRhinoCurve wraps the lightweight structs in Curve objects with explicit domains and
 * hands unknown types to a curve assistant. Simplify goes the other way, reducing curve objects to
 * the lightest matching struct where it can.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Interop;
using Grasshopper.Doc;
using Grasshopper.UI;
using Grasshopper.Parameters.Pickers;
using Grasshopper.UI.Icon;

using GrasshopperIO;
using Grasshopper.Preview;
using Rhino.Geometry;
using Grasshopper.UI.Canvas;
using Rhino.Geometry.Intersect;
using Grasshopper.Types;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Shapes;
using Rhino;
using Conversion = Grasshopper.Types.Conversion;

namespace Grasshopper.Parameters.Standard
{
    /// <summary>
    /// Provides type checking, casting and conversion for curve-like data.
    /// </summary>
    public static class CurveBroker
    {
        #region type checking and conversion
        /// <summary>
        /// Handles are compared for exact equality, not assignability, so each one matches only its
        /// own type.
        /// </summary>
        static readonly RuntimeTypeHandle _linHandle = typeof(Line).TypeHandle;
        static readonly RuntimeTypeHandle _plnHandle = typeof(Polyline).TypeHandle;
        static readonly RuntimeTypeHandle _triHandle = typeof(Triangle).TypeHandle;
        static readonly RuntimeTypeHandle _recHandle = typeof(Rectangle3d).TypeHandle;
        static readonly RuntimeTypeHandle _cirHandle = typeof(Circle).TypeHandle;
        static readonly RuntimeTypeHandle _arcHandle = typeof(Arc).TypeHandle;
        static readonly RuntimeTypeHandle _crvHandle = typeof(Curve).TypeHandle;

        /// <summary>
        /// Concrete Curve subclasses are listed one by one because the exact comparison would not
        /// match them against the Curve handle; any Curve subclass missing from this list
        /// classifies as None.
        /// </summary>
        static readonly RuntimeTypeHandle _arcCurveHandle = typeof(ArcCurve).TypeHandle;
        static readonly RuntimeTypeHandle _lineCurveHandle = typeof(LineCurve).TypeHandle;
        static readonly RuntimeTypeHandle _polyCurveHandle = typeof(PolyCurve).TypeHandle;
        static readonly RuntimeTypeHandle _nurbsCurveHandle = typeof(NurbsCurve).TypeHandle;
        static readonly RuntimeTypeHandle _polylineCurveHandle = typeof(PolylineCurve).TypeHandle;

        /// <summary>
        /// Tests an object to see if it is a certain type of curve.
        /// This function does not convert the data types.
        /// </summary>
        public static CurveType IsCurve(object data)
        {
            // Null is reported as None, so the type lookup below never sees a null reference.
            if (data == null)
                return CurveType.None;

            // A boxed struct reports its own type here, so a boxed Line matches the Line handle.
            var type = data.GetType().TypeHandle;

            if (type.Equals(_linHandle)) return CurveType.Line;
            if (type.Equals(_plnHandle)) return CurveType.Polyline;
            if (type.Equals(_triHandle)) return CurveType.Triangle;
            if (type.Equals(_recHandle)) return CurveType.Rectangle;
            if (type.Equals(_cirHandle)) return CurveType.Circle;
            if (type.Equals(_arcHandle)) return CurveType.Arc;
            if (type.Equals(_crvHandle)) return CurveType.Curve;

            if (type.Equals(_arcCurveHandle)) return CurveType.Curve;
            if (type.Equals(_lineCurveHandle)) return CurveType.Curve;
            if (type.Equals(_polyCurveHandle)) return CurveType.Curve;
            if (type.Equals(_nurbsCurveHandle)) return CurveType.Curve;
            if (type.Equals(_polylineCurveHandle)) return CurveType.Curve;

            return CurveType.None;
        }

        /// <summary>
        /// Performs casting of different curve types.
        /// </summary>
        public static CurveType Cast(object data,
            out Line p2,
            out Triangle p3,
            out Rectangle3d p4,
            out Polyline pn,
            out Circle a360,
            out Arc ax,
            out Curve c)
        {
            // Classifies the object first, then fills the matching out slot through the private
            // overload.
            return Cast(data, IsCurve(data), out p2, out p3, out p4, out pn, out a360, out ax, out c);
        }

        /// <summary>
        /// Cast data of a known type.
        /// </summary>
        static CurveType Cast(object data, CurveType type,
            out Line p2,
            out Triangle p3,
            out Rectangle3d p4,
            out Polyline pn,
            out Circle a360,
            out Arc ax,
            out Curve c)
        {
            // Every out slot is reset first, so only the slot matching the returned type holds a
            // value and all others stay default or null.
            p2 = default(Line); pn = null; p3 = default(Triangle); p4 = default(Rectangle3d); ax = default(Arc); a360 = default(Circle); c = null;

            // Each case fills its own slot and jumps to the None case to return; None returns
            // without filling anything, and any other CurveType value throws.
            switch (type)
            {
                case CurveType.Line:
                    p2 = (Line)data;
                    goto case CurveType.None;
                case CurveType.Polyline:
                    pn = (Polyline)data;
                    goto case CurveType.None;
                case CurveType.Triangle:
                    p3 = (Triangle)data;
                    goto case CurveType.None;
                case CurveType.Rectangle:
                    p4 = (Rectangle3d)data;
                    goto case CurveType.None;
                case CurveType.Circle:
                    a360 = (Circle)data;
                    goto case CurveType.None;
                case CurveType.Arc:
                    ax = (Arc)data;
                    goto case CurveType.None;
                case CurveType.Curve:
                    c = (Curve)data;
                    goto case CurveType.None;

                case CurveType.None:
                    return type;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Performs conversion of curve types.
        /// </summary>
        public static CurveType Convert(object data,
            out Line p2,
            out Triangle p3,
            out Rectangle3d p4,
            out Polyline pn,
            out Circle a360,
            out Arc ax,
            out Curve c)
        {
            // All out slots start empty, so an object that no conversion accepts returns None with
            // nothing filled.
            c = null;
            p2 = default(Line); pn = null; p3 = default(Triangle); p4 = default(Rectangle3d); ax = default(Arc); a360 = default(Circle);

            // The candidate starts as the input itself and is shared by reference across every
            // conversion attempt below.
            var heap = data;

            // Merit starts at Zilch and is carried by reference through each call, so every
            // attempt is measured against the best result so far.
            Conversion.Merit merit = Conversion.Merit.Zilch;
            CurveType type = CurveType.None;

            // Attempts run in a fixed order: Line, Circle, Arc, Triangle, Rectangle, Polyline,
            // then Curve. The returned type names the last attempt that succeeded, while slots
            // filled by earlier successes keep their values.
            if (Conversion.ConversionServer.ConvertIfBetter<Line>(data, ref heap, ref merit))
            {
                p2 = (Line)heap;
                type = CurveType.Line;
            }

            if (Conversion.ConversionServer.ConvertIfBetter<Circle>(data, ref heap, ref merit))
            {
                a360 = (Circle)heap;
                type = CurveType.Circle;
            }

            if (Conversion.ConversionServer.ConvertIfBetter<Arc>(data, ref heap, ref merit))
            {
                ax = (Arc)heap;
                type = CurveType.Arc;
            }

            if (Conversion.ConversionServer.ConvertIfBetter<Triangle>(data, ref heap, ref merit))
            {
                p3 = (Triangle)heap;
                type = CurveType.Triangle;
            }

            if (Conversion.ConversionServer.ConvertIfBetter<Rectangle3d>(data, ref heap, ref merit))
            {
                p4 = (Rectangle3d)heap;
                type = CurveType.Rectangle;
            }

            if (Conversion.ConversionServer.ConvertIfBetter<Polyline>(data, ref heap, ref merit))
            {
                pn = (Polyline)heap;
                type = CurveType.Polyline;
            }

            if (Conversion.ConversionServer.ConvertIfBetter<Curve>(data, ref heap, ref merit))
            {
                c = (Curve)heap;
                type = CurveType.Curve;
            }

            return type;
        }

        /// <summary>
        /// Performs casting if available of conversion as a last ditch option.
        /// </summary>
        public static CurveType CastOrConvert(object data,
            out Line p2,
            out Triangle p3,
            out Rectangle3d p4,
            out Polyline pn,
            out Circle a360,
            out Arc ax,
            out Curve c)
        {
            // Casting needs an exact type match; conversion is tried only when IsCurve finds none.
            var type = IsCurve(data);

            if (type != CurveType.None)
                return Cast(data, type, out p2, out p3, out p4, out pn, out a360, out ax, out c);

            return Convert(data, out p2, out p3, out p4, out pn, out a360, out ax, out c);
        }

        #endregion

        #region RhinoLibCurves (LINQ)

        /// <summary>
        /// Converts an object into a RhinoCommon curve.
        /// </summary>
        public static Curve ToRhinoCurve(object datum)
        {
            // Null gives null, and an existing Curve is returned as the same instance.
            if (datum is null) return null;
            if (datum is Curve c) return c;

            switch (datum)
            {
                case Line line:
                    {
                        // The line is reparameterised to the unit interval, so parameter 0.5 lands
                        // at its midpoint.
                        var lineCurve = new LineCurve(line);
                        lineCurve.Domain = new Interval(0.0, 1.0);
                        return lineCurve;
                    }
                case Polyline polyline:
                    {
                        return new PolylineCurve(polyline);
                    }
                case Rectangle3d rect:
                    {
                        // Each rectangle side spans one unit of the 0 to 4 domain, so parameter
                        // 2.0 lands on the third corner.
                        var rectCurve = new PolylineCurve(rect.ToPolyline());
                        rectCurve.Domain = new Interval(0.0, 4.0);
                        return rectCurve;
                    }
                case Triangle tri:
                    {
                        // As with rectangles, each triangle edge spans one unit, here over a 0 to
                        // 3 domain.
                        var triCurve = new PolylineCurve(tri.ToPolyline());
                        triCurve.Domain = new Interval(0.0, 3.0);
                        return triCurve;
                    }
                case Arc arc:
                    {
                        var arcCurve = new ArcCurve(arc);
                        // The arc keeps its angle domain, so an arc from 0 to π/2 radians is
                        // parameterised by angle over that same interval.
                        arcCurve.Domain = arc.AngleDomain;
                        return arcCurve;
                    }
                case Circle circle:
                    {
                        var circCurve = new ArcCurve(circle);
                        // A full circle gets the 0 to 2π domain, so each parameter equals an angle
                        // in radians.
                        circCurve.Domain = new Interval(0.0, 2.0 * Math.PI);
                        return circCurve;
                    }
                default:
                    {
                        // Types not handled above go to a registered curve assistant; if none is
                        // found, the result is null.
                        var assistant = TypeAssistantServer.FindCurveAssistant(datum);
                        if (assistant != null)
                            return assistant.ConvertToRhinoCurve(datum);

                        return null;
                    }
            }
        }

        /// <summary>
        /// Converts an incomplete list of objects to RhinoLib curves.
        /// </summary>
        public static IEnumerable<Curve> ToRhinoCurves(IEnumerable<object> data)
        {
            // Null input yields an empty sequence. Items that fail to convert are skipped, so the
            // output can be shorter than the input, and the sequence is built lazily.
            if (data is null) yield break;
            foreach (var obj in data)
            {
                if (ToRhinoCurve(obj) is Curve c)
                    yield return c;
            }
        }
        #endregion

        /// <summary>
        /// Reduces a curve to a simpler value: a PolylineCurve becomes a Polyline, a PolyCurve is
        /// first simplified (keeping the original if simplification returns null), an ArcCurve
        /// becomes a Circle or Arc, and a LineCurve becomes a Line.
        /// </summary>
        public static object Simplify(object curve)
        {
            // Null passes straight through as null.
            if (curve is null) return null;

            // Convert PolyLine Curves to RhinoLib PolyLines
            if (curve is PolylineCurve polylineCurve) return polylineCurve.ToPolyline();

            // Simplify PolyCurves to their canonical form where possible.
            if (curve is PolyCurve polyCurve)
                curve = polyCurve.Simplify(CurveSimplifyOptions.All, 1.0e-6, 0.00017453292519943296) ?? polyCurve;

            // Convert Arccurves to RhinoLib Circle/Arc
            if (curve is ArcCurve arcCurveD)
            {
                // This also covers a PolyCurve that simplified into an ArcCurve on the line above.
                var arc = arcCurveD.Arc;
                // A closed arc becomes a Circle rebuilt from its plane and radius, so the result
                // no longer carries any start angle.
                if (arc.IsCircle) return new Circle(arc.Plane, arc.Radius);
                return arc;
            }

            // Convert LineCurves to RhinoLib Lines
            if (curve is LineCurve lineCurve) return lineCurve.Line;

            // Anything else comes back unchanged, including non-curve objects and any simplified
            // PolyCurve that did not reduce to an arc or line.
            return curve;
        }
    }
}
