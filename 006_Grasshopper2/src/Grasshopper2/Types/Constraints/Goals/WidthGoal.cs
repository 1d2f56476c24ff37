using System;
using System.Numerics;
using GrasshopperIO;
using Grasshopper2.Expressions;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace Grasshopper2.Types.Constraints.Goals
{
	/// <summary>
	/// Defines a width goal.
	/// </summary>
	public sealed class WidthGoal : GoalWithValue 
	{
		/// <summary>
		/// Creates a new instance of <see cref="WidthGoal"/> with the specific edge and value.
		/// </summary>
		/// <param name="edge"></param>
		/// <param name="value"></param>
		/// <exception cref="ArgumentException"></exception>
		public WidthGoal(Edge edge, Value value) : base(new Nomen("Width", "A width constraint between two nodes."), EditorResources.WidthIcon, value, edge)
		{
			if (edge.Type != EdgeType.Line)
				throw new ArgumentException("The 'Width' goal is only defined for line edges.");
		}

		/// <inheritdoc/>
		public override GoalWithValue WithValue(Value newValue) => new WidthGoal(Edge(0), newValue) { Id = Id };

		/// <inheritdoc/>
		public override bool Apply(IIteration iteration)
		{
			Edge edge = Edge(0);
			IndexedNode nodeA = iteration.FindNode(edge.NodeA, this);
			IndexedNode nodeB = iteration.FindNode(edge.NodeB, this);			
			if (nodeA is null || nodeB is null)
				return false;

			Point2d a = nodeA.Point;
			Point2d b = nodeB.Point;
			// Resolved after the node lookup, so missing nodes fail before the expression is
			// evaluated.
			if (!ResolveNumber(iteration, out double length))
				return false;

			length = Math.Abs(length);

			// The current order is kept, so the line is never flipped through zero width.
			if (a.X < b.X)
			{
				// A is before B.
				if (nodeA.Fixed)
					b.X = a.X + length;
				else if (nodeB.Fixed)
					a.X = b.X - length;
				else
				{
					// With neither node fixed, both move equally about their midpoint; for example
					// X values 0 and 10 with width 4 become 3 and 7.
					double avg = 0.5 * a.X + 0.5 * b.X;
					a.X = avg - 0.5 * length;
					b.X = avg + 0.5 * length;
				}
			}
			else
			{
				// A is after (or equal distance) B.
				if (nodeA.Fixed)
					b.X = a.X - length;
				else if (nodeB.Fixed)
					a.X = b.X + length;
				else
				{
					double avg = 0.5 * a.X + 0.5 * b.X;
					a.X = avg + 0.5 * length;
					b.X = avg - 0.5 * length;
				}
			}

			iteration.SetNode(nodeA.Index, a);
			iteration.SetNode(nodeB.Index, b);
			return true;
		}
	}
}
