using Rhino.Toolbars.IO.Structures;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Toolbars.IO.Collections
{
    /// <summary>
    /// Keeps an ordered list of values, each paired with a whole-number percentage share, and
    /// rebalances the shares whenever a value is inserted or removed so that they sum to 100.
    /// Shares are held in the nested Percent struct, which clamps to the range 0–100 and truncates
    /// fractions. The leftover from an uneven split goes to one item: the inserted one on add, and
    /// the last one on remove. Enumeration yields only the values, while TryGet returns a value
    /// together with its share.
    /// </summary>
    internal class PercentageContainer<TValue> : IEnumerable<TValue>
    {
        /// <summary>
        /// Entries are rebuilt as new Item objects on every rebalance rather than updated in place.
        /// </summary>
        private List<Item<TValue>> Values { get; }

        public int Count => Values.Count;

        public PercentageContainer() => Values = new List<Item<TValue>>();

        public Boolean TryAdd(TValue value, BandFillOption fill = BandFillOption.DivideEvenly)
        {
            return TryAdd(value, Values.Count, fill);
        }

        /// <summary>
        /// Index may equal Count to append. A null value or an index outside 0..Count returns false
        /// and leaves the list unchanged. Example with two items: 100/3 truncates to 33, so both
        /// existing items get 33, and the new one gets 100 - 66 = 34 wherever it is inserted.
        /// </summary>
        public Boolean TryAdd(TValue value, Int32 index, BandFillOption fill = BandFillOption.DivideEvenly)
        {
            if (value is null)
                return false;
            if (index > Values.Count
                || index < 0)
                return false;

            // Shares are computed for the size after insertion, hence Count + 1.
            var oldWidth = (Percent)(100f / (Values.Count + 1f));
            for (Int32 i = 0; i < Values.Count; i++)
            {
                var existingValue = Values[i].Value;
                Values[i] = new Item<TValue> { Value = existingValue, Share = oldWidth };
            }
            var newWidth = (Percent)((100f) - (oldWidth * Values.Count));
            Values.Insert(index, new Item<TValue> { Value = value, Share = newWidth });
            return true;
        }

        /// <summary>
        /// Removes the entry at index. A null value or an index outside 0..Count-1 returns false
        /// and changes nothing.
        /// </summary>
        public Boolean TryRemove(TValue value, Int32 index)
        {
            if (value is null)
                return false;
            if (index >= Values.Count
                || index < 0)
                return false;

            Values.RemoveAt(index);
            // Removing the only entry leaves nothing to rebalance.
            if (Values.Count == 0)
                return true;
            // Example with three entries left: each share is 100/3 truncated to 33, and the last
            // gets 100 - 33*2 = 34. With two left, both get 50.
            var oldWidth = (Percent)(100f / (Values.Count + 0f));
            var newWidth = (Percent)(100 - (oldWidth * (Values.Count - 1)));
            for (Int32 i = 0; i < Values.Count; i++)
            {
                var existingValue = Values[i].Value;
                if (i == Values.Count - 1)
                    oldWidth = newWidth;
                Values[i] = new Item<TValue> { Value = existingValue, Share = oldWidth };
            }

            return true;
        }

        public Boolean TryGet(Int32 index, out TValue value, out Double percentage)
        {
            // On failure, callers get -1 as the percentage and the default value, alongside a
            // false result.
            percentage = -1;
            value = default;
            if (index >= Values.Count
                || index < 0)
                return false;
            var set = Values[index];
            value = set.Value;
            percentage = set.Share;
            return true;
        }

        public IEnumerator<TValue> GetEnumerator() => Values.Select(v => v.Value).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override String ToString() => string.Format("PC : {0}", Values.Count);

        private class Item<TItem>
        {
            public TItem Value { get; set; }

            public Percent Share { get; set; }
        }

        /// <summary>
        ///     Container for dealing with sizes
        /// </summary>
        private readonly struct Percent : IEquatable<Percent>
        {
            /// <summary>
            /// The percentage is stored as a BandFillOption cast from its byte value, and the
            /// numeric conversions cast it back to byte.
            /// </summary>
            private readonly BandFillOption option;

            private BandFillOption Value => option;

            /// <summary>
            /// Negative input maps to None and anything above 100 maps to Fill. Values from 0 to
            /// 100 are stored unchanged.
            /// </summary>
            public Percent(Int32 valueAsPercent)
            {
                option = valueAsPercent switch
                {
                    < 0 => BandFillOption.None,
                    > 100 => BandFillOption.Fill,
                    _ => (BandFillOption)(Byte)valueAsPercent,
                };
            }

            public Percent(BandFillOption fillOption)
            {
                option = (Byte)fillOption switch
                {
                    200 => fillOption,
                    > 100 => BandFillOption.Fill,
                    _ => BandFillOption.DivideEvenly,
                };
            }

            public static implicit operator Single(Percent p) => (Byte)p.Value;

            public static implicit operator Double(Percent p) => (Byte)p.Value;

            /// <summary>
            /// The Int32 cast truncates toward zero, so 33.9 becomes 33 before clamping.
            /// </summary>
            public static implicit operator Percent(Single f) => new Percent((Int32)f);

            public static implicit operator Percent(Double d) => new Percent((Int32)d);

            public override String ToString() => string.Format("{0:0} %", (Int32)Value);

            public static Boolean operator !=(Percent left, Percent right) => !(left == right);

            public static Boolean operator ==(Percent left, Percent right) => left.Equals(right);

            public override Int32 GetHashCode() => option.GetHashCode();

            public override Boolean Equals(Object obj) => obj is Percent && Equals((Percent)obj);

            /// <summary>
            /// Equality and hashing use only the stored option, so two Percents built from the same
            /// whole number are equal.
            /// </summary>
            public Boolean Equals(Percent other) => option == other.option;
        }
    }
}
