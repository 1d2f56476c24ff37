/*
 * Defines arithmetic between Rhino planes and vectors, angles or scalars. Vector terms move the
 * origin and keep the axes. Angle terms spin the plane about its own normal. A scalar scales the
 * origin from the world origin and interpolates the orientation between world XY and the plane.
 * Both operand orders are given for each pair, and each pair gives the same result in either
 * order.
 */
using System;
using Grasshopper2.Types.Numeric;
using Rhino.Geometry;

namespace Grasshopper2
{
	internal sealed class PlaneArithmetic : ArithmeticRepository
	{
		/// <summary>
		/// Translates the origin by the vector. The X and Y axes are passed unchanged, so the
		/// orientation is kept.
		/// </summary>
		[Arithmetic.Operator(Arithmetic.Operation.Add)]
		public static Plane Addition(Plane plane, Vector3d vector) => new Plane(plane.Origin + vector, plane.XAxis, plane.YAxis);

		[Arithmetic.Operator(Arithmetic.Operation.Add)]
		public static Plane Addition(Vector3d vector, Plane plane) => new Plane(plane.Origin + vector, plane.XAxis, plane.YAxis);

		/// <summary>
		/// Plane is a struct, so Rotate changes only this local copy, and the caller's plane stays
		/// as it was. The rotation turns about the plane's own origin and normal, so a plane keeps
		/// its position and spins in place.
		/// </summary>
		[Arithmetic.Operator(Arithmetic.Operation.Add)]
		public static Plane Addition(Plane plane, Angle angle)
		{
			plane.Rotate(angle.Radians, plane.Normal);
			return plane;
		}

		[Arithmetic.Operator(Arithmetic.Operation.Add)]
		public static Plane Addition(Angle angle, Plane plane)
		{
			plane.Rotate(angle.Radians, plane.Normal);
			return plane;
		}

		[Arithmetic.Operator(Arithmetic.Operation.Sub)]
		public static Plane Subtraction(Plane plane, Vector3d vector) => new Plane(plane.Origin - vector, plane.XAxis, plane.YAxis);

		/// <summary>
		/// The vector is subtracted from the plane's origin here too, so this overload returns the
		/// same plane as Subtraction(plane, vector).
		/// </summary>
		[Arithmetic.Operator(Arithmetic.Operation.Sub)]
		public static Plane Subtraction(Vector3d vector, Plane plane) => new Plane(plane.Origin - vector, plane.XAxis, plane.YAxis);

		[Arithmetic.Operator(Arithmetic.Operation.Sub)]
		public static Plane Subtraction(Plane plane, Angle angle)
		{
			// A negative angle turns the other way. Adding and then subtracting the same angle
			// brings the plane back to its start.
			plane.Rotate(-angle.Radians, plane.Normal);
			return plane;
		}

		[Arithmetic.Operator(Arithmetic.Operation.Sub)]
		public static Plane Subtraction(Angle angle, Plane plane)
		{
			plane.Rotate(-angle.Radians, plane.Normal);
			return plane;
		}

		/// <summary>
		/// Scales the origin about the world origin and slerps the orientation from identity (world
		/// XY) toward the plane's rotation. Example: a plane at (2,0,0) turned 90° about Z with
		/// factor 0.5 gives origin (1,0,0) turned 45°. Factor 0 gives world XY at the world origin.
		/// </summary>
		[Arithmetic.Operator(Arithmetic.Operation.Mul)]
		public static Plane Multiplication(Plane plane, Double factor)
		{
			var o = factor * plane.Origin;
			var q0 = Quaternion.Identity;
			var q1 = Quaternion.Rotation(Plane.WorldXY, plane);
			q1.Unitize();

			// q and -q stand for the same rotation. Flipping q1 when its dot product with identity
			// is negative makes the slerp take the shorter arc, not the long way round past 180°.
			if (q0.A * q1.A + q0.B * q1.B + q0.C * q1.C + q0.D * q1.D < 0.0)
				q1 = new Quaternion(-q1.A, -q1.B, -q1.C, -q1.D);

			var q = Quaternion.Slerp(q0, q1, factor);
			q.Unitize();
			// GetRotation returns the plane that the interpolated rotation makes from world XY.
			// Only its axes are used; the origin comes from the scaled point.
			q.GetRotation(out var p);

			return new Plane(o, p.XAxis, p.YAxis);
		}

		[Arithmetic.Operator(Arithmetic.Operation.Mul)]
		public static Plane Multiplication(Double factor, Plane plane) => Multiplication(plane, factor);
	}
}
