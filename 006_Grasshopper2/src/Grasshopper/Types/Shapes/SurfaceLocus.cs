using System;
using System.Linq;
using Grasshopper.Extensions;
using Rhino.Geometry;
using Grasshopper.Types.Numeric;
using GrasshopperIO;

namespace Grasshopper.Types.Shapes
{
    /// <summary>
    /// Defines the location on a surface.
    /// </summary>
    [IoId(ident: "00000000-c694-461a-80c6-88f84488325b")]
    public struct SurfaceLocus : IStorable
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the SurfaceLocus class.
        /// </summary>
        /// <param name="parameter">Parameter point.</param>
        /// <param name="faceIndex">Face index.</param>
        public static SurfaceLocus FromParameter(Point2d parameter, int faceIndex = -1)
        {
            return new SurfaceLocus(
                SurfaceLocusKind.Parameter,
                parameter,
                faceIndex);
        }

        /// <summary>
        /// Initializes a new instance of the SurfaceLocus class.
        /// </summary>
        /// <param name="point">Point point.</param>
        /// <param name="faceIndex">Face index.</param>
        public static SurfaceLocus FromPoint(Point3d point, int faceIndex = -1)
        {
            return new SurfaceLocus(
                SurfaceLocusKind.Point,
                point,
                faceIndex);
        }

        /// <summary>
        /// Initializes a new instance of the SurfaceLocus class.
        /// </summary>
        /// <param name="kind">Kind of locus.</param>
        /// <param name="value">Value of locus.</param>
        /// <param name="faceIndex">Face index.</param>
        private SurfaceLocus(SurfaceLocusKind kind, object value, int faceIndex)
        {
            Kind = kind;
            Value = value;
            Face = faceIndex;
        }

        /// <summary>
        /// Reads from archive.
        /// </summary>
        public SurfaceLocus(IReader reader)
        {
            // Kind is read first because it decides whether Value is stored as a 3D point or a 2D
            // parameter.
            Kind = (SurfaceLocusKind)reader.Integer32(name: "Kind");
            Face = reader.Integer32(name: "Face");
            // Any kind other than Point is read as a Point2d, matching Store.
            if (Kind is SurfaceLocusKind.Point)
            {
                Value = reader.Point3d(name: "Value");
            }
            else
            {
                Value = reader.Point2d(name: "Value");
            }
        }

        void IStorable.Store(IWriter writer)
        {
            writer.Integer32(name: "Kind", (int)Kind);
            writer.Integer32(name: "Face", Face);
            // Must mirror the reader: Point writes a Point3d, all other kinds a Point2d.
            if (Kind is SurfaceLocusKind.Point)
            {
                writer.Point3d(name: "Value", (Point3d)Value);
            }
            else
            {
                writer.Point2d(name: "Value", (Point2d)Value);
            }
        }

        #endregion
        #region operators

        public static implicit operator SurfaceLocus(Point2d parameter)
        {
            return SurfaceLocus.FromParameter(parameter);
        }

        public static implicit operator SurfaceLocus(Point3d point)
        {
            return SurfaceLocus.FromPoint(point);
        }

        #endregion
        #region properties

        /// <summary>
        /// Kind of locus.
        /// </summary>
        public SurfaceLocusKind Kind { get; }

        /// <summary>
        /// Value of locus.
        /// </summary>
        public object Value { get; }

        /// <summary>
        /// 0-based face index.
        /// </summary>
        public int Face { get; }

        /// <summary>
        /// True if contents are valid.
        /// </summary>
        public bool IsValid => Kind switch
        {
            SurfaceLocusKind.Parameter => ((Point2d)Value).IsValid,
            SurfaceLocusKind.Point => ((Point3d)Value).IsValid,
            _ => false,
        };
        /// <summary>
        /// None is a Point locus holding Point3d.Unset, so IsValid is false for it.
        /// </summary>
        public static readonly SurfaceLocus None = new SurfaceLocus(SurfaceLocusKind.Point, Point3d.Unset, -1);

        #endregion
        #region methods

        /// <summary>
        /// Formats and deforms a content string into a valid Locus string.
        /// </summary>
        public override string ToString()
            => ToString(NumberFormat.Honest);

        /// <summary>
        /// Formats and deforms a content string into a valid Locus string.
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public string ToString(NumberFormat format)
        {
            var suffix = string.Empty;
            // Face appears only when it is zero or more; -1 means no face was given.
            if (Face >= 0) suffix = string.Format(",f:{0}", Face);
            switch (Kind)
            {
                case SurfaceLocusKind.Parameter:
                    var uv = (Point2d)Value;
                    return "uv:("
                        + format.Format(uv.X) + ","
                        + format.Format(uv.Y)
                        + suffix + ")";

                case SurfaceLocusKind.Point:
                    var xy = (Point3d)Value;
                    return "p:("
                        + format.Format(xy.X) + ","
                        + format.Format(xy.Y) + ","
                        + format.Format(xy.Z)
                        + suffix + ")";

                default:
                    // Unlike IsValid, an unknown kind throws here instead of reporting false.
                    throw new ArgumentException("Unknown locus kind: " + Kind.ToString());
            }
        }

        /// <summary>
        /// TryParse.
        /// </summary>
        /// <param name="text">String to parse.</param>
        /// <param name="locus">Locus to parse.</param>
        /// <returns>Always false.</returns>
        public static bool TryParse(string text, out SurfaceLocus locus)
        {
            locus = default;

            return false;
        }

