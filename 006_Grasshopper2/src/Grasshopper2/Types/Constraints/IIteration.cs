using System;
using System.Threading;
using Grasshopper2.Expressions;
using Grasshopper2.Types.Constraints.Goals;
using Rhino.Geometry;

namespace Grasshopper2.Types.Constraints
{
	/// <summary>
	/// Generic interface for an iteration.
	/// </summary>
	public interface IIteration 
	{
		/// <summary>
		/// Lets goals read the current curves and nodes; writes should go through SetNode and
		/// SetScalar.
		/// </summary>
		ConstraintSystem ParentSystem { get; }

		/// <summary>
		/// Gets the Cancellation Token for this Iteration.
		/// </summary>
		CancellationToken Token { get; }
		/// <summary>
		/// Gets a generic value resolver.
		/// </summary>
		Resolver Resolver { get; }	
		/// <summary>
		/// Sets the location of a node by indexing it in the associated <see cref="ParentSystem"/>.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="location"></param>
		void SetNode(int index, Point2d location);
		/// <summary>
		/// Sets the value for a variable by indexing it in the associated <see cref="ParentSystem"/>.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		void SetScalar(int index, double value);
		/// <summary>
		/// Sets the arc of an edge.
		/// </summary>
		/// <param name="edge"></param>
		/// <param name="arc"></param>
		bool TrySetEdge(Edge edge, Arc arc);
		/// <summary>
		/// Sets the line of an edge.
		/// </summary>
		/// <param name="edge"></param>
		/// <param name="line"></param>
		bool TrySetEdge(Edge edge, Line line);
		/// <summary>
		/// Sets the circle of an edge.
		/// </summary>
		/// <param name="edge"></param>
		/// <param name="circle"></param>
		bool TrySetEdge(Edge edge, Circle circle);
		/// <summary>
		/// Declares that the iteration has encountered a failure of some sort.
		/// </summary>
		/// <param name="message"></param>
		void SetFailure(string message);
		/// <summary>
		/// Finds an <see cref="IndexedNode"/> in the system.
		/// </summary>
		/// <param name="nodeId"></param>
		/// <returns></returns>
		IndexedNode FindNode(Guid nodeId, Goal sourceGoal = null);
		/// <summary>
		/// Finds an <see cref="IndexedScalar"/> in the system.
		/// </summary>
		/// <param name="scalarId"></param>
		/// <returns></returns>
		IndexedScalar FindScalar(Guid scalarId, Goal sourceGoal = null);
	}
}
