using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Grasshopper2.Parameters;
using Grasshopper2.Diagnostics;
using Grasshopper2.Types.Conversion;
using System.Runtime.CompilerServices;

namespace Grasshopper2.Extensions
{
  /// <summary>
  /// Utility methods for interrogating .NET types and assemblies.
  /// </summary>
  public static class ReflectionExtensionMethods
  {
    /// <summary>
    /// Test if a type has an empty parameter-less constructor.
    /// </summary>
    /// <param name="type">Type to test. Cannot be null.</param>
    /// <returns>True if the type has an empty constructor.</returns>
    public static bool HasEmptyConstructor(this Type type)
    {
      if (type is null)
        throw new ArgumentNullException(nameof(type));

      ConstructorInfo constructor = type.GetConstructor(Type.EmptyTypes);
      if (constructor is null)
        return false;

      // Only a public parameterless constructor counts. Protected and internal constructors are
      // rejected.
      if (constructor.IsPublic)
        return true;

      return false;
    }

    internal static bool HasEmptyAccessibleConstructor(this Type type)
    {
      if (type is null)
        throw new ArgumentNullException(nameof(type));

      ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
      if (constructor is null)
        return false;

      if (constructor.IsPublic)
        return true;

      // Allow non-public constructors for types inside this assembly.
      if (type.Assembly == typeof(Folders).Assembly)
        return true;

      return false;
    }

    /// <summary>
    /// Retrieve all imlementations of a class which are exposed from an assembly.
    /// </summary>
    /// <param name="assembly">Assembly to retrieve from.</param>
    /// <param name="type">Type (normally a class or interface) to pick out.</param>
    /// <param name="filterEmptyConstructors">
    /// If true, only types with public parameter-less constructors will be returned.
    /// </param>
    /// <returns>An enumeration of types that comply with the <paramref name="type"/> parameter.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="assembly"/> argument is null.</exception>
    /// <exception cref="ArgumentNullException">When <paramref name="type"/> argument is null.</exception>
    public static IEnumerable<Type> AllPublicClassImplementations(this Assembly assembly, Type type, bool filterEmptyConstructors)
    {
      if (assembly is null)
        throw new ArgumentNullException(nameof(assembly));
      if (type is null)
        throw new ArgumentNullException(nameof(type));

      if (!type.IsClass && !type.IsInterface)
        throw new ArgumentException("Filter type must actually represent a class or interface");

      foreach (var candidate in assembly.ExportedTypes)
      {
        // The filter type itself can be an interface, but the results are always concrete classes
        // that can be instantiated.
        if (candidate.IsInterface) continue; // We only want classes
        if (candidate.IsAbstract) continue; // We can't instantiate abstract classes

        // IsAssignableFrom also matches the filter type itself when it is a concrete exported
        // class.
        if (!type.IsAssignableFrom(candidate)) continue;

        if (filterEmptyConstructors && !candidate.HasEmptyConstructor()) continue;

        yield return candidate;
      }
    }

    /// <summary>
    /// Retrieve all implementations, public, private or anything in between, of a type.
    /// </summary>
    internal static IEnumerable<Type> AllAccessibleClassImplementations(this Assembly assembly, Type type, bool filterEmptyConstructors)
    {
      if (assembly is null) throw new ArgumentNullException(nameof(assembly));
      if (type is null) throw new ArgumentNullException(nameof(type));

      if (!type.IsClass && !type.IsInterface)
        throw new ArgumentException("Filter type must actually represent a class or interface");

      // Assemblies are matched by full name instead of reference, so a second load of the same
      // assembly still counts.
      if (assembly.FullName.Equals(Assembly.GetExecutingAssembly().FullName))
      {
        // Grasshopper2 is the executing assembly. It gets treated specially so that
        // non-public types within this assembly can be included as well.
        foreach (var candidate in assembly.DefinedTypes)
        {
          if (candidate.IsInterface) continue;
          if (candidate.IsAbstract) continue;
          if (!IsPublicOrInternal(candidate)) continue;
          if (!type.IsAssignableFrom(candidate)) continue;
          if (filterEmptyConstructors && !candidate.HasEmptyAccessibleConstructor()) continue;

          yield return candidate;
        }
      }
      else
      {
        foreach (var candidate in AllPublicClassImplementations(assembly, type, filterEmptyConstructors))
        {
          yield return candidate;
        }
      }
    }

