/*
 * Makes two line edges perpendicular. The constructor rejects anything but two lines. Apply looks
 * up all four endpoints, passes them to the inherited SolvePerpendicular, and writes the four
 * resulting positions back only if that call succeeds.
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
	/// Defines a perpendicular goal.
	/// </summary>
	public sealed class PerpendicularGoal : Goal 
	{
		/// <summary>
		/// Creates a new instance of <see cref="PerpendicularGoal"/>.
		/// </summary>
		/// <param name="edge1">The first line to constrain.</param>
		/// <param name="edge2">The second line to constrain.</param>
		public PerpendicularGoal(Edge edge1, Edge edge2) : base(new Nomen("Perpendicular", "A perpendicularity constraint between two lines."), EditorResources.PerpendicularIcon, edge1, edge2)
		{
			if (edge1.Type != EdgeType.Line || edge2.Type != EdgeType.Line)
				throw new ArgumentException("Perpendicularity is only defined for lines.");
		}

		/// <inheritdoc/>
		public override bool Apply(IIteration iteration)
		{
			Edge a = Edge(0);
			Edge b = Edge(1);

			IndexedNode a1 = iteration.FindNode(a.NodeA, this);
			IndexedNode a2 = iteration.FindNode(a.NodeB, this);
			IndexedNode b1 = iteration.FindNode(b.NodeA, this);
			IndexedNode b2 = iteration.FindNode(b.NodeB, this);
			
			// Every endpoint is checked before any write, so the goal moves all four nodes or
			// none.
			if (a1.Index < 0 || a2.Index < 0 || b1.Index < 0 || b2.Index < 0)
				return false;

			if (!SolvePerpendicular(a1.Node, a2.Node, b1.Node, b2.Node, out Point2d ca, out Point2d cb, out Point2d cc, out Point2d cd))
				return false;

			// Outputs map in order: the first line's two ends, then the second line's.
			iteration.SetNode(a1.Index, ca);
			iteration.SetNode(a2.Index, cb);
			iteration.SetNode(b1.Index, cc);
			iteration.SetNode(b2.Index, cd);
			return true;
		}
	}
}
