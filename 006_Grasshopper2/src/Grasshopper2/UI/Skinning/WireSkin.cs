using System;

using Eto.Drawing;

using Grasshopper2.Extensions;

using GrasshopperIO;

using GH = GrasshopperIO.DataBase;

namespace Grasshopper2.UI.Skinning
{
  /// <summary>
  /// Defines a wire skin that consists of three colours and two edge descriptions.
  /// </summary>
  public sealed class WireSkin : IStorable
  {
    /// <summary>
    /// This factor gives HalfSelected as the midpoint between Normal and Selected. It is used when
    /// only one end of a wire is selected.
    /// </summary>
    private const float HalfSelectedBlend = 0.5f;

    /// <summary>
    /// Initialises a new instance of <see cref="WireSkin"/>.
    /// With this constructor, an inner edge is null, meaning that the outer edge is the only edge rendered.
    /// </summary>
    /// <param name="normal">Colour for unselected wires.</param>
    /// <param name="selected">Colour for half-selected and selected wires.</param>
    /// <param name="glow">Colour for the selected glow.</param>
    /// <param name="outer">Outer edge description.</param>
    /// <param name="inner">The inner edge description, or null for a single-pass edge.</param>
    public WireSkin(Color normal, Color selected, Color glow, EdgeDescription outer, EdgeDescription inner = null)
    {
      // Colours have no checks. Only Outer is required to be non-null.
      Normal = normal;
      Selected = selected;
      SelectedGlow = glow;
      Outer = outer ?? throw new ArgumentNullException(nameof(outer));
      Inner = inner;
    }

    /// <summary>
    /// Initialises a <see cref="WireSkin"/> by combining a <see cref="WireColours"/> and a <see cref="WireEdges"/>.
    /// </summary>
    public WireSkin(WireColours colours, Color glow, WireEdges edges)
      : this(colours.Normal, colours.Selected, glow, edges.Outer, edges.Inner)
    { }

    /// <summary>
    /// Gets the colour used to render unselected wires.
    /// </summary>
    public Color Normal { get; }

    /// <summary>
    /// Gets the colour used to render selected wires.
    /// </summary>
    public Color Selected { get; }

    /// <summary>
    /// Gets the colour used to render glowing wires.
    /// </summary>
    public Color SelectedGlow { get; }

    /// <summary>
    /// Gets the halfway colour between the normal and selected colours.
    /// </summary>
    public Color HalfSelected => Normal.MoveTo(Selected, HalfSelectedBlend, true);

    /// <summary>
    /// Gets the outer edge description.
    /// </summary>
    public EdgeDescription Outer { get; }

    /// <summary>
    /// Gets the inner edge description.
    /// If the description is null, an outer-edge-only description is used.
    /// </summary>
    public EdgeDescription Inner { get; }

    /// <summary>
    /// Gets the wire skin as a <see cref="WireColours"/>.
    /// </summary>
    public WireColours Colours => new WireColours(Normal, Selected);

    /// <summary>
    /// Gets the wire skin as a <see cref="WireEdges"/>.
    /// </summary>
    public WireEdges Edges => new WireEdges(Outer, Inner);

    /// <summary>
    /// Resolves a pair of draw colours for a wire based on the selection state of its two ends.
    /// </summary>
    /// <param name="sourceSelected">Whether the source element is selected.</param>
    /// <param name="targetSelected">Whether the target element is selected.</param>
    /// <param name="sourceColour">The colour to use when rendering the output colour.</param>
    /// <param name="targetColour">The colour to use when rendering the input colour.</param>
    public void ResolveColours(bool sourceSelected, bool targetSelected, out Color sourceColour, out Color targetColour)
    {
      // The selected end draws Selected and the unselected end draws HalfSelected, so the wire
      // blends towards the selected side. With neither end selected, both ends draw Normal.
      if (sourceSelected && targetSelected)
      {
        sourceColour = Selected;
        targetColour = Selected;
      }
      else if (sourceSelected)
      {
        sourceColour = Selected;
        targetColour = HalfSelected;
      }
      else if (targetSelected)
      {
        sourceColour = HalfSelected;
        targetColour = Selected;
      }
      else
      {
        sourceColour = Normal;
        targetColour = Normal;
      }
    }

