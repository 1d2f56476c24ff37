/*
 * Generates points inside a sphere by filling the unit ball using the chosen algorithm, then
 * scaling and moving the result onto the input sphere. Alongside the component, Population places
 * points one at a time over line segments and triangles produced by DiscreteLine and DiscreteFace.
 * For each new point it draws candidates from primitives picked through two AliasTables and keeps
 * the candidate farthest from the points already placed. CachedPopulation holds one such
 * Population with the tolerance, random engine and weakly referenced input twigs it was built
 * from, so a caller can check whether it can be reused. The static noise methods all produce
 * unit-ball points that Process transforms.
 */
using Grasshopper2;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.UI;
using GrasshopperIO;
using System;
using Rhino.Geometry;

namespace VectorComponents.Distribution
{
    /// <summary>
    /// Pairs a built Population with the inputs that produced it; Matches must succeed before the
    /// stored Population is reused for new inputs.
    /// </summary>
    internal sealed class CachedPopulation
    {
        public readonly int GeoIndex;
        public readonly double Tolerance;
        public readonly Grasshopper2.Types.Random.RandomEngine Engine;
        public readonly Population Population;

        /// <summary>
        /// Weak references let the cache remember which twigs it came from without keeping those
        /// twigs alive; a null reference stands for a null twig.
        /// </summary>
        public readonly WeakReference<Grasshopper2.Data.ITwig> GeoTwigRef;
        public readonly WeakReference<Grasshopper2.Data.ITwig> PopTwigRef;

        public CachedPopulation(Grasshopper2.Data.ITwig geoTwig, Grasshopper2.Data.ITwig pointTwig, int geoIndex, double tolerance, Grasshopper2.Types.Random.RandomEngine engine, Population population)
        {
            GeoTwigRef = geoTwig == null ? null : new WeakReference<Grasshopper2.Data.ITwig>(geoTwig);
            PopTwigRef = pointTwig == null ? null : new WeakReference<Grasshopper2.Data.ITwig>(pointTwig);

            Engine = engine;
            GeoIndex = geoIndex;
            Tolerance = tolerance;
            Population = population;
        }

        /// <summary>
        /// Reuse needs an exactly equal tolerance, an equal engine, and the very same twig
        /// instances by reference. GeoIndex is not part of the comparison.
        /// </summary>
        public bool Matches(Grasshopper2.Data.ITwig geoTwig, Grasshopper2.Data.ITwig popTwig, double tolerance, Grasshopper2.Types.Random.RandomEngine engine)
        {
            if (tolerance != Tolerance) return false;
            if (!engine.Equals(Engine)) return false;

            if (!WeakReferenceEquals(GeoTwigRef, geoTwig)) return false;
            if (!WeakReferenceEquals(PopTwigRef, popTwig)) return false;

            return true;
        }

        /// <summary>
        /// Two nulls match, and one null against a non-null does not. If the referenced twig has
        /// been collected, the entry can no longer match anything, even an equal-looking twig.
        /// </summary>
        private static bool WeakReferenceEquals(WeakReference<Grasshopper2.Data.ITwig> twigRef, Grasshopper2.Data.ITwig newTwig)
        {
            if (twigRef == null && newTwig == null) return true;
            if (twigRef == null || newTwig == null) return false;
            if (!twigRef.TryGetTarget(out var refTwig)) return false;
            return ReferenceEquals(refTwig, newTwig);
        }
    }

    /// <summary>
    /// Implements the alias method: each column holds its own index with probability
    /// _probabilities[i], and otherwise holds _alias[i]. This lets Sample pick a weighted index in
    /// constant time.
    /// </summary>
    internal sealed class AliasTable
    {
        private readonly double[] _probabilities;
        private readonly int[] _alias;

        public int Count { get { return _probabilities.Length; } }

