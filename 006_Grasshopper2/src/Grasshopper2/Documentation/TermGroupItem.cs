using System.Collections.Generic;
using DocumentationPlatform;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.Documentation
{
  // This exists to group terms together for the T.O.C., but has no
  // material meaning in terms of TOC traversal
  internal sealed class TermGroupItem : TocItem
  {
    /// <summary>
    /// Labels the range from the first to the last prefix, separated by an en dash with thin
    /// spaces.
    /// </summary>
    static string Label(TermItem[] terms)
    {
      // We're assuming these are not empty. This is called from our own interior code, never with an empty array.
      var first = TermTopItem.Prefix(terms[0].Text);
      var last = TermTopItem.Prefix(terms[terms.Length - 1].Text);
      return first + "\u2009–\u2009" + last;
    }

    public TermGroupItem(TermItem[] terms) : base(1, 20, Label(terms), OpenColor.Yellow8, null)
    {
      Terms = terms;
      Expanded = false;
    }
    
    public TermItem[] Terms
    {
      get;
    }

    protected override IEnumerable<TocItem> ChildItems => Terms;
  }
}
