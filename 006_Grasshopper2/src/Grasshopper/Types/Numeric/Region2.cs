/*
 * Models a 2D region as empty, full, or a set of R2 sub-regions built from edges. A single integer
 * topology marks the state, and the sub-region array is null unless there are sub-regions. Point
 * lists become one closed polygon. Negation flips each sub-region. Containment lets the nearest
 * sub-region that reports a polarity decide.
 */
using GrasshopperIO;
using Grasshopper.Extensions;
using Rhino.Geometry;

namespace Grasshopper.Types.Numeric
{
	using System;
	using System.Collections.Generic;

	[IoId("00000000-E7EB-4FFD-99EC-2EA9F2368B2C")]
	internal class Region2 : IStorable
	{
		private readonly R2[] _regions;
		/// <summary>
		/// int.MinValue means full, 0 means empty, and otherwise it holds the number of
		/// sub-regions.
		/// </summary>
		private readonly int  _topology;

		public static Region2 Empty => new Region2(0);
		public static Region2 Full  => new Region2(int.MinValue);

		/// <summary>
		/// A negative topos gives full. Zero, or a null or empty region array, gives empty.
		/// Otherwise the topos value is replaced by regions.Length.
		/// </summary>
		private Region2(int topos, params R2[] regions)
		{
			const  int    full = int.MinValue;
			const  int    empty = 0;
			if (topos < 0)
			{
				_regions  = null;
				_topology = full;
				return;
			}

			if (topos == 0)
			{
				_regions  = null;
				_topology = empty;
				return;
			}

			if (regions.IsNullOrEmpty())
			{
				_regions  = null;
				_topology = empty;
				return;
			}

			_regions  = regions;
			_topology = regions.Length;
		}

		public static Region2 CreateFromPoints(IEnumerable<Point3d> points)
		{
			List<(double x, double y)> pts = new List<(double x, double y)>(0);

			foreach (Point3d src in points)
			{
				pts.Add((src.X, src.Y));
			}

			return CreateFromPoints(pts.ToArray());
		}

		public static Region2 CreateFromPoints(IEnumerable<Point2d> points)
		{
			List<(double x, double y)> pts = new List<(double x, double y)>(0);

			foreach (Point2d src in points)
			{
				pts.Add((src.X, src.Y));
			}
			return CreateFromPoints(pts.ToArray());
		}

		public static Region2 CreateFromPoints((double x, double y)[] points)
		{
			int count = points.Length;
			// A last point equal to the first is dropped so the closing edge is not doubled;
			// A,B,C,A gives edges AB, BC, CA.
			if (points[0].x.Equals(points[count-1].x) && points[0].y.Equals(points[count-1].y))
			{
				count--;
			}
			
			E2[]  edges = new E2[count];

			for (int i = 0; i < count; i++)
			{
				int j = i + 1;

				// Wrapping j to 0 makes the last edge return to the first point.
				if (j >= count)
				{
					j = 0;
				}

				double x = points[i].x;
				double y = points[i].y;

				double u = points[j].x;
				double v = points[j].y;

				edges[i] = new E2(x, y, u, v, true);
			}

			R2 region = new R2(false, edges);

			return new Region2(1, region);
		}

		public static Region2 operator -(Region2 region)
		{
			if (region.IsEmpty)
			{
				return Full;
			}

			if (region.IsFull)
			{
				return Empty;
			}

			// The flipped copies keep the original topology count.
			R2[] rgn = new R2[region.RegionCount];

			for (int i = 0; i < region._regions.Length; i++)
			{
				rgn[i] = region._regions[i].Flip();
			}

			return new Region2(region._topology, rgn);
		}

		public static Region2 operator +(Region2 a, Region2 b)
		{
			// An empty operand acts as the identity for union.
			if (a.IsEmpty)
			{
				return b;
			}

			if (b.IsEmpty)
			{
				return a;
			}

			throw new NotImplementedException();
		}

		public int RegionCount => _regions.Length;

		public bool IsEmpty => _topology == 0;
		public bool IsFull => _topology == int.MinValue;

		public bool Contains(double x, double y)
		{
			if (IsEmpty)
			{
				return false;
			}

			if (IsFull)
			{
				return true;
			}

			// The nearest nonzero polarity wins; -1 at distance 2 beats +1 at distance 5, so the
			// point is inside.
			double distance = double.MaxValue;
			double zone     = 0.0;

			for (int i = 0; i < _regions.Length; i++)
			{
				int    polarity;
				double dist;
				
				polarity = _regions[i].Intersect(x, y, out dist);

				if (polarity != 0 && dist < distance)
				{
					distance = dist;
					zone = polarity;
				}
			}

			// If no sub-region reports a polarity, zone stays 0 and the result is false.
			return zone < 0.0;
		}

		#region IO

		public Region2(IReader reader) { throw new NotImplementedException(); }

		public void Store(IWriter writer) { throw new NotImplementedException(); }

		#endregion
	}
}
