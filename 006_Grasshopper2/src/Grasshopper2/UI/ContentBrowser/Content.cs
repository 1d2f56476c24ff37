/*
 * Immutable entry pairing a required name and icon with an optional tag. The constructor rejects a
 * null name or icon, but Tag may stay null.
 */
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Tooltip;
using System;

namespace Grasshopper2.UI.ContentBrowser
{
  public sealed class Content
  {
    public Content(Nomen nomen, IIcon icon, object? tag = default)
    {
      this.Nomen = nomen ?? throw new ArgumentNullException(nameof(nomen));
      this.Icon = icon ?? throw new ArgumentNullException(nameof(icon));
      this.Tag = tag;
    }

    public Nomen Nomen { get; }
    public IIcon Icon { get; }
    public object Tag { get; }
  }
}
