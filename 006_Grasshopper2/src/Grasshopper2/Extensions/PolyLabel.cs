/*
 * Finds a point inside a polygon that lies far from its outline, for placing a label. GetPolyLabel
 * covers the bounding box of the outer ring with square cells and keeps the best cell found so
 * far, starting from the centroid or the box centre. It then takes cells from the ordered list Q
 * and splits each into four quarters while its upper bound could still beat the best by more than
 * the precision. Every Cell computes its signed distance when built, through PointToPolygonDist,
 * which walks all rings and calls GetSegDistSq for each edge. The polygon is an array of rings,
 * and ring 0 is the outer boundary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Grasshopper2.Extensions
{
    internal static class PolyLabel
    {
        /// <summary>
        /// Tolerance that NumEq uses to treat a size, segment length or area as zero.
        /// </summary>
        const double Epsilon = 1e-12;

        static bool NumEq(double a, double b)
        {
            return Math.Abs(a - b) < Epsilon;
        }

        /// <summary>
        /// Returns the centre of the best cell, and a precision at or below zero selects the
        /// default. Only ring 0 sets the bounding box, and the other rings matter only through the
        /// distance test.
        /// </summary>
        public static Point2d GetPolyLabel(Point2d[][] polygon, double precision = -1)
        {
            var minX = double.PositiveInfinity;
            var minY = double.PositiveInfinity;
            var maxX = double.NegativeInfinity;
            var maxY = double.NegativeInfinity;

            // Get poly bbox
            for (var i = 0; i < polygon[0].Length; i++)
            {
                var p = polygon[0][i];
                minX = Math.Min(minX, p[0]);
                maxX = Math.Max(maxX, p[0]);
                minY = Math.Min(minY, p[1]);
                maxY = Math.Max(maxY, p[1]);
            }

            var width = maxX - minX;
            var height = maxY - minY;

            // Default precision is to use 1% of the boundary's diagonal
            if (precision <= 0)
            {
                // For a 3 by 4 box the diagonal is 5, so the default precision is 0.05.
                precision = 0.01 * Math.Sqrt(width * width + height * height);
            }

            // Starting cells are squares as wide as the box's shorter side. A 10 by 4 box gives
            // cellSize 4, h 2 and three cells centred at (2,2), (6,2) and (10,2), and the last of
            // these reaches past the box.
            var cellSize = Math.Min(width, height);
            var h = cellSize / 2;

            var cellQ = new Q();

            // With a zero width or height the grid loops would never advance, so the box corner is
            // returned at once.
            if (NumEq(cellSize, 0))
            {
                return new Point2d(minX, minY);
            }

            for (var x = minX; x < maxX; x += cellSize)
            {
                for (var y = minY; y < maxY; y += cellSize)
                {
                    var cell = new Cell(new Point2d(x + h, y + h), h, polygon);
                    cellQ.Enqueue(cell);
                }
            }

            // The best starts as whichever of the centroid and the box centre lies deeper inside,
            // so pruning has a useful threshold from the first cell.
            var bestCell = GetCentroidCell(polygon);
            var bboxCell = new Cell(new Point2d(minX + width / 2, minY + height / 2), 0, polygon);

            if (bboxCell.D > bestCell.D)
            {
                bestCell = bboxCell;
            }
            
            var numProbes = cellQ.Count;
            while (cellQ.Count > 0)
            {
                var cell = cellQ.Dequeue();

                if (cell.D > bestCell.D)
                {
                    bestCell = cell;
                }

                // Max bounds the distance anywhere in the cell. When it cannot beat the best by
                // more than precision, none of its quarters can either, so the cell is dropped
                // without splitting.
                if (cell.Max - bestCell.D <= precision)
                {
                    continue;
                }



                // Each quarter has half the parent's half-size and sits h from the parent centre
                // on both axes, so the four quarters tile the parent exactly.
                h = cell.H / 2;
                var topLeft = new Cell(new Point2d(cell.P.X - h, cell.P.Y - h), h, polygon);
                cellQ.Enqueue(topLeft);
                var topRight = new Cell(new Point2d(cell.P.X + h, cell.P.Y - h), h, polygon);
                cellQ.Enqueue(topRight);
                var bottomLeft = new Cell(new Point2d(cell.P.X - h, cell.P.Y + h), h, polygon);
                cellQ.Enqueue(bottomLeft);
                var bottomRight = new Cell(new Point2d(cell.P.X + h, cell.P.Y + h), h, polygon);
                cellQ.Enqueue(bottomRight);
                numProbes += 4;
            }

            return bestCell.P;
        }

        // Signed distance from point to polygon outline (negative if point is outside) 
        static double PointToPolygonDist(Point2d p, Point2d[][] polygon)
        {
            // Inside is decided by even-odd ray crossings over every ring, so a point within an
            // inner ring counts as outside. The distance is the smallest over all edges of all
            // rings.
            var inside = false;
            var minDistSq = double.PositiveInfinity;

            for (var k = 0; k < polygon.Length; k++)
            {
                var ring = polygon[k];
                var len = ring.Length;
                var j = len - 1;

                // j = i++ pairs each vertex with the one before it, starting with the last, so the
                // closing edge is tested without repeating the first point.
                for (var i = 0; i < len; j = i++)
                {
                    var a = ring[i];
                    var b = ring[j];

                    // An edge counts only when it straddles the point's horizontal line and the
                    // crossing lies to the right of the point. The straddle test also keeps b[1] -
                    // a[1] from being zero in the division.
                    if ((a[1] > p.Y != b[1] > p.Y) &&
                        (p.X < (b[0] - a[0]) * (p.Y - a[1]) / (b[1] - a[1]) + a[0]))
                    {
                        inside = !inside;
                    }

                    minDistSq = Math.Min(minDistSq, GetSegDistSq(p, a, b));
                }
            }

            return (inside ? 1 : -1) * (float) Math.Sqrt(minDistSq);
        }

        // Get squared distance from a point to a segment 
        static double GetSegDistSq(Point2d p, Point2d a, Point2d b)
        {
            var x = a.X;
            var y = a.Y;
            var dx = b.X - x;
            var dy = b.Y - y;

            // t is where p projects onto the segment, as a fraction of its length: below 0 keeps
            // a, above 1 uses b, and between uses the foot point. For p (1,1), a (0,0) and b
            // (2,0), t is 0.5, the foot is (1,0) and the result is 1. A zero-length segment skips
            // this and measures to a.
            if (!NumEq(dx, 0) || !NumEq(dy, 0))
            {
                var t = ((p.X - x) * dx + (p.Y - y) * dy) / (dx * dx + dy * dy);
                if (t > 1)
                {
                    x = b[0];
                    y = b[1];
                }
                else if (t > 0)
                {
                    x += dx * t;
                    y += dy * t;
                }
            }

            dx = p.X - x;
            dy = p.Y - y;

            return dx * dx + dy * dy;
        }

        // Get polygon centroid 
        static Cell GetCentroidCell(Point2d[][] polygon)
        {
            var area = 0.0;
            var cx = 0.0;
            var cy = 0.0;
            var ring = polygon[0];
            var len = ring.Length;
            var j = len - 1;

            // These are shoelace sums over ring 0. Each f is twice a signed triangle area, so area
            // ends as 6 times the polygon's signed area, the divisor the centroid formula needs.
            for (var i = 0; i < len; j = i++)
            {
                var a = ring[i];
                var b = ring[j];

                var f = a[0] * b[1] - b[0] * a[1];
                cx += (a[0] + b[0]) * f;
                cy += (a[1] + b[1]) * f;
                area += f * 3;
            }

            // A ring with no area has no centroid, so its first vertex is used instead.
            if (NumEq(area, 0))
            {
                return new Cell(ring[0], 0, polygon);
            }

            return new Cell(new Point2d(cx / area, cy / area), 0, polygon);
        }
        
        /// <summary>
        /// A square cell with centre P and half-size H. D is the signed distance of the centre, and
        /// Max = D + H√2 adds the half-diagonal, the farthest any point of the cell lies from its
        /// centre, so no point in the cell is deeper than Max.
        /// </summary>
        readonly struct Cell
        {
            public readonly Point2d P;
            public readonly double H;
            public readonly double D;
            public readonly double Max;

            public Cell(Point2d point, double h, Point2d[][] polygon)
            {
                P = point;
                H = h;
                D = PointToPolygonDist(point, polygon);
                Max = D + H * Math.Sqrt(2);
            }
        }

        // Priority queue, implemented using a dictionary of queues
        // A slow but easy to verify version.
        // This method has to remove a key every dequeue if the queue is empty
        sealed class Q_OLD
        {
            /// <summary>
            /// Keys are priorities in ascending order, each holding a FIFO of cells, so First()
            /// gives the lowest priority and equal priorities leave in insertion order.
            /// </summary>
            readonly SortedDictionary<double, Queue<Cell>> _subqueues;

            public Q_OLD()
            {
                _subqueues = new SortedDictionary<double, Queue<Cell>>();
                Count = 0;
            }

            public int Count { get; private set; }

            public bool HasItems => Count > 0;

            public void Enqueue(double priority, Cell item)
            {
                if (!_subqueues.ContainsKey(priority))
                {
                    AddQ(priority);
                }

                _subqueues[priority].Enqueue(item);
                Count++;
            }

            void AddQ(double priority)
            {
                _subqueues.Add(priority, new Queue<Cell>());
            }

            public Cell Peek()
            {
                if (!HasItems)
                    throw new InvalidOperationException("The queue is empty");

                return _subqueues.First().Value.Peek();
            }

            public Cell Dequeue()
            {
                if (!HasItems)
                    throw new InvalidOperationException("The queue is empty");

                var firstPair = _subqueues.First();
                var firstSubQueue = firstPair.Value;
                var item = firstSubQueue.Dequeue();

                Count--;

                if (!firstSubQueue.Any())
                {
                    // Clear up empty queues
                    _subqueues.Remove(firstPair.Key);
                }

                return item;
            }
        }

        // Priority queue for grid cells which only ever contains the same value, and stores values in a list (should be faster?)
        sealed class Q
        {
            /// <summary>
            /// The list is kept sorted by Max in ascending order. Enqueue inserts before the first
            /// strictly greater Max, so equal values keep insertion order, and Dequeue takes index
            /// 0, the smallest Max. Both operations are linear in the list length.
            /// </summary>
            readonly List<Cell> _cells = new List<Cell>();

            public int Count => _cells.Count;

            public bool HasItems => _cells.Count > 0;

            public void Enqueue(Cell cell)
            {
                if (_cells.Count == 0)
                {
                    _cells.Add(cell);
                    return;
                }

                for (var i = 0; i < _cells.Count; i++)
                {
                    if (_cells[i].Max > cell.Max)
                    {
                        _cells.Insert(i, cell);
                        return;
                    }
                }

                _cells.Add(cell);
            }

            public Cell Dequeue()
            {
                // Indexing an empty list throws, so callers check Count first.
                var cell = _cells[0];
                _cells.RemoveAt(0);
                return cell;
            }
        }
    }
}
