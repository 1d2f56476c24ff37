/*
 * Drives an edge toward a target length, whose meaning depends on the edge type: the node-to-node
 * distance for a line, the circumference for a circle, and the arc length for an arc, whose shape
 * also involves a scalar. Apply resolves the goal's value to a number, takes its magnitude, then
 * delegates to SolveEdgeLengthConstraint. That static helper takes the source goal as a parameter,
 * so node lookups and failure messages are tied to that goal rather than to an instance.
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
	/// Defines a length goal.
	/// </summary>
	public sealed class LengthGoal : GoalWithValue 
	{
		/// <summary>
		/// Creates a new instance of <see cref="LengthGoal"/>.
		/// </summary>
		/// <param name="edge">The edge to constrain.</param>
		/// <param name="value">The target length value.</param>
		public LengthGoal(Edge edge, Value value) : base(new Nomen("Length", "A length constraint of an edge."), EditorResources.LengthIcon, value, edge) { }

		/// <inheritdoc/>
		public override GoalWithValue WithValue(Value newValue) => new LengthGoal(Edge(0), newValue) { Id = Id };

		/// <inheritdoc/>
		public override bool Apply(IIteration iteration)
		{
			// A coordinate value, an expression that does not evaluate to a finite number, or a
			// number at decimal's min or max ends the step without moving any node.
			if (!ResolveNumber(iteration, out double length))
				return false;

			// A negative target such as -5 becomes 5, so the sign never flips an edge.
			length = Math.Abs(length);

			return SolveEdgeLengthConstraint(this, iteration, Edge(0), length);
		}

		internal static bool SolveEdgeLengthConstraint(Goal source, IIteration iteration, Edge edge, double length)
		{
			// As with the other goals, the nodes are checked for null here.
			IndexedNode nodeA = iteration.FindNode(edge.NodeA, source);
			IndexedNode nodeB = iteration.FindNode(edge.NodeB, source);
			if (nodeA == null || nodeB == null)
				return false;

			// Edge types with no case here, such as None, fall through to return false without a
			// failure message.
			switch (edge.Type)
			{
				case EdgeType.Line:
					if (!SolveDistance(nodeA.Node, nodeB.Node, length, out Point2d candidateA, out Point2d candidateB))
					{
						iteration.SetFailure($"Failed to enforce line length constraint for goal '{source.Id}'.");
						return false;
					}

					iteration.SetNode(nodeA.Index, candidateA);
					iteration.SetNode(nodeB.Index, candidateB);
					return true;

				case EdgeType.Circle:
					if (!SolveCircumference(nodeA.Node, nodeB.Node, length, out Point2d camdidateA, out Point2d camdidateB))
					{
						iteration.SetFailure($"Failed to enforce circle circumference constraint for goal '{source.Id}'.");
						return false;
					}
					iteration.SetNode(nodeA.Index, camdidateA);
					iteration.SetNode(nodeB.Index, camdidateB);
					return true;

				case EdgeType.Arc:
					// The arc solver receives the arc's current scalar and returns an updated one
					// along with the two node positions.
					IndexedScalar scalar = iteration.FindScalar(edge.Scalar, source);
					if (!SolveArcLength(nodeA.Node, nodeB.Node, scalar.Value, length, out Point2d c, out Point2d d, out double val))
					{
						iteration.SetFailure($"Failed to enforce arc length constraint for goal '{source.Id}'.");
						return false;
					}

					iteration.SetNode(nodeA.Index, c);
					iteration.SetNode(nodeB.Index, d);
					// All three outputs are written together, and a failed solve writes none of
					// them.
					iteration.SetScalar(scalar.Index, val);
					return true;
			}

			return false;
		}
	}
}