    /// <summary>
    /// Returns a new <see cref="WireSkin"/> with the specified properties modified.
    /// </summary>
    public WireSkin Modify(Color? normal = null, Color? selected = null, Color? selectedGlow = null, EdgeDescription outerEdge = null, EdgeDescription innerEdge = null)
    {
      // Null means keep the current value. So Modify cannot clear Inner to make a single-pass
      // edge; pass a new WireSkin for that.
      return new WireSkin(normal ?? Normal, selected ?? Selected, selectedGlow ?? SelectedGlow, outerEdge ?? Outer, innerEdge ?? Inner);
    }

    /// <summary>
    /// Returns a new <see cref="WireSkin"/> whose colours have had their alpha linearly
    /// scaled by <paramref name="factor"/>, with a factor of 1.0 returning the instance itself.
    /// </summary>
    public WireSkin Fade(float factor)
    {
      // Edges are kept unchanged and only the alpha of the three colours is scaled. A factor of 1
      // or more returns this instance.
      if (factor >= 1.0f) return this;
      return new WireSkin(Normal.WithA(Normal.A * factor), Selected.WithA(Selected.A * factor), SelectedGlow.WithA(SelectedGlow.A * factor), Outer, Inner);
    }

    /// <summary>
    /// Constructs an interpolated wire skin that lies between this <see cref="WireSkin"/> and another skin.
    /// </summary>
    /// <param name="other">Other skin.</param>
    /// <param name="factor">Interpolator. If 0.0, this instance is returned, if 1.0, the other skin's instance is returned.</param>
    /// <returns>A new, interpolated wire skin.</returns>
    public WireSkin Interpolate(WireSkin other, float factor)
    {
      if (factor.Equals(0.0f)) return this;
      if (factor.Equals(1.0f)) return other;

      var outerEdge = Outer.Interpolate(other.Outer, factor);
      // Either Inner may be null, so the static interpolation handles the one-sided and both-null
      // cases.
      var innerEdge = EdgeDescription.Interpolate(Inner, other.Inner, factor);

      return new WireSkin(
        Normal.MoveTo(other.Normal, factor, true),
        Selected.MoveTo(other.Selected, factor, true),
        SelectedGlow.MoveTo(other.SelectedGlow, factor, true),
        outerEdge, innerEdge);
    }

    /// <summary>
    /// These keys are capitalised, unlike the lower-case keys in WireEdges. The reader below must
    /// use the same spelling.
    /// </summary>
    void IStorable.Store(IWriter writer)
    {
      writer.EtoColor("Normal", Normal);
      writer.EtoColor("Selected", Selected);
      writer.EtoColor("SelectedGlow", SelectedGlow);
      // The constructor rejects a null Outer, so this check never skips an instance built here.
      if (Outer != null)
      {
        writer.Storable("Outer", Outer);
      }

      if (Inner != null)
      {
        writer.Storable("Inner", Inner);
      }
    }

    public WireSkin(IReader reader)
    {
      Normal = reader.EtoColor("Normal");
      Selected = reader.EtoColor("Selected");
      SelectedGlow = reader.EtoColor("SelectedGlow");
      Outer = reader.Storable<EdgeDescription>("Outer");
      // A missing "Inner" entry leaves Inner null, matching Store, which writes no entry for a
      // null Inner.
      IReader innerArg = reader.FindReader("Inner");
      if (innerArg is { })
      {
        // The entry's own reader is read with a null key.
        Inner = innerArg.Storable<EdgeDescription>(null);
      }
    }
  }
}
