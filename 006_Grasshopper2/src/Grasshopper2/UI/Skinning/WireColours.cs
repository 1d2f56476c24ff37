using System;

using Eto.Drawing;

using Grasshopper2.Extensions;

using GrasshopperIO;

using GH = GrasshopperIO.DataBase;

namespace Grasshopper2.UI.Skinning
{
  /// <summary>
  /// This is a colour pair with no glow. WiresSkin shares one pair among every wire kind in the
  /// same group.
  /// </summary>
  public sealed class WireColours : IStorable
  {
    /// <summary>
    /// Initialises a new instance of <see cref="WireColours"/>.
    /// </summary>
    /// <param name="normal">The colour used when the wire is not selected.</param>
    /// <param name="selected">The colour used when the wire is selected.</param>
    public WireColours(Color normal, Color selected)
    {
      Normal = normal;
      Selected = selected;
    }

    /// <summary>
    /// Gets the colour used for normal (unselected) portions of a wire.
    /// </summary>
    public Color Normal { get; }

    /// <summary>
    /// Gets the colour used for selected (and unselected-to-selected interpolated) wire portions.
    /// </summary>
    public Color Selected { get; }

    /// <summary>
    /// Returns a new <see cref="WireColours"/> whose colours have had their alpha linearly
    /// scaled by <paramref name="factor"/>, with a factor of 1.0 returning the instance itself.
    /// </summary>
    public WireColours Fade(float factor)
    {
      // Any factor of 1 or more returns this instance unchanged, so fading can never raise alpha.
      // A factor of 0.5 turns alpha 200 into 100.
      if (factor >= 1.0f) return this;
      return new WireColours(Normal.WithA(Normal.A * factor), Selected.WithA(Selected.A * factor));
    }

    /// <summary>
    /// Constructs an interpolated colour pair that lies between this <see cref="WireColours"/> and another.
    /// </summary>
    /// <param name="other">The colour pair that is obtained for interpolation factor 1.0.</param>
    /// <param name="factor">Interpolation factor. If 0.0 this instance is returned, if 1.0 the other is returned.</param>
    public WireColours Interpolate(WireColours other, float factor)
    {
      if (factor.Equals(0.0f)) return this;
      if (factor.Equals(1.0f)) return other;
      // Both colours blend with the same factor. At 0.5 each result lies halfway between the two
      // matching colours.
      return new WireColours(Normal.MoveTo(other.Normal, factor, true), Selected.MoveTo(other.Selected, factor, true));
    }

    private const string IoNormalKey = "normal";
    private const string IoSelectedKey = "selected";

    void IStorable.Store(IWriter writer)
    {
      writer.EtoColor(IoNormalKey, Normal);
      writer.EtoColor(IoSelectedKey, Selected);
    }

    public WireColours(IReader reader)
    {
      Normal = reader.EtoColor(IoNormalKey);
      Selected = reader.EtoColor(IoSelectedKey);
    }
  }
}
