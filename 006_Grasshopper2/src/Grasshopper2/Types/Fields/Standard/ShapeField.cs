/*
 * Holds a list of reference shapes and answers, for any query point, how far each shape is, where
 * it is closest and which direction it has there. The constructors first normalize the input:
 * ResolveTypes tags each entry and converts circles, surfaces and plugin geometry into one of the
 * storable kinds, then ResolveMethods captures each shape in a distance delegate and a projection
 * delegate. The arrays _shapes, _types, _distance and _project stay index-aligned, and Filter
 * keeps them that way when it removes entries. Subclasses query through Distance, Project and the
 * two NearestShape scans. Store writes type tags so the reader constructor can rebuild the same
 * list.
 */
using System;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
    /// <summary>
    /// All shape fields must be able to be stored, so the shape fields can be <see cref="IStorable"/>
    /// even if the shapes themselves are not. This makes it required to flag the minimum type of shape
    /// permitted.
    /// </summary>
    public abstract class ShapeField : Field
    {
        /// <summary>
        /// Store writes these as integers and the reader constructor casts them back, so the
        /// numeric values must not change; None marks a null entry.
        /// </summary>
        protected enum ShapeType
        {
            None = 0,
            Point = 1,
            Plane = 2,
            Line = 3,
            Arc = 4,
            Curve = 5,
            Box = 6,
            Brep = 7,
            Mesh = 8
        }

        /// <summary>
        /// Entries may be null; such an entry carries the None tag and its delegate slots stay
        /// null.
        /// </summary>
        Data.IPear[] _shapes;
        ShapeType[] _types;
        /// <summary>
        /// Per-shape delegates filled by ResolveMethods, index-aligned with _shapes and _types.
        /// </summary>
        Func<Point3d, (Point3d, Vector3d)>[] _project;
        Func<Point3d, double>[] _distance;

        public ShapeField(Data.IPear[] shapes)
        {
            // Null or empty input is rejected, so a newly built field holds at least one entry,
            // though individual entries may still be null.
            if (shapes.IsNullOrEmpty())
            {
                throw new ArgumentException("At least a single shape is required.");
            }

            // ResolveTypes may replace entries in the array it is given, so it runs on the
            // stored duplicate; the caller's array keeps the shapes as they were passed in.
            _shapes = shapes.Duplicate();
            ResolveTypes(_shapes, out _types);
            ResolveMethods(_shapes, _types, out _distance, out _project);
        }

        /// <summary>
        /// Removes every entry whose tag is not in allowedTypes and returns how many were removed.
        /// The loop runs from the end, so removing index i never shifts an entry that has not yet
        /// been visited, and all four arrays drop the same index to stay aligned. Null entries
        /// carry None and are removed unless None is allowed. Example: tags [Point, Mesh, Line]
        /// with Point and Line allowed removes index 1 and returns 1.
        /// </summary>
        protected int Filter(params ShapeType[] allowedTypes)
        {
            int removed = 0;

            for (int i = _shapes.Length - 1; i >= 0; i--)
            {
                if (allowedTypes.FirstIndexOf(_types[i]) < 0)
                {
                    removed += 1;
                    _types = _types.RemoveAt(i);
                    _shapes = _shapes.RemoveAt(i);
                    _project = _project.RemoveAt(i);
                    _distance = _distance.RemoveAt(i);
                }
            }

            return removed;
        }

        /// <summary>
        /// Tags each entry and replaces, in place, kinds that are not stored directly: a circle
        /// becomes an arc, a surface becomes a brep, and objects that have an assistant become a
        /// Rhino curve or brep. Checks run in order and the first match wins. Anything still
        /// unmatched throws, because Store would have no way to write it.
        /// </summary>
        private static void ResolveTypes(Data.IPear[] pears, out ShapeType[] types)
        {
            types = new ShapeType[pears.Length];

            for (int i = 0; i < pears.Length; i++)
            {
                if (pears[i] is null)
                {
                    types[i] = ShapeType.None;
                    continue;
                }

                object instance = pears[i].Item;

                if (instance is Point3d)
                {
                    types[i] = ShapeType.Point;
                    continue;
                }

                if (instance is Plane)
                {
                    types[i] = ShapeType.Plane;
                    continue;
                }

                if (instance is Line)
                {
                    types[i] = ShapeType.Line;
                    continue;
                }

                // The circle becomes an arc spanning 2π, so the Arc storage and projection paths
                // handle it; the original metadata is passed to the new entry.
                if (instance is Circle c)
                {
                    pears[i] = Data.Garden.Pear(new Arc(c, 2 * Math.PI), pears[i].Meta);
                    types[i] = ShapeType.Arc;
                    continue;
                }

                if (instance is Arc)
                {
                    types[i] = ShapeType.Arc;
                    continue;
                }

                if (instance is Curve)
                {
                    types[i] = ShapeType.Curve;
                    continue;
                }

                if (instance is Box)
                {
                    types[i] = ShapeType.Box;
                    continue;
                }

                if (instance is Brep)
                {
                    types[i] = ShapeType.Brep;
                    continue;
                }

                if (instance is Surface surface)
                {
                    pears[i] = Data.Garden.Pear(surface.ToBrep(), pears[i].Meta);
                    types[i] = ShapeType.Brep;
                    continue;
                }

                if (instance is Mesh)
                {
                    types[i] = ShapeType.Mesh;
                    continue;
                }

                // The types above are considered a minimum standard. We can also search for plugin types.
                Types.Assistant.ICurveAssistant curveAssistant = Types.Assistant.TypeAssistantServer.FindCurveAssistant(instance);

                if (curveAssistant != null)
                {
                    pears[i] = Data.Garden.Pear(curveAssistant?.ConvertToRhinoCurve(instance), pears[i].Meta);
                    types[i] = ShapeType.Curve;
                    continue;
                }

                Types.Assistant.ISurfaceAssistant surfaceAssistant = Types.Assistant.TypeAssistantServer.FindSurfaceAssistant(instance);

                if (surfaceAssistant != null)
                {
                    pears[i] = Data.Garden.Pear(surfaceAssistant?.ConvertToBrep(instance), pears[i].Meta);
                    types[i] = ShapeType.Brep;
                    continue;
                }

                // If we still haven't been able to resolve the type at this point, we can't persist the type.
                throw new ArgumentException("Unrecognised shape type: " + Naming.Format(pears[i].GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower));
            }
        }

        /// <summary>
        /// Captures each typed shape in closures once, so later queries skip the type tests. A None
        /// entry leaves both slots null, and Distance and Project check for None before calling a
        /// delegate.
        /// </summary>
        private static void ResolveMethods(Data.IPear[] pears, ShapeType[] types, out Func<Point3d, double>[] distance, out Func<Point3d, (Point3d, Vector3d)>[] project)
        {
            distance = new Func<Point3d, double>[pears.Length];
            project = new Func<Point3d, (Point3d, Vector3d)>[pears.Length];

            for (int i = 0; i < pears.Length; i++)
            {
                switch (types[i])
                {
                    case ShapeType.None:
                    {
                        continue;
                    }
                    case ShapeType.Point:
                    {
                        Point3d pt = (Point3d)(pears[i].Item);

                        project[i] = p => Project(pt, p);
                        distance[i] = p => pt.DistanceTo(p);
                        continue;
                    }
                    case ShapeType.Plane:
                    {
                        Plane pl = (Plane)(pears[i].Item);

                        project[i] = p => Project(pl, p);
                        // Plane.DistanceTo is signed by the side of the plane, so the absolute
                        // value is taken.
                        distance[i] = p => Math.Abs(pl.DistanceTo(p));
                        continue;
                    }
                    case ShapeType.Line:
                    {
                        Line ln = (Line)(pears[i].Item);

                        project[i] = p => Project(ln, p);
                        // Distance is measured to the finite segment, matching the line projection
                        // below.
                        distance[i] = p => ln.DistanceTo(p, limitToFiniteSegment: true);
                        continue;
                    }
                    case ShapeType.Arc:
                    {
                        Arc ar = (Arc)(pears[i].Item);

                        project[i] = p => Project(ar, p);
                        distance[i] = p => ar.ClosestPoint(p).DistanceTo(p);
                        continue;
                    }
                    case ShapeType.Curve:
                    {
                        Curve cu = (Curve)(pears[i].Item);

                        project[i] = p => Project(cu, p);
                        distance[i] = p =>
                        {
                            cu.ClosestPoint(p, out double t);
                            return cu.PointAt(t).DistanceTo(p);
                        };

                        continue;
                    }
                    case ShapeType.Box:
                    {
                        Box bx = (Box)(pears[i].Item);

                        project[i] = p => Project(bx, p);
                        // The box distance reuses the box projection, measuring from the projected
                        // point.
                        distance[i] = p => { (Point3d pt, _) = Project(bx, p); return pt.DistanceTo(p); };
                        continue;
                    }
                    case ShapeType.Brep:
                    {
                        Brep br = (Brep)(pears[i].Item);

                        project[i] = p => Project(br, p);
                        distance[i] = p => br.ClosestPoint(p).DistanceTo(p);
                        continue;
                    }
                    case ShapeType.Mesh:
                    {
                        Mesh ms = (Mesh)(pears[i].Item);

                        project[i] = p => Project(ms, p);
                        distance[i] = p => ms.ClosestPoint(p).DistanceTo(p);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the point itself and the unit direction from it toward the query. Example: a
        /// shape at (0,0,0) and a query at (0,3,4) give direction (0, 0.6, 0.8).
        /// </summary>
        private static (Point3d, Vector3d) Project(Point3d shape, Point3d point)
        {
            Vector3d direction = point - shape;
            direction.Unitize();
            return (shape, direction);
        }

        /// <summary>
        /// The point is the foot on the plane; the vector is always the plane normal, whichever
        /// side the query is on.
        /// </summary>
        private static (Point3d, Vector3d) Project(Plane shape, Point3d point)
        {
            return (shape.ClosestPoint(point), shape.Normal);
        }

        /// <summary>
        /// Returns the closest point on the finite segment together with the unit tangent of the
        /// line, not a normal.
        /// </summary>
        private static (Point3d, Vector3d) Project(Line shape, Point3d point)
        {
            return (shape.ClosestPoint(point, limitToFiniteSegment: true), shape.UnitTangent);
        }

        /// <summary>
        /// Arc and curve projections both return the point and the tangent at the parameter closest
        /// to the query.
        /// </summary>
        private static (Point3d, Vector3d) Project(Arc shape, Point3d point)
        {
            double t = shape.ClosestParameter(point);
            return (shape.PointAt(t), shape.TangentAt(t));
        }

        private static (Point3d, Vector3d) Project(Curve shape, Point3d point)
        {
            shape.ClosestPoint(point, out double t);
            return (shape.PointAt(t), shape.TangentAt(t));
        }

        /// <summary>
        /// Works in the frame of the box plane. The query is expressed as coordinates px, py and pz
        /// along the plane axes, each coordinate is clamped to the box interval on its axis, and
        /// the clamped coordinates are mapped back to world space at the end.
        /// </summary>
        private static (Point3d, Vector3d) Project(Box shape, Point3d point)
        {
            Plane pl = shape.Plane;
            Vector3d v = (point - pl.Origin);
            double px = v * pl.XAxis;
            double py = v * pl.YAxis;
            double pz = v * pl.ZAxis;

            double minx = shape.X.Min, maxx = shape.X.Max;
            double miny = shape.Y.Min, maxy = shape.Y.Max;
            double minz = shape.Z.Min, maxz = shape.Z.Max;

            double tx = px.Clip(minx, maxx);
            double ty = py.Clip(miny, maxy);
            double tz = pz.Clip(minz, maxz);

            Vector3d normal;

            // No coordinate was clamped, so the query lies inside the box or on it. The nearest of
            // the six faces is chosen, its coordinate is snapped onto that face and the normal
            // points outward. Example: X in [0,10] with px = 2 and larger distances to every other
            // face picks case 0, giving tx = 0 and normal -XAxis.
            if (tx == px && ty == py && tz == pz)
            {
                // Point is inside of the box - find closest face.
                Maths.MinimumSearch<int> search = new Maths.MinimumSearch<int>();

                search.Consider(px - minx, 0);
                search.Consider(maxx - px, 1);

                search.Consider(py - miny, 2);
                search.Consider(maxy - py, 3);

                search.Consider(pz - minz, 4);
                search.Consider(maxz - pz, 5);

                switch (search.Instance)
                {
                    case 0: tx = minx; normal = -pl.XAxis; break;
                    case 1: tx = maxx; normal = pl.XAxis; break;
                    case 2: ty = miny; normal = -pl.YAxis; break;
                    case 3: ty = maxy; normal = pl.YAxis; break;
                    case 4: tz = minz; normal = -pl.ZAxis; break;
                    default: tz = maxz; normal = pl.ZAxis; break;
                }
            }
            else
            {
                (double ddx, double ddy, double ddz) = (px - tx, py - ty, pz - tz);
                // Outside the box, the normal is the unit vector from the clamped point to the
                // query, expressed in box axes; dd is nonzero because at least one coordinate was
                // clamped. Example: each interval [0,1] and query (3, 0.5, 0.5) clamp to (1, 0.5,
                // 0.5), giving offset (2,0,0), dd = 2 and normal +XAxis.
                double dd = Math.Sqrt(ddx * ddx + ddy * ddy + ddz * ddz);
                normal = (ddx / dd) * pl.XAxis + (ddy / dd) * pl.YAxis + (ddz / dd) * pl.ZAxis;
            }

            return (pl.Origin + tx * pl.XAxis + ty * pl.YAxis + tz * pl.ZAxis, normal);
        }

        /// <summary>
        /// Searches the whole brep with no distance limit and takes the normal reported with the
        /// closest point.
        /// </summary>
        private static (Point3d, Vector3d) Project(Brep shape, Point3d point)
        {
            shape.ClosestPoint(point, out Point3d pt, out ComponentIndex ci, out double _, out double _, double.PositiveInfinity, out Vector3d nm);

            // On an edge, the reported normal is replaced by the normal of the edge's first
            // adjacent face, taken at the point on that face nearest the query.
            if (ci.ComponentIndexType == ComponentIndexType.BrepEdge)
            {
                BrepEdge edge = shape.Edges[ci.Index];
                Surface adjacent = (Surface)(shape.Faces[edge.AdjacentFaces()[0]]);
                adjacent.ClosestPoint(point, out double u, out double v);
                nm = adjacent.NormalAt(u, v);
            }

            return (pt, nm);
        }

        private static (Point3d, Vector3d) Project(Mesh shape, Point3d point)
        {
            // An unlimited search distance means a mesh point is found however far away the query
            // is; the point and the normal are both evaluated at that mesh point.
            MeshPoint closest = shape.ClosestMeshPoint(point, double.PositiveInfinity);
            return (shape.PointAt(closest), shape.NormalAt(closest));
        }

        /// <summary>
        /// Writes the count, then for each index a Type tag, optional Meta and a Shape value, under
        /// names carrying the index. The tag is written even for null entries so the reader can
        /// restore them as null, and meta is written only when present. Points, planes, lines, arcs
        /// and boxes use dedicated writers, while curves, breps and meshes go through CommonObject.
        /// </summary>
        public override void Store(IWriter writer)
        {
            writer.Integer32("ShapeCount", _shapes.Length);

            for (int i = 0; i < _shapes.Length; i++)
            {
                Name typeName = new Name("Type", i);
                Name shapeName = new Name("Shape", i);
                Name metaName = new Name("Meta", i);

                writer.Integer32(typeName, (int)_types[i]);

                if (_shapes[i] is null)
                {
                    continue;
                }

                if (Data.Pear.HasMeta(_shapes[i]))
                {
                    writer.Storable(metaName, _shapes[i].Meta);
                }

                object shape = _shapes[i].Item;

                switch (_types[i])
                {
                    case ShapeType.Point: writer.Point3d(shapeName, (Point3d)shape); break;
                    case ShapeType.Plane: writer.Plane(shapeName, (Plane)shape); break;
                    case ShapeType.Line: writer.Line(shapeName, (Line)shape); break;
                    case ShapeType.Arc: writer.Arc(shapeName, (Arc)shape); break;
                    case ShapeType.Curve: writer.CommonObject(shapeName, (Rhino.Runtime.CommonObject)(Curve)shape); break;
                    case ShapeType.Box: writer.Box(shapeName, (Box)shape); break;
                    case ShapeType.Brep: writer.CommonObject(shapeName, (Rhino.Runtime.CommonObject)(Brep)shape); break;
                    case ShapeType.Mesh: writer.CommonObject(shapeName, (Rhino.Runtime.CommonObject)(Mesh)shape); break;
                }
            }
        }

        /// <summary>
        /// The names and tag values read here must match the ones Store writes, and any tag outside
        /// the enum throws.
        /// </summary>
        public ShapeField(IReader reader)
        {
            // Shapes are rebuilt from their stored type tags, then types and delegates are
            // resolved again just as the other constructor does. A stored None tag becomes a null entry.
            int count = reader.Integer32("ShapeCount");
            _shapes = new Data.IPear[count];

            for (int i = 0; i < count; i++)
            {
                Name typeName = new Name("Type", i);
                Name shapeName = new Name("Shape", i);
                Name metaName = new Name("Meta", i);

                ShapeType type = (ShapeType)reader.Integer32(typeName);
                MetaData meta = reader.Storable<MetaData>(metaName);

                switch (type)
                {
                    case ShapeType.Point: _shapes[i] = Data.Garden.Pear(reader.Point3d(shapeName), meta); break;
                    case ShapeType.Plane: _shapes[i] = Data.Garden.Pear(reader.Plane(shapeName), meta); break;
                    case ShapeType.Line: _shapes[i] = Data.Garden.Pear(reader.Line(shapeName), meta); break;
                    case ShapeType.Arc: _shapes[i] = Data.Garden.Pear(reader.Arc(shapeName), meta); break;
                    case ShapeType.Curve: _shapes[i] = Data.Garden.Pear((Curve)reader.CommonObject(shapeName), meta); break;
                    case ShapeType.Box: _shapes[i] = Data.Garden.Pear(reader.Box(shapeName), meta); break;
                    case ShapeType.Brep: _shapes[i] = Data.Garden.Pear((Brep)reader.CommonObject(shapeName), meta); break;
                    case ShapeType.Mesh: _shapes[i] = Data.Garden.Pear((Mesh)reader.CommonObject(shapeName), meta); break;
                    case ShapeType.None: _shapes[i] = null; break;
                    default: throw new ArgumentException("Unrecognised shape type: " + type.ToString());
                }
            }

            // Types are recomputed from the rebuilt shapes rather than taken from the stored tags.
            ResolveTypes(_shapes, out _types);
            ResolveMethods(_shapes, _types, out _distance, out _project);
        }

        /// <summary>
        /// This can reach zero after Filter, even though construction requires at least one entry.
        /// </summary>
        protected int Count => _shapes.Length;
        private protected Data.IPear[] Shapes => _shapes;

        /// <summary>
        /// Null entries count as infinitely far away, so nearest-shape searches pass over them.
        /// </summary>
        protected double Distance(int index, Point3d point)
        {
            if (_types[index] == ShapeType.None)
            {
                return double.PositiveInfinity;
            }

            return _distance[index](point);
        }

        /// <summary>
        /// Null entries yield an unset point and vector, which callers can detect through the
        /// point's IsValid.
        /// </summary>
        protected (Point3d, Vector3d) Project(int index, Point3d point)
        {
            if (_types[index] == ShapeType.None)
            {
                return (Point3d.Unset, Vector3d.Unset);
            }

            return _project[index](point);
        }

        /// <summary>
        /// Scans every entry through Distance; the strict less-than keeps the first of several
        /// equally near shapes. It returns -1, with distance left at positive infinity, when every
        /// entry is null or the list is empty. Example: distances [5, ∞, 3] give index 2 and
        /// distance 3.
        /// </summary>
        protected int NearestShape(Point3d point, out double distance)
        {
            distance = double.PositiveInfinity;
            int nearestIndex = -1;

            for (int i = 0; i < _shapes.Length; i++)
            {
                double dd = Distance(i, point);

                if (dd < distance)
                {
                    if (distance <= 0)
                    {
                        return nearestIndex;
                    }

                    distance = dd;
                    nearestIndex = i;
                }
            }

            return nearestIndex;
        }

        /// <summary>
        /// Works like the other overload, but ranks entries by the distance from the query to each
        /// projected point, skips entries whose projected point is unset, and also returns that
        /// point and its vector. If no entry qualifies, it returns -1 and leaves both outputs
        /// unset.
        /// </summary>
        protected int NearestShape(Point3d point, out Point3d closestPoint, out Vector3d closestNormal)
        {
            closestPoint = Point3d.Unset;
            closestNormal = Vector3d.Unset;

            double distance = double.PositiveInfinity;
            int nearestIndex = -1;

            for (int i = 0; i < _shapes.Length; i++)
            {
                (Point3d cu, Vector3d nn) = Project(i, point);

                if (cu.IsValid)
                {
                    double dd = cu.DistanceTo(point);

                    if (dd < distance)
                    {
                        if (distance <= 0)
                        {
                            return nearestIndex;
                        }

                        closestPoint = cu;
                        closestNormal = nn;

                        distance = dd;
                        nearestIndex = i;
                    }
                }
            }

            return nearestIndex;
        }
    }
}
