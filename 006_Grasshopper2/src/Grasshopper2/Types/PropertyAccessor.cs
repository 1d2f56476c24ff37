/*
 * Collects the read-write public instance properties of one object, optionally filtered by a
 * predicate or by a set of exact property types. Each property is wrapped in a TypeProperty bound
 * to that object, so callers can read and set it by index or by enumeration. The list is fixed at
 * construction. A PropertyNumericRangeAttribute on a property is copied onto its TypeProperty as a
 * UI number range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Grasshopper2.UI;
using Rhino;

namespace Grasshopper2.Types
{
    public sealed class PropertyAccessor
    {
        private readonly TypeProperty[] _properties;

        public PropertyAccessor(object instance)
            : this(instance, info => true)
        {
        }

        /// <summary>
        /// Keeps only properties whose declared type equals one of the given types. An int property
        /// does not match a double entry, a derived type does not match its base, and passing no
        /// types yields no properties.
        /// </summary>
        public PropertyAccessor(object instance, params Type[] allowedTypes)
            : this(instance, new MultiTypeChecker(allowedTypes).Check)
        {
        }

        public PropertyAccessor(object instance, Func<PropertyInfo, bool> filter)
        {
            Instance = instance ?? throw new ArgumentNullException(nameof(instance));
            if (filter == null) throw new ArgumentNullException(nameof(filter));

            var candidates = instance.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            var properties = new List<TypeProperty>(candidates.Length);

            foreach (var candidate in candidates)
            {
                if (!candidate.CanRead || !candidate.CanWrite || !filter(candidate)) continue;

                var getter = candidate.GetMethod;
                var setter = candidate.SetMethod;
                if (getter == null || setter == null) continue;
                // Properties with a non-public accessor, such as one declared with 'private set',
                // are skipped, so every kept property can be both read and written from outside.
                if (!getter.IsPublic || !setter.IsPublic) continue;

                var tp = new TypeProperty(instance, candidate.Name, getter, setter);

                // The attribute is looked up with inheritance enabled; when none is found,
                // AttributeNumericRange is left unset.
                var rng = candidate.GetCustomAttribute(typeof(PropertyNumericRangeAttribute), true);
                if (rng != null)
                {
                    var range = (PropertyNumericRangeAttribute)rng;
                    tp.AttributeNumericRange = range.Range;
                }

                properties.Add(tp);
            }

            _properties = properties.ToArray();
        }

        public object Instance { get; }

        public int Count
        {
            get { return _properties.Length; }
        }

        public TypeProperty this[int index]
        {
            get { return _properties[index]; }
        }

        public IEnumerable<TypeProperty> Properties {
            get
            {
                for (int i = 0; i < _properties.Length; i++) 
                    yield return _properties[i];
            }
        }

        #region helpers

        private sealed class MultiTypeChecker
        {
            private readonly HashSet<Type> _hash;

            public MultiTypeChecker(params Type[] types)
            {
                _hash = new HashSet<Type>();

                foreach (var type in types) _hash.Add(type);
            }

            public bool Check(PropertyInfo info)
            {
                return _hash.Contains(info.PropertyType);
            }
        }

        #endregion
    }

    /// <summary>
    /// Assigns a numeric range to a property exposed through the PropertyAccessor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PropertyNumericRangeAttribute : Attribute
    {
        public PropertyNumericRangeAttribute(double lower, double upper, int decimals)
        {
            Maths.Sort(ref lower, ref upper);

            // These casts to decimal throw OverflowException for NaN, infinities or values beyond
            // the decimal range.
            decimal lOw = (decimal) lower;
            decimal upp = (decimal) upper;

            Range = new UiNumber(decimals, lOw, lOw, upp);
        }

        public UiNumber Range { get; }
    }
}
