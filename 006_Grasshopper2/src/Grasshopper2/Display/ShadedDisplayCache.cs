/*
 * Packs the shading parameters for one mesh into a fixed 64-byte value type. Booleans and small
 * enums share one flags word, and four edge thicknesses share two 32-bit words. A value starts
 * from the parameterless defaults, or is built from a RuntimeFaceGuise plus a ResolvedShading
 * whose non-null fields override the guise one by one. ShaderMetaOverrides reads a MetaData bag
 * into presence/value pairs that ApplyMeta can later lay over an existing value. CompareTo gives a
 * field-by-field order so that equal settings sort together. The two name classes hold the
 * metadata keys the override reader looks up.
 */
using System;
using System.Runtime.InteropServices;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;

namespace Grasshopper2.Display;

/// <summary>
/// With Pack = 4 in a 64-bit process, the fields fall at bytes 0–23 (five floats and flags), 24–31
/// (two thickness words), 32–55 (three ulongs) and 56–63 (the pointer), filling exactly the
/// declared 64 bytes; adding or reordering fields changes that layout.
/// </summary>
[Serializable]
[StructLayout(LayoutKind.Sequential, Pack = 4, Size = 64)]
struct ShadedDisplaySettings : IComparable<ShadedDisplaySettings>
{
  internal float   darkDesaturation;
  internal float   colorSkewness;
  internal float   stripeWidth;
  internal float   stripeContrast;
  internal float   brightness;
  internal uint    flags;        // bit packed: wireframe / flatShaded / soup / striping / stippling / option(5) / Lmax(3) / blendMode(2) / shadeColouredMesh
  /// <summary>
  /// Bit positions within flags: Option takes bits 5–9, Lmax 10–12, BlendMode 13–14 and the
  /// false-colour flag bit 15, so no two fields overlap.
  /// </summary>
  const  int    WireframeBit = 0;
  const  int    FlatShadedBit = 1;
  const  int    SoupBit = 2;
  const  int    StripingBit = 3;
  const  int    StipplingBit = 4;
  const  int    OptionShift = 5;
  const  int    LmaxShift = 10;
  const  int    BlendModeShift = 13;
  const  int    ShadeColouredMeshBit = 15;
  const  uint   OptionMask = 31u << OptionShift;     // 0b11111 
  const  uint   LmaxMask = 7u << LmaxShift;      // 0b111   
  const  uint   BlendModeMask = 3u << BlendModeShift;  // 0b11    
  /// <summary>
  /// Single-bit mask, e.g. Mask(3) = 0b1000 for the striping flag.
  /// </summary>
  static uint Mask(int bit) => 1u << bit;
  /// <summary>
  /// Each boolean setter sets or clears only its own bit and leaves the rest of flags untouched.
  /// </summary>
  internal bool Wireframe { get => (flags & Mask(WireframeBit)) != 0u; set => flags = value ? flags | Mask(WireframeBit) : flags & ~Mask(WireframeBit); }
  internal bool FlatShaded { get => (flags & Mask(FlatShadedBit)) != 0u; set => flags = value ? flags | Mask(FlatShadedBit) : flags & ~Mask(FlatShadedBit); }
  internal bool Soup { get => (flags & Mask(SoupBit)) != 0u; set => flags = value ? flags | Mask(SoupBit) : flags & ~Mask(SoupBit); }
  internal bool Striping { get => (flags & Mask(StripingBit)) != 0u; set => flags = value ? flags | Mask(StripingBit) : flags & ~Mask(StripingBit); }
  internal bool Stippling { get => (flags & Mask(StipplingBit)) != 0u; set => flags = value ? flags | Mask(StipplingBit) : flags & ~Mask(StipplingBit); }
/// <summary>
/// Multi-bit setters clear their field first, then clamp the new value: Option to 31, Lmax to 5 and
/// BlendMode to 2. The getters therefore stay within 0–31, 0–5 and 0–2 as long as flags is written
/// only through these setters.
/// </summary>
internal uint Option { get => (flags & OptionMask) >> OptionShift; set => flags = (flags & ~OptionMask) | ((value > 31 ? 31 : value) << OptionShift); }
  internal uint Lmax { get => (flags & LmaxMask) >> LmaxShift; set => flags = (flags & ~LmaxMask) | ((value > 5 ? 5 : value) << LmaxShift); }
  internal uint BlendMode { get => (flags & BlendModeMask) >> BlendModeShift; set => flags = (flags & ~BlendModeMask) | ((value > 2 ? 2 : value) << BlendModeShift); }
  internal bool ShadeFalseColour { get => (flags & Mask(ShadeColouredMeshBit)) != 0u; set => flags = value ? flags | Mask(ShadeColouredMeshBit) : flags & ~Mask(ShadeColouredMeshBit); }
  /// <summary>
  /// Writes Option 19, Lmax 5 and BlendMode 1 and clears the false-colour bit, leaving the five
  /// boolean bits as they were.
  /// </summary>
  void InitShaderFlags()
  {
    flags = (flags & ~OptionMask) | (19u << OptionShift);
    flags = (flags & ~LmaxMask) | (5u << LmaxShift);
    flags = (flags & ~BlendModeMask) | (1u << BlendModeShift);
    ShadeFalseColour = false;
  }
  // 16-bit clamp.
  const uint ThicknessMax = 65535u;
  /// <summary>
  /// Caps a pixel count so it fits a 16-bit half, e.g. 70000 becomes 65535 instead of spilling into
  /// the neighbouring half.
  /// </summary>
  static uint Clamp16(uint px) => (px <= ThicknessMax ? px : ThicknessMax);
  /// <summary>
  /// interiorThickness holds the welded thickness in its low 16 bits and the non-manifold thickness
  /// in its high 16 bits; boundaryThickness does the same for unwelded (low) and naked (high).
  /// </summary>
  internal uint   interiorThickness;
  internal uint   boundaryThickness;
  /// <summary>
  /// Each setter keeps the other half intact, e.g. setting WeldedThickness to 3 on (1&lt;&lt;16)|1
  /// gives (1&lt;&lt;16)|3.
  /// </summary>
  internal uint WeldedThickness        { get => interiorThickness & ThicknessMax;  set => interiorThickness = (interiorThickness & ~ThicknessMax) | Clamp16(value); }
  internal uint NonManifoldThickness   { get => interiorThickness >> 16;           set => interiorThickness = (interiorThickness & ThicknessMax) | (Clamp16(value) << 16); }
  internal uint UnweldedThickness      { get => boundaryThickness & ThicknessMax;  set => boundaryThickness = (boundaryThickness & ~ThicknessMax) | Clamp16(value); }
  internal uint NakedThickness         { get => boundaryThickness >> 16;           set => boundaryThickness = (boundaryThickness & ThicknessMax) | (Clamp16(value) << 16); }
  internal ulong  diffuseColor;
  internal ulong  emissionColor;
  internal ulong  ditheringPattern;
  internal IntPtr context;
  /// <summary>
  /// Defaults: every thickness half is 1 px, striping and stippling are off, and flags =
  /// 19&lt;&lt;5 + 5&lt;&lt;10 + 1&lt;&lt;13 = 608 + 5120 + 8192 = 13920, the same bits
  /// InitShaderFlags would produce from zero flags.
  /// </summary>
  public ShadedDisplaySettings()
  {
    darkDesaturation = 0f;
    colorSkewness    = 1.1f;
    stripeWidth      = 0f;
    stripeContrast   = 1f;
    brightness       = 0.3f;
    flags            = 13920u;     // InitShaderFlags()
    interiorThickness = (1u << 16) | 1u;
    boundaryThickness = (1u << 16) | 1u;
    diffuseColor     = 0xffff_d0f1_e04b_0000UL;
    emissionColor    = 0xffff_1b6d_0000_02a4UL;
    ditheringPattern = 0UL;
    context          = IntPtr.Zero;
  }
  /// <summary>
  /// Stripe widths for the Thin and Wide hatching choices; both choices use SoftStrength as their
  /// contrast.
  /// </summary>
  const int Thin = 7;
  const int Wide = 14;
  const float SoftStrength = 0.05f;
  const float StarkStrength = 0.05f;
  const ulong DefaultStipplingPattern = 0xF0F0_F0F0_8080_0F0FUL;
  /// <summary>
  /// Reads only the Lmax, Option, BlendMode and stippling-mask entries from m. A negative Lmax or
  /// Option int casts to a very large uint that the setter then clamps, e.g. -1 becomes 4294967295
  /// and then Lmax 5.
  /// </summary>
  internal void ApplyMeta(ShaderMetaOverrides m)
  {
    if (m.HasLmax) Lmax = (uint)m.Lmax;
    if (m.HasOption) Option = (uint)m.Option;
    // BlendMode is clamped to 0–2 before the cast, so a negative value becomes 0 rather than
    // wrapping to a huge uint that the setter would turn into 2.
    if (m.HasBlendMode) BlendMode = (uint)(m.BlendMode < 0 ? 0x00 : m.BlendMode > 0b10 ? 0b10 : m.BlendMode);

    // A mask replaces the dither pattern only when stippling is already on; BitConverter reads the
    // bytes in the machine's byte order, so on little-endian hardware byte 0 supplies bits 0–7.
    if (this.Stippling && m.StipplingMask != null)
      ditheringPattern = System.BitConverter.ToUInt64(m.StipplingMask, 0);
  }