        /// <summary>
        /// Worked example with weights [1,3]: the sum is 4, so the normalized values are [0.5,1.5].
        /// Index 0 is small and index 1 is large, giving _probabilities[0]=0.5 and _alias[0]=1.
        /// Index 1 is left with 1.5+0.5-1=1.0 and is finalized as a full column. Sampling then
        /// returns 0 with probability 0.5*0.5=0.25 and 1 with probability 0.75, matching the
        /// weights.
        /// </summary>
        public AliasTable(double[] weights)
        {
            int count = weights.Length;
            if (count == 0)
            {
                _probabilities = Array.Empty<double>();
                _alias = Array.Empty<int>();
                return;
            }

            _probabilities = new double[count];
            _alias = new int[count];

            // normalize the weights so they sum to N.
            double sum = 0.0;
            for (int i = 0; i < count; i++) sum += weights[i];
            // A zero or negative total gives no usable proportions, so every column is made full
            // and points to itself, which gives a uniform choice.
            if (sum <= 0.0)
            {
                // every item equally likely
                for (int i = 0; i < count; i++)
                {
                    _probabilities[i] = 1.0;
                    _alias[i] = i;
                }
                return;
            }

            var normalized = new double[count];
            for (int i = 0; i < count; i++)
                normalized[i] = weights[i] * (double)count / sum;

            // Classify into small (<1) and large (>=1)
            var small = new System.Collections.Generic.Stack<int>(count);
            var large = new System.Collections.Generic.Stack<int>(count);
            for (int i = 0; i < count; i++)
            {
                if (normalized[i] < 1.0) small.Push(i);
                else large.Push(i);
            }

            // Each pass finalizes exactly one small column by filling its remainder from a large
            // one, so the loop ends after at most count passes.
            while (small.Count > 0 && large.Count > 0)
            {
                int s = small.Pop();
                int l = large.Pop();

                _probabilities[s] = normalized[s];
                _alias[s] = l;

                // transfer the excess from the large item to fill the small slot
                normalized[l] = normalized[l] + normalized[s] - 1.0;
                // After donating, the large item may itself drop below 1 and then needs filling
                // from another large item.
                if (normalized[l] < 1.0) small.Push(l);
                else large.Push(l);
            }

            // numerical leftovers
            while (large.Count > 0)
            {
                // Floating-point drift can leave items whose value is only close to 1, so they are
                // treated as full columns that alias to themselves.
                int l = large.Pop();
                _probabilities[l] = 1.0;
                _alias[l] = l;
            }
            while (small.Count > 0)
            {
                int s = small.Pop();
                _probabilities[s] = 1.0;
                _alias[s] = s;
            }
        }

        /// <summary>
        /// Picks a column uniformly, then keeps that column or takes its alias, depending on a
        /// second uniform draw compared with the column's stored probability.
        /// </summary>
        public int Sample(Random random)
        {
            int column = random.Next(_probabilities.Length);
            return random.NextDouble() < _probabilities[column]
                ? column
                : _alias[column];
        }
    }

    /// <summary>
    /// Places points over lines and triangles using best-candidate sampling. Lines and faces share
    /// one index space: indices below _lines.Length are lines, and the rest are faces offset by
    /// that length.
    /// </summary>
    internal sealed class Population
    {
        private readonly DiscreteLine[] _lines;
        private readonly DiscreteFace[] _faces;
        /// <summary>
        /// These record how many accepted points landed on each line or face. Rejected candidates
        /// are never counted.
        /// </summary>
        private readonly int[] _lineValences;
        private readonly int[] _faceValences;
        public readonly double TotalLength;
        public readonly double TotalArea;
        private readonly Random _random;

        private readonly Grasshopper2.Geometry.SpatialTree.SpatialTree<Point3d> _tree;
        private readonly System.Collections.Generic.List<Point3d> _list;
        private readonly AliasTable _lineAlias;
        private readonly AliasTable _faceAlias;
        /// <summary>
        /// Scales how much one unit of area counts against one unit of length in
        /// PickWeightedPrimitive and LineFaceBalance.
        /// </summary>
        private const double PackingConstant = 1.0;

        /// <summary>
        /// Null arrays become empty ones. The alias tables weight lines by length and faces by
        /// area, so within each group a longer or larger primitive is picked proportionally more
        /// often.
        /// </summary>
        public Population(DiscreteLine[] lines, DiscreteFace[] faces, Grasshopper2.Geometry.SpatialTree.SpatialTree<Point3d> tree, Grasshopper2.Types.Random.RandomEngine engine)
        {
            _lines = lines ?? Array.Empty<DiscreteLine>();
            _faces = faces ?? Array.Empty<DiscreteFace>();
            _lineValences = new int[_lines.Length];
            _faceValences = new int[_faces.Length];
            _tree = tree;
            _list = new System.Collections.Generic.List<Point3d>();
            // The random instance is created once and drives every draw, so results depend on the
            // engine and on the order of calls.
            _random = engine.CreateInstance();

            var lineWeights = new double[_lines.Length];
            for (int i = 0; i < _lines.Length; i++)
            {
                double length = _lines[i].Length;
                lineWeights[i] = length;
                TotalLength += length;
            }
            _lineAlias = new AliasTable(lineWeights);

            var faceWeights = new double[_faces.Length];
            for (int j = 0; j < _faces.Length; j++)
            {
                double area = _faces[j].Area;
                faceWeights[j] = area;
                TotalArea += area;
            }
            _faceAlias = new AliasTable(faceWeights);
        }

