using System;

using GrasshopperIO;

using Grasshopper2.Expressions;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

using Rhino.Geometry;

namespace Grasshopper2.Types.Constraints.Goals
{
	/// <summary>
	/// Defines a goal with a specific type of <see cref="Value"/>.
	/// </summary>
	public abstract class GoalWithValue : Goal
	{
		/// <summary>
		/// Must create a new goal with the supplied value but identical edge set.
		/// The <see cref="Goal.Id"/> value must be copied from the source.
		/// </summary>
		/// <param name="newValue">Must be valid.</param>
		/// <exception cref="ArgumentNullException"></exception>
		public abstract GoalWithValue WithValue(Value newValue);

		/// <summary>
		/// Creates a new <see cref="GoalWithValue"/>.
		/// </summary>
		/// <param name="nomen"></param>
		/// <param name="icon"></param>
		/// <param name="value"></param>
		/// <param name="referencedEdges"></param>
		/// <exception cref="ArgumentNullException"></exception>
		protected GoalWithValue(Nomen nomen, IIcon icon, Value value, params Edge[] referencedEdges) : base(nomen, icon, referencedEdges)
		{
			// Null is rejected here so that ResolveNumber and ResolveCoordinate can read Value
			// without a null check.
			Value = value ?? throw new ArgumentNullException(nameof(value));
		}

		/// <summary>
		/// The value of this goal.
		/// </summary>
		public Value Value { get; }

		/// <summary>
		/// Returns the resolved double value or returns false if the value could not be resolved or was invalid.
		/// </summary>
		/// <param name="iteration"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		protected bool ResolveNumber(IIteration iteration, out double value)
		{
			if (Value.Type == ValueKind.Number)
			{
				// The sentinels are treated as unresolved so a goal with a placeholder number is
				// skipped instead of driving nodes towards an extreme length.
				if (Value.Number == decimal.MinValue || Value.Number == decimal.MaxValue)
					value = double.NaN;
				else
					value = (double)Value.Number;
			}
			else if (Value.Type == ValueKind.Coordinate)
				value = double.NaN;
			else
			{
				// Any unrecognised evaluation result, such as text or a point, leaves NaN and so
				// makes the method return false.
				value = double.NaN;
				Expression expression = Value.Expression;
				if (expression != null)
				{
					// Re-evaluated on every call with this iteration's resolver, so expressions
					// that refer to other values can change between iterations.
					object evaluation = expression.EvaluateSafe(iteration.Resolver);
					if (evaluation is double number)
						value = number;
					else if (evaluation is int integer)
						value = integer;
					else if (evaluation is System.Numerics.BigInteger bigInteger)
						value = (double)bigInteger;
					else if (evaluation is decimal dec)
						value = (double)dec;
				}
			}

			// Infinity is rejected as well as NaN, so the numeric goals never write non-finite
			// coordinates.
			return !double.IsNaN(value) && !double.IsInfinity(value);
		}

		/// <summary>
		/// Returns the resolved 2D point vector or returns false if the value could not be resolved or was invalid.
		/// </summary>
		/// <param name="iteration"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		protected bool ResolveCoordinate(IIteration iteration, out Point2d value)
		{
			if (Value.Type == ValueKind.Coordinate)
			{
				// Either axis at the sentinel marks the whole coordinate as unresolved.
				if (Value.Coordinate.X == decimal.MinValue || Value.Coordinate.Y == decimal.MinValue)
					value = Point2d.Unset;
				else
					value = new Point2d((double)Value.Coordinate.X, (double)Value.Coordinate.Y);
			}
			else if (Value.Type == ValueKind.Number)
				value = Point2d.Unset;
			else
			{
				value = Point2d.Unset;
				Expression expression = Value.Expression;
				if (expression != null)
				{
					object evaluation = expression.EvaluateSafe(iteration.Resolver);
					// A 3D point is projected onto the sketch plane by dropping Z.
					if (evaluation is Point2d point2d)
						value = point2d;
					else if (evaluation is Point3d point3d)
						value = new Point2d(point3d.X, point3d.Y);
				}
			}

			// Point2d.Unset is not valid, so every unresolved branch above returns false.
			return value.IsValid;
		}
	}
}
