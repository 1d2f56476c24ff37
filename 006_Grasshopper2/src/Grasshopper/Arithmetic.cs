/*
 * Keeps registries of arithmetic delegates for each operator and function, keyed by operand types,
 * and fills them by reflection from public static methods marked with OperatorAttribute or
 * FunctionAttribute. The static constructor harvests this class's own public static methods.
 * AddRepository does the same for an ArithmeticRepository type and returns how many methods it
 * registered. Each method becomes a generic delegate built from its own parameter and return
 * types, stored under its parameter types only. The Fallback overloads rewrite operands into other
 * types, such as a real into Complex or a BigInteger into double, and report whether anything
 * changed.
 */
using System;
using System.Reflection;
using Grasshopper.Types;
using Grasshopper.Types.Functions;
using Grasshopper.Types.Functions.Standard;
using Grasshopper.Types.Fields;
using Grasshopper.Types.Fields.Standard;
using System.Numerics;
using Grasshopper.Types.Colors;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;
using Grasshopper.Types.Numeric;

namespace Grasshopper
{
  public static partial class Arithmetic
  {
    /// <summary>
    /// Open generic delegate types. The harvest methods close them over each method's actual
    /// signature, so a stored Delegate can be cast back to, for example, UnaryFunction&lt;A,B&gt;
    /// by its exact types.
    /// </summary>
    private static readonly Type _binaryOperatorType = typeof(BinaryOperator<,,>);
    private static readonly Type _unaryFunctionType = typeof(UnaryFunction<,>);
    private static readonly Type _binaryFunctionType = typeof(BinaryFunction<,,>);
    private static readonly Type _ternaryFunctionType = typeof(TernaryFunction<,,,>);

    /// <summary>
    /// One dictionary per enum value, indexed by the value cast to int. The field initializers run
    /// before the static constructor, so the arrays exist before harvesting starts.
    /// </summary>
    private static readonly Type2Dictionary<Delegate>[] _op2 = CreateOperatorArray();
    private static readonly TypeDictionary<Delegate>[] _fn1 = CreateUnaryArray();
    private static readonly Type2Dictionary<Delegate>[] _fn2 = CreateBinaryArray();
    private static readonly Type3Dictionary<Delegate>[] _fn3 = CreateTernaryArray();

    private static Type2Dictionary<Delegate>[] CreateOperatorArray()
    {
      // The length must exceed every Operation value cast to int, or Op throws
      // IndexOutOfRangeException. The same holds for the unary, binary and ternary arrays and
      // their enums.
      var array = new Type2Dictionary<Delegate>[4];
      for (var i = 0; i < array.Length; i++)
        array[i] = new Type2Dictionary<Delegate>();
      return array;
    }
    private static Type2Dictionary<Delegate> Op(Operation op) => _op2[(int)op];

    private static TypeDictionary<Delegate>[] CreateUnaryArray()
    {
      var array = new TypeDictionary<Delegate>[24];
      for (var i = 0; i < array.Length; i++)
        array[i] = new TypeDictionary<Delegate>();
      return array;
    }
    private static TypeDictionary<Delegate> Fn(Unary fn) => _fn1[(int)fn];

    private static Type2Dictionary<Delegate>[] CreateBinaryArray()
    {
      var array = new Type2Dictionary<Delegate>[7];
      for (var i = 0; i < array.Length; i++)
        array[i] = new Type2Dictionary<Delegate>();
      return array;
    }
    private static Type2Dictionary<Delegate> Fn(Binary fn) => _fn2[(int)fn];

    private static Type3Dictionary<Delegate>[] CreateTernaryArray()
    {
      var array = new Type3Dictionary<Delegate>[3];
      for (var i = 0; i < array.Length; i++)
        array[i] = new Type3Dictionary<Delegate>();
      return array;
    }
    private static Type3Dictionary<Delegate> Fn(Ternary fn) => _fn3[(int)fn];

    static Arithmetic()
    {
      // Harvests only public static methods. Attributed methods that are private or instance
      // methods are never seen.
      AddRepositoryMethods(typeof(Arithmetic).GetMethods(BindingFlags.Static | BindingFlags.Public));
    }

    public static int AddRepository(Type type)
    {
      // Any type that is not a kind of ArithmeticRepository is ignored without a log entry, and
      // the call returns 0.
      if (type.IsKindOf(typeof(ArithmeticRepository)))
        return AddRepositoryMethods(type.GetMethods(BindingFlags.Static | BindingFlags.Public));
      else
        return 0;
    }