        /// <summary>
        /// Grows the shared list only as far as needed, so a later call with a larger count extends
        /// the existing points, and a smaller count returns a prefix. Cancellation is checked
        /// between points, not inside a single point's placement.
        /// </summary>
        public Point3d[] Populate(int count, System.Threading.CancellationToken token)
        {
            while (_list.Count < count)
            {
                token.ThrowIfCancellationRequested();
                AddNext();
            }

            // Points are copied into a new array, so callers cannot change the internal list.
            if (_list.Count >= count)
            {
                var array = new Point3d[count];
                _list.CopyTo(0, array, 0, array.Length);
                return array;
            }

            return _list.ToArray();
        }

        /// <summary>
        /// Adds one point. The first point is any weighted candidate. After that, several
        /// candidates are drawn and the one whose nearest existing point is farthest away is kept.
        /// </summary>
        private void AddNext()
        {
            if (_tree.Count == 0)
            {
                var candidate = PickCandidate(out int lineIndex, out int faceIndex);
                _tree.Add(candidate);
                _list.Add(candidate);
                if (lineIndex >= 0) _lineValences[lineIndex]++;
                else if (faceIndex >= 0) _faceValences[faceIndex]++;
                return;
            }

            // The number of candidates grows with the square root of the placed count, with a
            // floor of 16. For example, 400 placed points give 20 candidates and 100 give 16.
            int numCandidates = Math.Max(16, (int)Math.Sqrt(_tree.Count));

            var points = new Point3d[numCandidates];
            var lineIndices = new int[numCandidates];
            var faceIndices = new int[numCandidates];
            for (int i = 0; i < numCandidates; i++)
            {
                points[i] = PickCandidate(out int lineIndex, out int faceIndex);
                lineIndices[i] = lineIndex;
                faceIndices[i] = faceIndex;
            }

            // Candidates are measured in parallel, and the lock keeps the best distance and its
            // index consistent. A strictly greater test means that on ties the first candidate to
            // reach the lock is kept.
            double maximumSpace = double.NegativeInfinity;
            int maximumIndex = 0;
            object maximumLock = new object();
            // The tree is only read here; it is added to after the loop, once every candidate has
            // been measured.
            Grasshopper2.Parallel.ParallelBudget.For(0, numCandidates, System.Threading.CancellationToken.None, (int i) =>
            {
                int nearest = _tree.NearestItem(points[i]);
                var neighbour = _tree[nearest];
                double space = points[i].DistanceTo(neighbour);
                lock (maximumLock)
                {
                    if (space > maximumSpace)
                    {
                        maximumSpace = space;
                        maximumIndex = i;
                    }
                }
            });

            // A candidate has either a line index or a face index, with -1 marking the other, so
            // exactly one counter is raised.
            if (lineIndices[maximumIndex] >= 0) _lineValences[lineIndices[maximumIndex]]++;
            else if (faceIndices[maximumIndex] >= 0) _faceValences[faceIndices[maximumIndex]]++;

            _tree.Add(points[maximumIndex]);
            _list.Add(points[maximumIndex]);
        }

        /// <summary>
        /// Solves placed = L/r + A*k/r² for r, which is the positive root of placed*r² - L*r - A*k
        /// = 0. For example, L=10, A=0 and placed=5 gives r=(10+10)/10=2, and L=0, A=100 and
        /// placed=4 gives r=40/8=5. Zero placed points return infinity.
        /// </summary>
        private static double LineFaceBalance(int placed, double totalLength, double totalArea)
        {
            if (placed <= 0) return double.PositiveInfinity;

            double discriminant = (totalLength * totalLength) + (4.0 * placed * totalArea * PackingConstant);

            double radius = (totalLength + Math.Sqrt(discriminant)) / (2.0 * placed);

            return radius;
        }

        private int PickWeightedPrimitive()
        {
            // At least one placed point is assumed so that the radius stays finite before anything
            // has been added.
            double radius = LineFaceBalance(Math.Max(1, _list.Count), TotalLength, TotalArea);

            // work in units of volume = radius^3.
            // Equivalent thickness per unit length is radius^2,
            // Equivalent thickness per square unit is PackingConstant* radius;
            double lineWeight = TotalLength / radius;
            // With the radius from LineFaceBalance, lineWeight plus faceWeight equals the placed
            // count, so the two weights split the expected points between curves and surfaces. In
            // the example with L=0, A=100 and r=5, faceWeight is 100/25=4.
            double faceWeight = (TotalArea * PackingConstant) / (radius * radius);

            bool pickLine = (_random.NextDouble() * (lineWeight + faceWeight)) < lineWeight;

            // Face picks are shifted by _lines.Length into the shared index space that
            // PickCandidate undoes.
            return pickLine ? _lineAlias.Sample(_random) : _lines.Length + _faceAlias.Sample(_random);
        }

