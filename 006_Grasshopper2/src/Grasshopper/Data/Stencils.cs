using Grasshopper.Types;
using System;
using System.Collections.Generic;
using Grasshopper.Extensions;
using Grasshopper.Collections;
using Grasshopper.Data.Meta;
using Grasshopper.Parameters;

namespace Grasshopper.Data
{
    /// <summary>
    /// Temporary structure for assembling a list of paths while having the option to increment any path - say in a 'custom add'.
    /// </summary>
    internal sealed class StencilAggregator
    {
        /// <summary>
        /// Paths are added in call order and are not sorted here; the Paths property validates them
        /// and throws when they are out of order or repeated.
        /// </summary>
        private readonly List<Path> _paths = new List<Path>();
        /// <summary>
        /// Lengths[i] is the item count for _paths[i]; both lists always grow together.
        /// </summary>
        public readonly List<int> Lengths = new List<int>();

        public void Ensure(Path path)
        {
            if (_paths.Count == 0)
            {
                _paths.Add(path); // Must create list
                Lengths.Add(0);
            }
            else
            {
                // Only the last path is compared, so a path seen earlier but not last is added
                // again and later fails validation.
                if (_paths[_paths.Count - 1] != path)
                {
                    _paths.Add(path); // Must create list
                    Lengths.Add(0);
                }
            }
        }

        public Paths Paths => new Paths(_paths);

        /// <summary>
        /// A new path starts with a count of 1 because this call itself adds one item.
        /// </summary>
        public void Increment(Path path)
        {
            if (_paths.Count > 0 && _paths[_paths.Count - 1] == path)
                Increment();
            else
            {
                _paths.Add(path);
                Lengths.Add(1);
            }
        }

        public void Increment()
        {
            // With no path yet, the increment is silently ignored.
            if (Lengths.Count > 0)
                Lengths[Lengths.Count - 1]++;
        }
    }

    /// <summary>
    /// Specialised class for controlling the way data is bundled up into paths.
    /// </summary>
    public static class StencilBuilder
    {
        /// <summary>
        /// Create an unconstrainted item-based stencil.
        /// </summary>
        public static IStencil CreateItemStencil(Paths paths, int[] twigLengths) => new StencilForItems(paths, twigLengths);

        /// <summary>
        /// Create an unconstrainted twig-based stencil.
        /// </summary>
        public static IStencil CreateTwigStencil(Paths paths) => new StencilForTwigs(paths);

        /// <summary>
        /// Create an unconstrainted tree stencil
        /// </summary>
        public static IStencil CreateTreeStencil(Paths paths) => new StencilForTrees(paths);

        /// <summary>
        /// Create a generic item-based stencil for a given type.
        /// </summary>
        public static IStencil<T> CreateItemStencil<T>(Paths paths, int[] twigLengths) => new StencilForItems<T>(paths, twigLengths);

        /// <summary>
        /// Create a generic twig-based stencil for a given type.
        /// </summary>
        public static IStencil<T> CreateTwigStencil<T>(Paths paths) => new StencilForTwigs<T>(paths);

        /// <summary>
        /// Create a generic tree stencil for a given type.
        /// </summary>
        public static IStencil<T> CreateTreeStencil<T>(Paths paths) => new StencilForTrees<T>(paths);


        /// <summary>
        /// Create an item-based stencil based on a given parameter instance.
        /// </summary>
        public static IStencil ParameterItemStencil(IParameter parameter, Paths paths, int[] lengths)
        {
            var type = FindParameterType(parameter);
            if (type is null)
                return CreateItemStencil(paths, lengths);
            else
                return TypeConstrainedItemStencil(type, paths, lengths);
        }

        /// <summary>
        /// Create an twig-based stencil based on a given parameter instance.
        /// </summary>
        public static IStencil ParameterTwigStencil(IParameter parameter, Paths paths)
        {
            var type = FindParameterType(parameter);
            if (type is null)
                return CreateTwigStencil(paths);
            else
                return TypeConstrainedTwigStencil(type, paths);
        }

        /// <summary>
        /// Create a tree stencil based on a given parameter instance.
        /// </summary>
        public static IStencil ParameterTreeStencil(IParameter parameter, Paths paths)
        {
            var type = FindParameterType(parameter);
            if (type is null)
                return CreateTreeStencil(paths);
            else
                return TypeConstrainedTreeStencil(type, paths);
        }

        private static System.Type FindParameterType(IParameter parameter)
        {
            // Walks up the base types. The non-generic Parameter base means no type constraint,
            // and the first Parameter<T> found supplies T.
            for (System.Type type = parameter.GetType(); type is object; type = type.BaseType)
            {
                if (type == typeof(Parameter))
                    return null;

                if (type.IsGenericType)
                    if (type.GetGenericTypeDefinition() == typeof(Parameter<>))
                        return type.GetGenericArguments()[0];
            }

            return null;
        }

        /// <summary>
        /// Create a generic item-based stencil based on a given type.
        /// </summary>
        public static IStencil TypeConstrainedItemStencil(Type type, Paths paths, int[] lengths)
        {
            var ctype = typeof(StencilForItems<>).MakeGenericType(type);
            // The constructor is chosen at runtime by its arguments, so the StencilForItems<T>
            // constructor signature must keep matching (Paths, int[]).
            return Activator.CreateInstance(ctype, paths, lengths) as IStencil;
        }

        /// <summary>
        /// Create a generic twig-based stencil based on a given type.
        /// </summary>
        public static IStencil TypeConstrainedTwigStencil(Type type, Paths paths)
        {
            var ctype = typeof(StencilForTwigs<>).MakeGenericType(type);
            return Activator.CreateInstance(ctype, paths) as IStencil;
        }

        /// <summary>
        /// Create a generic tree stencil based on a given type.
        /// </summary>
        public static IStencil TypeConstrainedTreeStencil(Type type, Paths paths)
        {
            var ctype = typeof(StencilForTrees<>).MakeGenericType(type);
            return Activator.CreateInstance(ctype, paths) as IStencil;
        }
    }
}
