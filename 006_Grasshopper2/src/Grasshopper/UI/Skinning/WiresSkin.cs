using System;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using GrasshopperIO;

namespace Grasshopper.UI.Skinning
{
  /// <summary>
  /// A wire palette is a complete collection of wire descriptions, grouped into a set of
  /// predefined categories.
  /// </summary>
  public sealed class WiresSkin : IStorable
  {
    /// <summary>
    /// There is exactly one slot per WireKind, indexed by the enum's integer value in constructor
    /// order: null, item, twig, tree, disabled, dynamic.
    /// </summary>
    private readonly WireSkin[] _array;
    public WiresSkin(WireSkin @null, WireSkin item, WireSkin twig, WireSkin tree, WireSkin disabled, WireSkin dynamic)
      : this(new[] { @null, item, twig, tree, disabled, dynamic })
    { }
    private WiresSkin(WireSkin[] array)
    {
      _array = array ?? throw new ArgumentNullException(nameof(array));
      // The length and non-null checks also guard arrays read from storage and arrays built by
      // With, Fade and Interpolate.
      if (_array.Length != 6)
        throw new ArgumentException("Wire array must contain six elements.");
      for (var i = 0; i < _array.Length; i++)
        if (_array[i] == null)
          throw new ArgumentException("Wire array may not contain null elements.");
    }
    private const string IoPaletteKey = "palette";

    /// <summary>
    /// Gets a reference to the Default Lit Wire Palette. This palette
    /// is immutable and styled for a lit theme.
    /// </summary>
    public static readonly WiresSkin DefaultLit = CreateDefaultLitSkin();
    private static WiresSkin CreateDefaultLitSkin()
    {
      var normal = OpenColor.Flat8;
      // Selected is 80% of the way from the normal wire colour toward lime. Disabled colours are
      // moved halfway toward a flat grey.
      var selected = normal.MoveTo(OpenColor.Lime8, 0.8f, true);
      var glow = OpenColor.Lime4;
      var disabledNormal = normal.MoveTo(OpenColor.Flat5, 0.5f, false);
      var disabledSelected = selected.MoveTo(OpenColor.Flat5, 0.5f, false);
      return new WiresSkin(
        new WireSkin(normal, selected, normal, glow, new EdgeDescription(3, PenLineCap.Round, new[] { 2f }, 0f)),
        new WireSkin(normal, selected, normal, glow, new EdgeDescription(3, PenLineCap.Round)),
        new WireSkin(normal, selected, normal, glow, new EdgeDescription(4, PenLineCap.Round), new EdgeDescription(2, PenLineCap.Round)),
        new WireSkin(normal, selected, normal, glow, new EdgeDescription(4, PenLineCap.Round), new EdgeDescription(2, PenLineCap.Round, new[] { 4f, 2f }, 0f)),
        new WireSkin(disabledNormal, disabledSelected, disabledNormal, glow, new EdgeDescription(3, PenLineCap.Round, new[] { 2f }, 0f)),
        new WireSkin(normal, selected, normal, glow, new EdgeDescription(3, PenLineCap.Round, new[] { 2f }, 0f)));
    }

    public static readonly WiresSkin DefaultDim = CreateDefaultDimSkin();
    private static WiresSkin CreateDefaultDimSkin()
    {
      var normal = OpenColor.Flat5;
      var selected = normal.MoveTo(OpenColor.Lime7, 0.8f, true);
      var glow = OpenColor.Lime5;
      var disabledSelected = selected.MoveTo(OpenColor.Flat5, 0.5f, false);
      var disabledNormal = normal.MoveTo(OpenColor.Flat5, 0.5f, false);
      return new WiresSkin(
        new WireSkin(normal, selected, normal, glow, new EdgeDescription(3, PenLineCap.Round, new[] { 2f }, 0f)),
        new WireSkin(normal, selected, normal, glow, new EdgeDescription(3, PenLineCap.Round)),
        new WireSkin(normal, selected, normal, glow, new EdgeDescription(4, PenLineCap.Round), new EdgeDescription(2, PenLineCap.Round)),
        new WireSkin(normal, selected, normal, glow, new EdgeDescription(4, PenLineCap.Round), new EdgeDescription(2, PenLineCap.Round, new[] { 4f, 2f }, 0f)),
        new WireSkin(disabledNormal, disabledSelected, disabledNormal, glow, new EdgeDescription(3, PenLineCap.Round, new[] { 2f }, 0f)),
        new WireSkin(normal, selected, normal, glow, new EdgeDescription(3, PenLineCap.Round, new[] { 2f }, 0f)));
    }

