/*
 * Registers arithmetic implementations by reflection. Public static methods that carry an operator
 * or function attribute become strongly typed Func delegates, stored in per-operation dictionaries
 * keyed by their parameter types. The static constructor harvests Arithmetic's own methods, and
 * AddRepository does the same for types that are kinds of ArithmeticRepository. Field initializers
 * build the lookup arrays before the static constructor body runs, so the tables exist before any
 * harvesting. Fallback helpers rewrite operand types one step at a time for retried lookups, and
 * SmartIntegerDivision divides integers while keeping whole results integral.
 */
#pragma warning disable 1591 // missing XML comment
using System;
using System.Reflection;
using System.Numerics;
using Grasshopper2.Types;
using Grasshopper2.Types.Functions;
using Grasshopper2.Diagnostics;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Extensions;

namespace Grasshopper2
{
	public static partial class Arithmetic
	{
		#region [ harvesting ]

		#region [ dictionaries ]

		/// <summary>
		/// Open generic delegate types, closed at harvest time with the parameter types followed by
		/// the return type; operators and binary functions share the same Func&lt;,,&gt; shape.
		/// </summary>
		private static readonly Type _binaryOperatorType = typeof(Func<,,>);
		private static readonly Type _unaryFunctionType = typeof(Func<,>);
		private static readonly Type _binaryFunctionType = typeof(Func<,,>);
		private static readonly Type _ternaryFunctionType = typeof(Func<,,,>);
		/// <summary>
		/// Each array is indexed by casting an enum value to int, with sizes fixed by the creators
		/// at 4, 24, 7 and 3, so an enum value at or beyond its array's length throws
		/// IndexOutOfRangeException.
		/// </summary>
		private static readonly Type2Dictionary<Delegate>[] _op2 = CreateOperatorArray();
		private static readonly TypeDictionary<Delegate>[] _fn1 = CreateUnaryArray();
		private static readonly Type2Dictionary<Delegate>[] _fn2 = CreateBinaryArray();
		private static readonly Type3Dictionary<Delegate>[] _fn3 = CreateTernaryArray();

		private static Type2Dictionary<Delegate>[] CreateOperatorArray()
		{
			var operators = new Type2Dictionary<Delegate>[4];
			for (int i = 0; i < operators.Length; i++)
				operators[i] = new Type2Dictionary<Delegate>();
			return operators;
		}

		/// <summary>
		/// Selects the type-pair table for one operation by using its enum value as the array
		/// index.
		/// </summary>
		private static Type2Dictionary<Delegate> Op(Operation op) => _op2[(int)op];

		private static TypeDictionary<Delegate>[] CreateUnaryArray()
		{
			var unaries = new TypeDictionary<Delegate>[24];
			for (int i = 0; i < unaries.Length; i++)
				unaries[i] = new TypeDictionary<Delegate>();
			return unaries;
		}

		private static TypeDictionary<Delegate> Fn(Unary fn) => _fn1[(int)fn];

		private static Type2Dictionary<Delegate>[] CreateBinaryArray()
		{
			var binaries = new Type2Dictionary<Delegate>[7];
			for (int i = 0; i < binaries.Length; i++)
				binaries[i] = new Type2Dictionary<Delegate>();
			return binaries;
		}

		private static Type2Dictionary<Delegate> Fn(Binary fn) => _fn2[(int)fn];

		private static Type3Dictionary<Delegate>[] CreateTernaryArray()
		{
			var ternaries = new Type3Dictionary<Delegate>[3];
			for (int i = 0; i < ternaries.Length; i++)
				ternaries[i] = new Type3Dictionary<Delegate>();
			return ternaries;
		}

		private static Type3Dictionary<Delegate> Fn(Ternary fn) => _fn3[(int)fn];

		#endregion

		#region [ methods ]

		static Arithmetic()
		{
			// Arithmetic's own public static methods are registered first, so built-in
			// implementations are present before any repository is added.
			AddRepositoryMethods(typeof(Arithmetic).GetMethods(BindingFlags.Public | BindingFlags.Static));
		}

		/// <summary>
		/// Returns how many methods were registered from the type, or zero when the type is not a
		/// kind of ArithmeticRepository; operators and functions are counted together.
		/// </summary>
		public static int AddRepository(Type type)
		{
			if (type.IsKindOf(typeof(ArithmeticRepository)))
				return AddRepositoryMethods(type.GetMethods(BindingFlags.Public | BindingFlags.Static));
			return 0;
		}

		static int AddRepositoryMethods(MethodInfo[] methods)
		{
			int count = 0;
			count += HarvestOperators(methods);
			count += HarvestFunctions(methods);
			return count;
		}

		#endregion

		#region [ operators ]

