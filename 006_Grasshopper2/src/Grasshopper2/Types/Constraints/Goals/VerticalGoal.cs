/*
 * Keeps one line or arc edge vertical. The constructor admits only those two edge types, and Apply
 * looks up both end nodes in the current iteration. It then passes their node data to the
 * inherited SolveVertical and writes both new positions back only when that call succeeds,
 * returning false otherwise.
 */
using System;
using System.Numerics;
using GrasshopperIO;
using Grasshopper2.Expressions;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace Grasshopper2.Types.Constraints.Goals
{
	/// <summary>
	/// Defines a vertical goal.
	/// </summary>
	public sealed class VerticalGoal : Goal 
	{
		/// <summary>
		/// Creates a new <see cref="VerticalGoal"/> instance.
		/// </summary>
		/// <param name="edge"></param>
		public VerticalGoal(Edge edge) : base(new Nomen("Vertical", "A verticsl constraint for a line or an arc edge."), EditorResources.VerticalIcon, edge)
		{
			if (edge.Type == EdgeType.Line)
				return;

			if (edge.Type == EdgeType.Arc)
				return;

			// Circle and None edges reach this point and are rejected, so Apply can assume the
			// edge has two usable end nodes.
			throw new ArgumentException("A vertical constraint may only be associated with line or arc edges.");
		}

		/// <inheritdoc/>
		public override bool Apply(IIteration iteration)
		{
			Edge edge = Edge(0);
			IndexedNode nodeA = iteration.FindNode(edge.NodeA, this);
			IndexedNode nodeB = iteration.FindNode(edge.NodeB, this);
			
			if (nodeA is null || nodeB is null)
				return false;

			if (!SolveVertical(nodeA.Node, nodeB.Node, out Point2d a, out Point2d b))
				return false;

			iteration.SetNode(nodeA.Index, a);
			iteration.SetNode(nodeB.Index, b);
			return true;
		}
	}
}