  /// <summary>
  /// Builds settings for one face guise. Every field is first reset (flags and thicknesses to 0,
  /// stripe width 14, contrast 0). Hatching, the default shader options and wireframe then come
  /// from the guise, and finally each non-null ResolvedShading field overrides its counterpart.
  /// </summary>
  public ShadedDisplaySettings(RuntimeFaceGuise fg, in ResolvedShading shading)
  {
    // Both colours carry the guise transparency; a guise without emission uses black.
    diffuseColor   = ColourConversion.WithTransparency(ColourConversion.ShadingColour(fg.Diffuse), fg.Transparency);
    var emissionInput = fg.HasEmission ? fg.Emission : System.Drawing.Color.Black;
    emissionColor  = ColourConversion.WithTransparency(ColourConversion.ShadingColour(emissionInput), fg.Transparency);
    colorSkewness  = fg.HasVigour ? fg.Vigour : 1.1f;
    darkDesaturation = 0;
    stripeWidth = 14;
    stripeContrast = 0f;
    interiorThickness = 0u;
    boundaryThickness = 0u;
    // For example, Glow 30 gives brightness 0.3, and 150 is clipped to 100 and gives 1.
    brightness = (fg.Glow.Clip(0f, 100f) / 100f);    // glow percent of shade colour
    ditheringPattern = 0UL;
    flags = 0u;
    context = IntPtr.Zero; 
    // Unset leaves striping off because flags was just zeroed, and width and contrast stay at 14
    // and 0.
    switch (fg.Hatching)
    {
      case Stripe.Flat: Striping = false; break;
      case Stripe.Thin: Striping = true; stripeWidth = Thin; stripeContrast = SoftStrength; break;
      case Stripe.Wide: Striping = true; stripeWidth = Wide; stripeContrast = SoftStrength; break;
      case Stripe.Unset: break;
      default: Striping = false; break;
    }
    // Must come after the hatching switch: it clears ShadeFalseColour and sets Option, Lmax and
    // BlendMode, but keeps the striping bit just chosen.
    InitShaderFlags();
    Wireframe = fg.Wireframe;

    if (shading.Striping is {} striping)
      Striping = striping;

    // Width and contrast overrides apply only when striping ends up on, whether it came from the
    // guise or from shading.Striping.
    if (Striping)
    {
      if (shading.StripeWidth is          { } width)    stripeWidth    = width;
      if (shading.StripeContrast is       { } contrast) stripeContrast = contrast;
    }

    // An explicit false turns stippling off. True with an amount builds a threshold mask through
    // SetStipplingTo, and true without an amount uses the fixed default pattern. A null value
    // leaves stippling off with a zero pattern.
    if (shading.Stippling is {} stippling)
    {
      if (!stippling)
        Stippling = false;
      else if (shading.StipplingAmount is {} amount)
        SetStipplingTo(amount);
      else
      {
        Stippling = true;
        ditheringPattern = DefaultStipplingPattern;
      }
    }

    if (shading.Desaturation is         { } desaturation) darkDesaturation = desaturation;
    if (shading.ShadeFalseColour is     { } falseColour)  ShadeFalseColour = falseColour;

    if (shading.WeldedThickness is        { } welded)          WeldedThickness        = PxFromInt(welded);
    if (shading.UnweldedThickness is      { } unwelded)        UnweldedThickness      = PxFromInt(unwelded);
    // Naked and non-manifold edges fall back to the welded thickness when they have no value of
    // their own, e.g. welded 2 alone gives 2/0/2/2 for welded/unwelded/naked/non-manifold.
    if ((shading.NakedThickness ?? shading.WeldedThickness) is { } naked)           NakedThickness         = PxFromInt(naked);
    if ((shading.NonManifoldThickness ?? shading.WeldedThickness) is { } nonManifold) NonManifoldThickness    = PxFromInt(nonManifold);
  }