		private static int HarvestOperators(MethodInfo[] methods)
		{
			int count = 0;
			foreach (var method in methods)
			{
				// Methods without the attribute are skipped. A method that fails to register is
				// logged as a warning and not counted.
				var attribute = method.GetCustomAttribute<OperatorAttribute>();
				if (attribute is not null)
				{
					if (HarvestOperator(attribute.Operator, method))
						count++;
					else
						Logger.Add(Level.Warning, $"Arithmetic operator failed to register '{method.DeclaringType.Name}.{method}'");
				}
			}
			return count;
		}

		private static bool HarvestOperator(Operation op, MethodInfo method)
		{
			// Only two-parameter methods qualify. CreateDelegate needs the closed Func type to
			// match the method signature exactly, and the result of the table's Add decides
			// whether the method counts as registered.
			var paramInfo = method.GetParameters();
			if (paramInfo.Length != 2)
				return false;
			var aType = paramInfo[0].ParameterType;
			var bType = paramInfo[1].ParameterType;
			var cType = method.ReturnParameter.ParameterType;
			var methodType = _binaryOperatorType.MakeGenericType(aType, bType, cType);
			var methodDelegate = method.CreateDelegate(methodType);
			return Op(op).Add(aType, bType, methodDelegate);
		}

		#endregion

		#region [ functions ]

		private static int HarvestFunctions(MethodInfo[] methods)
		{
			int count = 0;
			foreach (var method in methods)
			{
				var attribute = method.GetCustomAttribute<FunctionAttribute>();
				if (attribute is not null)
				{
					// An arity other than 1, 2 or 3 is ignored, and unlike operators, functions
					// that fail to register are not logged.
					switch (attribute.Arity)
					{
						case 1:
							if (HarvestFunction(attribute.Unary, method))
								count++;
							break;
						case 2:
							if (HarvestFunction(attribute.Binary, method))
								count++;
							break;
						case 3:
							if (HarvestFunction(attribute.Ternary, method))
								count++;
							break;
					}
				}
			}
			return count;
		}

		/// <summary>
		/// For example, a method taking a double and returning a double becomes a
		/// Func&lt;double,double&gt; keyed by typeof(double) in the slot for its Unary value.
		/// </summary>
		private static bool HarvestFunction(Unary fn, MethodInfo method)
		{
			var paramInfo = method.GetParameters();
			if (paramInfo.Length != 1)
				return false;
			var aType = paramInfo[0].ParameterType;
			var cType = method.ReturnParameter.ParameterType;
			var methodType = _unaryFunctionType.MakeGenericType(aType, cType);
			var methodDelegate = method.CreateDelegate(methodType);
			return Fn(fn).Add(aType, methodDelegate);
		}

		private static bool HarvestFunction(Binary fn, MethodInfo method)
		{
			var paramInfo = method.GetParameters();
			if (paramInfo.Length != 2)
				return false;
			var aType = paramInfo[0].ParameterType;
			var bType = paramInfo[1].ParameterType;
			var cType = method.ReturnParameter.ParameterType;
			var methodType = _binaryFunctionType.MakeGenericType(aType, bType, cType);
			var methodDelegate = method.CreateDelegate(methodType);
			return Fn(fn).Add(aType, bType, methodDelegate);
		}

		/// <summary>
		/// With three parameters, the third parameter type is cType and the return type moves to
		/// dType as the last Func type argument.
		/// </summary>
		private static bool HarvestFunction(Ternary fn, MethodInfo method)
		{
			var paramInfo = method.GetParameters();
			if (paramInfo.Length != 3)
				return false;
			var aType = paramInfo[0].ParameterType;
			var bType = paramInfo[1].ParameterType;
			var cType = paramInfo[2].ParameterType;
			var dType = method.ReturnParameter.ParameterType;
			var methodType = _ternaryFunctionType.MakeGenericType(aType, bType, cType, dType);
			var methodDelegate = method.CreateDelegate(methodType);
			return Fn(fn).Add(aType, bType, cType, methodDelegate);
		}

		#region [ binary upgrade ]

		/// <summary>
		/// Maps one value to a simpler representation: BigInteger to double, Complex to its real
		/// part, Angle to radians, a ScalarFunction to its A value and a ConstantFunction to its
		/// constant. Any other value is passed through unchanged and the method returns false. A
		/// BigInteger beyond double range converts to infinity.
		/// </summary>
		private static bool Fallback(object a, out object aʹ)
		{
			if (a is BigInteger bigInt) { aʹ = (double)bigInt; return true; }
			if (a is Complex complex) { aʹ = complex.Real; return true; }
			if (a is Types.Numeric.Angle angle) { aʹ = angle.Radians; return true; }
			if (a is ScalarFunction func) { aʹ = func.A; return true; }
			if (a is ConstantFunction cns) { aʹ = cns.Constant; return true; }
			aʹ = a; return false;
		}

