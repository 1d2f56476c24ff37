/*
 * Reduces a collection of values to distinct values, each with a count (its valence), plus an
 * average from a supplied function. Inputs are preprocessed, grouped by CreatePluralityMap with
 * the compare function, and stored only when the result differs from what is held. Changed is
 * raised only in that case. AppendToMenu turns the distinct values into commands whose handler
 * assigns the picked value back as a single value.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

using Cmn=Grasshopper.Extensions.ArrayEx;

namespace Grasshopper.UI
{
  public sealed class PluralityEventArgs<T> : EventArgs
  {
    public PluralityEventArgs(Plurality<T> plurality)
    {
      Plurality = plurality ?? throw new ArgumentNullException(nameof(plurality));
    }

    public Plurality<T> Plurality { get; }
  }

  public sealed class Plurality<T>
  {
    /// <summary>
    /// Distinct values. _valence is a parallel array of the same length holding each value's count.
    /// </summary>
    private T[] _values;
    private int[] _valence;
    private readonly Func<T[], T> _average;
    private readonly Func<T, T> _preprocess;
    private readonly Func<T, T, bool> _compare;
    public event EventHandler<PluralityEventArgs<T>> Changed;

    private void OnChanged()
    {
      Changed?.Invoke(this, new PluralityEventArgs<T>(this));
    }

    public Plurality(Func<T, T, bool> compare, Func<T[], T> average, Func<T, T> preprocess)
    {
      // Without a compare function, default equality for T is used. The average function is
      // required.
      if (compare == null)
        compare = EqualityComparer<T>.Default.Equals;
      _compare = compare;
      _preprocess = preprocess;
      _average = average ?? throw new ArgumentNullException(nameof(average));
      _values = new T[0];
      _valence = new int[0];
      Average = default(T);
    }

    public int Count { get { return _values.Length; } }
    public T this[int index] { get { return _values[index]; } }

    public PluralityState State
    {
      get
      {
        if (_values.Length == 0)
          return PluralityState.Empty;
        else if (_values.Length == 1)
          return PluralityState.Singular;
        else
          return PluralityState.Plural;
      }
    }

    public T Average { get; private set; }

    public IEnumerable<T> Values
    {
      get
      {
        for (int i = 0; i < _values.Length; i++)
          yield return _values[i];
      }
    }

    /// <summary>
    /// Repeats each distinct value by its count: a×2 and b×1 yield a, a, b.
    /// </summary>
    public IEnumerable<T> AllValues
    {
      get
      {
        for (int i = 0; i < _values.Length; i++)
        {
          for(int v = 0; v < _valence[i]; v++)
            yield return _values[i];
        }
      }
    }

    public IEnumerable<(T, int)> ValencePairs
    {
      get
      {
        for (int i = 0; i < _values.Length; i++)
          yield return (_values[i], _valence[i]);
      }
    }

    public void Clear()
    {
      // A null literal can't convert to an unconstrained T, so this calls the IEnumerable
      // overload. That overload empties the state and raises Changed only if something was held.
      Assign(null);
    }

    public void Assign(T value)
    {
      if (_preprocess != null)
        value = _preprocess(value);

      // Already holding just this value once, so nothing changes and no event fires. Otherwise
      // Average is the value itself; the average function isn't called.
      if (Count == 1 && _valence[0] == 1 && _compare(_values[0], value))
        return;

      _values = new T[] { value };
      _valence = new int[] { 1 };
      Average = value;

      OnChanged();
    }

    public void Assign(IEnumerable<T> values)
    {
      if (values == null)
      {
        if (this.State != PluralityState.Empty)
        {
          _values = new T[0];
          _valence = new int[0];
          Average = default(T);
          OnChanged();
        }
          
        return;
      }

      if (_preprocess != null)
      {
        var array = values.ToArray();
        for (int i = 0; i < array.Length; i++)
          array[i] = _preprocess(array[i]);
        values = array;
      }

      T[] tempValues;
      int[] tempValence;
      Cmn.CreatePluralityMap(values, _compare, out tempValues, out tempValence);

      // Input that yields no groups clears the state, just as null does.
      if (Cmn.IsNullOrEmpty(tempValues))
      {
        Clear();
        return;
      }

      // Compared position by position, so the same groups in a different order count as a change.
      bool isIdentical = this.Count == tempValues.Length;
      if (isIdentical)
      {
        for (int i = 0; i < tempValues.Length; i++)
        {
          if (this._valence[i] != tempValence[i])
          {
            isIdentical = false;
            break;
          }

          if (!this._compare(this._values[i], tempValues[i]))
          {
            isIdentical = false;
            break;
          }
        }
      }

      if (isIdentical)
        return;

      _values = tempValues;
      _valence = tempValence;
      Average = _average(tempValues);

      OnChanged();
    }

    public int AppendToMenu(MenuItemCollection menu, Func<T, bool> include = null, Func<T, string> format = null, Func<T, string> tooltip = null, Func<T, Bitmap> render = null)
    {
      if (this.Count == 0)
        return 0;

      if (include == null)
        include = _ => true;

      if (format == null)
        format = DefaultFormat;

      if (tooltip == null)
        tooltip = _ => null;

      if (render == null)
        render = _ => null;

      var temp0 = new List<T>(this.Count);
      var temp1 = new List<int>(this.Count);

      int max = 0;
      for (int i = 0; i < this._values.Length; i++)
      {
        if (include(this._values[i]))
        {
          temp0.Add(this._values[i]);
          temp1.Add(this._valence[i]);
          max = Math.Max(max, this._valence[i]);
        }
      }

      if (temp0.Count == 0)
        return 0;

      var items = temp0.ToArray();
      var valence = temp1.ToArray();

      // After SortStable orders the counts, both arrays are reversed in step, so each count stays
      // with its item.
      Cmn.SortStable(valence, items);
      Array.Reverse(valence);
      Array.Reverse(items);

      for (int i = 0; i < items.Length; i++)
      {
        T value = items[i];
        string name = format(value);
        // Counts are shown only if some included value occurs more than once. Counts 3 and 1 give
        // "3 × red" and "1 × blue"; when every count is 1, plain names are shown.
        if (max > 1)
          name = valence[i] + " × " + name;

        var command = Cmd.Create(name, tooltip(value), Handler, value);
        command.Image = render(value);
        menu.Add(new ButtonMenuItem(command));
      }

      // Number of menu items added; 0 when empty or when everything was excluded.
      return items.Length;
    }

    void Handler(object sender, EventArgs e)
    {
      var command = sender as Command;
      // A null parameter fails the type test, so picking a null entry does nothing.
      if (command?.CommandParameter is T)
        this.Assign((T)command.CommandParameter);
    }

    static string DefaultFormat(T value)
    {
      // Cast to object so the null check works for any T, value types included.
      if ((object)value == null)
        return "<null>";
      return value.ToString();
    }
  }
}