    private static int AddRepositoryMethods(MethodInfo[] methods)
    {
      // Operators are harvested before functions. A method carrying both attributes can be counted
      // twice.
      var n_op = HarvestOperators(methods);
      var n_fn = HarvestFunctions(methods);
      return n_op + n_fn;
    }

    private static int HarvestOperators(MethodInfo[] methods)
    {
      var count = 0;
      foreach (var method in methods)
      {
        var attr = method.GetCustomAttribute<OperatorAttribute>();
        if (attr is null)
          continue;
        // A failure covers both a method without exactly two parameters and a dictionary Add that
        // returns false. In either case the method is logged as a warning and left out of the
        // count.
        if (HarvestOperator(attr.Operator, method))
          count++;
        else
          Logger.Add(Level.Warning, $"Arithmetic operator failed to register '{method.DeclaringType.Name}.{method}'");
      }
      return count;
    }

    private static bool HarvestOperator(Operation op, MethodInfo method)
    {
      var @params = method.GetParameters();

      if (@params.Length != 2)
        return false;

      var a = @params[0].ParameterType;
      var b = @params[1].ParameterType;
      var c = method.ReturnParameter.ParameterType;
      // CreateDelegate needs the method's signature to match the closed delegate type. Because
      // that type is built from the method's own types, this holds for ordinary by-value
      // parameters.
      var delegate_type = _binaryOperatorType.MakeGenericType(a, b, c);
      var delegate_cast = method.CreateDelegate(delegate_type);

      // The key is the two parameter types. A second method with the same parameter types under
      // the same operation depends on Add's result, regardless of its return type.
      return Op(op).Add(a, b, delegate_cast);
    }

    private static int HarvestFunctions(MethodInfo[] methods)
    {
      var count = 0;
      foreach (var method in methods)
      {
        var attr = method.GetCustomAttribute<FunctionAttribute>();
        if (attr is null)
          continue;
        // Arity values other than 1, 2 or 3 match no case, so the method is skipped without a log
        // entry. Unlike operators, failed functions are not logged either. The continue and the
        // break both move on to the next method.
        switch (attr.Arity)
        {
          case 1:
            {
              if (HarvestFunction(attr.Unary, method))
                count++;
              else
                continue;
              break;
            }
          case 2:
            {
              if (HarvestFunction(attr.Binary, method))
                count++;
              else
                continue;
              break;
            }
          case 3:
            {
              if (HarvestFunction(attr.Ternary, method))
                count++;
              else
                continue;
              break;
            }
        }
      }
      return count;
    }

    private static bool HarvestFunction(Unary fn, MethodInfo method)
    {
      var @params = method.GetParameters();

      if (@params.Length != 1)
        return false;

      var a = @params[0].ParameterType;
      var b = method.ReturnParameter.ParameterType;
      var delegate_type = _unaryFunctionType.MakeGenericType(a, b);
      var delegate_cast = method.CreateDelegate(delegate_type);

      // A unary function is keyed by its single parameter type. The return type lives only in the
      // delegate type.
      return Fn(fn).Add(a, delegate_cast);
    }

    private static bool HarvestFunction(Binary fn, MethodInfo method)
    {
      var @params = method.GetParameters();

      if (@params.Length != 2)
        return false;

      var a = @params[0].ParameterType;
      var b = @params[1].ParameterType;
      var c = method.ReturnParameter.ParameterType;
      var delegate_type = _binaryFunctionType.MakeGenericType(a, b, c);
      var delegate_cast = method.CreateDelegate(delegate_type);

      // Keyed by both parameter types, mirroring HarvestOperator but stored in the function table
      // for this Binary value.
      return Fn(fn).Add(a, b, delegate_cast);
    }

    private static bool HarvestFunction(Ternary fn, MethodInfo method)
    {
      var @params = method.GetParameters();

      if (@params.Length != 3)
        return false;

      var a = @params[0].ParameterType;
      var b = @params[1].ParameterType;
      var c = @params[2].ParameterType;
      var d = method.ReturnParameter.ParameterType;
      var delegate_type = _ternaryFunctionType.MakeGenericType(a, b, c, d);
      var delegate_cast = method.CreateDelegate(delegate_type);

      // Keyed by all three parameter types.
      return Fn(fn).Add(a, b, c, delegate_cast);
    }

