/*
 * Pairs a type with a function that expands one IPear into an ITwig. Without a custom function,
 * the type must implement IEnumerable, and each enumerated element becomes a pear carrying the
 * source pear's Meta. IsImplicated decides which types the rule covers.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Grasshopper2.Data
{
    public sealed class ExpansionLogic
    {
        /// <summary>
        /// A bare Type selects automatic enumeration and throws the same ArgumentException when the
        /// type is not IEnumerable.
        /// </summary>
        public static implicit operator ExpansionLogic(Type type)
        {
            return new ExpansionLogic(type);
        }

        public ExpansionLogic(Type type, Func<IPear, ITwig>? logic = null)
        {
            Type = type ?? throw new ArgumentNullException(nameof(type));

            if (logic is null)
            {
                if (!typeof(IEnumerable).IsAssignableFrom(type))
                    throw new ArgumentException("If no custom expansion logic is provided, the type must implement IEnumerable.");

                Logic = AutoExpand;
            }
            else
            {
                Logic = logic;
            }
        }

        private static ITwig AutoExpand(IPear pear)
        {
            List<IPear> items = new List<IPear>();

            // An item that is not enumerable, including null, yields an empty twig.
            if (pear.Item is IEnumerable enu)
            {
                foreach (object ob in enu)
                {
                    items.Add(Garden.IPear(ob, pear.Meta));
                }
            }

            return Garden.ITwigFromPears(items);
        }

        public Type Type { get; }
        public Func<IPear, ITwig> Logic { get; }

        public bool IsImplicated(Type type)
        {
            if (Type.IsAssignableFrom(type))
                return true;

            // An open definition such as List<> is not assignable from List<int>, so the
            // constructed type's definition is compared instead.
            if (Type.IsGenericTypeDefinition && type.IsGenericType)
            {
                return type.GetGenericTypeDefinition() == Type;
            }

            return false;
        }
    }
}