  /// <summary>
  /// Negative pixel counts become 0; large ones are capped later by Clamp16.
  /// </summary>
  static uint PxFromInt(int px) => px >= 0 ? (uint)px : 0u;
  /// <summary>
  /// Debug text that shows the colours as Eto components and the decoded flag fields.
  /// </summary>
  public override string ToString()
  {
    var diff = ColourConversion.ToEto(diffuseColor);
    var emis = ColourConversion.ToEto(emissionColor);
    return "MeshDisplaySettings["
         + $"Diffuse=({diff.R:F2},{diff.G:F2},{diff.B:F2},{diff.A:F2}), "
         + $"Emission=({emis.R:F2},{emis.G:F2},{emis.B:F2},{emis.A:F2}), "
         + $"Brightness={brightness:F2}, Skewness={colorSkewness:F2}, Desat={darkDesaturation:F2}, "
         + $"Striping={Striping}, StripeW={stripeWidth:F1}, StripeC={stripeContrast:F2}, "
         + $"Stippling={Stippling}, Lmax={Lmax}, Option={(flags & OptionMask) >> OptionShift}, "
         + $"EdgePx(welded/unwelded/naked/nonmanifold)={WeldedThickness}/{UnweldedThickness}/{NakedThickness}/{NonManifoldThickness}]";
  }
  /// <summary>
  /// Lexicographic order: the colours, then the whole flags word, then the floats, the packed
  /// thickness words, the dither pattern and finally the context pointer's numeric value. The
  /// result is 0 only when every field compares equal. float.CompareTo ranks NaN below every number
  /// and equal to NaN, so Unset values sort together.
  /// </summary>
  public int CompareTo(ShadedDisplaySettings other)
  {
    int cmp;
    if ((cmp = diffuseColor.CompareTo(other.diffuseColor))         != 0) return cmp;
    if ((cmp = emissionColor.CompareTo(other.emissionColor))       != 0) return cmp;
    if ((cmp = flags.CompareTo(other.flags))                       != 0) return cmp;
    if ((cmp = brightness.CompareTo(other.brightness))             != 0) return cmp;
    if ((cmp = colorSkewness.CompareTo(other.colorSkewness))       != 0) return cmp;
    if ((cmp = darkDesaturation.CompareTo(other.darkDesaturation)) != 0) return cmp;
    if ((cmp = stripeWidth.CompareTo(other.stripeWidth))           != 0) return cmp;
    if ((cmp = stripeContrast.CompareTo(other.stripeContrast))     != 0) return cmp;
    if ((cmp = interiorThickness.CompareTo(other.interiorThickness))      != 0) return cmp;
    if ((cmp = boundaryThickness.CompareTo(other.boundaryThickness))      != 0) return cmp;
    if ((cmp = ditheringPattern.CompareTo(other.ditheringPattern)) != 0) return cmp;
    return context.ToInt64().CompareTo(other.context.ToInt64());
  }

