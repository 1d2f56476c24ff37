using System;
using System.Numerics;
using GrasshopperIO;
using Grasshopper2.Expressions;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace Grasshopper2.Types.Constraints.Goals
{
	/// <summary>
	/// Defines a height goal.
	/// </summary>
	public sealed class HeightGoal : GoalWithValue 
	{
		/// <summary>
		/// Creates a new instance of <see cref="HeightGoal"/> with the specific edge and value.
		/// </summary>
		/// <param name="edge"></param>
		/// <param name="value"></param>
		/// <exception cref="ArgumentException"></exception>
		public HeightGoal(Edge edge, Value value) : base(new Nomen("Height", "A height constraint between two nodes."),  EditorResources.HeightIcon, value, edge)
		{
			// Height is measured only between the two end nodes of a line, so other edge types are
			// rejected at construction.
			if (edge.Type != EdgeType.Line)
				throw new ArgumentException("The 'Height' goal is only defined for line edges.");
		}

		/// <inheritdoc/>
		public override bool Apply(IIteration iteration)
		{
			Edge edge = Edge(0);
			IndexedNode nodeA = iteration.FindNode(edge.NodeA, this);
			IndexedNode nodeB = iteration.FindNode(edge.NodeB, this);			
			if (nodeA is null || nodeB is null)
				return false;

			if (!ResolveNumber(iteration, out double length))
				return false;

			// The sign is dropped; the existing vertical order of A and B decides which way the
			// height is laid out.
			length = Math.Abs(length);

			Point2d a = nodeA.Point;
			Point2d b = nodeB.Point;
			// The current order is kept, so the line is never flipped through zero height.
			if (a.Y < b.Y)
			{
				// A is below B.
				if (nodeA.Fixed)
					b.Y = a.Y + length;
				else if (nodeB.Fixed)
					a.Y = b.Y - length;
				else
				{
					// With neither node fixed, both move equally about their midpoint; for example
					// Y values 0 and 10 with height 4 become 3 and 7.
					double avg = 0.5 * a.Y + 0.5 * b.Y;
					a.Y = avg - 0.5 * length;
					b.Y = avg + 0.5 * length;
				}
			}
			else
			{
				// A is above (or equal height) B.
				if (nodeA.Fixed)
					b.Y = a.Y - length;
				else if (nodeB.Fixed)
					a.Y = b.Y + length;
				else
				{
					double avg = 0.5 * a.Y + 0.5 * b.Y;
					a.Y = avg + 0.5 * length;
					b.Y = avg - 0.5 * length;
				}
			}

			// Both nodes are always written back, including a fixed one whose location is
			// unchanged.
			iteration.SetNode(nodeA.Index, a);
			iteration.SetNode(nodeB.Index, b);
			return true;
		}

		/// <inheritdoc/>
		public override GoalWithValue WithValue(Value newValue) => new HeightGoal(Edge(0), newValue) { Id = Id };
	}
}
