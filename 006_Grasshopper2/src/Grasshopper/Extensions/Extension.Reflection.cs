/*
 * Finds concrete types in an assembly that implement or derive from a given class or interface,
 * and tests constructors, constructibility and whether a method is overridden. It also looks up
 * instance or static methods, logging any failure instead of throwing it. The accessible scan
 * widens the public scan to internal types and non-public parameterless constructors, but only for
 * the assembly this code is compiled into; any other assembly falls back to the public-only path.
 * FindInstanceMethod and FindStaticMethod both call FindMethod and differ only in the binding
 * flags they build.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Grasshopper.Diagnostics;
using Grasshopper.Kernel;
using Grasshopper.Types;
using Grasshopper.UI;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Components;
using GrasshopperIO;
using Rhino;
using Eto.Forms;

namespace Grasshopper.Extensions
{
  public static class ReflectionExtensionMethods
  {
    /// <summary>
    /// True only when the type has a public instance constructor that takes no arguments; a type
    /// whose parameterless constructor is private or protected yields false.
    /// </summary>
    public static bool HasEmptyConstructor(this Type type)
    {
      if (type == null)
        throw new ArgumentNullException("type");

      ConstructorInfo ctor = type.GetConstructor(Type.EmptyTypes);
      if (ctor is null) return false;
      return ctor.IsPublic;
    }

    internal static bool HasEmptyAccessibleConstructor(this Type type)
    {
      if (type == null)
        throw new ArgumentNullException("type");

      // The search includes non-public constructors, but these are accepted only for types in the
      // same assembly as Folders; in any other assembly only a public one counts.
      ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
      if (ctor is null) return false;
      if (ctor.IsPublic) return true; //All public constructors should be OK.
      if (type.Assembly == typeof(Folders).Assembly) return true; //All accessible constructors in the same assembly should be OK.
      return false;
    }

    public static IEnumerable<Type> AllPublicClassImplementations(this Assembly assembly, Type type, bool filterEmptyConstructors)
    {
      if (assembly == null)
        throw new ArgumentNullException("assembly");
      if (type == null)
        throw new ArgumentNullException("type");
      if (!type.IsClass && !type.IsInterface)
        throw new ArgumentException("Filter type must actually represent a class or interface");

      // Only exported types are scanned and interfaces and abstract classes are skipped, so every
      // result is a concrete public type assignable to the filter type.
      foreach (Type defType in assembly.ExportedTypes)
      {
        if (defType.IsInterface || defType.IsAbstract)
          continue;

        if (!type.IsAssignableFrom(defType))
          continue;

        if (filterEmptyConstructors && !defType.HasEmptyConstructor())
          continue;

        yield return defType;
      }
    }

    internal static IEnumerable<Type> AllAccessibleClassImplementations(this Assembly assembly, Type type, bool filterEmptyConstructors)
    {
      if (assembly == null)
        throw new ArgumentNullException("assembly");
      if (type == null)
        throw new ArgumentNullException("type");
      if (!type.IsClass && !type.IsInterface)
        throw new ArgumentException("Filter type must actually represent a class or interface");

      // DefinedTypes includes non-public types, so this wider scan runs only when the target is
      // the executing assembly; any other assembly yields only its public implementations.
      string thisAssembly = Assembly.GetExecutingAssembly().FullName;
      if (assembly.FullName.Equals(thisAssembly))
      {
        foreach (TypeInfo defType in assembly.DefinedTypes)
        {
          if (defType.IsInterface || defType.IsAbstract)
            continue;

          if (!IsPublicOrInternal(defType))
            continue;

          if (!type.IsAssignableFrom(defType))
            continue;

          if (filterEmptyConstructors && !defType.HasEmptyAccessibleConstructor())
            continue;

          yield return defType;
        }
      }
      else
      {
        foreach (Type defType in assembly.AllPublicClassImplementations(type, filterEmptyConstructors))
          yield return defType;
      }
    }

    /// <summary>
    /// Top-level types that are not visible are internal and pass; nested types pass only when
    /// visible or declared internal, so nested private and protected types are rejected.
    /// </summary>
    internal static bool IsPublicOrInternal(Type type)
    {
      if (type.IsVisible)
        return true;

      if (!type.IsNested)
        return true;

      if (type.IsNestedAssembly)
        return true;

      return false;
    }

    public static bool IsKindOf(this Type type, Type other)
    {
      return other.IsAssignableFrom(type);
    }

    public static bool IsConstructible(this Type type)
    {
      if (type.IsClass)
      {
        if (type.IsAbstract)
          return false;
        if (type.ContainsGenericParameters)
          return false;

        return true;
      }

      if (type.IsValueType)
      {
        if (type.ContainsGenericParameters)
          return false;

        return true;
      }

      return false;
    }

    /// <summary>
    /// Public instance methods are searched before non-public ones; the result is true when the
    /// found method is declared on this type rather than inherited, and a missing method throws.
    /// </summary>
    public static bool IsReimplemented(this Type type, string methodName)
    {
      var method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
      if (method == null)
        method = type.GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance);

      if (method == null)
        throw new ArgumentException("No method named '" + methodName + "' could be found on '" + type.FullName + "'.");

      return (method.DeclaringType == type);
    }
    /// <summary>
    /// Unlike the single-type overload, an override declared in any class between baseType and
    /// derivedType also counts, because the test only checks that the declaring type is not
    /// baseType.
    /// </summary>
    public static bool IsReimplemented(this Type derivedType, Type baseType, string methodName)
    {
      var method = derivedType.GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
      if (method == null)
        method = derivedType.GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance);

      if (method == null)
        throw new ArgumentException("No method named '" + methodName + "' could be found on '" + derivedType.FullName + "'.");

      return (method.DeclaringType != baseType);
    }

    public static MethodInfo FindInstanceMethod(this Type type, string name, bool @public = true, Type constraint = null)
    {
      BindingFlags binding = BindingFlags.Instance;
      if (@public)
        binding = binding | BindingFlags.Public;
      else
        binding = binding | BindingFlags.NonPublic;

      return FindMethod(type, name, binding, constraint);
    }

    public static MethodInfo FindStaticMethod(this Type type, string name, bool @public = true, Type constraint = null)
    {
      BindingFlags binding = BindingFlags.Static;
      if (@public)
        binding = binding | BindingFlags.Public;
      else
        binding = binding | BindingFlags.NonPublic;

      return FindMethod(type, name, binding, constraint);
    }

    /// <summary>
    /// When a constraint is given, the found method is closed over that type argument; any
    /// exception from the lookup or the closing step is logged with all arguments and null is
    /// returned.
    /// </summary>
    private static MethodInfo FindMethod(Type type, string name, BindingFlags binding, Type constraint = null)
    {
      try
      {
        MethodInfo method = type.GetMethod(name, binding);

        if (constraint != null)
          method = method.MakeGenericMethod(constraint);

        return method;
      }
      catch (Exception e)
      {
        Logger.Add(e, $"{nameof(ReflectionExtensionMethods)}.{nameof(FindMethod)}({type?.Name ?? "null"}, \"{name}\", {binding}, {constraint?.Name ?? "null"})");
      }
      return null;
    }

    public static string FriendlyName(this Type type, Prose.GrammarNumber number = Prose.GrammarNumber.Singular, Prose.GrammarArticle article = Prose.GrammarArticle.None, Prose.GrammarCasing casing = Prose.GrammarCasing.Lower)
    {
      return Naming.Format(type, number, article, casing);
    }
  }
}