  /// <summary>
  /// Applies a hatching choice to an existing value. Unlike in the constructor, Unset keeps
  /// whatever striping, width and contrast were already there, and Flat leaves width and contrast
  /// untouched.
  /// </summary>
  internal void SetHatching(Stripe s)
  {
    switch (s)
    {
      case Stripe.Unset:                                 break;
      case Stripe.Flat:     Striping = false; break;
      case Stripe.Thin:     Striping = true; stripeWidth = Thin; stripeContrast = SoftStrength; break;
      case Stripe.Wide:     Striping = true; stripeWidth = Wide; stripeContrast = SoftStrength; break;
      default:                                           Striping = false; break;
    }
  }

/// <summary>
/// Turns a percentage of pixels to hide into an 8×8 bit mask: each cell whose table entry is at
/// least off keeps its bit set. offPercent is clamped to 0–99 and scaled to 64ths, e.g. 50 gives
/// off 32 and 25 gives off 16, while 0 gives off 0 and keeps all 64 bits.
/// </summary>
internal void SetStipplingTo(float offPercent)
  {
    byte[,] ari8 =
    {
      {  0, 48, 12, 60,  3, 51, 15, 63 },
      { 32, 16, 44, 28, 35, 19, 47, 31 },
      {  8, 56,  4, 52, 11, 59,  7, 55 },
      { 40, 24, 36, 20, 43, 27, 39, 23 },
      {  2, 50, 14, 62,  1, 49, 13, 61 },
      { 34, 18, 46, 30, 33, 17, 45, 29 },
      { 10, 58,  6, 54,  9, 57,  5, 53 },
      { 42, 26, 38, 22, 41, 25, 37, 21 }
    };
    int off     = (int)System.Math.Round( 
                        (offPercent < 0 ? 0f : offPercent > 99f ? 99f : offPercent) / 100f * 64f, 
                        System.MidpointRounding.AwayFromZero);
    // Keeps off within 0–64 whatever the rounding produced.
    off         = off < 0 ? 0 : off > 64 ? 64 : off;

    ulong mask = 0UL;
    for (int i = 0; i < 8; i++)
      for (int j = 0; j < 8; j++)
        if (ari8[i,j] >= off)        // 1-bits stay on (rendered)
        {
          int k    = i * 8 + j;       // bit k = buffer pixel k = row i, col j
          mask |= 1UL << k;
        }

    // Stippling is switched on even when the mask keeps every bit.
    Stippling = true;
    ditheringPattern = mask;
  }

