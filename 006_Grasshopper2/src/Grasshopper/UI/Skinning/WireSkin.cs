using System;
using Eto.Drawing;
using Grasshopper.Extensions;
using GrasshopperIO;

namespace Grasshopper.UI.Skinning
{
  /// <summary>
  /// Wire Skins describe required colouring values for wires between
  /// parameters on the canvas. Colour values will be resolved based on
  /// selection and can be automatically blended during drawing.
  /// </summary>
  public sealed class WireSkin : IStorable
  {
    public WireSkin(Color normal, Color selected, Color unselected, Color glow, EdgeDescription edge)
      : this(normal, selected, unselected, glow, edge, null)
    { }
    /// <summary>
    /// Outer is required; a null inner edge means no inner wire is drawn.
    /// </summary>
    public WireSkin(Color normal, Color selected, Color unselected, Color glow, EdgeDescription outer, EdgeDescription inner)
    {
      Normal = normal;
      Selected = selected;
      Unselected = unselected;

      SelectedGlow = glow;

      Outer = outer ?? throw new ArgumentNullException(nameof(outer));
      Inner = inner;
    }

    /// <summary>
    /// This colour will be used for both up- and down-stream colouring of this wire
    /// if neither the start nor end of this wire is currently selected on the canvas.
    /// </summary>
    public Color Normal { get; }
    /// <summary>
    /// This colour will be used by the plug with its starting position if that point is
    /// currently selected on the canvas.
    /// </summary>
    public Color Selected { get; }
    /// <summary>
    /// This colour will be used by the end of this wire that is not selected
    /// while the opposite end is currently selected on the canvas.
    /// </summary>
    public Color Unselected { get; }
    /// <summary>
    /// This colour will be used by nodes glow layer.
    /// </summary>
    public Color SelectedGlow { get; }
    /// <summary>
    /// Description of the outer wire.
    /// </summary>
    public EdgeDescription Outer { get; }
    /// <summary>
    /// Description of the inner wire. If this object is null, no inner wire will be rendered.
    /// The inner wire is often used to provide coloured backgrounds for wire description texts.
    /// </summary>
    public EdgeDescription Inner { get; }

    /// <summary>
    /// Helper method to colour wires based on known selection state.
    /// </summary>
    public void ResolveColours(bool sourceSelected, bool targetSelected, out Color sourceColour, out Color targetColour)
    {
      // A wire between two selected ends is fully selected; with one end selected, the other end
      // takes the Unselected colour.
      if (sourceSelected && targetSelected)
      {
        sourceColour = Selected;
        targetColour = Selected;
      }
      else if (sourceSelected)
      {
        sourceColour = Selected;
        targetColour = Unselected;
      }
      else if (targetSelected)
      {
        sourceColour = Unselected;
        targetColour = Selected;
      }
      else
      {
        sourceColour = Normal;
        targetColour = Normal;
      }
    }

    /// <summary>
    /// Create a new configuration with alterations.
    /// </summary>
    /// <param name="normal">Alternative normal wire colour or null to do not alter.</param>
    /// <param name="selected">Alternative selected wire colour or null to do not alter.</param>
    /// <param name="selectedOpposite">Alternative selected-opposite wire colour or null to do not alter.</param>
    /// <param name="selectedGlow">Alternative selected-glow wire colour or null to do not alter.</param>
    /// <param name="outerEdge">Alternative outer edge description or null to do not alter.</param>
    /// <param name="innerEdge">Alternative inner edge description or null to do not alter.</param>
    public WireSkin Modify(Color? normal = null, Color? selected = null, Color? selectedOpposite = null, Color? selectedGlow = null, EdgeDescription outerEdge = null, EdgeDescription innerEdge = null)
    {
      // Because null means keep, Modify cannot clear an existing inner edge.
      return new WireSkin(normal ?? Normal, selected ?? Selected, selectedOpposite ?? Unselected, selectedGlow ?? SelectedGlow, outerEdge ?? Outer, innerEdge ?? Inner);
    }
    public WireSkin Fade(float factor)
    {
      // Factors of 1 or more return this instance unchanged. Lower factors scale only the alpha;
      // for example, an alpha of 1 at factor 0.25 becomes 0.25. Edge descriptions are kept as they
      // are.
      if (factor >= 1f) return this;
      return new WireSkin(Normal.WithA(Normal.A * factor), Selected.WithA(Selected.A * factor), Unselected.WithA(Unselected.A * factor), SelectedGlow.WithA(SelectedGlow.A * factor), Outer, Inner);
    }
    public WireSkin Interpolate(WireSkin other, float factor)
    {
      if (factor.Equals(0f)) return this;
      // The static EdgeDescription.Interpolate is used for the inner edge because either side may
      // be null.
      if (factor.Equals(1f)) return other;
      var outerWire = Outer.Interpolate(other.Outer, factor);
      var innerWire = EdgeDescription.Interpolate(Inner, other.Inner, factor);
      return new WireSkin(
        Normal.MoveTo(other.Normal, factor, true),
        Selected.MoveTo(other.Selected, factor, true),
        Unselected.MoveTo(other.Unselected, factor, true),
        SelectedGlow.MoveTo(other.SelectedGlow, factor, true),
        outerWire, innerWire);
    }

    #region store and restore methods

    void IStorable.Store(IWriter writer)
    {
      writer.EtoColor("Normal", this.Normal);
      writer.EtoColor("Selected", this.Selected);
      writer.EtoColor("Unselected", this.Unselected);
      writer.EtoColor("SelectedGlow", this.SelectedGlow);
      // Inner is skipped when null, and the reader uses FindReader to treat its absence as null.
      if (Outer != null) writer.Storable("Outer", Outer);
      if (Inner != null) writer.Storable("Inner", Inner);
    }

    public WireSkin(IReader reader)
    {
      Normal = reader.EtoColor("Normal");
      Selected = reader.EtoColor("Selected");
      Unselected = reader.EtoColor("Unselected");
      SelectedGlow = reader.EtoColor("SelectedGlow");
      // Outer is read unconditionally, so stored data must contain it.
      Outer = reader.Storable<EdgeDescription>("Outer");
      var rInner = reader.FindReader("Inner");
      if (rInner != null) Inner = rInner.Storable<EdgeDescription>(null);
    }

    #endregion
  }
}