    #region [not documented]

    /// <summary>
    /// Reduces a single value to a simpler representation. On success it returns true; otherwise it
    /// returns false and hands the value back unchanged through aʹ.
    /// </summary>
    private static bool Fallback(object a, out object aʹ)
    {
      switch (a)
      {
        case BigInteger bi:
          // BigInteger becomes double. Values beyond double's range become infinity.
          aʹ = (double)(BigInteger)bi;
          return true;
        case Complex cf:
          // Only the real part is kept, so Complex(3, 4) becomes 3.0.
          aʹ = cf.Real;
          return true;
        case Angle an:
          aʹ = an.Radians;
          return true;
        case ScalarFunction sf:
          aʹ = sf.A;
          return true;
        case ConstantFunction cf:
          aʹ = cf.Constant;
          return true;
      }
      // Callers pass their own out variable here. This assignment restores it to the original
      // operand when no case matches.
      aʹ = a;
      return false;
    }

    /// <summary>
    /// Steps run in order and the first one that succeeds returns. So at most one operand changes
    /// per call, and the other comes back as given, except that two Complex values both change.
    /// </summary>
    private static bool Fallback(object a, object b, out object aʹ, out object bʹ)
    {
      aʹ = a;
      bʹ = b;

      // first convert individually. A Complex paired with a real is kept so it can be widened
      // below, and two Complex values are reduced together, as one alone would be widened back.
      if (a is Complex ca && b is Complex cb)
      {
        aʹ = ca.Real;
        bʹ = cb.Real;
        return true;
      }
      // This skips reducing a Complex when the other operand is double or int, leaving it for
      // widening below. For example, with Complex(3,4) and 2.0, neither this line nor the next one
      // converts anything. The Complex block then yields Complex(2,0). With BigInteger 5 and a
      // Complex, 5 becomes 5.0 here and the Complex is returned unchanged.
      if (!(a is Complex && (b is double || b is int)) && Fallback(a, out aʹ))
        return true;
      if (!(b is Complex && (a is double || a is int)) && Fallback(b, out bʹ))
        return true;

      // convert real to complex
      if (a is Complex)
      {
        // Only double and int are widened. Any other partner, such as a float, falls through to
        // the later checks.
        switch (b)
        {
          case double rb:
            bʹ = new Complex(rb, 0.0);
            return true;
          case int ib:
            bʹ = new Complex(ib, 0.0);
            return true;
        }
      }
      if (b is Complex)
      {
        switch (a)
        {
          case double ra:
            aʹ = new Complex(ra, 0.0);
            return true;
          case int ia:
            aʹ = new Complex(ia, 0.0);
            return true;
        }
      }

      // convert real to function
      if (a is Function)
      {
        // A real beside any Function becomes a ScalarFunction holding that value, so it can meet a
        // function-by-function overload.
        switch (b)
        {
          case double rb:
            bʹ = new ScalarFunction(rb);
            return true;
          case int ib:
            bʹ = new ScalarFunction(ib);
            return true;
        }
      }
      if (b is Function)
      {
        switch (a)
        {
          case double ra:
            aʹ = new ScalarFunction(ra);
            return true;
          case int ia:
            aʹ = new ScalarFunction(ia);
            return true;
        }
      }

      // convert real to scalar field
      if (a is Field)
      {
        switch (b)
        {
          case double rb:
            bʹ = new ConstantScalarField(rb);
            return true;
          case int ib:
            // The explicit cast to double passes the int to the same constructor used for doubles.
            bʹ = new ConstantScalarField((double)ib);
            return true;
        }
      }
      if (b is Field)
      {
        switch (a)
        {
          case double ra:
            aʹ = new ConstantScalarField(ra);
            return true;
          case int ia:
            aʹ = new ConstantScalarField((double)ia);
            return true;
        }
      }

      // Reached when neither operand could be converted. Both come back exactly as given.
      return false;
    }

    private static bool Fallback(object a, object b, object c, out object aʹ, out object bʹ, out object cʹ)
    {
      aʹ = a;
      bʹ = b;
      cʹ = c;

      // Only the first two operands take part. cʹ stays equal to c whatever happens, and the
      // initial assignments of aʹ and bʹ are overwritten by this call.
      if (Fallback(a, b, out aʹ, out bʹ))
        return true;

      return false;
    }

    #endregion
  }
}