  /// <summary>
  /// Defaults with a NaN brightness mark the value as unset; CompareTo still treats two such values
  /// as equal when their other fields match.
  /// </summary>
  internal static ShadedDisplaySettings Unset => new() { brightness = float.NaN };
}
/// <summary>
/// Snapshot of shading overrides read from a metadata bag. Each Has flag says whether its value was
/// found, while Striping and Stippling are true only when their entry was present and true.
/// </summary>
sealed class ShaderMetaOverrides
{
  // Feature-presence flags
  public readonly bool HasDesaturation;     public readonly double Desaturation;
  public readonly bool Striping;
  public readonly bool HasStripeWidth;      public readonly double StripeWidth;
  public readonly bool HasStripeContrast;   public readonly double StripeContrast;
  public readonly bool Stippling;
  public readonly byte[] StipplingMask;     public readonly bool HasStipplingAmount;
                  public readonly double StipplingAmount;
  public readonly bool HasLmax;             public readonly int Lmax;
  public readonly bool HasOption;           public readonly int Option;
  public readonly bool HasBlendMode;        public readonly int BlendMode;
  public readonly bool HasShadeFalseColour; public readonly bool ShadeFalseColour;
  public readonly bool HasWeldedThickness;          public readonly int WeldedThickness;
  public readonly bool HasUnweldedThickness;        public readonly int UnweldedThickness;
  public readonly bool HasNakedThickness;           public readonly int NakedThickness;
  public readonly bool HasNonManifoldThickness;     public readonly int NonManifoldThickness;

