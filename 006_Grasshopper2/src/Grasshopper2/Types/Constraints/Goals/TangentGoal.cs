/*
 * Makes two edges tangent, choosing a solver from the pair of curve types. Two lines are made
 * collinear, a line with a circle or an arc uses the line–circle or line–arc solver, and two
 * circles or two arcs use their own solvers. Circle–arc pairs have no solver and fail. Unlike the
 * other goals, it reads nodes and scalars straight from the parent system and starts every output
 * from the current values. It writes all six back at the end, skipping any whose index is
 * negative.
 */
using System;
using Grasshopper2.UI;

namespace Grasshopper2.Types.Constraints.Goals
{
	/// <summary>
	/// Defines a tangent goal.
	/// </summary>
	public sealed class TangentGoal : Goal 
	{
		/// <summary>
		/// Creates a new instance of <see cref="TangentGoal"/>.
		/// </summary>
		public TangentGoal(Edge edge1, Edge edge2) : base(new Nomen("Tangent", "A tangency constraint between two edges."), EditorResources.TangentIcon, edge1, edge2) { }

		/// <inheritdoc/>
		public override bool Apply(IIteration iteration)
		{
			Edge edgeA = Edge(0);
			Edge edgeB = Edge(1);
			Curve curveA = iteration.ParentSystem.EdgeCurve(edgeA);
			Curve curveB = iteration.ParentSystem.EdgeCurve(edgeB);
			
			int nodeA1Index = iteration.ParentSystem.FindNode(edgeA.NodeA, out Node nodeA1);
			int nodeA2Index = iteration.ParentSystem.FindNode(edgeA.NodeB, out Node nodeA2);
			int nodeB1Index = iteration.ParentSystem.FindNode(edgeB.NodeA, out Node nodeB1);
			int nodeB2Index = iteration.ParentSystem.FindNode(edgeB.NodeB, out Node nodeB2);
			int scalarAIndex = iteration.ParentSystem.FindScalar(edgeA.Scalar, out Scalar scalarA);
			int scalarBIndex = iteration.ParentSystem.FindScalar(edgeB.Scalar, out Scalar scalarB);
			
			// Scalars the chosen solver does not produce keep these current values, so the final
			// writes leave them unchanged.
			Rhino.Geometry.Point2d nodeA1L = nodeA1.Location;
			Rhino.Geometry.Point2d nodeA2L = nodeA2.Location;
			Rhino.Geometry.Point2d nodeB1L = nodeB1.Location;
			Rhino.Geometry.Point2d nodeB2L = nodeB2.Location;
			double scalarAL = scalarA.Value;
			double scalarBL = scalarB.Value;

			// If either curve's type is None, no branch runs, and the current values are written
			// back unchanged with a true result.
			if (curveA.Type == EdgeType.Line)
			{
				if (curveB.Type == EdgeType.Line)
				{
					if (!SolveCollinear(nodeA1, nodeA2, nodeB1, nodeB2, out nodeA1L, out nodeA2L, out nodeB1L, out nodeB2L))
						return false;
				}
				else if (curveB.Type == EdgeType.Circle)
				{
					if (!SolveLineCircleTangent(nodeA1, nodeA2, nodeB1, nodeB2, out nodeA1L, out nodeA2L, out nodeB1L, out nodeB2L))
						return false;
				}
				else if (curveB.Type == EdgeType.Arc)
				{
					if (!SolveLineArcTangent(nodeA1, nodeA2, nodeB1, nodeB2, scalarB, out nodeA1L, out nodeA2L, out nodeB1L, out nodeB2L, out scalarBL))
						return false;
				}
			}
			else if (curveA.Type == EdgeType.Circle)
			{
				if (curveB.Type == EdgeType.Line)
				{
					// The line is edge B here, so arguments and outputs are swapped so that the
					// solver still gets the line first.
					if (!SolveLineCircleTangent(nodeB1, nodeB2, nodeA1, nodeA2, out nodeB1L, out nodeB2L, out nodeA1L, out nodeA2L))
						return false;
				}
				else if (curveB.Type == EdgeType.Circle)
				{
					if (!SolveCircleCircleTangent(nodeA1, nodeA2, nodeB1, nodeB2, out nodeA1L, out nodeA2L, out nodeB1L, out nodeB2L))
						return false;
				}
				else if (curveB.Type == EdgeType.Arc)
				{
					// A circle paired with an arc has no solver, so the goal fails without moving
					// anything.
					return false;
				}
			}
			else if (curveA.Type == EdgeType.Arc)
			{
				if (curveB.Type == EdgeType.Line)
				{
					// As in the circle case, the line is edge B, so its nodes go first and the
					// arc's scalar output lands in scalarAL.
					if (!SolveLineArcTangent(nodeB1, nodeB2, nodeA1, nodeA2, scalarA, out nodeB1L, out nodeB2L, out nodeA1L, out nodeA2L, out scalarAL))
						return false;
				}
				else if (curveB.Type == EdgeType.Circle)
				{
					return false;
				}
				else if (curveB.Type == EdgeType.Arc)
				{
					if (!SolveArcArcTangent(nodeA1, nodeA2, scalarA, nodeB1, nodeB2, scalarB, out nodeA1L, out nodeA2L, out scalarAL, out nodeB1L, out nodeB2L, out scalarBL))
						return false;
				}
			}

			// All solutions are valid.
			if (nodeA1Index >= 0)
				iteration.SetNode(nodeA1Index, nodeA1L);
			
			if (nodeA2Index >= 0)
				iteration.SetNode(nodeA2Index, nodeA2L);
			
			if (nodeB1Index >= 0)
				iteration.SetNode(nodeB1Index, nodeB1L);

			if (nodeB2Index >= 0)
				iteration.SetNode(nodeB2Index, nodeB2L);

			if (scalarAIndex >= 0)
				iteration.SetScalar(scalarAIndex, scalarAL);

			if (scalarBIndex >= 0)
				iteration.SetScalar(scalarBIndex, scalarBL);
			
			return true;
		}
	}
}
