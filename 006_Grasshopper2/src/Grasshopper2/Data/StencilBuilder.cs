using System;
using System.Collections.Generic;
using Grasshopper2.Parameters;
using Grasshopper2.Data.Meta;
using static Grasshopper2.Types.Naming;

namespace Grasshopper2.Data {
  /// <summary>
  /// Stencils are used by <see cref="Garden"/> to constuct trees.
  /// </summary>
  public static class StencilBuilder {
    /// <summary>
    /// Create a stencil that stores individual items.
    /// </summary>
    /// <param name="paths">A list of unique paths.</param>
    /// <param name="twigLengths">The lengths of each individual twig.
    /// Must be the same length as the paths connection.</param>
    public static IStencil CreateItemStencil(Paths paths, int[] twigLengths) {
      return new StencilForItems(paths, twigLengths);
    }

    /// <summary>
    /// Create a stencil that stores entire twigs.
    /// </summary>
    /// <param name="paths">A list of unique paths.</param>
    /// <exception cref="ArgumentNullException">If paths is null.</exception>
    public static IStencil CreateTwigStencil(Paths paths) {
      return new StencilForTwigs(paths);
    }

    /// <summary>
    /// Create a stencil that stores entire trees.
    /// </summary>
    /// <param name="paths">A list of unique paths.</param>
    /// <exception cref="ArgumentNullException">If paths is null.</exception>
    public static IStencil CreateTreeStencil(Paths paths) {
      return new StencilForTrees(paths);
    }

    /// <summary>
    /// Create a stencil that stores individual items.
    /// </summary>
    /// <typeparam name="T">Type constraint for the item.</typeparam>
    /// <param name="paths">A list of unique paths.</param>
    /// <param name="twigLengths">The lengths of each individual twig.
    /// Must be the same length as the paths connection.</param>
    public static IStencil<T> CreateItemStencil<T>(Paths paths, int[] twigLengths) {
      return new StencilForItems<T>(paths, twigLengths);
    }

    /// <summary>
    /// Create a stencil that stores entire twigs.
    /// </summary>
    /// <typeparam name="T">Type constraint for the item.</typeparam>
    /// <param name="paths">A list of unique paths.</param>
    /// <exception cref="ArgumentNullException">If paths is null.</exception>
    public static IStencil<T> CreateTwigStencil<T>(Paths paths) {
      return new StencilForTwigs<T>(paths);
    }

    /// <summary>
    /// Create a stencil that stores entire trees.
    /// </summary>
    /// <typeparam name="T">Type constraint for the item.</typeparam>
    /// <param name="paths">A list of unique paths.</param>
    /// <exception cref="ArgumentNullException">If paths is null.</exception>
    public static IStencil<T> CreateTreeStencil<T>(Paths paths) {
      return new StencilForTrees<T>(paths);
    }

    /// <summary>
    /// Implemented by a &quot;type constrained item stencil&quot; - ie, an item stencil that accepts a Tree&lt;T&gt;.
    /// </summary>
    /// <param name="parameter">Any parameter.</param>
    /// <param name="paths">List of paths.</param>
    /// <param name="lengths">List of lengths.</param>
    public static IStencil ParameterItemStencil(IParameter parameter, Paths paths, int[] lengths) {
      // A null type means the parameter is untyped, and an object-based stencil that accepts any
      // value is returned instead.
      Type type = FindParameterType(parameter);
      if (type == null) { return CreateItemStencil(paths, lengths); }

      return TypeConstrainedItemStencil(type, paths, lengths);
    }

    /// <summary>
    /// Implemented by a &quot;type constrained twig stencil&quot; - ie, an twig stencil that accepts a Tree&lt;T&gt;.
    /// </summary>
    /// <param name="parameter">Any parameter.</param>
    /// <param name="paths">List of paths.</param>
    public static IStencil ParameterTwigStencil(IParameter parameter, Paths paths) {
      Type type = FindParameterType(parameter);
      if (type == null) { return CreateTwigStencil(paths); }

      return TypeConstrainedTwigStencil(type, paths);
    }

    /// <summary>
    /// Implemented by a &quot;type constrained tree stencil&quot; - ie, an tree stencil that accepts a Tree&lt;T&gt;.
    /// </summary>
    /// <param name="paths">List of paths.</param>
    /// <param name="parameter">Any parameter.</param>
    public static IStencil ParameterTreeStencil(IParameter parameter, Paths paths) {
      Type type = FindParameterType(parameter);
      if (type == null) { return CreateTreeStencil(paths); }

      return TypeConstrainedTreeStencil(type, paths);
    }

    private static Type FindParameterType(IParameter parameter) {
      // The class hierarchy is walked upward, so a parameter type that derives from a generic
      // parameter still yields its item type.
      Type pid = parameter.GetType();
      while (pid != null) {
        // Reaching the non-generic base means no type argument exists higher up, so the search
        // stops here.
        if (pid == typeof(Parameter)) return null;

        if (pid.IsGenericType && pid.GetGenericTypeDefinition() == typeof(Parameter<>)) {
          // A generic parameter class has one type argument, the item type; for example, a class
          // deriving from Parameter<double> gives double.
          return pid.GetGenericArguments()[0];
        }

        pid = pid.BaseType;
      }

      // This is reached only when the hierarchy never meets either parameter base class.
      return null;
    }

    /// <summary>
    /// Implemented by a &quot;type constrained item stencil&quot; - ie, an item stencil that accepts a Tree&lt;T&gt;.
    /// </summary>
    /// <param name="type">Type of the parameter to which this stencil applies.</param>
    /// <param name="paths">List of paths.</param>
    /// <param name="lengths">List of lengths.</param>
    public static IStencil TypeConstrainedItemStencil(Type type, Paths paths, int[] lengths) {
      // The generic stencil is built by reflection because the item type is only known at run
      // time; the arguments must match a public constructor or creation throws.
      Type stencilType = typeof(StencilForItems<>).MakeGenericType(type);
      // If the created object is not an IStencil, the result is null and no exception is thrown.
      return Activator.CreateInstance(stencilType, paths, lengths) as IStencil;
    }

    /// <summary>
    /// Implemented by a &quot;type constrained twig stencil&quot; - ie, a twig stencil that accepts a Tree&lt;T&gt;.
    /// </summary>
    /// <param name="type">Type of the parameter to which this stencil applies.</param>
    /// <param name="paths">List of paths.</param>
    public static IStencil TypeConstrainedTwigStencil(Type type, Paths paths) {
      Type stencilType = typeof(StencilForTwigs<>).MakeGenericType(type);
      return Activator.CreateInstance(stencilType, paths) as IStencil;
    }

    /// <summary>
    /// Implemented by a &quot;type constrained tree stencil&quot; - ie, a tree stencil that accepts a Tree&lt;T&gt;.
    /// </summary>
    /// <param name="type">Type of the parameter to which this stencil applies.</param>
    /// <param name="paths">List of paths.</param>
    public static IStencil TypeConstrainedTreeStencil(Type type, Paths paths) {
      Type stencilType = typeof(StencilForTrees<>).MakeGenericType(type);
      return Activator.CreateInstance(stencilType, paths) as IStencil;
    }
  }
}
