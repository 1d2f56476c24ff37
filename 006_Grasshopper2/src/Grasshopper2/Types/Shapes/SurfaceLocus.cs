/*
 * Holds a location on a shape as a kind tag plus a coordinate array and an index array, and turns
 * it into concrete parameters on spheres, boxes, planes, surfaces, breps, tubes and SubDs.
 * Instances are built through the static factories, the implicit conversions or deserialisation.
 * Deserialisation accepts three stored layouts and passes the raw type code through Upgrade, which
 * settles the kind. After construction nothing changes, so equality, ordering, hashing and
 * formatting all read the same three values. Each ResolveToParameter overload switches on Kind and
 * returns false for kinds it cannot map onto that shape.
 */
using System;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistants;
using Grasshopper2.Types.Numeric;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper2.Types.Shapes
{
    /// <summary>
    /// A surface location stores one or more coordinates+parameters that uniquely identify some location on a shape.
    /// </summary>
    [IoId("00000000-c694-461a-80c6-88f84488325b")]
    public sealed class SurfaceLocus : IStorable, IEquatable<SurfaceLocus>, IComparable<SurfaceLocus>
    {
        /// <summary>
        /// Kind None with no coordinates or indices, so IsValid is false and ToString gives "none".
        /// FromSubDParameter also returns it when the parameter is neither a vertex, an edge nor a
        /// face.
        /// </summary>
        public static readonly SurfaceLocus Unset = new SurfaceLocus(SurfaceLocusKind.None, Array.Empty<double>(), Array.Empty<int>());

        /// <summary>
        /// Stored type codes 0, 1 and 2. Upgrade does not cast these to the kind directly; it
        /// re-derives the kind from the coordinate and index counts.
        /// </summary>
        const int LegacyIntrinsic = 0;
        const int LegacyNormalised = 1;
        const int LegacyPoint = 2;
        
        #region Constructors

        /// <summary>
        /// The factories fix one layout per kind. UV kinds hold two coordinates and, optionally, a
        /// face index in slot 0. Point holds three coordinates. MeshFacet holds the barycentric
        /// pair and the indices face, then triangle.
        /// </summary>
        public static SurfaceLocus FromIntrinsic(Point2d parameter)
        {
            return new SurfaceLocus(SurfaceLocusKind.IntrinsicUV, Pair(parameter), Array.Empty<int>());
        }

        public static SurfaceLocus FromIntrinsic(Point2d parameter, int face)
        {
            return new SurfaceLocus(SurfaceLocusKind.IntrinsicUVFace, Pair(parameter), new[] {face});
        }

        public static SurfaceLocus FromNormalised(Point2d parameter)
        {
            return new SurfaceLocus(SurfaceLocusKind.NormalisedUV, Pair(parameter), Array.Empty<int>());
        }

        public static SurfaceLocus FromNormalised(Point2d parameter, int face)
        {
            return new SurfaceLocus(SurfaceLocusKind.NormalisedUVFace, Pair(parameter), new[] {face});
        }

        public static SurfaceLocus FromPoint(Point3d point)
        {
            return new SurfaceLocus(SurfaceLocusKind.Point, new[] {point.X, point.Y, point.Z}, Array.Empty<int>());
        }

        public static SurfaceLocus FromMeshFacet(int face, int triangle, Point2d barycentric)
        {
            return new SurfaceLocus(SurfaceLocusKind.MeshFacet, Pair(barycentric), new[] {face, triangle});
        }

        /// <summary>
        /// The SubD ids are packed into the index array, with the component id always in slot 0.
        /// Slot 1 holds the active face id for vertices and edges, but the corner index for faces.
        /// The Resolve methods further down read slot 1 according to this layout.
        /// </summary>
        public static SurfaceLocus FromSubDParameter(SubDComponentParameter parameter)
        {
            int cid = (int) parameter.ComponentId;
            int faceId = (int) parameter.ActiveFaceId;
            if (parameter.IsVertexParameter)
                return new SurfaceLocus(SurfaceLocusKind.SubDVertex, new double[2], new[] {cid, faceId});
            if (parameter.IsEdgeParameter)
                return new SurfaceLocus(SurfaceLocusKind.SubDEdge, new[] {parameter.EdgeParameter, 0.0}, new[] {cid, faceId});
            if (parameter.IsFaceParameter)
                return new SurfaceLocus(SurfaceLocusKind.SubDFace, Pair(parameter.FaceCornerParameters), new[] {cid, parameter.FaceCornerIndex});
            // Any parameter that is none of the three component types falls back to the shared
            // Unset instance.
            return Unset;
        }

        /// <summary>
        /// Null arrays become empty ones, so no member ever has to check for null. Non-null arrays
        /// are kept as given, not copied.
        /// </summary>
        public SurfaceLocus(SurfaceLocusKind kind, double[] coordinates, int[] indices)
        {
            Kind = kind;
            _coordinates = coordinates ?? Array.Empty<double>();
            _indices = indices ?? Array.Empty<int>();
        }

        static double[] Pair(Point2d point)
        {
            return new[] {point.X, point.Y};
        }

        public SurfaceLocus(IReader reader)
        {
            double[] coords;
            int[] indices;
            int v;
            // Layout with a "Kind" item. A stored Kind equal to 1 is read as a 3D point, and any
            // other value as a 2D intrinsic pair. In that layout a "Face" of -1 means there is no
            // face index.
            if (reader.HasItem("Kind"))
            {
                v = reader.Integer32("Kind") == LegacyNormalised ? LegacyPoint : LegacyIntrinsic;
                if (v == LegacyPoint)
                {
                    var p = reader.Point3d("Value");
                    coords = new[] {p.X, p.Y, p.Z};
                }
                else
                {
                    var p = reader.Point2d("Value");
                    coords = new[] {p.X, p.Y};
                }
                int face = reader.Integer32("Face");
                indices = face == -1 ? Array.Empty<int>() : new[] {face};
            }
            else if (!reader.HasItem("Type"))
            {
                // Layout with neither "Kind" nor "Type". The code is guessed from the coordinate
                // count: three coordinates mean a point, and anything else is read as intrinsic
                // UV.
                coords = ReadCoordinates(reader);
                indices = ReadIndices(reader);
                v = coords.Length == 3 ? LegacyPoint : LegacyIntrinsic;
            }
            else
            {
                // Current layout as written by Store. The "Type" value still goes through Upgrade,
                // so the codes 0 to 2 are re-derived rather than cast.
                coords = ReadCoordinates(reader);
                indices = ReadIndices(reader);
                v = reader.Integer32("Type");
            }
            // All three branches end here, so Upgrade is the single place where the kind is
            // settled. It may also replace the arrays through the ref parameters.
            Kind = Upgrade(v, ref coords, ref indices);
            _coordinates = coords;
            _indices = indices;
        }

        void IStorable.Store(IWriter writer)
        {
            writer.Integer32("Type", (int) Kind);
            writer.Number64Array("Coordinates", _coordinates);
            // Indices are written only when there are any. ReadIndices treats a missing item as an
            // empty array, so a round trip keeps the same counts.
            if (_indices.Length > 0)
                writer.Integer32Array("Indices", _indices);
        }

        /// <summary>
        /// A missing item or a null array both come back as an empty array, so callers never
        /// receive null.
        /// </summary>
        static double[] ReadCoordinates(IReader reader)
        {
            if (!reader.HasItem("Coordinates"))
                return Array.Empty<double>();
            return reader.Number64Array("Coordinates") ?? Array.Empty<double>();
        }

        static int[] ReadIndices(IReader reader)
        {
            if (!reader.HasItem("Indices"))
                return Array.Empty<int>();
            return reader.Integer32Array("Indices") ?? Array.Empty<int>();
        }

        /// <summary>
        /// Maps a stored type code to a kind and may normalise the arrays along the way. Codes
        /// outside 0 to 2 are cast straight to the enum, and the arrays are left untouched.
        /// </summary>
        static SurfaceLocusKind Upgrade(int type, ref double[] coordinates, ref int[] indices)
        {
            if (type is LegacyIntrinsic or LegacyNormalised or LegacyPoint)
            {
                // Three coordinates always mean a point, whatever the code says. A code of 2
                // without three coordinates is downgraded to intrinsic. After this step, a
                // LegacyPoint type guarantees that indices 0 to 2 exist.
                if (coordinates.Length == 3)
                    type = LegacyPoint;
                else if (type == LegacyPoint)
                    type = LegacyIntrinsic;

                if (type == LegacyPoint)
                {
                    // A point becomes None only when all three components fail IsValidDouble. In
                    // that case both arrays are emptied so the result matches Unset.
                    if (!RhinoMath.IsValidDouble(coordinates[0])
                     && !RhinoMath.IsValidDouble(coordinates[1])
                     && !RhinoMath.IsValidDouble(coordinates[2]))
                    {
                        coordinates = Array.Empty<double>();
                        indices = Array.Empty<int>();
                        return SurfaceLocusKind.None;
                    }
                    // Any face index stored alongside a point is dropped.
                    indices = Array.Empty<int>();
                    return SurfaceLocusKind.Point;
                }

                // Pads short coordinate arrays to a pair. For example, [0.4] becomes [0.4, 0.0]
                // and [] becomes [0.0, 0.0].
                if (coordinates.Length < 2)
                    coordinates = new[] {coordinates.Length > 0 ? coordinates[0] : 0.0, 0.0};

                // The index count picks the kind. Two indices give MeshFacet and more than two
                // give Custom; in both cases the normalised flag is ignored. One index gives a
                // face-bound UV kind and none gives a plain UV kind.
                var normalised = type == LegacyNormalised;
                if (indices.Length == 2)
                    return SurfaceLocusKind.MeshFacet;
                if (indices.Length > 2)
                    return SurfaceLocusKind.Custom;
                if (indices.Length == 1)
                    return normalised ? SurfaceLocusKind.NormalisedUVFace : SurfaceLocusKind.IntrinsicUVFace;
                return normalised ? SurfaceLocusKind.NormalisedUV : SurfaceLocusKind.IntrinsicUV;
            }
            return (SurfaceLocusKind) type;
        }

        /// <summary>
        /// Create a parameter from a surface uv.
        /// </summary>
        /// <param name="uv"></param>
        public static implicit operator SurfaceLocus(Point2d uv)
        {
            return new SurfaceLocus(SurfaceLocusKind.IntrinsicUV, Pair(uv), Array.Empty<int>());
        }

        /// <summary>
        /// Create a parameter from a point.
        /// </summary>
        /// <param name="xyz"></param>
        public static implicit operator SurfaceLocus(Point3d xyz)
        {
            // Same layout as FromPoint, so an implicit conversion and the factory produce loci
            // that are equal.
            return new SurfaceLocus(SurfaceLocusKind.Point, new[] {xyz.X, xyz.Y, xyz.Z}, Array.Empty<int>());
        }

        readonly int[] _indices;
        readonly double[] _coordinates;

        #endregion

        #region Properties

        public SurfaceLocusKind Kind { get; }

        /// <summary>
        /// Only Point kinds use coordinate 2. Every other kind yields (c0, c1, 0). Missing
        /// coordinates read as 0 through Coordinate.
        /// </summary>
        public Point3d XYZ
        {
            get
            {
                if (Kind == SurfaceLocusKind.Point)
                    return new Point3d(Coordinate(0), Coordinate(1), Coordinate(2));
                return new Point3d(Coordinate(0), Coordinate(1), 0.0);
            }
        }

        /// <summary>
        /// Gets the first two coordinates of this locus.
        /// </summary>
        public Point2d UV => new Point2d(Coordinate(0), Coordinate(1));

        public int CoordinateCount => _coordinates.Length;

        /// <summary>
        /// An index out of range yields 0.0 instead of throwing. Accessors such as UV and XYZ
        /// therefore work on Unset and on short arrays.
        /// </summary>
        public double Coordinate(int index)
        {
            if (index < 0 || index >= _coordinates.Length)
                return 0.0;
            return _coordinates[index];
        }

        public int IndexCount => _indices.Length;

        /// <summary>
        /// An index out of range yields -1. The Resolve methods below treat that value as "no such
        /// id".
        /// </summary>
        public int IndexAt(int index)
        {
            if (index < 0 || index >= _indices.Length)
                return -1;
            return _indices[index];
        }

        /// <summary>
        /// True when the kind is not None and every coordinate is a valid double according to
        /// RhinoMath. Indices are not checked here; each Resolve method checks them against its own
        /// shape.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (Kind == SurfaceLocusKind.None)
                    return false;
                for (int i = 0; i < _coordinates.Length; i++)
                {
                    if (!RhinoMath.IsValidDouble(_coordinates[i]))
                        return false;
                }
                return true;
            }
        }

        public override string ToString()
        {
            return ToString(NumberFormat.Honest);
        }

        /// <summary>
        /// The u and v strings are formatted up front for every kind, including kinds that do not
        /// print them.
        /// </summary>
        public string ToString(NumberFormat format)
        {            
            string u = format.Format(Coordinate(0));
            string v = format.Format(Coordinate(1));
            switch (Kind)
            {
                case SurfaceLocusKind.None:
                    return "none";
                case SurfaceLocusKind.Point:
                    return "x:" + u + " y:" + v + " z:" + format.Format(Coordinate(2));
                case SurfaceLocusKind.IntrinsicUV:
                    return "u:" + u + " v:" + v;
                case SurfaceLocusKind.IntrinsicUVFace:
                    return string.Format("u:{0} v:{1} face:{2}", u, v, IndexAt(0));
                case SurfaceLocusKind.NormalisedUV:
                    return "u':" + u + " v':" + v;
                case SurfaceLocusKind.NormalisedUVFace:
                    return string.Format("u':{0} v':{1} face:{2}", u, v, IndexAt(0));
                case SurfaceLocusKind.MeshFacet:
                    // Secondary adds the second index in parentheses when there is one. For
                    // example, face 4 and triangle 1 print as "a:… b:… facet:4(1)".
                    return string.Format("a:{0} b:{1} facet:{2}{3}", u, v, IndexAt(0), Secondary());
                case SurfaceLocusKind.SubDFace:
                    return string.Format("s:{0} t:{1} subd-face:{2}{3}", u, v, IndexAt(0), Secondary());
                case SurfaceLocusKind.SubDEdge:
                    return string.Format("t:{0} subd-edge:{1}{2}", u, IndexAt(0), Secondary());
                case SurfaceLocusKind.SubDVertex:
                    return string.Format("subd-vertex:{0}{1}", IndexAt(0), Secondary());
                default:
                    // Any other kind prints its numeric code followed by all coordinates and all
                    // indices. For example, two coordinates and three indices give "kind:N (c0 c1)
                    // idx[i0 i1 i2]".
                    return string.Format("kind:{0}{1}{2}", (int) Kind, Coordinates(format), Indices());
            }
        }

        string Secondary()
        {
            if (_indices.Length < 2)
                return string.Empty;
            return string.Format("({0})", _indices[1]);
        }

        /// <summary>
        /// Builds " (c0 c1 …)" with spaces between the values, or an empty string when there are no
        /// coordinates.
        /// </summary>
        string Coordinates(NumberFormat format)
        {
            if (_coordinates.Length == 0)
                return string.Empty;
            var buf = new System.Text.StringBuilder(" (");
            for (int i = 0; i < _coordinates.Length; i++)
            {
                if (i > 0)
                    buf.Append(" ");
                buf.Append(format.Format(_coordinates[i]));
            }
            return buf.Append(")").ToString();
        }

        string Indices()
        {
            if (_indices.Length == 0)
                return string.Empty;
            var buf = new System.Text.StringBuilder(" idx[");
            for (int i = 0; i < _indices.Length; i++)
            {
                if (i > 0)
                    buf.Append(" ");
                buf.Append(_indices[i]);
            }
            return buf.Append("]").ToString();
        }

        public static Result<SurfaceLocus> TryParse(string text)
        {
            return Result<SurfaceLocus>.Fail("Surface locus parsing hasn't been implemented yet.", text, 0, int.MaxValue);
        }

        #endregion

        #region Equality

        /// <summary>
        /// The hash comes from the default text form, which depends only on the kind, the
        /// coordinates and the indices. Loci that Equals reports as equal therefore produce the
        /// same text and the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is SurfaceLocus other && Equals(other);
        }

        public bool Equals(SurfaceLocus other)
        {
            if (other == null)
                return false;
            // Checking the counts first keeps the element loops below within range of both arrays.
            if (Kind != other.Kind || IndexCount != other.IndexCount || CoordinateCount != other.CoordinateCount)
                return false;
            for (int i = 0; i < _indices.Length; i++)
            {
                if (_indices[i] != other._indices[i])
                    return false;
            }
            for (int i = 0; i < _coordinates.Length; i++)
            {
                // Coordinates are compared exactly, with no tolerance. Two loci that differ in the
                // last bit are not equal.
                if (_coordinates[i] != other._coordinates[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Orders loci by kind first, then by the indices in order, then by index count, then by
        /// the coordinates in order, then by coordinate count. Null sorts before any instance.
        /// </summary>
        public int CompareTo(SurfaceLocus other)
        {
            if (other == null)
                return 1;
            int r = Kind.CompareTo(other.Kind);
            if (r != 0)
                return r;
            for (int i = 0; i < Math.Min(_indices.Length, other._indices.Length); i++)
            {
                r = _indices[i].CompareTo(other._indices[i]);
                if (r != 0)
                    return r;
            }
            // When one index array is a prefix of the other, the shorter array sorts first. For
            // example, [3] comes before [3, 1].
            r = _indices.Length.CompareTo(other._indices.Length);
            if (r != 0)
                return r;
            for (int i = 0; i < Math.Min(_coordinates.Length, other._coordinates.Length); i++)
            {
                r = _coordinates[i].CompareTo(other._coordinates[i]);
                if (r != 0)
                    return r;
            }
            return _coordinates.Length.CompareTo(other._coordinates.Length);
        }

        #endregion

        #region Resolution to parameters

        /// <summary>
        /// Intrinsic kinds pass their pair through unchanged. Point kinds ask the sphere for its
        /// closest parameter. Any face index is ignored.
        /// </summary>
        public bool ResolveToParameter(Sphere sphere, out double u, out double v)
        {
            switch (Kind)
            {
                case SurfaceLocusKind.Point:
                    return sphere.ClosestParameter(XYZ, out u, out v);
                case SurfaceLocusKind.IntrinsicUV:
                case SurfaceLocusKind.IntrinsicUVFace:
                    u = Coordinate(0);
                    v = Coordinate(1);
                    return true;
                case SurfaceLocusKind.NormalisedUV:
                case SurfaceLocusKind.NormalisedUVFace:
                    // Normalised values are scaled as u·2π and v·π − π/2. For example, (0.25, 0.5)
                    // becomes (π/2, 0).
                    u = Coordinate(0) * RhinoMath.TwoPI;
                    v = Coordinate(1) * Math.PI - RhinoMath.HalfPI;
                    return true;
                default:
                    u = double.NaN;
                    v = double.NaN;
                    return false;
            }
        }

        /// <summary>
        /// The outputs start as -1, 0 and 0, so a false return still leaves defined values. Only
        /// Point and the two face-bound UV kinds can succeed on a box.
        /// </summary>
        public bool ResolveToParameter(Box box, out double u, out double v, out int f)
        {
            f = -1;
            u = 0.0;
            v = 0.0;
            switch (Kind)
            {
                case SurfaceLocusKind.Point:
                    // For a point, BoxSurfaceAssistant chooses the face and returns its parameters
                    // together with the success flag.
                    return BoxSurfaceAssistant.FindClosestParameter(box, XYZ, out f, out u, out v);
                case SurfaceLocusKind.IntrinsicUVFace:
                case SurfaceLocusKind.NormalisedUVFace:
                    f = IndexAt(0);
                    // Face indices must lie between 0 and 5. Both the intrinsic and the normalised
                    // coordinates are passed through unscaled.
                    if (f < 0 || f >= 6)
                        return false;
                    u = Coordinate(0);
                    v = Coordinate(1);
                    return true;
                default:
                    return false;
            }
        }

        public bool ResolveToParameter(Plane plane, out double u, out double v)
        {
            switch (Kind)
            {
                case SurfaceLocusKind.Point:
                    return plane.ClosestParameter(XYZ, out u, out v);
                case SurfaceLocusKind.IntrinsicUV:
                case SurfaceLocusKind.IntrinsicUVFace:
                // On a plane the normalised kinds are not rescaled, so all four UV kinds return
                // their stored pair as it is.
                case SurfaceLocusKind.NormalisedUV:
                case SurfaceLocusKind.NormalisedUVFace:
                    u = Coordinate(0);
                    v = Coordinate(1);
                    return true;
                default:
                    u = double.NaN;
                    v = double.NaN;
                    return false;
            }
        }

        public bool ResolveToParameter(Surface surface, out double u, out double v)
        {
            switch (Kind)
            {
                case SurfaceLocusKind.Point:
                    return surface.ClosestPoint(XYZ, out u, out v);
                case SurfaceLocusKind.IntrinsicUV:
                case SurfaceLocusKind.IntrinsicUVFace:
                    u = Coordinate(0);
                    v = Coordinate(1);
                    return true;
                case SurfaceLocusKind.NormalisedUV:
                case SurfaceLocusKind.NormalisedUVFace:
                    // The surface domains map normalised values into real parameters. For example,
                    // a u domain of [2, 6] maps 0.25 to 3.
                    u = surface.Domain(0).ParameterAt(Coordinate(0));
                    v = surface.Domain(1).ParameterAt(Coordinate(1));
                    return true;
                default:
                    u = double.NaN;
                    v = double.NaN;
                    return false;
            }
        }

        /// <summary>
        /// Returns the brep face that holds the parameters. For a point this is whichever face the
        /// closest component belongs to. For UV kinds it is face 0 unless an index is stored.
        /// </summary>
        public bool ResolveToParameter(Brep brep, out double u, out double v, out int face)
        {
            u = double.NaN;
            v = double.NaN;
            face = -1;
            switch (Kind)
            {
                case SurfaceLocusKind.Point:
                {
                    // A maximum distance of 0.0 means the search is not limited by distance. The
                    // normal that is returned is discarded.
                    if (!brep.ClosestPoint(XYZ, out var closest, out var index, out u, out v, 0.0, out var _))
                        return false;
                    // Only face and edge hits can succeed. A vertex hit, or any other component,
                    // ends at the final false.
                    if (index.ComponentIndexType == ComponentIndexType.BrepFace)
                    {
                        face = index.Index;
                        return true;
                    }
                    else if (index.ComponentIndexType == ComponentIndexType.BrepEdge)
                    {
                        var edge = brep.Edges[index.Index];
                        // An edge hit is moved onto its first adjacent face. The closest point
                        // found on the brep is projected onto that face to get u, v and the face
                        // index.
                        var faceId = edge.AdjacentFaces()[0];
                        var brepFace = brep.Faces[faceId];
                        if (brepFace.ClosestPoint(closest, out u, out v))
                        {
                            face = brepFace.FaceIndex;
                            return true;
                        }
                    }
                    return false;
                }
                case SurfaceLocusKind.IntrinsicUV:
                case SurfaceLocusKind.IntrinsicUVFace:
                case SurfaceLocusKind.NormalisedUV:
                case SurfaceLocusKind.NormalisedUVFace:
                {
                    face = 0;
                    // A stored face index must fall within the brep's face list. Without an index,
                    // face 0 is used.
                    if (IndexCount > 0)
                    {
                        face = _indices[0];
                        if (face < 0 || face >= brep.Faces.Count)
                            return false;
                    }
                    if (Kind == SurfaceLocusKind.IntrinsicUV || Kind == SurfaceLocusKind.IntrinsicUVFace)
                    {
                        u = Coordinate(0);
                        v = Coordinate(1);
                    }
                    else
                    {
                        // Normalised coordinates are mapped through the chosen face's own domains,
                        // in the same way as in the Surface overload.
                        u = brep.Faces[face].Domain(0).ParameterAt(Coordinate(0));
                        v = brep.Faces[face].Domain(1).ParameterAt(Coordinate(1));
                    }
                    return true;
                }
                default:
                    return false;
            }
        }

        /// <summary>
        /// u always becomes the stored u times 2π for normalised kinds. v is mapped linearly from
        /// the 0–1 range into a band whose limits depend on the shell, solid, radius and wall
        /// values of the tube.
        /// </summary>
        public bool ResolveToParameter(Tube tube, out double u, out double v)
        {
            u = double.NaN;
            v = double.NaN;
            switch (Kind)
            {
                case SurfaceLocusKind.Point:
                    return tube.ClosestParameters(XYZ, out u, out v);
                case SurfaceLocusKind.IntrinsicUV:
                case SurfaceLocusKind.IntrinsicUVFace:
                    u = Coordinate(0);
                    v = Coordinate(1);
                    return true;
                case SurfaceLocusKind.NormalisedUV:
                case SurfaceLocusKind.NormalisedUVFace:
                {
                    // When the tube is a shell, the band stays at 0 to 1. For a solid tube with
                    // both radii above zero, the band is -1 to 2, so v = 0.5 still maps to 0.5 and
                    // v = 1 maps to 2.
                    double lower = 0.0, upper = 1.0;
                    u = Coordinate(0);
                    v = Coordinate(1);
                    if (!tube.IsShell)
                    {
                        if (tube.IsSolid)
                        {
                            if (tube.Radius1 > 0.0)
                                lower = -1.0;
                            if (tube.Radius2 > 0.0)
                                upper = 2.0;
                        }
                        else
                        {
                            if (tube.Wall > tube.Radius1)
                            {
                                if (tube.Radius1 > 0.0)
                                    lower = -1.0;
                                upper = 3.0;
                            }
                            else if (tube.Wall > tube.Radius2)
                            {
                                // In this branch the wall exceeds Radius2 but not Radius1. The
                                // band is -2 up to 2, or up to 1 when Radius2 is zero.
                                lower = -2.0;
                                if (tube.Radius2 > 0.0)
                                    upper = 2.0;
                            }
                            else
                            {
                                lower = -1.0;
                                upper = 3.0;
                            }
                        }
                    }
                    u *= RhinoMath.TwoPI;
                    // Linear remap of v. For example, with a band of -1 to 3, v = 0.25 gives -1 +
                    // 4·0.25 = 0.
                    v = lower + (upper - lower) * v;
                    return true;
                }
                default:
                    return false;
            }
        }

        /// <summary>
        /// The output starts unset. A null, disposed or invalid input is rejected before any
        /// lookup. Only Point, the three SubD kinds and the two face-bound UV kinds can succeed.
        /// </summary>
        public bool ResolveToParameter(SubD subd, out SubDComponentParameter parameter)
        {
            parameter = SubDComponentParameter.Unset;
            if (subd == null || subd.Disposed || !IsValid)
                return false;
            switch (Kind)
            {
                case SurfaceLocusKind.Point:
                {
                    Point3d closest = default(Point3d);
                    // The point path succeeds only when the closest-point query succeeds and the
                    // parameter it returns is set.
                    return subd.ClosestPoint(XYZ, out closest, out parameter) && parameter.IsSet;
                }
                case SurfaceLocusKind.SubDVertex:
                    return ResolveToVertexParameter(subd, IndexAt(0), IndexAt(1), out parameter);
                case SurfaceLocusKind.SubDEdge:
                    return ResolveToEdgeParameter(subd, IndexAt(0), IndexAt(1), out parameter);
                case SurfaceLocusKind.SubDFace:
                    // For SubDFace, slot 1 holds the corner index, and a missing value of -1 is
                    // raised to corner 0. Face-bound UV kinds always use corner 0.
                    return ResolveToFaceParameter(subd, IndexAt(0), Math.Max(0, IndexAt(1)), false, out parameter);
                case SurfaceLocusKind.IntrinsicUVFace:
                    return ResolveToFaceParameter(subd, IndexAt(0), 0, false, out parameter);
                case SurfaceLocusKind.NormalisedUVFace:
                    return ResolveToFaceParameter(subd, IndexAt(0), 0, true, out parameter);
                default:
                    return false;
            }
        }

        /// <summary>
        /// An active face id that is zero, negative or unknown becomes 0. This lets the vertex and
        /// edge parameters be built without an active face rather than fail.
        /// </summary>
        static uint ResolveActiveFace(SubD subd, int faceId)
        {
            if (faceId <= 0)
                return 0U;
            if (subd.Faces.Find((uint) faceId) == null)
                return 0U;
            return (uint) faceId;
        }

        static bool ResolveToVertexParameter(SubD subd, int vertexId, int activeFaceId, out SubDComponentParameter parameter)
        {
            parameter = SubDComponentParameter.Unset;
            // SubD component ids must be positive and must exist in the SubD. The -1 that IndexAt
            // returns for a missing slot is rejected by the first test.
            if (vertexId <= 0)
                return false;
            if (subd.Vertices.Find((uint) vertexId) == null)
                return false;
            parameter = SubDComponentParameter.CreateVertexParameter((uint) vertexId, ResolveActiveFace(subd, activeFaceId));
            return parameter.IsSet;
        }

        bool ResolveToEdgeParameter(SubD subd, int edgeId, int activeFaceId, out SubDComponentParameter parameter)
        {
            parameter = SubDComponentParameter.Unset;
            if (edgeId <= 0)
                return false;
            if (subd.Edges.Find((uint) edgeId) == null)
                return false;
            // The edge parameter in coordinate 0 is clipped to the 0–1 range before it is passed
            // to the SubD parameter.
            double t = Maths.Clip(Coordinate(0), 0.0, 1.0);
            parameter = SubDComponentParameter.CreateEdgeParameter((uint) edgeId, t, ResolveActiveFace(subd, activeFaceId));
            return parameter.IsSet;
        }

        bool ResolveToFaceParameter(SubD subd, int faceId, int cornerIndex, bool normalised, out SubDComponentParameter parameter)
        {
            parameter = SubDComponentParameter.Unset;
            // The face must exist, have at least three corners, and the corner index must be below
            // its corner count.
            if (faceId <= 0 || cornerIndex < 0)
                return false;
            var face = subd.Faces.Find((uint) faceId);
            if (face == null)
                return false;
            int cornerCount = face.EdgeCount;
            if (cornerCount < 3 || cornerIndex >= cornerCount)
                return false;
            // Normalised values are halved and then clipped to 0–0.5, while intrinsic values are
            // only clipped. For example, a normalised pair (1.0, 0.3) becomes (0.5, 0.15), and an
            // intrinsic 0.7 becomes 0.5.
            double scale = normalised ? 0.5 : 1.0;
            double u = Maths.Clip(scale * Coordinate(0), 0.0, 0.5);
            double v = Maths.Clip(scale * Coordinate(1), 0.0, 0.5);
            parameter = SubDComponentParameter.CreateFaceParameter((uint) faceId, cornerCount, cornerIndex, u, v);
            return parameter.IsSet;
        }
        #endregion
    }
}
