using System;

using Eto.Drawing;

using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;

using GrasshopperIO;

using GH = GrasshopperIO.DataBase;

namespace Grasshopper2.UI.Skinning
{
  /// <summary>
  /// Defines a wires skin that owns six <see cref="WireSkin"/> views selected by <see cref="WireKind"/> plus
  /// four <see cref="WireColours"/> areas. A single glow colour applies to every view.
  /// </summary>
  public sealed class WiresSkin : IStorable
  {
    /// <summary>
    /// The number of wire colour areas. Must equal the number of <see cref="WireGroup"/> enum values.
    /// </summary>
    private const int GroupCount = 4;

    /// <summary>
    /// The number of wire kinds. Must equal the number of <see cref="WireKind"/> enum values.
    /// </summary>
    private const int KindCount = 6;

    /// <summary>
    /// Wires skin for the default light skin.
    /// </summary>
    public static readonly WiresSkin DefaultLit = CreateDefaultLitSkin();

    /// <summary>
    /// Wires skin for the default dark skin.
    /// </summary>
    public static readonly WiresSkin DefaultDim = CreateDefaultDimSkin();

    /// <summary>
    /// Initialises a new instance of <see cref="WiresSkin"/> with a colour area per <see cref="WireGroup"/> and
    /// edge description per <see cref="WireKind"/>.
    /// </summary>
    public WiresSkin(WireColours[] colours, Color glow, WireEdges[] edges)
    {
      // Both arrays are kept by reference, not copied. A caller that later changes an element
      // would also change this skin's colours and edges, while the views built below would not
      // follow.
      _colours = colours ?? throw new ArgumentNullException(nameof(colours));
      _edges = edges ?? throw new ArgumentNullException(nameof(edges));
      Glow = glow;

      // The lengths must exactly match the enum counts, because the views and the GroupOf mapping
      // index into these arrays by enum value.
      if (_colours.Length != GroupCount)
      {
        throw new ArgumentException($"Wire colours must contain {GroupCount} elements.", nameof(colours));
      }

      if (_edges.Length != KindCount)
      {
        throw new ArgumentException($"Wire edges must contain {KindCount} elements.", nameof(edges));
      }

      foreach (var colour in _colours)
      {
        if (colour is null) throw new ArgumentException("Wire colours may not contain null elements.", nameof(colours));
      }

      foreach (var edgeDescription in _edges)
      {
        if (edgeDescription is null) throw new ArgumentException("Wire edges may not contain null elements.", nameof(edges));
      }

      // Each kind's view takes its wire colours from the kind's group and its glow from the shared glow.
      _views = new WireSkin[KindCount];
      for (int i = 0; i < KindCount; i++)
      {
        // GroupOf decides which colour pair each kind uses. Several kinds share the Data group, so
        // changing one group affects all of them.
        _views[i] = new WireSkin(_colours[(int)GroupOf((WireKind)i)], glow, _edges[i]);
      }
    }

    // Creates the default light wire skin.
    private static WiresSkin CreateDefaultLitSkin()
    {
      var fixedColours = new WireColours(Color.FromRgb(0x404040), Color.FromRgb(0x718E30));
      var dataColours = new WireColours(Color.FromRgb(0x8E8E8E), Color.FromRgb(0x7B9054));
      var disabledColours = new WireColours(Color.FromRgb(0x356394), Color.FromRgb(0x356394));
      // Array order follows WireGroup values. The same fixed pair is reused for the first two
      // groups. Disabled wires use one colour for both normal and selected, so selecting them does
      // not change their colour.
      return new WiresSkin(new[] { fixedColours, fixedColours, dataColours, disabledColours }, Color.FromRgb(0xC8E98B), DefaultEdges(2.0f));
    }

    // Creates the default dark wire skin.
    private static WiresSkin CreateDefaultDimSkin()
    {
      var fixedColours = new WireColours(Color.FromRgb(0x0A0A0A), Color.FromRgb(0x2E4600));
      var dataColours = new WireColours(Color.FromRgb(0x0A0A0A), Color.FromRgb(0x111D00));
      var disabledColours = new WireColours(Color.FromRgb(0x001A3D), Color.FromRgb(0x001A3D));
      // The dark skin uses a core width of 1 against 2 for the light skin. The outer halo widths
      // are the same in both.
      return new WiresSkin(new[] { fixedColours, fixedColours, dataColours, disabledColours }, Color.FromRgb(0x59772E), DefaultEdges(1.0f));
    }