        /// <summary>
        /// Turns a shared index into a point and reports which kind of primitive it came from,
        /// using -1 for the unused index.
        /// </summary>
        private Point3d PickCandidate(out int lineIndex, out int faceIndex)
        {
            int pick = PickWeightedPrimitive();
            if (pick < _lines.Length)
            {
                lineIndex = pick;
                faceIndex = -1;
                return _lines[pick].PointAt(_random.NextDouble());
            }

            // Removes the line offset added in PickWeightedPrimitive to recover the face index.
            pick -= _lines.Length;

            lineIndex = -1;
            faceIndex = pick;
            return _faces[pick].PointAt(_random.NextDouble(), _random.NextDouble());
        }
    }

    /// <summary>
    /// A straight segment with its length computed once in the constructor, used as the weight for
    /// line sampling.
    /// </summary>
    internal readonly struct DiscreteLine
    {
        public readonly Point3d A;
        public readonly Point3d B;
        public readonly double Length;

        public DiscreteLine(Point3d a, Point3d b)
        {
            A = a;
            B = b;
            Length = a.DistanceTo(b);
        }

        /// <summary>
        /// Linear interpolation: t=0 gives A, t=1 gives B, and t=0.5 gives the midpoint, so a
        /// uniform t samples uniformly along the segment.
        /// </summary>
        public Point3d PointAt(double t)
        {
            double m = 1.0 - t;
            return new Point3d(m * A.X + t * B.X, m * A.Y + t * B.Y, m * A.Z + t * B.Z);
        }

        /// <summary>
        /// Appends straight segments that approximate the shape and returns whether the shape was
        /// recognized. Closed shapes include their closing edge, while a polyline adds only Count-1
        /// segments between consecutive vertices.
        /// </summary>
        public static bool Discretise(object shape, double tolerance, System.Collections.Generic.List<DiscreteLine> lines)
        {
            if (shape is Line l)
            {
                lines.Add(new DiscreteLine(l.From, l.To));
                return true;
            }

            if (shape is Rectangle3d rect)
            {
                lines.Add(new DiscreteLine(rect.Corner(0), rect.Corner(1)));
                lines.Add(new DiscreteLine(rect.Corner(1), rect.Corner(2)));
                lines.Add(new DiscreteLine(rect.Corner(2), rect.Corner(3)));
                lines.Add(new DiscreteLine(rect.Corner(3), rect.Corner(0)));
                return true;
            }

            if (shape is Grasshopper2.Types.Shapes.Triangle triangle)
            {
                lines.Add(new DiscreteLine(triangle.A, triangle.B));
                lines.Add(new DiscreteLine(triangle.B, triangle.C));
                lines.Add(new DiscreteLine(triangle.C, triangle.A));
                return true;
            }

            if (shape is Polyline polyline)
            {
                for (int i = 0; i < polyline.Count - 1; i++)
                    lines.Add(new DiscreteLine(polyline[i], polyline[i + 1]));
                return true;
            }

            if (shape is Circle circle)
            {
                int segments = 6;
                // When the tolerance reaches the radius, the circle falls back to the minimum of
                // six segments.
                if (tolerance < circle.Radius)
                {
                    // A chord with half-angle θ deviates from the circle by r(1-cos θ), so
                    // acos(1-tol/r) is the largest half-angle within tolerance. For example, r=10
                    // and tol=0.1 give acos(0.99)≈0.1415, and π/0.1415≈22.2 rounds up to 23
                    // segments.
                    double angle = Math.PI / Math.Acos(1.0 - tolerance / circle.Radius);
                    segments = Math.Max(segments, (int)Math.Ceiling(angle));
                }
                double increment = (2.0 * Math.PI) / (double)segments;
                for (int i = 0; i < segments; i++)
                    lines.Add(new DiscreteLine(circle.PointAt(increment * i), circle.PointAt(increment * (i + 1))));
                return true;
            }

            if (shape is Arc arc)
            {
                double length = Math.Abs(arc.Angle);
                // The starting count is about one segment per radian of sweep; tolerance can only
                // raise it.
                int segments = (int)(length);
                if (tolerance < arc.Radius)
                {
                    // The same chord rule as for circles, applied to the arc's sweep. For example,
                    // a quarter arc with r=10 and tol=0.1 gives 1.5708/0.283≈5.55, so 6 segments.
                    double angle = length / (2.0 * Math.Acos(1.0 - tolerance / arc.Radius));
                    segments = Math.Max(segments, (int)Math.Ceiling(angle));
                }
                double increment = 1.0 / segments;
                for (int i = 0; i < segments; i++)
                {
                    double from = arc.AngleDomain.ParameterAt(increment * i);
                    double to = arc.AngleDomain.ParameterAt(increment * (i + 1));
                    lines.Add(new DiscreteLine(arc.PointAt(from), arc.PointAt(to)));
                }
                return true;
            }

            if (shape is Curve curve)
            {
                // A general curve is flattened to a polyline at the given tolerance and then sent
                // back through the polyline branch. A failed conversion returns false.
                Polyline pl = curve.ToPolyline(0, 0, 0, 0, 0, tolerance * 0.05, 0, tolerance, true)?.ToPolyline();
                return pl != null && Discretise(pl, tolerance, lines);
            }

            // Types not handled above are turned into a Rhino curve where an assistant exists, and
            // that curve is discretised recursively.
            var curveAssistant = Grasshopper2.Types.Assistant.TypeAssistantServer.FindCurveAssistant(shape);
            if (curveAssistant != null)
            {
                var converted = curveAssistant.ConvertToRhinoCurve(shape);
                if (converted != null) return Discretise(converted, tolerance, lines);
            }

            return false;
        }
    }