    internal static bool IsPublicOrInternal(Type type)
    {
      if (type.IsVisible) return true; // This type is public, clear signal.
      // A top-level type that is not visible can only be internal.
      if (!type.IsNested) return true; // Although the type is not public, it cannot be a private member of another type. Aka 'internal'.
      if (type.IsNestedAssembly) return true; // The type is a nested member declared 'internal'.
      // Nested private, protected and protected-internal types are excluded. So is a public type
      // nested inside a non-public one, since it is not visible.
      return false;
    }

    /// <summary>
    /// Test if a type is kind-of some other type.
    /// </summary>
    /// <param name="type">Type to test if is a kind of another type.</param>
    /// <param name="other">Other type to consider.</param>
    /// <returns>
    /// True if <see cref="type"/> is <see cref="other">other</see> or is a sub-class of <see cref="other"/>.
    /// </returns>
    public static bool IsKindOf(this Type type, Type other)
    {
      return other.IsAssignableFrom(type);
    }

    /// <summary>
    /// Test if a type is constructible. Constructible types are not abstract, static, and are not generic type-parameters.
    /// Notice that if <see cref="Type.IsClass"/> and <see cref="Type.ContainsGenericParameters"/> are both true, this object
    /// is a generic type definition and not type argument, and is not constructible.
    /// </summary>
    /// <param name="type">Type to test.</param>
    public static bool IsConstructible(this Type type)
    {
      if (type.IsClass)
      {
        if (type.IsAbstract) return false;
        if (type.ContainsGenericParameters) return false;
        return true;
      }

      if (type.IsValueType)
      {
        if (type.ContainsGenericParameters) return false;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Test if a type reimplements a particular method. This can be used to test if a method has been overridden
    /// by a derived class.
    /// </summary>
    /// <param name="type">Type to test.</param>
    /// <param name="methodName">Method to look for.</param>
    /// <remarks>
    /// This method is expensive and invokes reflection every time it is called. If you are going to call this
    /// multiple times, cache the result for performance reasons.
    /// </remarks>
    public static bool IsReimplemented(this Type type, string methodName)
    {
      var method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
      // The non-public lookup runs only when no public instance method has that name.
      method ??= type.GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance);

      if (method is null)
        throw new ArgumentException($"No method named '{methodName}' could be found on '{type.FullName}'.");

      // Only the most derived declaration counts, so a type that merely inherits the method
      // returns false.
      return method.DeclaringType == type;
    }

    /// <summary>
    /// Test if a derived type reimplements a particular method.
    /// </summary>
    /// <param name="derivedType">Type to test.</param>
    /// <param name="baseType">Base type to compare with. This must be a base type of the derived type.</param>
    /// <param name="methodName">Method to look for.</param>
    public static bool IsReimplemented(this Type derivedType, Type baseType, string methodName)
    {
      var method = derivedType.GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
      method ??= derivedType.GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance);

      if (method is null)
        throw new ArgumentException($"No method named '{methodName}' could be found on '{derivedType.FullName}'.");

      // Any class between the derived type and the base type that declares the method also counts
      // as a reimplementation.
      return method.DeclaringType != baseType;
    }

    /// <summary>
    /// Retrieve the generic type constraint that a component uses.
    /// </summary>
    /// <param name="parameter">Parameter to evaluate.</param>
    public static Type GetTypeConstraint(this IParameter parameter)
    {
      // The chain of base types is walked because the generic Parameter<> may sit several levels
      // up.
      for (Type type = parameter.GetType(); type is not null; type = type.BaseType)
      {
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Parameter<>))
          return type.GetGenericArguments()[0];
      }

