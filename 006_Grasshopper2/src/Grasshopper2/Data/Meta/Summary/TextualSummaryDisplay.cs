using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Collections;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Data.Meta.Summary
{
  internal sealed class TextualSummaryDisplay : SummaryEntryDisplay
  {
    public TextualSummaryDisplay(TextualSummaryEntry entry) : base(entry, ToSequence(entry._data))
    {
    }

    /// <summary>
    /// Values are sorted so the suffix order does not depend on the order of absorption.
    /// </summary>
    private static IEnumerable<string> ToSequence(ValenceSet<string> valences)
    {
      var list = new List<string>(valences.DistinctValues);
      var array = list.ToArray();
      Array.Sort(array);
      foreach (string s in array)
        yield return s.EncodeWhitespace(WhitespaceType.Tab | WhitespaceType.LineFeed);
    }

    protected override void Draw(Context context, Rectangle frame, Color back, Color text, Color fill)
    {
      //This deliberately does not draw anything. Because it indicates textual values, it has no graphical
      //representative as there's simply not enough space for anything meaningful.
    }
  }
}
