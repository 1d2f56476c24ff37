/*
 * Orders languages so the six families in m_preferredOrder come first, in that list's order, with
 * all other languages after them in LanguageSpec's own ordering. The entry comparer sorts registry
 * entries the same way by their Id.
 */
using System.Collections.Generic;

using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editor.Models
{
  public class LanguageSpecComparer : IComparer<LanguageSpec>
  {
    protected List<string> m_preferredOrder = new List<string>
    {
      LanguageSpec.Python3.Taxon.Family,
      LanguageSpec.Python2.Taxon.Family,
      LanguageSpec.CSharp.Taxon.Family,
      LanguageSpec.VisualBasic.Taxon.Family,
      LanguageSpec.Markdown.Taxon.Family,
      LanguageSpec.PlainText.Taxon.Family,
    };

    public int Compare(LanguageSpec x, LanguageSpec y)
    {
      int a = m_preferredOrder.IndexOf(x.Taxon.Family);
      int b = m_preferredOrder.IndexOf(y.Taxon.Family);

      // Example: Python3 has index 0 and CSharp index 2, so the result is negative and Python3
      // sorts first; two specs of the same listed family compare as 0.
      if (a > -1 && b > -1)
        return a.CompareTo(b);

      // Only x is listed (b is -1), so x goes before any unlisted language.
      if (a > -1)
        return -1;

      if (b > -1)
        return 1;

      return x.CompareTo(y);
    }
  }

  public class LanguageEntryComparer : LanguageSpecComparer, IComparer<LanguageRegistryEntry>
  {
    public int Compare(LanguageRegistryEntry x, LanguageRegistryEntry y)
    {
      return base.Compare(x.Id, y.Id);
    }
  }
}
