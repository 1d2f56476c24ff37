/*
 * Glossary leaf for one term. Add takes a term with the same word, by ordinal comparison, as a
 * replacement for its content and returns itself. Anything else returns null.
 */
using Eto.Drawing;
using DocumentationPlatform;

namespace Grasshopper.Documentation
{
  internal sealed class TermItem : TocItem
  {
    #region Constructors
    public TermItem(Term term) : base(-2, 20, term.Word, OpenColor.Yellow6, null)
    {
      Content = term;
    }
    #endregion

    #region Methods
    public override TocItem Add(Content content)
    {
      if (content is Term term && string.Equals(term.Word, Text))
      {
        Content = content;
        return this;
      }

      return null;
    }
    #endregion
  }
}