    // Creates the default edge descriptions, one per wire kind.
    private static WireEdges[] DefaultEdges(float coreWidth)
    {
      // Order must follow WireKind values, six entries. Only the two 4-wide entries have an inner
      // core; the rest are single-pass with various dash patterns.
      return new[]
      {
        new WireEdges(new EdgeDescription(3, PenLineCap.Round, new[] { 4.0f, 1.0f }, 0.0f), null),
        new WireEdges(new EdgeDescription(3, PenLineCap.Round), null),
        new WireEdges(new EdgeDescription(4, PenLineCap.Round), new EdgeDescription(coreWidth, PenLineCap.Round)),
        new WireEdges(new EdgeDescription(4, PenLineCap.Round), new EdgeDescription(coreWidth, PenLineCap.Round, new[] { 4.0f, 1.0f }, 0.0f)),
        new WireEdges(new EdgeDescription(2, PenLineCap.Round, new[] { 1.5f, 1.0f }, 0.0f), null),
        new WireEdges(new EdgeDescription(3, PenLineCap.Round, new[] { 4.0f, 1.0f, 1.0f, 1.0f }, 0.0f), null)
      };
    }

    /// <summary>
    /// Gets the wire skin view for a specific kind.
    /// </summary>
    public WireSkin this[WireKind kind] => _views[(int)kind];

    /// <summary>
    /// Gets the wire skin view for the specified parameter's state.
    /// </summary>
    public WireSkin this[IParameter parameter] => this[ResolveKind(parameter)];

    /// <summary>
    /// Gets the glow colour applied to every wire kind when it is selected.
    /// </summary>
    public Color Glow { get; }

    /// <summary>
    /// Gets the colour area for a specific group.
    /// </summary>
    public WireColours Colours(WireGroup group) => _colours[(int)group];

    /// <summary>
    /// Gets the edge description for a specific kind.
    /// </summary>
    public WireEdges Edges(WireKind kind) => _edges[(int)kind];

    /// <summary>
    /// Maps a wire kind to its underlying colour group.
    /// </summary>
    public static WireGroup GroupOf(WireKind kind)
    {
      // Every kind not listed here falls to the Data group, including any kind added later.
      switch (kind)
      {
        case WireKind.Null: return WireGroup.Null;
        case WireKind.Disabled: return WireGroup.Disabled;
        case WireKind.Tentative: return WireGroup.Tentative;
        default: return WireGroup.Data;
      }
    }

    /// <summary>
    /// Resolves the wire kind used to draw the input wire of a parameter.
    /// </summary>
    /// <returns>The kind derived from the parameter's state. Fixed kinds (disabled at the top level) take precedence over data kinds.</returns>
    public static WireKind ResolveKind(IParameter parameter)
    {
      // Disabled is checked before data shape. An empty or missing tree is Null, more than one
      // path is Tree, one path with several leaves is Twig, and exactly one leaf is Item.
      if (IsDisabled(parameter)) return WireKind.Disabled;
      var tree = parameter.State?.Data?.Tree();
      if (tree is null || tree.PathCount == 0) return WireKind.Null;
      if (tree.PathCount > 1) return WireKind.Tree;
      if (tree.LeafCount > 1) return WireKind.Twig;
      return WireKind.Item;
    }

    /// <summary>
    /// Resolves the wire kind used to draw the wire between a source output and a target input.
    /// </summary>
    /// <returns>The kind derived from the source's state. Fixed kinds (disabled target) are checked first; missing parties resolve to null.</returns>
    public static WireKind ResolveKind(IParameter source, IParameter target)
    {
      // Only the target's disabled state is checked here. The data kind comes from the source,
      // which is passed through ResolveKind again and so is checked for disabled as well.
      if (source is null || target is null) return WireKind.Null;
      if (IsDisabled(target)) return WireKind.Disabled;
      return ResolveKind(source);
    }

    // Whether the top-level origin of the parameter is disabled. Fixed kinds always style at the top level.
    private static bool IsDisabled(IParameter parameter)
    {
      // A parameter with no founding object is its own origin, so standalone parameters are judged
      // by their own activity.
      var origin = parameter.FoundingObject ?? parameter;
      return origin.Activity == ObjectActivity.Disabled;
    }

    /// <summary>
    /// Returns a new <see cref="WiresSkin"/> where the specified wire kind's view is replaced with a supplied skin.
    /// The kind's colour group and its edges are both updated. The shared glow is taken from <paramref name="wireSkin"/>
    /// so all kinds always share an identical glow.
    /// </summary>
    public WiresSkin With(WireKind kind, WireSkin wireSkin)
    {
      if (wireSkin is null) throw new ArgumentNullException(nameof(wireSkin));
      // Replacing one kind rewrites its whole colour group, which changes every kind in that
      // group. It also replaces the glow for all kinds. Three intermediate skins are built along
      // the way.
      return WithColours(GroupOf(kind), wireSkin.Colours).WithEdges(kind, wireSkin.Edges).WithGlow(wireSkin.SelectedGlow);
    }

    /// <summary>
    /// Returns a new <see cref="WiresSkin"/> where the specified colour group is replaced with new colours.
    /// </summary>
    public WiresSkin WithColours(WireGroup group, WireColours colours)
    {
      // The array is copied so the original skin's array is not changed. The new colours are not
      // checked for null until the constructor runs.
      var newColours = _colours.Duplicate();
      newColours[(int)group] = colours;
      return new WiresSkin(newColours, Glow, _edges);
    }

