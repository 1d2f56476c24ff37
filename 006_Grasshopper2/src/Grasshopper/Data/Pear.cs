using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Types;
using Grasshopper.Data.Meta;
using Grasshopper.Types.Assistant;

namespace Grasshopper.Data
{
    /// <summary>
    /// Laminar container for a singular item. Contains optional meta data.
    /// </summary>
    /// <typeparam name="T">Type of item.</typeparam>
    public struct Pear<T> : IPear
    {
        // Determine null-ness once and for all.
        private static readonly TypeFlavour _flavour = TypeUtility.DetermineFlavour<T>();

        /// <summary>
        /// Null item value.
        /// </summary>
        public static Pear<T> Null { get; } = new Pear<T>(default, null, true);

        private readonly T _item;
        private readonly MetaData _meta;
        private readonly bool _hasValue;

        /// <summary>
        /// Caches the item type, only if >first< called
        /// </summary>
        System.Type _type;

        /// <summary>
        /// Creates a new item container.
        /// </summary>
        /// <param name="item">Item instance.</param>
        public Pear(T item) : this(item, null, DetermineNullness(item))
        {
        }

        /// <summary>
        /// Creates a new item container, and gives it a meta data object.
        /// </summary>
        /// <param name="item">Item instance.</param>
        /// <param name="meta">Pear meta data object.</param>
        public Pear(T item, MetaData meta) : this(item, meta, DetermineNullness(item))
        {
        }

        /// <summary>
        /// Value types are never treated as null, even when their default value is used. The
        /// flavour is worked out once for each closed type T.
        /// </summary>
        private static bool DetermineNullness(T value)
        {
            if (_flavour == TypeFlavour.Struct)
                return false;
            return value is null;
        }

        private Pear(T item, MetaData meta, bool isNull)
        {
            _item = item;
            _type = null;
            _hasValue = !isNull;

            // Empty pears never carry meta data, whatever was passed in.
            if (isNull)
            {
                _meta = null;
                return;
            }

            _meta = meta; // Only set when notnull
        }

        /// <summary>
        /// Helper iterator converts any enumerable item into an enumerable pear based on the pear type.
        /// </summary>
        /// <param name="items">Collection of items.</param>
        /// <returns>Enumeration of pears - with no meta data.</returns>
        public static IEnumerable<Pear<T>> Iterate(IEnumerable<T> items)
        {
            if (items is null)
                yield break;

            foreach (var item in items)
            {
                // For value types T this check is never true, so every item becomes a non-empty
                // pear.
                if (item is null)
                    yield return Null;
                else
                    yield return new Pear<T>(item, null, false);
            }
        }

        /// <summary>
        /// Helper iterator converts any enumerable item into an enumerable pear based on the pear type.
        /// </summary>
        /// <param name="items">Collection of items.</param>
        /// <param name="metaData">Meta data collection.</param>
        /// <returns>Enumeration of pears - with meta data.</returns>
        public static IEnumerable<Pear<T>> Iterate(IEnumerable<T> items, IEnumerable<MetaData> metaData)
        {
            using (var itemEnumerator = items.GetEnumerator())
            using (var metaEnumerator = metaData.GetEnumerator())
            {
                // Only running out of meta data is detected; extra meta values after the last item
                // are ignored.
                while (itemEnumerator.MoveNext())
                {
                    if (!metaEnumerator.MoveNext())
                        throw new ArgumentException("Meta data must contain the same number of values as the item collection.");

                    var item = itemEnumerator.Current;
                    var meta = metaEnumerator.Current;

                    if (item is null)
                        yield return Null;
                    else
                        yield return new Pear<T>(item, meta, false);
                }
            }
        }

        object IPear.Item => Item;

        /// <summary>
        /// Gets the item.
        /// </summary>
        public T Item => _item;

        /// <summary>
        /// Gets the meta data.
        /// </summary>
        public MetaData Meta => _meta;

        /// <inheritdoc/>
        public bool IsEmpty => !_hasValue;

        /// <summary>
        /// Gets the item's type.
        /// </summary>
        /// <returns></returns>
        public Type Type
        {
            get
            {
                if (IsEmpty)
                    return null;

                // Pear is a struct, so this cached type is kept only in the copy the getter runs
                // on; other copies compute it again.
                if (_type is null)
                    _type = Item.GetType();

                return _type;
            }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            if (IsEmpty)
                return "null " + Naming.Format<T>(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);    
   
            string prefix = Types.Naming.Format(Type, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Upper) + ": ";
            var suffix = Item.ToString();

            // A registered type assistant replaces both the type prefix and the default ToString
            // text.
            var primary = TypeAssistantServer.FindByType(Type);
            if (primary is object)
            {
                prefix = string.Empty;
                suffix = primary.DescribePrimary(this);
            }

            var meta = Meta is null ? string.Empty : $" + meta[{Meta.Count}]";

            return prefix + suffix + meta;
        }

        /// <summary>
        /// Formats just the item. No null-ness, type or meta.
        /// </summary>
        /// <returns></returns>
        public string FormatItem()
        {
            if (IsEmpty)
                return "∅";

            var assitant = TypeAssistantServer.FindByType(Type);
            if (assitant is object)
                return assitant.DescribePrimary(WithMeta(null));

            return Item.ToString();
        }

        IPear IPear.WithItem(object item)
        {
            if (item is null)
                return Null;
            if (item is T castItem)
                return WithItem(castItem);
            throw new InvalidCastException($"Cannot cast new item type ({item.GetType().Name}) to old item type ({typeof(T).Name}).");
        }

        /// <summary>
        /// Create a new pear with a new item and the same meta data collection.
        /// </summary>
        /// <param name="item">Item to insert into new pear.</param>
        /// <returns>New pear object.</returns>
        public Pear<T> WithItem(T item)
        {
            // Uses reference identity, so boxed value types always produce a new pear.
            if (ReferenceEquals(Item, item))
                return this;
            // Null here means value is null, even for types that DetermineNullness would never
            // treat as null.
            return new Pear<T>(item, Meta, item is null);
        }

        IPear IPear.WithMeta(MetaData data) => WithMeta(data);

        IPear IPear.MergeMetaData(MetaData data, MergeBehaviour mergeBehaviour) => MergeMetaData(data, mergeBehaviour);

        /// <summary>
        /// Create a new pear with the same item but a new meta-data collection.
        /// </summary>
        /// <param name="data">Meta-data collection.</param>
        /// <returns>New pear object.</returns>
        public Pear<T> WithMeta(MetaData data)
        {
            if (ReferenceEquals(Meta, data))
                return this;
            return new Pear<T>(Item, data, IsEmpty);
        }

        /// <summary>
        /// Creates a new pear object from an existing pear object and a collection of meta-data to merge with the pear's meta-data collection.
        /// </summary>
        /// <param name="data">New meta-data object.</param>
        /// <param name="mergeBehaviour">Merge behaviour.</param>
        /// <returns>New merged pear object.</returns>
        public Pear<T> MergeMetaData(MetaData data, MergeBehaviour mergeBehaviour)
        {
            // With no existing meta, the incoming meta is taken as is, including null or empty.
            if (Meta is null)
                return new Pear<T>(Item, data, IsEmpty);

            if (data is null || data.IsEmpty)
                return this;

            data = Meta.Merge(data, mergeBehaviour);
            return new Pear<T>(Item, data, IsEmpty);
        }
    }
}
