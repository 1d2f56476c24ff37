/*
 * Leaf node for one spec, labelled with the proxy's name and icon and coloured by the proxy's
 * rank. Add accepts only a spec with the same id as the proxy, replacing the stored content and
 * returning this item. Any other content gets null.
 */
using Eto.Drawing;
using DocumentationPlatform;
using Grasshopper.UI;
using Grasshopper.Framework;

namespace Grasshopper.Documentation
{
  internal sealed class SpecItem : TocItem
  {
    #region Methods
    /// <summary>
    /// Vital and Important share a colour, and any rank not listed falls through to red.
    /// </summary>
    static Color RankToColour(Rank rank) => rank switch
    {
      Rank.Hidden    => OpenColor.Gray4,
      Rank.Obscure   => OpenColor.Cyan4,
      Rank.Normal    => OpenColor.Cyan5,
      Rank.Vital     => OpenColor.Cyan6,
      Rank.Important => OpenColor.Cyan6,
      _              => OpenColor.Red8
    };
    #endregion

    #region Constructors
    /// <summary>
    /// The label and colour come from the proxy and not from the spec, so a later spec with the
    /// same id changes only Content.
    /// </summary>
    public SpecItem(ObjectProxy proxy, Spec spec) : base(-3, 28, proxy.Nomen.Name, RankToColour(proxy.Nomen.Rank), proxy.Icon)
    {
      Proxy   = proxy;
      Content = spec;
    }
    #endregion

    #region Properties
    public ObjectProxy Proxy { get; }
    #endregion

    #region Methods
    public override TocItem Add(Content content)
    {
      if (content is Spec spec && spec.Id == Proxy.Id)
      {
        Content = content;
        return this;
      }

      return null;
    }
    #endregion
  }
}