  /// <summary>
  /// True when at least one override was found; From uses it to return null instead of an empty
  /// snapshot.
  /// </summary>
  readonly bool _anySet;

  ShaderMetaOverrides(Grasshopper2.Data.Meta.MetaData meta)
  {
    bool any = false;

    // Each lookup passes both the standard key and the legacy key for the same setting.
    if (meta.Get<double>(Grasshopper2.Data.Meta.StandardNames.Display.Desaturation, LegacyDisplayNames.Desaturation, out double desc)) { HasDesaturation = true; Desaturation = desc; any = true; }

    // Stripe width and contrast are read only when striping is present and true; a false striping
    // entry records nothing.
    if (meta.Get<bool>(Grasshopper2.Data.Meta.StandardNames.Display.Striping, LegacyDisplayNames.Striping, out bool striping) && striping)
    {
      Striping = true; any = true;
      if (meta.Get<double>(Grasshopper2.Data.Meta.StandardNames.Display.StripeWidth, LegacyDisplayNames.StripeWidth, out double sw))           { HasStripeWidth = true;    StripeWidth    = sw; }
      if (meta.Get<double>(Grasshopper2.Data.Meta.StandardNames.Display.StripeContrast, LegacyDisplayNames.StripeContrast, out double sc))        { HasStripeContrast = true; StripeContrast = sc; }
    }

    // Under stippling, an 8-byte mask takes priority and the amount is read only when there is no
    // such mask; masks of any other length are ignored.
    if (meta.Get<bool>(Grasshopper2.Data.Meta.StandardNames.Display.Stippling, LegacyDisplayNames.Stippling, out bool stippling) && stippling)
    {
      Stippling = true; any = true;
      // 8-byte MD-bit mask trumps the percent amount.
      if (meta.Get<byte[]>(ShaderDebugNames.StipplingMask, out var mask) && mask != null && mask.Length == 8)
        StipplingMask = mask;
      else if (meta.Get<double>(Grasshopper2.Data.Meta.StandardNames.Display.StipplingAmount, LegacyDisplayNames.StipplingAmount, out double amt))
      { HasStipplingAmount = true; StipplingAmount = amt; }
    }

    // These tuning keys are looked up under one name each and stored without range checks;
    // ApplyMeta clamps them when applying.
    if (meta.Get<int>(ShaderDebugNames.Lmax,      out int lmax))     { HasLmax      = true; Lmax      = lmax;       any = true; }
    if (meta.Get<int>(ShaderDebugNames.Option,    out int opt))      { HasOption   = true; Option    = opt;        any = true; }
    if (meta.Get<int>(ShaderDebugNames.BlendMode, out int bm))       { HasBlendMode= true; BlendMode = bm;         any = true; }
    if (meta.Get<bool>(Grasshopper2.Data.Meta.StandardNames.Display.ShadeFalseColour, LegacyDisplayNames.ShadeFalseColour, out bool sfc)) { HasShadeFalseColour = true; ShadeFalseColour = sfc; any = true; }

    if (meta.Get<int>(Grasshopper2.Data.Meta.StandardNames.Display.WeldedThickness, LegacyDisplayNames.WeldedThickness,      out int wt)) { HasWeldedThickness = true;      WeldedThickness = wt;      any = true; }
    if (meta.Get<int>(Grasshopper2.Data.Meta.StandardNames.Display.UnweldedThickness, LegacyDisplayNames.UnweldedThickness,    out int uwt)) { HasUnweldedThickness = true;    UnweldedThickness = uwt;   any = true; }
    if (meta.Get<int>(Grasshopper2.Data.Meta.StandardNames.Display.NakedThickness, LegacyDisplayNames.NakedThickness,       out int nt)) { HasNakedThickness = true;        NakedThickness = nt;       any = true; }
    if (meta.Get<int>(Grasshopper2.Data.Meta.StandardNames.Display.NonManifoldThickness, LegacyDisplayNames.NonManifoldThickness, out int nmt)) { HasNonManifoldThickness = true; NonManifoldThickness = nmt; any = true; }

    _anySet = any;
  }