		private static bool Fallback(object a, object b, out object aʹ, out object bʹ)
		{
			aʹ = a; bʹ = b;
			// Only one rewrite happens per call, and the single-value fallbacks take precedence. A
			// BigInteger, Complex, Angle or function on either side is reduced before any pairwise
			// widening is tried, except that a Complex paired with a plain double or int is kept
			// so it can be widened. Two Complex values are reduced together, as reducing one alone
			// would only widen it back. The caller therefore has to retry until this returns false.
			if (a is Complex ca && b is Complex cb) { aʹ = ca.Real; bʹ = cb.Real; return true; }
			if (!(a is Complex && (b is double || b is int)) && Fallback(a, out aʹ)) return true;
			if (!(b is Complex && (a is double || a is int)) && Fallback(b, out bʹ)) return true;
			
			// Pairwise widening lifts a plain double or int to the richer side's type, checked in
			// order Complex, then Function, then Field. For example, with a = 3 and b =
			// Complex(1,2), neither earlier check rewrites anything, and this branch sets aʹ to
			// Complex(3,0).
			if (a is Complex) {
				if (b is double bD) { bʹ = new Complex(bD, 0.0); return true; }
				if (b is int bI) { bʹ = new Complex(bI, 0.0); return true; }
			} else if (b is Complex) {
				if (a is double aD) { aʹ = new Complex(aD, 0.0); return true; }
				if (a is int aI) { aʹ = new Complex(aI, 0.0); return true; }
			} else if (a is Function) {
				if (b is double bD) { bʹ = new ScalarFunction(bD); return true; }
				if (b is int bI) { bʹ = new ScalarFunction(bI); return true; }
			} else if (b is Function) {
				if (a is double aD) { aʹ = new ScalarFunction(aD); return true; }
				if (a is int aI) { aʹ = new ScalarFunction(aI); return true; }
			} else if (a is Field) {
				if (b is double bD) { bʹ = new ConstantScalarField(bD); return true; }
				if (b is int bI) { bʹ = new ConstantScalarField(bI); return true; }
			} else if (b is Field) {
				if (a is double aD) { aʹ = new ConstantScalarField(aD); return true; }
				if (a is int aI) { aʹ = new ConstantScalarField(aI); return true; }
			}
			
			return false;
		}

		private static bool Fallback(object a, object b, object c, out object aʹ, out object bʹ, out object cʹ)
		{
			// Only the first two operands are ever rewritten; the third is always handed back as
			// given.
			aʹ = a; bʹ = b; cʹ = c;
			return Fallback(a, b, out aʹ, out bʹ);
		}

		#endregion

		#region [ SmartIntegerDivision ]

		/// <summary>
		/// Handles only int and BigInteger operand pairs. For anything else it returns false with a
		/// null result.
		/// </summary>
		public static bool SmartIntegerDivision(object numerator, object denominator, out object result)
		{
			// Whole results are narrowed to int, then to BigInteger. Infinity, as from 1 divided
			// by 0 with two ints, is returned as a double before the magnitude checks, because
			// converting infinity to BigInteger throws OverflowException. Magnitudes at or above
			// 2^53 (9.007199254740992e15) become BigInteger, since every double that large is a
			// whole number. NaN, as from 0 divided by 0, fails every comparison and stays a
			// double.
			object CleanUp(double dd)
			{
				if (dd.IsInteger32())
					return (int)dd;
				if (dd.IsInteger64())
					return (BigInteger)dd;
				if (double.IsInfinity(dd))
					return dd;
				if (dd >= 9.007199254740992e15)
					return (BigInteger)dd;
				if (dd <= -9.007199254740992e15)
					return (BigInteger)dd;
				return dd;
			}

			if (numerator is int aI)
			{
				if (denominator is int bI)
				{
					// Both ints are widened to double so the division keeps its fraction: 7 and 2
					// give 3.5 rather than 3.
					result = CleanUp((double)aI / (double)bI);
					return true;
				}
				if (denominator is BigInteger bB0)
				{
					// The int numerator is promoted to BigInteger so both operands of
					// DivideAsDecimal share one type.
					result = CleanUp(((BigInteger)aI).DivideAsDecimal(bB0));
					return true;
				}
			}
			else if (numerator is BigInteger aB)
			{
				if (denominator is int bI)
				{
					result = CleanUp(aB.DivideAsDecimal((BigInteger)bI));
					return true;
				}
				if (denominator is BigInteger bB1)
				{
					result = CleanUp(aB.DivideAsDecimal(bB1));
					return true;
				}
			}
			result = null;
			return false;
		}

		/// <summary>
		/// When the integer path declines, the operands are unboxed straight to double. That cast
		/// succeeds only for boxed doubles, so other types such as a boxed int throw
		/// InvalidCastException here.
		/// </summary>
		public static object SmartIntegerDivision(object numerator, object denominator)
		{
			if (SmartIntegerDivision(numerator, denominator, out var result))
				return result;
			return (double)numerator / (double)denominator;
		}

		#endregion
		#endregion
		#endregion
	}
}