    /// <summary>
    /// Returns a new <see cref="WiresSkin"/> where the specified kind's edge description is replaced.
    /// </summary>
    public WiresSkin WithEdges(WireKind kind, WireEdges edges)
    {
      var newEdges = _edges.Duplicate();
      newEdges[(int)kind] = edges;
      return new WiresSkin(_colours, Glow, newEdges);
    }

    /// <summary>
    /// Returns a new <see cref="WiresSkin"/> where the shared glow colour is replaced.
    /// </summary>
    public WiresSkin WithGlow(Color glow)
    {
      if (!glow.Equals(Glow))
      {
        return new WiresSkin(_colours, glow, _edges);
      }
      return this;
    }

    /// <summary>
    /// Returns a new <see cref="WiresSkin"/> whose wire colours have had their alpha linearly
    /// scaled by <paramref name="factor"/>, with a factor of 1.0 returning the instance itself.
    /// </summary>
    public WiresSkin Fade(float factor)
    {
      // Unlike WireColours.Fade, this test is exact equality. A factor above 1 still builds a
      // copy, whose group colours are returned unchanged while the glow alpha is scaled.
      if (factor.Equals(1.0f)) return this;

      var newColours = new WireColours[GroupCount];
      for (int i = 0; i < GroupCount; i++)
      {
        newColours[i] = _colours[i].Fade(factor);
      }

      return new WiresSkin(newColours, Glow.WithA(Glow.A * factor), _edges);
    }

    /// <summary>
    /// Constructs an interpolated wires skin that lies between this <see cref="WiresSkin"/> and another skin.
    /// </summary>
    /// <param name="other">Other skin.</param>
    /// <param name="factor">Interpolator. If 0.0, this instance is returned, if 1.0, the other skin's instance is returned.</param>
    /// <returns>A new, interpolated wires skin.</returns>
    public WiresSkin Interpolate(WiresSkin other, float factor)
    {
      if (factor.Equals(0.0f)) return this;
      if (factor.Equals(1.0f)) return other;

      // Groups and kinds are blended index by index. The fixed array lengths guarantee that both
      // skins line up.
      var colours = new WireColours[GroupCount];
      for (int i = 0; i < GroupCount; i++)
      {
        colours[i] = _colours[i].Interpolate(other._colours[i], factor);
      }

      var edges = new WireEdges[KindCount];
      for (int i = 0; i < KindCount; i++)
      {
        edges[i] = _edges[i].Interpolate(other._edges[i], factor);
      }

      return new WiresSkin(colours, Glow.MoveTo(other.Glow, factor, true), edges);
    }

    private readonly WireColours[] _colours;
    private readonly WireEdges[] _edges;
    private readonly WireSkin[] _views;

    private const string IoColoursKey = "colours";
    private const string IoGlowKey = "glow";
    private const string IoEdgesKey = "edges";
    private const string IoPaletteKey = "palette";

    public void Store(IWriter writer)
    {
      writer.StorableArray(IoColoursKey, _colours);
      writer.EtoColor(IoGlowKey, Glow);
      writer.StorableArray(IoEdgesKey, _edges);
    }

    public WiresSkin(IReader reader)
      : this(Read(reader))
    { }

    private WiresSkin((WireColours[] Colours, Color Glow, WireEdges[] Edges) parts)
      : this(parts.Colours, parts.Glow, parts.Edges)
    { }

    /// <summary>
    /// The new format is used only when both arrays are present. If either is missing, reading
    /// falls back to the legacy palette.
    /// </summary>
    private static (WireColours[] Colours, Color Glow, WireEdges[] Edges) Read(IReader reader)
    {
      // The current format: four wire colour areas, one shared glow and outer/inner edges.
      var colours = reader.StorableArray<WireColours>(IoColoursKey);
      var edges = reader.StorableArray<WireEdges>(IoEdgesKey);
      if (colours is { } && edges is { })
      {
        // The array lengths are not checked here. The constructor rejects any length other than
        // four colours and six edges.
        return (colours, reader.EtoColor(IoGlowKey), edges);
      }

      // The legacy format: an array of six wire skins, one per wire kind.
      // The glow is taken from the second wire skin.
      var palette = reader.StorableArray<WireSkin>(IoPaletteKey);
      // Legacy data must hold exactly one wire skin per kind, or loading fails.
      if (palette is null || palette.Length != KindCount)
      {
        throw new InvalidOperationException("Wire skin data is missing.");
      }

      // Legacy wire skins are mapped to groups by index: entry 1 becomes the first group and entry
      // 0 the second. Colours of the other legacy entries are discarded.
      colours = new WireColours[] { palette[1].Colours, palette[0].Colours, palette[4].Colours, palette[5].Colours };
      edges = new WireEdges[KindCount];
      for (int i = 0; i < KindCount; i++)
      {
        // Edges carry over one-to-one by kind, so the legacy palette order is taken to match the
        // current WireKind order.
        edges[i] = palette[i].Edges;
      }

      return
      (
        colours,
        palette[1].SelectedGlow,
        edges
      );
    }
  }
}