  /// <summary>
  /// Returns null both for empty metadata and for metadata with none of the recognised keys, so
  /// callers can test for null instead of checking each flag.
  /// </summary>
  public static ShaderMetaOverrides From(Grasshopper2.Data.Meta.MetaData meta)
  {
    if (meta.IsNullOrEmpty()) return null;
    var o = new ShaderMetaOverrides(meta);
    return o._anySet ? o : null;
  }
}

/// <summary>
/// Metadata keys under plain string names, passed next to the StandardNames keys in each lookup.
/// </summary>
internal static class LegacyDisplayNames
{
  public static readonly Grasshopper2.Data.Meta.MetaName Wireframe              = Grasshopper2.Data.Meta.MetaName.Create("Wireframe");
  public static readonly Grasshopper2.Data.Meta.MetaName WeldedThickness        = Grasshopper2.Data.Meta.MetaName.Create("WeldedThickness");
  public static readonly Grasshopper2.Data.Meta.MetaName UnweldedThickness      = Grasshopper2.Data.Meta.MetaName.Create("UnweldedThickness");
  public static readonly Grasshopper2.Data.Meta.MetaName NakedThickness         = Grasshopper2.Data.Meta.MetaName.Create("NakedThickness");
  public static readonly Grasshopper2.Data.Meta.MetaName NonManifoldThickness   = Grasshopper2.Data.Meta.MetaName.Create("NonManifoldThickness");
  public static readonly Grasshopper2.Data.Meta.MetaName Striping               = Grasshopper2.Data.Meta.MetaName.Create("Striping");
  public static readonly Grasshopper2.Data.Meta.MetaName StripeWidth            = Grasshopper2.Data.Meta.MetaName.Create("StripeWidth");
  public static readonly Grasshopper2.Data.Meta.MetaName StripeContrast         = Grasshopper2.Data.Meta.MetaName.Create("StripeContrast");
  public static readonly Grasshopper2.Data.Meta.MetaName Stippling              = Grasshopper2.Data.Meta.MetaName.Create("Stippling");
  public static readonly Grasshopper2.Data.Meta.MetaName StipplingAmount        = Grasshopper2.Data.Meta.MetaName.Create("StipplingAmount");
  public static readonly Grasshopper2.Data.Meta.MetaName Desaturation           = Grasshopper2.Data.Meta.MetaName.Create("Desaturation");
  public static readonly Grasshopper2.Data.Meta.MetaName ShadeFalseColour       = Grasshopper2.Data.Meta.MetaName.Create("ShadeFalseColour");
}

/// <summary>
/// Keys for the shader-tuning values, each read by ShaderMetaOverrides under a single name.
/// </summary>
internal static class ShaderDebugNames
{
  public static readonly Grasshopper2.Data.Meta.MetaName Option                 = Grasshopper2.Data.Meta.MetaName.Create("Option");
  public static readonly Grasshopper2.Data.Meta.MetaName Lmax                   = Grasshopper2.Data.Meta.MetaName.Create("Lmax");
  public static readonly Grasshopper2.Data.Meta.MetaName BlendMode              = Grasshopper2.Data.Meta.MetaName.Create("BlendMode");
  public static readonly Grasshopper2.Data.Meta.MetaName StipplingMask          = Grasshopper2.Data.Meta.MetaName.Create("StipplingMask");
}