      // Parameters that derive from no Parameter<> report object as their constraint.
      return typeof(object);
    }

    public static MethodInfo FindInstanceMethod(this Type type, string name, bool @public = true, Type constraint = null)
    {
      var binding = BindingFlags.Instance;
      if (@public)
        binding |= BindingFlags.Public;
      else
        binding |= BindingFlags.NonPublic;

      return FindMethod(type, name, binding, constraint);
    }

    public static MethodInfo FindStaticMethod(this Type type, string name, bool @public = true, Type constraint = null)
    {
      var binding = BindingFlags.Static;
      if (@public)
        binding |= BindingFlags.Public;
      else
        binding |= BindingFlags.NonPublic;

      return FindMethod(type, name, binding, constraint);
    }

    static MethodInfo FindMethod(Type type, string name, BindingFlags binding, Type constraint = null)
    {
      try
      {
        var method = type.GetMethod(name, binding);

        // A method that is not generic, or not found, makes MakeGenericMethod throw; the catch
        // turns that into null.
        if (constraint is not null)
          method = method.MakeGenericMethod(constraint);

        return method;
      }
      catch (Exception problem)
      {
        Logger.Add(problem, $"{nameof(ReflectionExtensionMethods)}.{nameof(FindMethod)}({type?.Name ?? "null"}, \"{name}\", {binding}, {constraint?.Name ?? "null"})");
        // Ambiguous overloads also end here, since GetMethod throws when several methods share the
        // name.
        return null; // Usually if this fails, it is just a missing method.
      }
    }

    #region Conversion

    public static string UiName(this Merit merit, bool wordCase = true)
    {
      // The word-case form is exactly the enum member name.
      if (wordCase) return merit.ToString();
      return merit.ToString().ToLowerInvariant();
    }

    public static string UiInfo(this Merit merit)
    {
      switch (merit)
      {
        case Merit.Direct:
          return "A " + merit.UiName(false) + " conversion indicates a relation between very related types. Though note that even these conversions can fail due to out-of-bounds issues, or they may narrow due to reduction. Examples in this category include conversions from circles to curves, or from integers to numbers.";
        case Merit.Fair:
          return "A " + merit.UiName(false) + " conversion indicates the types involved are closely related in a data layout sense, though not necessarily in a conceptual sense. Although these conversions may fail or narrow, it is nevertheless considered decent practice to rely upon them. Examples in this category include conversions from booleans to integers, or from curves to intervals.";
        case Merit.Plausible:
          return "A " + merit.UiName(false) + " conversion indicates a non-straightforward, but still a reasonable conversion between two types sharing a salient quality, or where one is an obvious sub-type of the other. Any " + merit.UiName(false) + " conversion can also be achieved through the explicit use of standard components. Examples in this category include conversions from points to planes, or from boxes to rectangles.";
        case Merit.Strange:
          return "A " + merit.UiName(false) + " conversion indicates a peculiar, but occasionally sensible, translation between types. However, it is equally likely that the conversion was not intended and thus signals a mistake in the algorithm design, which is why this conversion level is the default for showing conversion warnings. Examples in this category include the conversion from decimal numbers to languages, or from views to meshes. Any " + merit.UiName(false) + " conversion can also be achieved through the explicit use of standard components.";
        case Merit.Weird:
          return "A " + merit.UiName(false) + " conversion indicates an exotic relationship between types, which is almost certainly unintended on the part of the user. However, very occasionally these conversions make sense and allow the user to avoid the use of several components to achieve the same result. No standard conversion currently falls into this category.";
        case Merit.Zilch:
          return "A " + merit.UiName(false) + " conversion indicates either an undefined relation between two types, or a defined conversion which failed at runtime.";
      }

      // Values outside the listed cases, such as ones cast from integers, get this generic text.
      return "There is no information available for the conversion category '" + merit.UiName(true) + "'.";
    }

    #endregion
  }
}