    /// <summary>
    /// A triangle with its area computed once, as half the cross product's length, used as the
    /// weight for face sampling.
    /// </summary>
    internal readonly struct DiscreteFace
    {
        public readonly Point3d A;
        public readonly Point3d B;
        public readonly Point3d C;
        public readonly double Area;

        public DiscreteFace(Point3d a, Point3d b, Point3d c)
        {
            A = a;
            B = b;
            C = c;
            Area = 0.5 * Vector3d.CrossProduct(b - a, c - a).Length;
        }

        /// <summary>
        /// Maps the unit square onto the triangle. Pairs beyond the diagonal are reflected back, so
        /// uniform u and v give uniform points on the triangle. For example, u=0.8 and v=0.6 become
        /// 0.2 and 0.4.
        /// </summary>
        public Point3d PointAt(double u, double v)
        {
            if (u + v > 1.0) { u = 1.0 - u; v = 1.0 - v; }

            return new Point3d(
                A.X + u * (B.X - A.X) + v * (C.X - A.X),
                A.Y + u * (B.Y - A.Y) + v * (C.Y - A.Y),
                A.Z + u * (B.Z - A.Z) + v * (C.Z - A.Z));
        }

        /// <summary>
        /// Converts supported shapes into triangles, meshing smooth geometry with the given
        /// parameters, and returns whether anything usable was recognized.
        /// </summary>
        public static bool Discretise(object shape, MeshingParameters mp, System.Collections.Generic.List<DiscreteFace> faces)
        {
            if (shape is Mesh mesh) return AppendMesh(mesh, faces);

            if (shape is Surface surface) return AppendMesh(surface.ToMeshSafe(mp), faces);

            if (shape is Brep brep)
            {
                Mesh[] meshes = brep.ToMeshSafe(mp, null);
                if (meshes != null)
                {
                    for (int i = 0; i < meshes.Length; i++) AppendMesh(meshes[i], faces);
                }
                // A Brep reports success even if meshing returned no meshes or some of them were
                // empty.
                return true;
            }

            if (shape is SubD subD) return AppendMesh(Mesh.CreateFromSubD(subD), faces);

            // Builds two triangles for each of the box's six sides from its eight corners, giving
            // twelve triangles in total.
            if (shape is Box box)
            {
                var corners = box.GetCorners();
                faces.Add(new DiscreteFace(corners[0], corners[1], corners[2]));
                faces.Add(new DiscreteFace(corners[0], corners[3], corners[2]));
                faces.Add(new DiscreteFace(corners[0], corners[3], corners[7]));
                faces.Add(new DiscreteFace(corners[0], corners[4], corners[7]));
                faces.Add(new DiscreteFace(corners[0], corners[1], corners[5]));
                faces.Add(new DiscreteFace(corners[0], corners[4], corners[5]));
                faces.Add(new DiscreteFace(corners[1], corners[2], corners[6]));
                faces.Add(new DiscreteFace(corners[1], corners[5], corners[6]));
                faces.Add(new DiscreteFace(corners[2], corners[3], corners[7]));
                faces.Add(new DiscreteFace(corners[2], corners[6], corners[7]));
                faces.Add(new DiscreteFace(corners[4], corners[5], corners[6]));
                faces.Add(new DiscreteFace(corners[4], corners[7], corners[6]));
                return true;
            }

            if (shape is Sphere sphere) return AppendMesh(Mesh.CreateIcoSphere(sphere, 3), faces);

            if (shape is Grasshopper2.Types.Shapes.Tube tube) return AppendMesh(tube.ToMesh(60, 1, 1), faces);

            if (shape is Grasshopper2.Types.Shapes.Region region) return AppendMesh(region.ToMesh(mp.Tolerance), faces);

            var surfaceAssistant = Grasshopper2.Types.Assistant.TypeAssistantServer.FindSurfaceAssistant(shape);
            if (surfaceAssistant != null)
            {
                Brep converted = surfaceAssistant.ConvertToBrep(shape);
                if (converted != null) return Discretise(converted, mp, faces);
            }

            return false;
        }

        /// <summary>
        /// Returns false for a null or faceless mesh; otherwise every face is appended as one or
        /// two triangles.
        /// </summary>
        private static bool AppendMesh(Mesh mesh, System.Collections.Generic.List<DiscreteFace> faces)
        {
            if (mesh == null || mesh.Faces.Count == 0) return false;

            var vertices = mesh.Vertices;
            var meshFaces = mesh.Faces;
            for (int i = 0; i < meshFaces.Count; i++)
            {
                var face = meshFaces[i];
                var a = vertices.Point3dAt(face.A);
                var b = vertices.Point3dAt(face.B);
                var c = vertices.Point3dAt(face.C);
                var d = vertices.Point3dAt(face.D);

                // Quads are split along their shorter diagonal, which avoids long slivers on
                // skewed quads while keeping the total area of a planar quad.
                if (face.IsTriangle)
                {
                    faces.Add(new DiscreteFace(a, b, c));
                }
                else if (a.DistanceToSquared(c) <= b.DistanceToSquared(d))
                {
                    faces.Add(new DiscreteFace(a, b, c));
                    faces.Add(new DiscreteFace(a, c, d));
                }
                else
                {
                    faces.Add(new DiscreteFace(a, b, d));
                    faces.Add(new DiscreteFace(b, c, d));
                }
            }

            return true;
        }

        /// <summary>
        /// Turns a length tolerance into meshing settings that scale with it.
        /// </summary>
        public static MeshingParameters MeshingParameters(double tolerance)
        {
            // The clamp keeps tiny tolerances from producing extremely fine meshes. For example,
            // 0.001 becomes 0.01, which gives a tolerance of 0.1, a maximum edge of 1.0 and a
            // minimum edge of 0.001.
            tolerance = Math.Max(0.01, tolerance);

            return new MeshingParameters()
            {
                RefineGrid = true,
                SimplePlanes = true,
                JaggedSeams = true,
                ComputeCurvature = false,
                Tolerance = 10.0 * tolerance,
                MaximumEdgeLength = 100.0 * tolerance,
                MinimumEdgeLength = tolerance * 0.1
            };
        }
    }

