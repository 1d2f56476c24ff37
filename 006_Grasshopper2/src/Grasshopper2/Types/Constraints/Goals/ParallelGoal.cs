/*
 * Constrains two or more edges to share a direction: lines are made parallel, while arcs and
 * circles are made concentric. The constructor requires the edges to be all lines or to include no
 * lines, so Apply can pick the mode from the first edge alone. RemoveReferents drops edges whose
 * ids are in the given set. It then keeps this goal, builds a smaller one, or discards the goal
 * when fewer than two edges remain.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace Grasshopper2.Types.Constraints.Goals
{
	/// <summary>
	/// Defines a parallel goal that can span multiple edges.
	/// </summary>
	public sealed class ParallelGoal : Goal 
	{
		/// <summary>
		/// Creates a new instance of <see cref="ParallelGoal"/>.
		/// </summary>
		/// <param name="edges">At least 2 edges that should either be all Line, or all Arc or Circle.</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentException"></exception>
		public ParallelGoal(params Edge[] edges) : base(new Nomen("Parallel", "A parallel constraint between a collection of lines."), EditorResources.ParallelIcon, edges)
		{
			if (edges.Length < 2)
				throw new ArgumentException("At least two edges are required for a parallel constraint.");

			if (edges[0].Type == EdgeType.Line)
			{
				foreach (var e in edges)
					if (e.Type != EdgeType.Line)
						throw new ArgumentException("All edges in the parallel goal must be either all lines, or all arcs.");
			}
			else
			{
				foreach (var e in edges)
					if (e.Type == EdgeType.Line)
						throw new ArgumentException("All edges in the parallel goal must be either all lines, or all arcs.");
			}
		}

		/// <inheritdoc/>
		public override Goal RemoveReferents(HashSet<Guid> map)
		{
			List<Edge> referenced = new List<Edge>(EdgeCount);
			for (int i = 0; i < EdgeCount; i++)
			{
				if (!map.Contains(Edge(i).Id))
					referenced.Add(Edge(i));
			}

			if (referenced.Count == EdgeCount)
				return this;
			
			// For example, a three-edge goal that loses two edges keeps one line, which has
			// nothing to be parallel to, so the goal is discarded by returning null.
			if (referenced.Count < 2)
				return null;

			return new ParallelGoal(referenced.ToArray());
		}

		/// <inheritdoc/>
		public override bool Apply(IIteration iteration)
		{
			if (Edge(0).Type == EdgeType.Line)
				return SolveParallel(iteration);

			return SolveConcentric(iteration);
		}

		private bool SolveParallel(IIteration iteration)
		{
			Vector2d direction = Vector2d.Zero;
			List<(IndexedNode From, IndexedNode To)> values = new List<(IndexedNode From, IndexedNode To)>();
			for (int i = 0; i < EdgeCount; i++)
			{
				IndexedNode nodeA = iteration.FindNode(Edge(i).NodeA, this);
				IndexedNode nodeB = iteration.FindNode(Edge(i).NodeB, this);
				if (nodeA is null || nodeB is null)
					continue;

				Vector2d d = nodeB.Point - nodeA.Point;
				// Zero-length lines cannot be unitized and are skipped, so they neither add to the
				// shared direction nor get aligned later.
				if (!d.Unitize())
					continue;
				
				// The running sum of unit directions becomes the target direction, and only lines
				// that contributed to it are collected for alignment.
				direction += d.Flip(direction);
				values.Add((nodeA, nodeB));
			}

			// A near-zero sum means the contributions cancelled out, leaving no direction to align
			// to.
			if (direction.IsTiny(1e-64))
			{
				iteration.SetFailure("Parallel constraint cannot be met as all the input directions cancel out.");
				return false;
			}

			// Fewer than two usable lines leaves nothing to make parallel, so no node is moved.
			if (values.Count < 2)
				return false;

			foreach (var (From, To) in values)
			{
				// A line the aligner cannot solve keeps its current nodes, and the goal still
				// reports success.
				if (SolveAlign(From.Node, To.Node, direction, out Point2d a, out Point2d b))
				{
					iteration.SetNode(From.Index, a);
					iteration.SetNode(To.Index, b);
				}
			}

			return true;
		}

		private bool SolveConcentric(IIteration iteration)
		{
			Point2d center = Point2d.Origin;
			int considered = 0;
			List<(Edge Edge, Curve Curve, Point2d Center)> centered = new List<(Edge Edge, Curve Curve, Point2d Center)>();
			for (int i = 0; i < EdgeCount; i++)
			{
				Curve curve =  iteration.ParentSystem.EdgeCurve(Edge(i));
				if (curve.Type == EdgeType.Circle || curve.Type == EdgeType.Arc)
				{
					considered++;
					center += curve.Centre;
					centered.Add((Edge(i), curve, curve.Centre));
				}
				else
					centered.Add((Edge(i), curve, Point2d.Unset));
			}

			// centered gets one entry per edge, so this holds only when the goal has at most one
			// edge.
			if (centered.Count <= 1)
				return true;

			if (considered == 0)
				return false;

			// The target centre is the mean of all arc and circle centres; for example, centres
			// (0,0) and (4,2) give (2,1).
			center = center / considered;

			foreach (var (Edge, Curve, Center) in centered)
			{
				IndexedNode nodeA = iteration.FindNode(Edge.NodeA, this);
				IndexedNode nodeB = iteration.FindNode(Edge.NodeB, this);
				Vector2d delta;
				switch (Edge.Type)
				{
					case EdgeType.Circle:
					case EdgeType.Arc:
						// Both nodes move by the offset from this edge's centre to the mean. With
						// centre (0,0) and mean (2,1), each node shifts by (2,1).
						delta = center - Center;
						// A negative index skips that node, leaving it where it is while the other
						// node may still move.
						if (nodeA.Index >= 0)
							iteration.SetNode(nodeA.Index, nodeA.Point + delta);

						if (nodeB.Index >= 0)
							iteration.SetNode(nodeB.Index, nodeB.Point + delta);

						break;
				}
			}

			return true;
		}
	}
}
