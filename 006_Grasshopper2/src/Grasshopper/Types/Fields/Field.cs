using System;
using System.Numerics;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Extensions;
using Grasshopper.Types.Fields.Standard;
using Grasshopper.Types.Numeric;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Types.Fields
{
	/// <summary>
	/// Every field can be stored, and each concrete field is either a scalar field, a vector field
	/// or both, so callers ask Type before choosing ScalarAt or VectorAt.
	/// </summary>
	public abstract class Field : IStorable
	{
		public abstract void Store(IWriter writer);

		/// <summary>
		/// Runge-Kutta weights, computed once so the solver steps share the same constants.
		/// </summary>
		private const double OneOverSix = 1.0 / 6.0;
		private const double TwoOverThree = 2.0 / 3.0;

		#region Common Properties
		/// <summary>
		/// Specify the output type of this field. Valid types are Scalar, Vector and Both.
		/// </summary>
		public abstract FieldType Type { get; }

		/// <summary>
		/// Gets the human readable name for this field. This name should be unique to the implementation type.
		/// </summary>
		public abstract string Name { get; }

		#region Output
		/// <summary>
		/// Gets the scalar value of this field at the specified spatial point.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public abstract double ScalarAt(Point3d point);
		/// <summary>
		/// Gets the vectorial value of this field at the specified spatial point.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public abstract Vector3d VectorAt(Point3d point);
		#endregion

		#endregion

		#region Primitive Converters
		/// <summary>
		/// Creates a new <see cref="ConstantScalarField"/> from the specified integral value.
		/// </summary>
		/// <param name="constant"></param>
		public static implicit operator Field(int constant)
		{
			return new ConstantScalarField(constant);
		}

		/// <summary>
		/// Creates a new <see cref="ConstantScalarField"/> from the specified integral value.
		/// </summary>
		/// <param name="constant"></param>
		public static implicit operator Field(BigInteger constant)
		{
			return new ConstantScalarField((double)constant);
		}

		/// <summary>
		/// Creates a new <see cref="ConstantScalarField"/> from the specified scalar value.
		/// </summary>
		/// <param name="constant"></param>
		public static implicit operator Field(double constant)
		{
			return new ConstantScalarField(constant);
		}

		/// <summary>
		/// Creates a new <see cref="ConstantVectorField"/> from the specified vector value.
		/// </summary>
		/// <param name="constant"></param>
		public static implicit operator Field(Vector3d constant)
		{
			return new ConstantVectorField(constant);
		}
		#endregion
		#region Operators
		/// <summary>
		/// Adds a pair of fields.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static Field operator +(Field a, Field b)
		{
			// When both operands are constants of the same kind the sum is folded into a new
			// constant, so repeated arithmetic on constants does not build a chain of nested
			// fields.
			if (a is ConstantScalarField scalar0 && b is ConstantScalarField scalar1) return new ConstantScalarField(scalar0.ScalarAt(Point3d.Origin) + scalar1.ScalarAt(Point3d.Origin));
			if (a is ConstantVectorField vector0 && b is ConstantVectorField vector1) return new ConstantVectorField(vector0.VectorAt(Point3d.Origin) + vector1.VectorAt(Point3d.Origin));
			return new AdditionField(a, b);
		}

		/// <summary>
		/// Subtracts two fields.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static Field operator -(Field a, Field b)
		{
			if (a is ConstantScalarField scalar0 && b is ConstantScalarField scalar1) return new ConstantScalarField(scalar0.ScalarAt(Point3d.Origin) - scalar1.ScalarAt(Point3d.Origin));
			if (a is ConstantVectorField vector0 && b is ConstantVectorField vector1) return new ConstantVectorField(vector0.VectorAt(Point3d.Origin) - vector1.VectorAt(Point3d.Origin));
			return new SubtractionField(a, b);
		}

		/// <summary>
		/// Multiplies two fields.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static Field operator *(Field a, Field b)
		{
			// Scalar times vector is folded in either order; two constant vectors are not folded
			// and fall through to a MultiplicationField.
			if (a is ConstantScalarField scalar0 && b is ConstantScalarField scalar1) return new ConstantScalarField(scalar0.ScalarAt(Point3d.Origin) * scalar1.ScalarAt(Point3d.Origin));
			if (a is ConstantScalarField scalar2 && b is ConstantVectorField vector0) return new ConstantVectorField(scalar2.ScalarAt(Point3d.Origin) * vector0.VectorAt(Point3d.Origin));
			if (a is ConstantVectorField vector1 && b is ConstantScalarField scalar3) return new ConstantVectorField(vector1.VectorAt(Point3d.Origin) * scalar3.ScalarAt(Point3d.Origin));
			return new MultiplicationField(a, b);
		}

		/// <summary>
		/// Divides two fields.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static Field operator /(Field a, Field b)
		{
			// Only scalar constants are folded; a constant divisor of zero follows double rules
			// and gives infinity or NaN instead of throwing.
			if (a is ConstantScalarField scalar0 && b is ConstantScalarField scalar1) return new ConstantScalarField(scalar0.ScalarAt(Point3d.Origin) / scalar1.ScalarAt(Point3d.Origin));
			return new DivisionField(a, b);
		}
		#endregion

		#region Assistance
		/// <summary>
		/// Return a useful string representation of this instance.
		/// </summary>
		/// <returns></returns>
		public virtual string Format()
		{
			return Name;
		}
		/// <summary>
		/// Attempts to parse a string representation of a <see cref="Field"/>.
		/// By default fields cannot be created from text and this always fails.
		/// </summary>
		/// <param name="format"></param>
		/// <param name="parsedField">When this function returns true, contains a valid parsed field, or null if failed.</param>
		/// <param name="failure">When this function returns false, an error message</param>
		/// <returns></returns>
		public virtual bool TryParse(string format, out Field parsedField, out Assistant.ParseFailure failure)
		{
			parsedField = null;
			failure = Name + " fields cannot be created from or modified via text.";
			return false;
		}
		#endregion

		#region Tracer
		/// <summary>
		/// Compute a polyline of specified length, starting from the given point, using the specified solver method.
		/// </summary>
		/// <param name="start">The starting point.</param>
		/// <param name="accuracy">The step size between traced points, lower values increase accuracy.</param>
		/// <param name="targetLength">The target length.</param>
		/// <param name="solver">The numerical solver to use.</param>
		/// <returns></returns>
		public Polyline Trace(Point3d start, double accuracy, double targetLength, DifferentialSolver solver)
		{
			// The start point is always the first vertex, so a trace that yields no steps still
			// returns a one-point polyline.
			var line = new Polyline {start};

			Point3d pt0 = start;

			foreach (var pt1 in Trace(start, accuracy, solver))
			{
				var dist = pt0.DistanceTo(pt1);
				// The step that would overshoot is cut short. For example, with 0.3 left and a
				// step of length 0.5, the final point lies 0.3 along that step.
				if (dist > targetLength)
				{
					var dir = targetLength * (pt1 - pt0) / dist;
					line.Add(pt0 + dir);
					return line;
				}
				else
				{
					pt0 = pt1;
					// targetLength is reused as the remaining length, so it shrinks by each full
					// step taken.
					targetLength -= dist;
					line.Add(pt1);
				}
			}

			// This is reached only if the point sequence ends, which the fixed-step tracer never
			// does.
			return line;
		}

		/// <summary>
		/// Trace the flow of this vector field from a given point, using the specified method.
		/// </summary>
		/// <param name="start">The starting point.</param>
		/// <param name="stepSize">The step size between traced points.</param>
		/// <param name="solver">The numerical solver to use.</param>
		/// <returns></returns>
		public IEnumerable<Point3d> Trace(Point3d start, double stepSize, DifferentialSolver solver)
		{
			Point3d p = start;

			// Each branch loops forever, so callers must stop enumerating, for example by length
			// as above. Because this is an iterator, an unknown solver throws only when
			// enumeration starts.
			switch (solver)
			{
				case DifferentialSolver.Euler:
					{
						while (true)
						{
							p += TraceEuler(p, stepSize);
							yield return p;
						}
					}


				case DifferentialSolver.RungeKutta2:
					{
						while (true)
						{
							p += TraceRungeKutta2(p, stepSize);
							yield return p;
						}
					}


				case DifferentialSolver.RungeKutta3:
					{
						while (true)
						{
							p += TraceRungeKutta3(p, stepSize);
							yield return p;
						}
					}


				case DifferentialSolver.RungeKutta4:
					{
						while (true)
						{
							p += TraceRungeKutta4(p, stepSize);
							yield return p;
						}
					}

				default:
					throw new ArgumentException("Unrecognised differential solver: " + solver.ToString());
			}
		}

		/// <summary>
		/// Trace the flow of this vector field from a given point, using the specified method.
		/// </summary>
		/// <param name="start"></param>
		/// <param name="maximumAngle"></param>
		/// <param name="solver"></param>
		/// <returns></returns>
		public IEnumerable<Point3d> Trace(Point3d start, Angle maximumAngle, DifferentialSolver solver)
		{
			Point3d point = start;
			// The initial tangent is probed with growing step sizes, 1e-6, then 1e-4, then 1e-2.
			// If all three are zero the start is taken as a stagnation point and nothing is
			// yielded.
			Vector3d t0 = TraceRungeKutta4(start, 1e-6);

			if (t0.IsZero)
			{
				t0 = TraceRungeKutta4(start, 1e-4);

				if (t0.IsZero)
				{
					t0 = TraceRungeKutta4(start, 1e-2);

					if (t0.IsZero)
						yield break;

				}
			}

			// The step begins at 1 and adapts. It grows by 25% when the turn is under 80% of the
			// allowed angle, and halves without advancing when the turn exceeds it. Turns in
			// between keep the step as it is.
			var dt = 1.0;
			var ang = maximumAngle.Radians;

			while (true)
			{
				Vector3d td = Vector3d.Zero;
				// An unknown solver leaves td at zero, which ends the trace silently instead of
				// throwing.
				switch (solver)
				{
					case DifferentialSolver.Euler:
						td = TraceEuler(point, dt);
						break;


					case DifferentialSolver.RungeKutta2:
						td = TraceRungeKutta2(point, dt);
						break;


					case DifferentialSolver.RungeKutta3:
						td = TraceRungeKutta3(point, dt);
						break;


					case DifferentialSolver.RungeKutta4:
						td = TraceRungeKutta4(point, dt);
						break;

				}
				// A zero step means the field vanishes here, so the trace stops instead of looping
				// in place.
				if (td.IsZero)
					yield break;

				// The turn is measured against the last accepted step, so the angle limit applies
				// per step and not to the start direction.
				double a = Vector3d.VectorAngle(t0, td);

				if (a < 0.8 * ang)
					dt *= 1.25;
				else if (a > ang)
				{
					dt *= 0.5;
					continue;
				}
				point += td;
				t0 = td;

				yield return point;
			}
		}

		/// <summary>
		/// Each solver returns the displacement for a step of size d, not the new point.
		/// </summary>
		private Vector3d TraceEuler(Point3d p, double d)
		{
			return d * VectorAt(p);
		}
		private Vector3d TraceRungeKutta2(Point3d p, double d)
		{
			var k1 = d * VectorAt(p);
			var k2 = d * VectorAt(p + k1);
			return 0.5 * k1 + 0.5 * k2;
		}
		private Vector3d TraceRungeKutta3(Point3d p, double d)
		{
			var k1 = d * VectorAt(p);
			var k2 = d * VectorAt(p + 0.5 * k1);
			var k3 = d * VectorAt(p - k1 + 2 * k2);
			// Classic third-order weights: 1/6, 2/3 and 1/6 add up to 1.
			return OneOverSix * k1 + TwoOverThree * k2 + OneOverSix * k3;
		}
		private Vector3d TraceRungeKutta4(Point3d p, double d)
		{
			var k1 = d * VectorAt(p);
			var k2 = d * VectorAt(p + 0.5 * k1);
			var k3 = d * VectorAt(p + 0.5 * k2);
			var k4 = d * VectorAt(p + k3);
			// Classic fourth-order weights: (1 + 2 + 2 + 1) / 6 = 1.
			return OneOverSix * (k1 + 2 * k2 + 2 * k3 + k4);
		}
		#endregion
	}

	public abstract class ScalarField : Field
	{
		public override FieldType Type => FieldType.Scalar;
		/// <summary>
		/// A scalar is exposed as a vector along Z, so vector-based operations and tracing still
		/// work on scalar fields.
		/// </summary>
		public override Vector3d VectorAt(Point3d point) => new Vector3d(0, 0, ScalarAt(point));
	}

	public abstract class VectorField : Field
	{
		public sealed override FieldType Type => FieldType.Vector;
		/// <summary>
		/// The scalar view of a vector field is always its length, so it is never negative.
		/// </summary>
		public sealed override double ScalarAt(Point3d point) => VectorAt(point).Length;
	}
}