    [IoId("00000000-8cb2-49f6-b45b-70a9f881a9bc")]
    [Author("EvvaLia")]
    public sealed class PopulateInSphere : Grasshopper2.Components.Component
    {
        public PopulateInSphere() : base(new Nomen("Populate In Sphere", "Generate a three-dimensional distribution of points within the volume of a sphere using different sampling algorithms.", "Vector", "Spread", 11, Rank.Important)) { }
        public PopulateInSphere(IReader reader) : base(reader) { }

        protected override void AddInputs(Grasshopper2.Components.InputAdder inputs)
        {
            inputs.AddSphere("Sphere", "Sp", "Distribution boundary.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MayBeMissing).
                Set(new Sphere[] { new Sphere(Plane.WorldXY, 10.0) });
            inputs[0].Display = ObjectDisplay.Hidden;
            inputs.AddInteger("Count", "Ct", "The number of points to generate.", new UiInteger(500, 1, 1000), Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MayBeMissing);
            inputs.AddEnum("Algorithm", "Al", "Algorithm used to determine point set distribution.", NoiseType3D.BodyCenteredCubic, Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MayBeMissing);
        }

        protected override void AddOutputs(Grasshopper2.Components.OutputAdder outputs)
        {
            outputs.AddPoint("Points", "Pt", "Point distribution within the sphere.", Grasshopper2.Parameters.Access.Twig);
        }

        /// <summary>
        /// Every algorithm produces points in the unit ball, and the transforms at the end fit them
        /// to the input sphere.
        /// </summary>
        protected override void Process(Grasshopper2.Components.IDataAccess access)
        {
            access.GetItem(0, out Sphere sphere);
            access.GetItem(1, out int count);
            access.GetItem(2, out NoiseType3D algorithm);

            // The count is brought to zero or above before the checks below, so a zero count
            // yields an empty twig rather than an error.
            access.RectifyNonNegative(ref count, "count");

            if (!sphere.IsValid)
            {
                access.AddError("Invalid Sphere", "The sphere may not be invalid.");
                return;
            }

            if (count <= 0)
            {
                access.SetTwig(0, Grasshopper2.Data.Garden.TwigEmpty<Point3d>());
                return;
            }

            // The cube [-1,1]³ has 6/π≈1.91 times the volume of the unit ball, and 15% plus 25 is
            // added as margin. For example, a count of 500 gives (int)(954.9*1.15)+25=1098+25=1123
            // points generated in the cube, which the grid-based methods pass on together with the
            // count.
            int adjusted = (int)(count * 6.0 / Math.PI * 1.15) + 25;

            Point3d[] points;
            switch (algorithm)
            {
                case NoiseType3D.WhiteNoise: points = WhiteNoise(count); break;
                case NoiseType3D.CalamineBlue: points = LightBlueNoise(count, 2); break;
                case NoiseType3D.MazarineBlue: points = LightBlueNoise(count, 20); break;
                case NoiseType3D.VanDerCorput: points = VanDerCorputNoise(count, adjusted); break;
                case NoiseType3D.Hexagonal1: points = HexagonalHarmony(count, adjusted, 1); break;
                case NoiseType3D.Hexagonal2: points = HexagonalHarmony(count, adjusted, 2); break;
                case NoiseType3D.Hexagonal3: points = HexagonalHarmony(count, adjusted, 3); break;
                case NoiseType3D.BodyCenteredCubic: points = BCCHarmony(count, adjusted); break;
                default:
                    access.AddError("Invalid Algorithm", string.Format("There is no noise algorthm associated with {0}.", algorithm));
                    return;
            }

            // Points are scaled about the origin first and moved afterwards. Moving first would
            // also scale the sphere's centre offset.
            var s = Transform.Scale(Point3d.Origin, sphere.Radius);
            var m = Transform.PlaneToPlane(Plane.WorldXY, sphere.EquatorialPlane);
            for (int i = 0; i < points.Length; i++)
            {
                points[i].Transform(s);
                points[i].Transform(m);
            }

            access.SetTwig(0, points);
        }

        /// <summary>
        /// Gives uniform points in the unit ball: the cube root of a uniform value is the radius, y
        /// is the cosine of the polar angle, and z is the azimuth. For example, x=0.125 gives
        /// radius 0.5. The two extra engines use fixed seeds 7 and 5, so the three coordinates come
        /// from separate streams.
        /// </summary>
        internal static Point3d[] WhiteNoise(int count)
        {
            var random = Grasshopper2.Types.Random.RandomEngine.Default.CreateInstance();
            var random1 = new Grasshopper2.Types.Random.RandomEngine(Grasshopper2.Types.Random.RandomEngine.Default.Algorithm, 7).CreateInstance();
            var random2 = new Grasshopper2.Types.Random.RandomEngine(Grasshopper2.Types.Random.RandomEngine.Default.Algorithm, 5).CreateInstance();

            double[] xValues = random.CreateDoubleArray(count, 0.0, 1.0);
            double[] yValues = random1.CreateDoubleArray(count, -1.0, 1.0);
            double[] zValues = random2.CreateDoubleArray(count, 0.0, 2.0 * Math.PI);

            var points = new Point3d[count];
            for (int i = 0; i < points.Length; i++)
            {
                // A plain uniform radius would crowd points toward the centre, because volume
                // grows with the cube of the radius.
                double radius = Math.Pow(xValues[i], 1.0 / 3.0);
                double smaller = Math.Sqrt(1.0 - yValues[i] * yValues[i]);
                points[i] = new Point3d(radius * smaller * Math.Cos(zValues[i]), radius * smaller * Math.Sin(zValues[i]), radius * yValues[i]);
            }

            return points;
        }

        /// <summary>
        /// Starts from white noise and runs the given number of relaxation passes, 2 or 20 in
        /// Process, with each pass spreading the points further apart.
        /// </summary>
        internal static Point3d[] LightBlueNoise(int count, int iterations)
        {
            var points = WhiteNoise(count);

            for (int i = 0; i < iterations; ++i)
                RelaxPoints(points, 0.5);

            return points;
        }

        /// <summary>
        /// Keeps requesting larger distributions until at least count points come back, then hands
        /// them to the dilation helper with the requested count.
        /// </summary>
        internal static Point3d[] BlueNoise(int count, Interval xDomain, Interval yDomain, Interval zDomain, bool useOrderedThreshold)
        {
            int size = (int)(count * 1.25) + 25;

            Point3d[] points;

            while (true)
            {
                points = Point3d.CreateNoiseDistribution3D(
                    size,
                    useOrderedThreshold,
                    xDomain.T0, yDomain.T0, zDomain.T0,
                    xDomain.T1, yDomain.T1, zDomain.T1);

                if (points.Length >= count) break;

                // The size grows by at least 25% or by 25 points, whichever is more. For example,
                // 150 becomes 187 and 60 becomes 85.
                size = Math.Max((int)(size * 1.25), size + 25);
            }

            PseudoRandom.DilatePointsWithinRectangle(ref points, count, xDomain, yDomain, new Point3d(xDomain.T0, yDomain.T0, 0.0));

            return points;
        }

        /// <summary>
        /// Generates `adjusted` low-discrepancy points in the unit cube, maps them from [0,1] to
        /// [-1,1], and passes them on with the target count.
        /// </summary>
        internal static Point3d[] VanDerCorputNoise(int count, int adjusted)
        {
            PseudoRandom.VanDerCorputUnitCube(adjusted, out double[] xValues, out double[] yValues, out double[] zValues);

            var points = new Point3d[adjusted];
            for (int i = 0; i < points.Length; i++)
                points[i] = new Point3d(2.0 * xValues[i] - 1.0, 2.0 * yValues[i] - 1.0, 2.0 * zValues[i] - 1.0);

            PseudoRandom.DilatePointsWithinSphere(ref points, count, Point3d.Origin, 1.0);

            return points;
        }

        /// <summary>
        /// Uses the box lattice over [-1,1]³ with the chosen stacking before the sphere dilation;
        /// BCCHarmony does the same with a body-centred cubic lattice.
        /// </summary>
        internal static Point3d[] HexagonalHarmony(int count, int adjusted, int stacking = 2)
        {
            var points = PopulateBox.HexagonalHarmony(adjusted, new Interval(-1, 1), new Interval(-1, 1), new Interval(-1, 1), stacking);
            PseudoRandom.DilatePointsWithinSphere(ref points, count, Point3d.Origin, 1.0);
            return points;
        }

        internal static Point3d[] BCCHarmony(int count, int adjusted)
        {
            var points = PopulateBox.BCCHarmony(adjusted, new Interval(-1, 1), new Interval(-1, 1), new Interval(-1, 1));
            PseudoRandom.DilatePointsWithinSphere(ref points, count, Point3d.Origin, 1.0);
            return points;
        }

        /// <summary>
        /// One relaxation pass. Each point is pushed away from up to 12 neighbours within the
        /// repulsion range, the push is capped, and any point that leaves the unit ball is
        /// projected back onto its surface.
        /// </summary>
        internal static void RelaxPoints(Point3d[] points, double limitFactor)
        {
            // compute maximum allowable inter-point distance (also called cut-off radius)
            double expectedSpacing = Math.Pow(1.0 / points.Length, 1.0 / 3.0);
            // For N points in the unit volume the typical spacing is the cube root of 1/N. For
            // example, N=1000 gives 0.1, a range of 0.15, and a maximum move of 0.075 with a
            // factor of 0.5.
            double repulsionRange = expectedSpacing * 1.5;

            double maxJiggle = limitFactor * repulsionRange;
            var tree = Grasshopper2.Geometry.SpatialTree.CommonTrees.Point3Tree(points);
            var jiggles = new Vector3d[points.Length];
            // All moves are computed from the old positions before any point is moved, so the
            // result does not depend on iteration order.
            for (int i = 0; i < points.Length; i++)
            {
                var jiggle = Vector3d.Zero;
                var point = points[i];
                // find all points within repulsion range and add up their jiggle vectors
                foreach (int j in tree.NearestItems(new Grasshopper2.Geometry.SpatialTree.Locus(point), 12, 1E-8, repulsionRange))
                {
                    var diff = point - points[j];
                    double distance = diff.Length;
                    // The push falls off linearly, from 1 at zero distance to 0 at the edge of the
                    // repulsion range.
                    float strength = (float)((repulsionRange - distance) / repulsionRange);
                    diff.Unitize();
                    jiggle += strength * diff;
                }
                // limit magnitude of jiggle by the maximum allowed jiggle to get new position
                double length = jiggle.Length;
                // Capping the move stops points that are nearly coincident, and therefore have
                // many strong pushes, from jumping across the ball.
                if (length > maxJiggle)
                    jiggle *= maxJiggle / length;

                jiggles[i] = jiggle;
            }

            // assign the jiggled point positions to the movers
            for (int i = 0; i < points.Length; i++)
            {
                // The new position is the stored point plus its capped move, computed in the first
                // loop.
                var point = points[i] + jiggles[i];

                // move point to sphere surface
                // points are always in a unit sphere
                double squaredMagnitude = point.X * point.X + point.Y * point.Y + point.Z * point.Z;
                // only values outside the unit sphere matter
                if (squaredMagnitude > 1.0)
                {
                    // This now holds the magnitude, so dividing by it projects the point onto the
                    // unit sphere. For example, (1.2,0,0) becomes (1,0,0).
                    squaredMagnitude = Math.Sqrt(squaredMagnitude);
                    point.X /= squaredMagnitude;
                    point.Y /= squaredMagnitude;
                    point.Z /= squaredMagnitude;
                }

                // assign potentially new position
                points[i] = point;
            }
        }
    }
}
