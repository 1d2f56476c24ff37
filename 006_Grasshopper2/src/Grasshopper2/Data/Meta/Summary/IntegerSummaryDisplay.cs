/*
 * Lists the distinct integers of an integer summary entry as text, collapsing runs of three or
 * more consecutive values into one "first→last" item. ToSequence sorts the values and feeds them
 * one at a time into a ContiguousRun, which emits text only when a value breaks the current run.
 * Draw adds no graphics of its own.
 */
using Eto.Drawing;
using Grasshopper2.Collections;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Data.Meta.Summary {
  internal sealed class IntegerSummaryDisplay : SummaryEntryDisplay {
    public IntegerSummaryDisplay(IntegerSummaryEntry entry) : base(entry, ToSequence(entry._data)) { }

    static IEnumerable<string> ToSequence(ValenceSet<int> integerValences) {

      // Categories all the integers which show up
      var integers = integerValences.DistinctValues.ToArray();
      Array.Sort(integers);
      if (integers.Length == 0) {
        yield break;
      }

      // Look for runs of contiguous integers
      var run = new ContiguousRun(integers[0]);
      for (int i = 1; i < integers.Length; i++) {
        int next = integers[i];
        foreach (string e in run.Grow(next)) {
          yield return e;
        }
      }
      // tail + 2 can never extend the run, so this final Grow flushes the last run. For
      // 1,2,3,5,7,8 the loop emits "1→3" at 5 and "5" at 7, and this call emits "7" and "8".
      int nextAfterRun = run._tail + 2;
      foreach (string e in run.Grow(nextAfterRun)) {
        yield return e;
      }
    }

    private sealed class ContiguousRun {
      public ContiguousRun(int head) {
        this._head = head;
        this._tail = head;
      }

      public int _head;
      public int _tail;

      /// <summary>
      /// Expects values in ascending, distinct order. A run of two is emitted as two separate
      /// values rather than as a range.
      /// </summary>
      public IEnumerable<string> Grow(int next) {

        if (next == this._tail + 1) {
          this._tail = next;
          yield break;
        }

        if (this._tail == this._head) {
          yield return $"{this._head}";
        }
        else if (this._tail == this._head + 1) {
          yield return $"{this._head}";
          yield return $"{this._tail}";
        }
        else {
          yield return $"{this._head}→{this._tail}";
        }
        this._head = next;
        this._tail = next;
      }
    }

    protected override void Draw(Context context, Rectangle frame, Color back, Color text, Color fill) { }
  }
}
