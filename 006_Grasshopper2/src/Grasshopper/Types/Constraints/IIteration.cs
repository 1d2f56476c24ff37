/*
 * Gives a constraint solving pass its parent system, a cancellation token and a resolver. The pass
 * writes node positions and scalars by index and edge shapes as an arc, line or circle, each edge
 * write returning a bool. It can record a failure message and look up nodes and scalars by id.
 */
using System;

using Grasshopper.Doc;
using Grasshopper.Expressions;
using Grasshopper.Types.Constraints.Goals;

using Rhino;
using Rhino.Geometry;

namespace Grasshopper.Types.Constraints
{
    public interface IIteration
    {
        ConstraintSystem ParentSystem { get; }
        System.Threading.CancellationToken Token { get; }
        Resolver Resolver { get; }

        void SetNode(int index, Point2d location);
        void SetScalar(int index, double value);

        bool TrySetEdge(Edge edge, Arc arc);
        bool TrySetEdge(Edge edge, Line line);
        bool TrySetEdge(Edge edge, Circle circle);

        void SetFailure(string message);

        IndexedNode FindNode(Guid nodeId, Goal sourceGoal = null);
        IndexedScalar FindScalar(Guid scalarId, Goal sourceGoal = null);
    }
}
