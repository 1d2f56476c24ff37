using System;
using System.Linq;
using Grasshopper.Extensions;
using Grasshopper.Parallel;
using Grasshopper.Types.Functions;
using MathNet.Numerics.Distributions;

namespace Grasshopper.Expressions
{
    /// <summary>
    /// The central API for injecting variables in to the Grasshopper expressions system.
    /// Resolvers are very lightweight and stateless objects, and therefore calling the 
    /// duplication and append features creates new object instances every time. The 
    /// <see cref="Empty"/> resolver can be used as an initial resolver, or just to save you
    /// the trouble of checking for nulls.
    /// </summary>
    public sealed class Resolver
    {

        #region Empty

        /// <summary>
        /// A resolver which is empty, e.g. it contains no variables at all.
        /// This can can be used as a base resolver upon which to extend via
        /// the <see cref="Append(string, object)"/> function.
        /// </summary>
        public static readonly Resolver Empty = new Resolver(Array.Empty<Resolve>());

        #endregion

        /// <summary>
        /// Null stands for "no variables". The constructor never stores an empty array.
        /// </summary>
        private readonly Resolve[] _delegates;
        private Resolver(params Resolve[] delegates)
        {
            if (delegates.IsNullOrEmpty())
                _delegates = null;
            else
                _delegates = delegates;
        }

        /// <summary>
        /// Duplicates this resolver, and returns an exact independent copy of it.
        /// </summary>
        public Resolver Duplicate() =>
            new Resolver(_delegates)
            {
                PathIndex = PathIndex,
                ItemIndex = ItemIndex,
            };

        /// <summary>
        /// Creates a new resolver by adding a new variable into the current scope.
        /// </summary>
        /// <param name="name">The name of the variable to create.</param>
        /// <param name="value">The value to create it with.</param>
        public Resolver Append(string name, object value)
        {
            // Names are validated when appended, so a bad name throws a ParsingException here
            // rather than failing later during lookup.
            if (!Prose.IsVariableName(name, out var explanation))
                throw new ParsingException(explanation);

            return Append(Wrap(name, value));
        }

        /// <summary>
        /// Creates a new resolver by adding a new variable into the current scope.
        /// </summary>
        /// <param name="resolverDelegate">The delegate which satisfies variable values.</param>
        public Resolver Append(Resolve resolverDelegate)
        {
            if (resolverDelegate == null)
                return this;

            if (_delegates == null)
                return new Resolver(resolverDelegate);

            // Each append builds a new array, so earlier resolvers, including Empty, are never
            // changed. For example, Construct can append n on every loop pass without any cleanup.
            return new Resolver(_delegates.Append(resolverDelegate));
        }

        /// <summary>
        /// Adds a set of variables to this resolver, and returns a new resolver.
        /// </summary>
        public Resolver Append(Resolver other)
        {
            if (other == null)
                return this;

            // Returning the other instance directly is fine only because delegate arrays are never
            // changed after construction.
            if (_delegates.IsNullOrEmpty())
                return other;

            if (other._delegates.IsNullOrEmpty())
                return this;

            return new Resolver(_delegates.Append(other._delegates));
        }

        /// <summary>
        /// Wraps a variable and value pair in a resolver delegate.
        /// </summary>
        private static Resolve Wrap(string name, object value) =>
            (string internalName, int path, int item, out object internalValue) =>
            {
                // The value is written out even when the names differ. Callers must only use it
                // when the delegate returns true.
                internalValue = value;
                return string.Equals(name, internalName, StringComparison.Ordinal);
            };

        #region Internal Properties

        /// <summary>
        /// When this resolver is being used in a <see cref="Nap"/> parallel process,
        /// this number indicates which thread is computing. This value can be used
        /// by e.g. noise components to ensure independent yet reproducible random numbers.
        /// </summary>
        public int PathIndex { get; set; }

        /// <summary>
        /// When this resolver is being used to generate a lazy <see cref="Series"/>
        /// object, this value indicates which item index in the number sequence is
        /// being evaluated.
        /// </summary>
        public int ItemIndex { get; set; }

        #endregion

        /// <summary>
        /// The variable resolver indexer.
        /// </summary>
        /// <param name="name">The name of the variable.</param>
        /// <returns>The value of the specified variable.</returns>
        public object this [string name]
        {
            get
            {
                if (!_delegates.IsNullOrEmpty())
                {
                    // Delegates are tried in the order they were appended, and the first match
                    // wins. An earlier variable therefore shadows a later one that has the same
                    // name.
                    for (int d = 0; d < _delegates.Length; d++)
                    {
                        if (_delegates[d].Invoke(name, PathIndex ,ItemIndex, out var value))
                            return value;
                    }
                }

                // An unresolved name always throws, including on Empty. Null is never returned for
                // an unknown name.
                throw new UnknownVariableException(name);
            }
        }
        
    }

}