    /// <summary>
    /// Retrieves the wire skin for a single category.
    /// </summary>
    public WireSkin this[WireKind kind] => _array[(int)kind];
    /// <summary>
    /// Retrieves the wire skin that would be appropriate for the provided document parameter.
    /// </summary>
    public WireSkin this[IParameter parameter] => this[ResolveKind(parameter)];

    /// <summary>
    /// Resolves the type of wire that would be appropriate for the specific parameter.
    /// Wire categories are predetermined in static fields on <see cref="WireKind"/>.
    /// </summary>
    public static WireKind ResolveKind(IParameter parameter)
    {
      // Order matters: a disabled parameter is reported as Disabled even when it holds data.
      // Missing state or data, or zero paths, gives Null. More than one path gives Tree, several
      // leaves on one path give Twig, and otherwise Item.
      if (parameter.Activity == GrasshopperActiveObject.GhDisabled)
        return WireKind.Disabled;
      var tree = parameter.State?.Data?.Tree();
      if (tree == null || tree.PathCount == 0)
        return WireKind.Null;
      if (tree.PathCount > 1)
        return WireKind.Tree;
      if (tree.LeafCount > 1)
        return WireKind.Twig;
      return WireKind.Item;
    }
    /// <summary>
    /// Resolves the type of wire that would be appropriate between a source and target.
    /// Wire categories are predetermined in static fields on <see cref="WireKind"/>.
    /// </summary>
    public static WireKind ResolveKind(IParameter source, IParameter target)
    {
      if (source == null || target == null)
        return WireKind.Null;
      // A disabled target makes the wire Disabled whatever the source holds.
      if (target.Activity == GrasshopperActiveObject.GhDisabled)
        return WireKind.Disabled;
      return ResolveKind(source);

    }

    /// <summary>
    /// Create a new skin where the provided wire type has been replaced.
    /// </summary>
    public WiresSkin With(WireKind kind, WireSkin wireSkin)
    {
      int i = (int)kind;
      // Passing the same instance that is already in the slot returns this instead of copying the
      // array.
      if (ReferenceEquals(_array[i], wireSkin))
        return this;
      var array = _array.Duplicate();
      array[i] = wireSkin;
      return new WiresSkin(array);
    }

    public WiresSkin Fade(float factor)
    {
      // Only exactly 1 is skipped here; other factors are passed to each WireSkin.Fade, which
      // itself ignores factors of 1 or more.
      if (factor.Equals(1f)) return this;
      var arr = new WireSkin[_array.Length];
      for (var i = 0; i < _array.Length; i++)
        arr[i] = _array[i].Fade(factor);
      return new WiresSkin(arr);
    }
    public WiresSkin Interpolate(WiresSkin other, float factor)
    {
      if (factor.Equals(0f)) return this;
      if (factor.Equals(1f)) return other;
      var arr = new WireSkin[_array.Length];
      for (var i = 0; i < arr.Length; i++)
        arr[i] = _array[i].Interpolate(other._array[i], factor);
      return new WiresSkin(arr);
    }

    #region store and restore methods

    public void Store(IWriter writer)
    {
      writer.StorableArray(IoPaletteKey, _array);
    }

    public WiresSkin(IReader reader) : this(reader.StorableArray<WireSkin>(IoPaletteKey)) { }

    #endregion
  }
}
