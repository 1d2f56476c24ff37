/*
 * Leaf of the specification tree for one object proxy, labelled with its Nomen name and icon and
 * coloured by rank. Add refreshes the stored Spec and returns this item only when the ids match;
 * otherwise it returns null.
 */
using DocumentationPlatform;
using Grasshopper2.Framework;
using Grasshopper2.UI;


namespace Grasshopper2.Documentation
{
  internal sealed class SpecItem : TocItem
  {
    private static global::Eto.Drawing.Color RankToColour(Rank rank)
    {
      switch (rank)
      {
        case Rank.Hidden: return Eto.Drawing.OpenColor.Gray4;
        case Rank.Obscure: return Eto.Drawing.OpenColor.Lime3;
        case Rank.Normal: return Eto.Drawing.OpenColor.Lime5;

        case Rank.Important:
        case Rank.Vital:
          return Eto.Drawing.OpenColor.Lime7;
      }

      // Any rank outside the listed cases falls through to red.
      return Eto.Drawing.OpenColor.Red8;
    }

    public SpecItem(ObjectProxy proxy, Spec spec) :
      base(-2, 28, proxy.Nomen.Name, RankToColour(proxy.Nomen.Rank), proxy.Icon)
    {
      Proxy = proxy;
      Content = spec;
    }

    public ObjectProxy Proxy { get; }

    public override TocItem Add(Content content)
    {
      if (content is Spec spec && (spec.Id == Proxy.Id))
      {
        Content = content;
        return this;
      }

      return null;
    }
  }
}
