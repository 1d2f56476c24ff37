using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;

#pragma warning disable CA2201 // Do not raise reserved exception types
#pragma warning disable CA1000 // Do not declare static members on generic types - DefaultCompare is specific.
#pragma warning disable CA1820 // Test for empty strings using string length
#pragma warning disable IDE0018 // inline out variable
#pragma warning disable CS8618  // Backing fields
#pragma warning disable CA1815  // Override equals and operator equals on value types


using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.UI
{
    /// <summary>
    /// Event arguments for property plularity events.
    /// </summary>
    /// <typeparam name="T">The internal value type.</typeparam>
    public sealed class PluralityEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PluralityEventArgs{T}"/> class.
        /// </summary>
        /// <param name="plurality">The plurality state.</param>
        public PluralityEventArgs(Plurality<T> plurality)
        {
            Plurality = plurality ?? throw new ArgumentNullException(nameof(plurality));
        }

        /// <summary>
        /// Gets the plurality state.
        /// </summary>
        public Plurality<T> Plurality { get; }
    }

    /// <summary>
    /// A property plurality that can be assigned to, subscribed to, and formatted onto a toolstrip if the assigned data has multiple values.
    /// </summary>
    /// <typeparam name="T">The type of the plural property.</typeparam>
    public sealed class Plurality<T>
    {
        private T[] _values;
        /// <summary>
        /// Parallel to _values: _valence[i] is how many assigned inputs matched _values[i], so both
        /// arrays always have the same length.
        /// </summary>
        private int[] _valence;

        private readonly Func<T[], T> _average;
        private readonly Func<T, T> _preprocess;
        private readonly Func<T, T, bool> _compare;

        /// <summary>
        /// The <see cref="PluralityState"/> has changed.
        /// </summary>
        public event EventHandler<PluralityEventArgs<T>> Changed;

        private void OnChanged()
        {
            Changed?.Invoke(this, new PluralityEventArgs<T>(this));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Plurality{T}"/> class.
        /// </summary>
        /// <param name="compare">An equality comparison operator; to use the default implementation, supply null.</param>
        /// <param name="average">A delegate for calculating an average value to present.</param>
        /// <param name="preprocess">A value function which is applied to each value before assignment. For example, removing units.</param>
        public Plurality(Func<T, T, bool> compare, Func<T[], T> average, Func<T, T> preprocess)
        {
            // A null comparer falls back to the default equality for T.
            if (compare is null)
                compare = EqualityComparer<T>.Default.Equals;

            _compare = compare;
            _preprocess = preprocess;
            _average = average ?? throw new ArgumentNullException(nameof(average));

            _values = Array.Empty<T>();
            _valence = Array.Empty<int>();
            Average = default;
        }

        /// <summary>
        /// Gets the number of (not-null) assigned values.
        /// </summary>
        public int Count => _values.Length;

        /// <summary>
        /// Gets the value at the corresponding index.
        /// </summary>
        /// <param name="index">The index of the value to get.</param>
        /// <returns>The value at the index.</returns>
        public T this[int index] => _values[index];

        /// <summary>
        /// Gets the current plurality state.
        /// </summary>
        public PluralityState State
        {
            get
            {
                if (_values.Length == 0)
                    return PluralityState.Empty;

                if (_values.Length == 1)
                    return PluralityState.Singular;

                return PluralityState.Plural;
            }
        }

        /// <summary>
        /// Gets the average of all current values, or the default value when empty.
        /// </summary>
        public T Average { get; private set; }

        /// <summary>
        /// Gets the values of the plurality, without valence.
        /// </summary>
        public IEnumerable<T> Values
        {
            get
            {
                for (int i = 0; i < _values.Length; i++)
                    yield return _values[i];
            }
        }

        /// <summary>
        /// Gets the values of the plurality, including valence.
        /// </summary>
        public IEnumerable<T> AllValues
        {
            get
            {
                for (int i = 0; i < _values.Length; i++)
                {
                    for (int v = 0; v < _valence[i]; v++)
                        yield return _values[i];
                }
            }
        }

        /// <summary>
        /// Gets the values of the plurality, with valence.
        /// </summary>
        public IEnumerable<(T value, int count)> ValencePairs
        {
            get
            {
                for (int i = 0; i < _values.Length; i++)
                    yield return (_values[i], _valence[i]);
            }
        }

        /// <summary>
        /// Sets the plurality to an empty state.
        /// </summary>
        public void Clear()
        {
            Assign((IEnumerable<T>)null);
        }

        /// <summary>
        /// Assigns a single value to this plurality.
        /// </summary>
        /// <param name="value">The value to assign.</param>
        public void Assign(T value)
        {
            if (_preprocess != null)
                value = _preprocess(value);

            // Assigning the same single value again raises no Changed event.
            if (Count == 1 && _valence[0] == 1 && _compare(_values[0], value))
                return;

            _values = new T[] { value };
            _valence = new int[] { 1 };
            Average = value;
            OnChanged();
        }

        /// <summary>
        /// Assigns a set of value to this plurality.
        /// </summary>
        /// <param name="values">The values to assign.</param>
        public void Assign(IEnumerable<T> values)
        {
            // A null sequence clears the plurality, and Changed is only raised when it was not
            // already empty.
            if (values is null)
            {
                if (State != PluralityState.Empty)
                {
                    _values = Array.Empty<T>();
                    _valence = Array.Empty<int>();
                    Average = default;
                    OnChanged();
                }

                return;
            }

            // Preprocessing copies the input first, so the caller's collection is left unchanged.
            if (_preprocess != null)
            {
                var list = values.ToArray();
                for (int i = 0; i < list.Length; i++)
                    list[i] = _preprocess(list[i]);

                values = list;
            }

            T[] resultValues;
            int[] resultValence;
            ArrayEx.CreatePluralityMap(values, _compare, out resultValues, out resultValence);
            bool equals;

            // An empty input clears the plurality the same way null does.
            if (ArrayEx.IsNullOrEmpty(resultValues))
            {
                Clear();
                return;
            }

            // When the grouped values and counts match the current ones in the same order, nothing
            // changes and no event is raised.
            equals = Count == resultValues.Length;
            if (equals)
            {
                for (int i = 0; i < resultValues.Length; i++)
                {
                    if (_valence[i] != resultValence[i])
                    {
                        equals = false;
                        break;
                    }

                    if (!_compare(_values[i], resultValues[i]))
                    {
                        equals = false;
                        break;
                    }
                }
            }

            if (equals)
                return;

            _values = resultValues;
            _valence = resultValence;
            // The average delegate only sees the distinct values, so counts do not weight it.
            Average = _average(resultValues);
            OnChanged();
        }

        /// <summary>
        /// Creates a toolstrip item that can be used to select from pre-defined values, if they exist.
        /// </summary>
        /// <param name="menu">The menu to add commands to.</param>
        /// <param name="include">An optional filter delegate (enter null to include all).</param>
        /// <param name="format">An optional delegate to format a sub-menu item (enter null to use default).</param>
        /// <param name="tooltip">An optional delegate to create a tooltip for a subitem.</param>
        /// <param name="render">An optional delegate to create an image for a subitem.</param>
        /// <returns>The number of commands added to this menu, or 0 if no commands were added.</returns>
        public int AppendToMenu(MenuItemCollection menu, Func<T, bool> include = null, Func<T, string> format = null, Func<T, string> tooltip = null, Func<T, Bitmap> render = null)
        {
            // Returns 0 and adds nothing when there are no values or the filter rejects them all.
            if (Count == 0)
                return 0;

            include ??= _ => true;
            format ??= DefaultFormat;
            tooltip ??= _ => null;
            render ??= _ => null;

            var entries = new List<T>(Count);
            var counts = new List<int>(Count);
            int maxCount = 0;

            for (int i = 0; i < _values.Length; i++)
            {
                if (include(_values[i]))
                {
                    entries.Add(_values[i]);
                    counts.Add(_valence[i]);
                    maxCount = Math.Max(maxCount, _valence[i]);
                }
            }

            if (entries.Count == 0)
                return 0;

            var sortedEntries = entries.ToArray();
            int[] sortedCounts = counts.ToArray();
            // Sorting ascending by count and then reversing lists the most common values first.
            // Because of the reverse, values with equal counts come out in the opposite of their
            // order in the list.
            Grasshopper2.Extensions.ArrayEx.SortStable(sortedCounts, sortedEntries);

            Array.Reverse(sortedEntries);
            Array.Reverse(sortedCounts);

            for (int i = 0; i < sortedEntries.Length; i++)
            {
                T entry = sortedEntries[i];
                string text = format(entry);
                // Counts are only shown when some value occurs more than once, for example "3 ×
                // Red".
                if (maxCount > 1)
                    text = sortedCounts[i].ToString() + " × " + text;

                var command = Grasshopper2.Eto.Forms.Cmd.Create(
                    text,
                    tooltip(entry),
                    Handler,
                    entry);

                command.Image = render(entry);
                menu.Add(new ButtonMenuItem(command));
            }

            return sortedEntries.Length;
        }
        /// <summary>
        /// Picking a menu entry assigns that value alone, which gives a singular state.
        /// </summary>
        private void Handler(object sender, EventArgs e)
        {
            var command = sender as Command;
            // A parameter that is not a T is ignored; for reference types a null entry fails the
            // pattern, so picking it does nothing.
            if (command?.CommandParameter is T param)
                Assign(param);
        }

        private static string DefaultFormat(T value) => value is null ? "<null>" : value.ToString();
    }
}
