using System;
using System.Collections.Generic;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Rhino.Geometry;

namespace Grasshopper2.Types.Constraints.Goals
{
	/// <summary>
	/// Defines a location goal.
	/// </summary>
	public sealed class LocationGoal : GoalWithValue 
	{
		/// <summary>
		/// Creates a new instance of <see cref="LocationGoal"/>.
		/// </summary>
		/// <param name="node">The node to position.</param>
		/// <param name="value">The target location.</param>
		public LocationGoal(Guid node, Value value) : base(new Nomen("Location", "A fixed location goal for a point."), EditorResources.LocationIcon, value)
		{
			// Numbers are rejected because a location needs two coordinates; expressions are only
			// checked when they are evaluated.
			Node = node;
			if (value.Type == ValueKind.Number)
				throw new ArgumentException("Only expressions and coordinate values are allowed.");
		}

		/// <summary>
		/// The node to which this goal applies.
		/// </summary>
		public Guid Node { get; }

		/// <inheritdoc/>
		public override Goal RemoveReferents(HashSet<Guid> map)
		{
			// Removing the positioned node removes the whole goal.
			if (map.Contains(Node))
				return null;

			return this;
		}

		/// <inheritdoc/>
		public override GoalWithValue WithValue(Value newValue) => new LocationGoal(Node, newValue) { Id = Id };

		/// <summary>
		/// Does nothing.
		/// </summary>
		/// <param name="iteration"></param>
		/// <returns></returns>
		public override bool Apply(IIteration iteration) => true;
	}
}
