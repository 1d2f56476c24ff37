/*
 * Describes a parameter slot that does not yet exist on a component, by side, index and a point,
 * and can turn it into a real parameter. Two grips are equal when they share component, side and
 * index; the point plays no part.
 */
using System;
using Eto.Drawing;
using Grasshopper.Components;
using Grasshopper.Parameters;
using Grasshopper.Undo;

namespace Grasshopper.Doc.Attributes
{
    public sealed class TentativeGrip : IEquatable<TentativeGrip>
    {
        public TentativeGrip(Component owner, Side side, int index, PointF point)
        {
            Component = owner ?? throw new ArgumentNullException(nameof(owner));
            Side = side;
            Index = index;
            Point = point;
        }

        public int Index { get; }

        public Side Side { get; }

        public PointF Point { get; }

        public Component Component { get; }

        /// <summary>
        /// Counts parameters before and after asking the component to create one at Index; an
        /// unchanged count means nothing was made and null is returned, otherwise the new parameter
        /// is read back from the same side and index.
        /// </summary>
        public IParameter CreateReal(ActionList undo)
        {
            int pre = Component.Parameters.Count;
            Component.DoCreateParameter(Side, Index);
            Component.VariableParameterMaintenance();
            Component.Attributes?.Invalidate();
            int post = Component.Parameters.Count;

            if (pre == post)
                return null; // nothing created

            return Side == Side.Input
                ? (IParameter)Component.Parameters.Input(Index)
                : Component.Parameters.Output(Index);
        }

        /// <summary>
        /// Hashes the same three things that Equals compares, using the component's instance id in
        /// place of its reference.
        /// </summary>
        public override int GetHashCode() => $"{Index},{Side},{Component.InstanceId}".GetHashCode();

        public override bool Equals(object obj) => obj is TentativeGrip grip && Equals(grip);

        public bool Equals(TentativeGrip other)
        {
            if (other == null)
                return false;

            if (Component != other.Component)
                return false;

            if (Side != other.Side)
                return false;

            if (Index != other.Index)
                return false;

            return true;
        }
    }
}