        /// <summary>
        /// Resolves this locus to a Rhino parameter value. This method is guaranteed not to
        /// throw, and will return a Boolean value indicating its success.
        /// </summary>
        /// <param name="sphere">Sphere to find UV value.</param>
        /// <param name="u">U parameter value.</param>
        /// <param name="v">V parameter value.</param>
        /// <returns>True if the Locus can be found on the Sphere.</returns>
        public bool ResolveToParameter(Sphere sphere, out double u, out double v)
        {
            switch (Kind)
            {
                // Parameter loci pass through unchanged, with no check against the target's
                // domain.
                case SurfaceLocusKind.Parameter:
                    u = ((Point2d)Value).X;
                    v = ((Point2d)Value).Y;
                    return true;
                case SurfaceLocusKind.Point:
                    return sphere.ClosestParameter(
                      (Point3d)Value,
                      out u,
                      out v);
                default:
                    u = 0.0;
                    v = 0.0;
                    return false;
            }
        }

        /// <summary>
        /// Resolves this locus to a Rhino parameter value. This method is guaranteed not to
        /// throw, and will return a Boolean value indicating its success.
        /// </summary>
        /// <param name="plane">Plane to find UV value.</param>
        /// <param name="u">U parameter value.</param>
        /// <param name="v">V parameter value.</param>
        /// <returns>True if the Locus can be found on the Plane.</returns>
        public bool ResolveToParameter(Plane plane, out double u, out double v)
        {

            switch (Kind)
            {
                case SurfaceLocusKind.Parameter:
                    u = ((Point2d)Value).X;
                    v = ((Point2d)Value).Y;
                    return true;
                case SurfaceLocusKind.Point:
                    return plane.ClosestParameter(
                      (Point3d)Value,
                      out u,
                      out v);
                default:
                    u = 0.0;
                    v = 0.0;
                    return false;
            }

        }

        /// <summary>
        /// Resolves this locus to a Rhino parameter value. This method is guaranteed not to
        /// throw, and will return a Boolean value indicating its success.
        /// </summary>
        /// <param name="surface">Surface to find UV value.</param>
        /// <param name="u">U parameter value.</param>
        /// <param name="v">V parameter value.</param>
        /// <returns>True if the Locus is successfully parsed.</returns>
        public bool ResolveToParameter(Surface surface, out double u, out double v)
        {
            switch (Kind)
            {
                case SurfaceLocusKind.Parameter:
                    u = ((Point2d)Value).X;
                    v = ((Point2d)Value).Y;

                    return true;
                case SurfaceLocusKind.Point:
                    return surface.ClosestPoint(
                       (Point3d)Value,
                       out u,
                       out v);
                default:
                    u = 0.0;
                    v = 0.0;

                    return false;
            }
        }

        /// <summary>
        /// Resolves this locus to a Rhino parameter value. This method is guaranteed not to
        /// throw, and will return a Boolean value indicating its success.
        /// </summary>
        /// <param name="brep">brep to find UV value.</param>
        /// <param name="u">U parameter value.</param>
        /// <param name="v">V parameter value.</param>
        /// <param name="face">Face index number.</param>
        /// <returns>True if the Locus is successfully parsed.</returns>
        public bool ResolveToParameter(Brep brep, out double u, out double v, out int face)
        {
            // A negative Face is reported as face 0 when no face is resolved.
            face = Math.Max(0, Face);

            switch (Kind)
            {
                case SurfaceLocusKind.Parameter:
                    // Only the upper bound is checked here; a negative Face is reported as
                    // face 0.
                    if (Face >= brep.Faces.Count)
                    {
                        u = 0.0;
                        v = 0.0;

                        return false;
                    }

                    face = Math.Max(0, Face);
                    u = ((Point2d)Value).X;
                    v = ((Point2d)Value).Y;

                    return true;
                case SurfaceLocusKind.Point:
                    // A maximum distance of 0 means the closest point is searched without a
                    // distance limit.
                    if (!brep.ClosestPoint(
                      (Point3d)Value,
                      out var cp,
                      out var component,
                      out u,
                      out v,
                      0.0,
                      out _))
                    {
                        return false;
                    }

                    // When the closest point is on a face, its index is returned together with the
                    // u and v from the brep search.
                    if (component.ComponentIndexType == ComponentIndexType.BrepFace)
                    {
                        face = component.Index;

                        return true;
                    }

                    // On an edge, the point is projected onto the first adjacent face, because an
                    // edge has no surface parameters of its own.
                    if (component.ComponentIndexType == ComponentIndexType.BrepEdge)
                    {
                        var edge = brep.Edges[component.Index];
                        face = edge.AdjacentFaces().First();

                        // Safe-ish.
                        return brep.Faces[face]
                          .ClosestPoint(
                            cp,
                            out u,
                            out v);
                    }

                    // A closest point on a vertex or any other component is not resolved.
                    return false;

                default:
                    u = 0.0;
                    v = 0.0;

                    return false;
            }
        }

        /// <summary>
        /// Resolves this locus to a Rhino parameter value. This method is guaranteed not to
        /// throw, and will return a Boolean value indicating its success.
        /// </summary>
        /// <param name="tube">tube to find UV value.</param>
        /// <param name="u">U parameter value.</param>
        /// <param name="v">V parameter value.</param>
        /// <returns>True if the Locus is successfully parsed.</returns>
        public bool ResolveToParameter(Tube tube, out double u, out double v)
        {
            switch (Kind)
            {
                case SurfaceLocusKind.Parameter:
                    u = ((Point2d)Value).X;
                    v = ((Point2d)Value).Y;

                    return true;
                case SurfaceLocusKind.Point:
                    return tube.ClosestParameters(
                      (Point3d)Value,
                      out u,
                      out v);
                default:
                    u = 0.0;
                    v = 0.0;

                    return false;
            }
        }

        #endregion
    }
}
