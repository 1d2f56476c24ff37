/*
 * Drives a circle or arc edge toward a target radius. The constructor rejects lines; Apply
 * resolves the value to a number, takes its magnitude and calls the static
 * SolveEdgeRadiusConstraint. That helper takes the source goal separately, so lookups and failure
 * messages name that goal. A circle is solved by setting the distance between its two nodes to the
 * radius. An arc also needs its scalar, which the arc solver updates together with both nodes.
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
	/// Defines a radius goal.
	/// </summary>
	public sealed class RadiusGoal : GoalWithValue 
	{
		/// <summary>
		/// Creates a new instance of <see cref="RadiusGoal"/> with the specific edge and value.
		/// </summary>
		/// <param name="edge"></param>
		/// <param name="value"></param>
		/// <exception cref="ArgumentException"></exception>
		public RadiusGoal(Edge edge, Value value) : base(new Nomen("Radius", "A radius constraint of an edge."), EditorResources.RadiusIcon, value, edge)
		{
			if (edge.Type == EdgeType.Line)
				throw new ArgumentException("Radius goal may not be applied to a line.");
		}

		/// <inheritdoc/>
		public override bool Apply(IIteration iteration)
		{
			if (!ResolveNumber(iteration, out double radius))
				return false;

			// For example, a value of -2.5 gives a radius of 2.5.
			radius = Math.Abs(radius);
			return SolveEdgeRadiusConstraint(this, iteration, Edge(0), radius);
		}

		/// <inheritdoc/>
		public override GoalWithValue WithValue(Value newValue) => new RadiusGoal(Edge(0), newValue) { Id = Id };

		internal static bool SolveEdgeRadiusConstraint(Goal source, IIteration iteration, Edge edge, double radius)
		{
			IndexedNode nodeA = iteration.FindNode(edge.NodeA, source);
			IndexedNode nodeB = iteration.FindNode(edge.NodeB, source);

			switch (edge.Type)
			{
				case EdgeType.Line:
					// The constructor already rejects lines, so this is reached only when a caller
					// passes a line edge directly, and that caller gets an exception instead of
					// false.
					throw new InvalidOperationException("Radius goal may not be applied to a line.");

				case EdgeType.Circle:
					if (!SolveDistance(nodeA.Node, nodeB.Node, radius, out Point2d candidateA, out Point2d candidateB))
					{
						iteration.SetFailure($"Failed to enforce circle radius constraint for goal '{source.Id}'.");
						return false;
					}
					iteration.SetNode(nodeA.Index, candidateA);
					iteration.SetNode(nodeB.Index, candidateB);
					return true;

				case EdgeType.Arc:
					IndexedScalar scalar = iteration.FindScalar(edge.Scalar, source);
					if (!SolveArcRadius(nodeA.Node, nodeB.Node, scalar.Value, radius, out Point2d a, out Point2d b, out double val))
					{
						iteration.SetFailure($"Failed to enforce arc radius constraint for goal '{source.Id}'.");
						return false;
					}

					iteration.SetNode(nodeA.Index, a);
					iteration.SetNode(nodeB.Index, b);
					iteration.SetScalar(scalar.Index, val);
					return true;
			}

			// Edge types with no case here, such as None, end with false and no failure message.
			return false;
		}
	}
}
