/*
 * Describes optional shading overrides where every member is nullable and null means no opinion,
 * and folds several such layers into one set of values. GuiseShading is immutable: its reader
 * constructor and Store touch only the keys whose members are set, so a stored and reread instance
 * keeps its nulls, and Merge builds a new instance member by member with the basis winning.
 * ResolvedShading is a mutable struct that starts all null and is changed in place by ApplyLayer
 * calls, each of which overwrites only the members its argument sets, so the call order decides
 * which layer wins. It also takes mesh edge widths and shader meta overrides as layers.
 */
using System;
using GrasshopperIO;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.Display
{
  /// <summary>
  /// Shading layer: optional shader overrides for striping, stippling, desaturation,
  /// false colour shading and mesh edge thickness. Unset (null) members carry no opinion
  /// and are neither stored nor applied.
  /// </summary>
  [IoId("00000000-df10-435d-97a9-7d9b66694488")]
  internal sealed class GuiseShading : IStorable
  {
    // ---------- constructors ----------

    public GuiseShading(
      bool? striping = null,
      float? stripeWidth = null,
      float? stripeContrast = null,
      bool? stippling = null,
      float? stipplingAmount = null,
      float? desaturation = null,
      bool? shadeFalseColour = null,
      int? weldedThickness = null,
      int? unweldedThickness = null,
      int? nakedThickness = null,
      int? nonManifoldThickness = null)
    {
      Striping = striping;
      StripeWidth = stripeWidth;
      StripeContrast = stripeContrast;
      Stippling = stippling;
      StipplingAmount = stipplingAmount;
      Desaturation = desaturation;
      ShadeFalseColour = shadeFalseColour;
      WeldedThickness = weldedThickness;
      UnweldedThickness = unweldedThickness;
      NakedThickness = nakedThickness;
      NonManifoldThickness = nonManifoldThickness;
    }

    public GuiseShading(IReader reader)
    {
      // Each member is read only if its key is present, so a missing key leaves the member null
      // rather than a zero or false.
      Striping = reader.HasItem("Striping") ? reader.Boolean("Striping") : (bool?)null;
      StripeWidth = reader.HasItem("StripeWidth") ? reader.Number32("StripeWidth") : (float?)null;
      StripeContrast = reader.HasItem("StripeContrast") ? reader.Number32("StripeContrast") : (float?)null;
      Stippling = reader.HasItem("Stippling") ? reader.Boolean("Stippling") : (bool?)null;
      StipplingAmount = reader.HasItem("StipplingAmount") ? reader.Number32("StipplingAmount") : (float?)null;
      Desaturation = reader.HasItem("Desaturation") ? reader.Number32("Desaturation") : (float?)null;
      ShadeFalseColour = reader.HasItem("ShadeFalseColour") ? reader.Boolean("ShadeFalseColour") : (bool?)null;
      WeldedThickness = reader.HasItem("WeldedThickness") ? reader.Integer32("WeldedThickness") : (int?)null;
      UnweldedThickness = reader.HasItem("UnweldedThickness") ? reader.Integer32("UnweldedThickness") : (int?)null;
      NakedThickness = reader.HasItem("NakedThickness") ? reader.Integer32("NakedThickness") : (int?)null;
      NonManifoldThickness = reader.HasItem("NonManifoldThickness") ? reader.Integer32("NonManifoldThickness") : (int?)null;
    }

    public void Store(IWriter writer)
    {
      // Unset members write nothing, which the reader constructor turns back into null; storing
      // false or 0 would instead become a real override when read.
      if (Striping.HasValue) writer.Boolean("Striping", Striping.Value);
      if (StripeWidth.HasValue) writer.Number32("StripeWidth", StripeWidth.Value);
      if (StripeContrast.HasValue) writer.Number32("StripeContrast", StripeContrast.Value);
      if (Stippling.HasValue) writer.Boolean("Stippling", Stippling.Value);
      if (StipplingAmount.HasValue) writer.Number32("StipplingAmount", StipplingAmount.Value);
      if (Desaturation.HasValue) writer.Number32("Desaturation", Desaturation.Value);
      if (ShadeFalseColour.HasValue) writer.Boolean("ShadeFalseColour", ShadeFalseColour.Value);
      if (WeldedThickness.HasValue) writer.Integer32("WeldedThickness", WeldedThickness.Value);
      if (UnweldedThickness.HasValue) writer.Integer32("UnweldedThickness", UnweldedThickness.Value);
      if (NakedThickness.HasValue) writer.Integer32("NakedThickness", NakedThickness.Value);
      if (NonManifoldThickness.HasValue) writer.Integer32("NonManifoldThickness", NonManifoldThickness.Value);
    }

    // ---------- ShaderMeshSettings layer ----------

    public bool? Striping { get; }
    public float? StripeWidth { get; }
    public float? StripeContrast { get; }
    public bool? Stippling { get; }
    public float? StipplingAmount { get; }
    public float? Desaturation { get; }
    public bool? ShadeFalseColour { get; }

    // ---------- ShaderMetaOverrides layer ----------

    public int? WeldedThickness { get; }
    public int? UnweldedThickness { get; }
    public int? NakedThickness { get; }
    public int? NonManifoldThickness { get; }

    /// <summary>
    /// True only when all eleven members are null; Merge uses this to skip building a new instance.
    /// </summary>
    public bool IsEmpty =>
      !Striping.HasValue && !StripeWidth.HasValue && !StripeContrast.HasValue &&
      !Stippling.HasValue && !StipplingAmount.HasValue && !Desaturation.HasValue &&
      !ShadeFalseColour.HasValue &&
      !WeldedThickness.HasValue && !UnweldedThickness.HasValue &&
      !NakedThickness.HasValue && !NonManifoldThickness.HasValue;

    /// <summary>
    /// Overlays <paramref name="fallback"/> with <paramref name="basis"/> on top of it.
    /// A null or empty basis returns the fallback; a null or empty fallback returns the basis.
    /// </summary>
    internal static GuiseShading Merge(GuiseShading basis, GuiseShading fallback)
    {
      // The early returns hand back the other argument itself, not a copy, and the result is null
      // when the basis is null or empty and the fallback is null.
      if (basis == null || basis.IsEmpty)
        return fallback;
      if (fallback == null || fallback.IsEmpty)
        return basis;

      // Each member takes the basis value when set and the fallback value otherwise; for example
      // basis Striping true with fallback Striping false and StripeWidth 2 gives Striping true and
      // StripeWidth 2.
      return new GuiseShading(
        striping: basis.Striping ?? fallback.Striping,
        stripeWidth: basis.StripeWidth ?? fallback.StripeWidth,
        stripeContrast: basis.StripeContrast ?? fallback.StripeContrast,
        stippling: basis.Stippling ?? fallback.Stippling,
        stipplingAmount: basis.StipplingAmount ?? fallback.StipplingAmount,
        desaturation: basis.Desaturation ?? fallback.Desaturation,
        shadeFalseColour: basis.ShadeFalseColour ?? fallback.ShadeFalseColour,
        weldedThickness: basis.WeldedThickness ?? fallback.WeldedThickness,
        unweldedThickness: basis.UnweldedThickness ?? fallback.UnweldedThickness,
        nakedThickness: basis.NakedThickness ?? fallback.NakedThickness,
        nonManifoldThickness: basis.NonManifoldThickness ?? fallback.NonManifoldThickness);
    }
  }

  /// <summary>
  /// Resolved shading settings, built up by applying layers in order. Later layers
  /// overwrite the members they set.
  /// </summary>
  internal struct ResolvedShading
  {
    /// <summary>
    /// Public mutable fields let ApplyLayer write members in place; a null field means no layer has
    /// set it yet.
    /// </summary>
    public bool? Striping;
    public float? StripeWidth;
    public float? StripeContrast;
    public bool? Stippling;
    public float? StipplingAmount;
    public float? Desaturation;
    public bool? ShadeFalseColour;
    public int? WeldedThickness;
    public int? UnweldedThickness;
    public int? NakedThickness;
    public int? NonManifoldThickness;

    /// <summary>
    /// The default struct has every field null, the starting point before any layer is applied.
    /// </summary>
    public static ResolvedShading Empty => default;

    /// <summary>
    /// A null layer changes nothing, and a member the layer leaves null keeps whatever an earlier
    /// layer set, so applying A then B lets B win only where B has a value.
    /// </summary>
    public void ApplyLayer(GuiseShading layer)
    {
      if (layer is null)
        return;

      if (layer.Striping.HasValue)
        Striping = layer.Striping;
      if (layer.StripeWidth.HasValue)
        StripeWidth = layer.StripeWidth;
      if (layer.StripeContrast.HasValue)
        StripeContrast = layer.StripeContrast;
      if (layer.Stippling.HasValue)
        Stippling = layer.Stippling;
      if (layer.StipplingAmount.HasValue)
        StipplingAmount = layer.StipplingAmount;
      if (layer.Desaturation.HasValue)
        Desaturation = layer.Desaturation;
      if (layer.ShadeFalseColour.HasValue)
        ShadeFalseColour = layer.ShadeFalseColour;
      if (layer.WeldedThickness.HasValue)
        WeldedThickness = layer.WeldedThickness;
      if (layer.UnweldedThickness.HasValue)
        UnweldedThickness = layer.UnweldedThickness;
      if (layer.NakedThickness.HasValue)
        NakedThickness = layer.NakedThickness;
      if (layer.NonManifoldThickness.HasValue)
        NonManifoldThickness = layer.NonManifoldThickness;
    }

    /// <summary>
    /// Overlays the mesh edge widths, rounded to whole pixels. Every set member wins.
    /// </summary>
    public void ApplyLayer(GuiseMeshEdges edges)
    {
      if (edges is null)
        return;

      // Each Has check guards its width so unset edges keep thicknesses set by earlier layers.
      if (edges.HasWelded)
        WeldedThickness = Pixels(edges.Welded);
      if (edges.HasUnwelded)
        UnweldedThickness = Pixels(edges.Unwelded);
      if (edges.HasNaked)
        NakedThickness = Pixels(edges.Naked);
      if (edges.HasNonManifold)
        NonManifoldThickness = Pixels(edges.NonManifold);
    }

    /// <summary>
    /// Math.Round here rounds midpoints to the even integer, so 2.5 becomes 2 and 3.5 becomes 4;
    /// the cast to int then only drops the fraction of an already whole value.
    /// </summary>
    static int Pixels(float width) => (int)Math.Round(width);

    /// <summary>
    /// Overlays the shader meta overrides. <paramref name="meta"/> null is a no-op;
    /// striping and stippling values only apply when their switch is on.
    /// </summary>
    public void ApplyLayer(ShaderMetaOverrides meta)
    {
      if (meta is null)
        return;

      if (meta.HasDesaturation)
        Desaturation = (float)meta.Desaturation;

      // A false switch leaves Striping and its width and contrast untouched, so it never turns off
      // striping set by an earlier layer; width and contrast are applied only together with the
      // switch.
      if (meta.Striping)
      {
        Striping = true;
        if (meta.HasStripeWidth)
          StripeWidth = (float)meta.StripeWidth;
        if (meta.HasStripeContrast)
          StripeContrast = (float)meta.StripeContrast;
      }

      // Stippling follows the same rule: only an on switch sets it, and only then is the amount
      // taken.
      if (meta.Stippling)
      {
        Stippling = true;
        if (meta.HasStipplingAmount)
          StipplingAmount = (float)meta.StipplingAmount;
      }

      // Unlike striping and stippling, false colour shading has its own Has flag, so this layer
      // can set it to false as well as true.
      if (meta.HasShadeFalseColour)
        ShadeFalseColour = meta.ShadeFalseColour;

      // Thicknesses from this layer replace any set by a mesh edges layer applied before it, and
      // the reverse holds when the edges layer comes later.
      if (meta.HasWeldedThickness)
        WeldedThickness = meta.WeldedThickness;
      if (meta.HasUnweldedThickness)
        UnweldedThickness = meta.UnweldedThickness;
      if (meta.HasNakedThickness)
        NakedThickness = meta.NakedThickness;
      if (meta.HasNonManifoldThickness)
        NonManifoldThickness = meta.NonManifoldThickness;
    }
  }
}
