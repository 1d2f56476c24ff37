using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Doc;
using Rhino.DocObjects.Tables;

namespace Grasshopper.Extensions
{
    public static class CollectionExtensionMethods
    {
        public static int FindFlexible(this LayerTable layers, string name)
        {
            // A full path such as "Parent::Child" is tried first, then a plain name match; -1
            // means neither found a layer.
            var index = layers.FindByFullPath(name, Rhino.RhinoMath.UnsetIntIndex);

            if (index >= 0)
                return index;

            var layer = layers.FindName(name, Rhino.RhinoMath.UnsetIntIndex);

            if (layer != null && layer.HasIndex)
                return layer.Index;

            return -1;
        }

        public static int AddFlexible(this LayerTable layers, string name)
        {
            // Locking the table keeps the find-then-add sequence atomic for callers that also lock
            // it, so two threads cannot add the same name twice.
            lock (layers)
            {
                var index = layers.FindByFullPath(name, Rhino.RhinoMath.UnsetIntIndex);

                if (index >= 0)
                    return index;

                var layer = layers.FindName(name, Rhino.RhinoMath.UnsetIntIndex);

                if (layer != null && layer.HasIndex)
                    return layer.Index;

                // A name containing "::" is created as a nested path with all its parents; any
                // other name becomes a single top-level layer coloured teal.
                if (name.Contains("::"))

                    index = layers.AddPath(name);

                else

                    index = layers.Add(name, Eto.Drawing.OpenColor.Teal7.ToGdi());



                return index;
            }
        }
        public static void Toggle<T>(this HashSet<T> hashset, T element)
        {
            if (hashset.Contains(element))
            {
                hashset.Remove(element);
                return;
            }
            hashset.Add(element);
        }




        /// <summary>
        /// Determines whether at least one element in the specified collection satisfies a condition.
        /// </summary>
        /// <typeparam name="T">The element type.</typeparam>
        /// <param name="collection">The collection to iterate.</param>
        /// <param name="predicate">The condition to test.</param>
        /// <returns>true if any element in collection satisfies the condition; false if none.</returns>
        /// <exception cref="ArgumentNullException">collection or predicate is null.</exception>
        public static bool TrueForSome<T>(this IEnumerable<T> collection, Func<T, bool> predicate)
        {
            return collection.Any(predicate);
        }

        /// <summary>
        /// Determines whether all the elements in a collection have the same value.
        /// </summary>
        /// <typeparam name="T">The element type.</typeparam>
        /// <param name="collection">The collection to iterate.</param>
        /// <param name="commonValue">Output parameter. The value shared by all elements in collection.</param>
        /// <returns>true if all elements in collection have the same value; false otherwise.</returns>
        /// <exception cref="ArgumentNullException">collection is null.</exception>
        public static bool CommonValue<T>(this IEnumerable<T> collection, out T commonValue)
        {
            // Elements are compared with the default equality comparer for T.
            return CommonValue(collection, (a1, a2) => EqualityComparer<T>.Default.Equals(a1, a2), out commonValue);
        }

        /// <summary>
        /// Determines whether all the elements in a collection have the same value.
        /// </summary>
        /// <typeparam name="T">The element type.</typeparam>
        /// <param name="collection">The collection to iterate.</param>
        /// <param name="comparison">The comparison to perform. This is expected to represent an equivalence relation where each element is equal to every other element.</param>
        /// <param name="commonValue">Output parameter. The value shared by all elements in collection.</param>
        /// <returns>true if all elements in collection have the same value; false otherwise.</returns>
        /// <exception cref="ArgumentNullException">collection or comparison is null.</exception>
        public static bool CommonValue<T>(this IEnumerable<T> collection, Func<T, T, bool> comparison, out T commonValue)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");
            if (comparison == null)
                throw new ArgumentNullException("comparison");

            // An empty collection returns true with commonValue left at default, and a single
            // element always returns true.
            var first = true;
            commonValue = default(T);
            foreach (var value in collection)
            {
                if (first)
                {
                    first = false;
                    commonValue = value;
                }
                else if (!comparison(commonValue, value))
                {
                    // On mismatch the out value is reset so callers never see a partial result.
                    commonValue = default(T);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Determines whether all the elements in a collection have the same value.
        /// </summary>
        /// <typeparam name="TValue">The element type.</typeparam>
        /// <typeparam name="TType">The element type to select from.</typeparam>
        /// <param name="collection">The collection to iterate.</param>
        /// <param name="accessor">Accessor function to obtain values.</param>
        /// <returns>The common value if all elements in the collection have the same value; or null.</returns>
        /// <exception cref="ArgumentNullException">collection or accessor is null.</exception>
        public static TValue? CommonValue<TValue, TType>(this IEnumerable<TType> collection, Func<TType, TValue> accessor) where TValue : struct
        {
            if (collection == null)
                throw new ArgumentNullException("collection");
            if (accessor == null)
                throw new ArgumentNullException("accessor");

            var first = true;
            // Null is returned both for an empty collection and for differing values, so callers
            // cannot tell the two apart.
            TValue? commonValue = null;
            foreach (var item in collection)
            {
                var value = accessor(item);
                if (first)
                {
                    first = false;
                    commonValue = value;
                    continue;
                }
                // Every value is compared with the first one through Equals, not with its
                // neighbour.
                if (!commonValue.Value.Equals(value))
                    return null;
            }
            return commonValue;
        }

        /// <summary>
        /// Takes an IEnumerable of IDocumentObject and generates a HashSet of unique IDs including all nested objects (e.g. inside groups)
        /// </summary>
        /// <param name="objects">IEnumerable of IDocumentObject</param>
        /// <returns>HashSet of all Guids in the document tree</returns>
        public static HashSet<Guid> ToInstanceIdSet(this IEnumerable<IDocumentObject> objects)
        {
            var set = new HashSet<Guid>();

            foreach (var item in objects)
            {
                // Null entries are skipped rather than thrown on.
                if (item == null)
                    continue;
                // EntireFamily covers the item and its nested members; the set drops ids that
                // appear under more than one parent.
                foreach (var subItem in item.EntireFamily)
                {
                    set.Add(subItem.InstanceId);
                }
            }

            return set;
        }

     
    }


}
