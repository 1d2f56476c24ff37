/*
 * A glossary entry in the table of contents. Add takes only a Term whose Word matches the label
 * exactly, case-sensitively, then swaps in that content and returns itself; otherwise it returns
 * null.
 */
using DocumentationPlatform;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.Documentation
{
  /// <summary>
  /// Represents a particular glossary term.
  /// </summary>
  internal sealed class TermItem : TocItem
  {
    public TermItem(Term term) : base(-2, 20, term.Word, OpenColor.Yellow6, null)
    {
      Content = term;
    }

    public override TocItem? Add(Content content)
    {
      if(content is Term term && string.Equals(term.Word, Text))
      {
        Content = content;
        return this;
      }

      return null;
    }
  }
}
