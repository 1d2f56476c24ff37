/*
 * Packs the shading parameters for a mesh into a fixed 64-byte value that can be sorted and
 * compared. It is built with defaults, from metadata entries, or from a face guise. Five boolean
 * switches, a 5-bit option field and a 3-bit Lmax field share the single flags word, and the
 * properties and InitShaderFlags read and write those bit ranges through masks. Every constructor
 * finishes its flag setup with InitShaderFlags, and the metadata constructor applies its Lmax and
 * Option entries only after that call so they survive. SetHatching and SetStipplingTo adjust an
 * existing value afterwards.
 */
using System.Runtime.InteropServices;
using Grasshopper2.Data.Meta;
using Grasshopper2.UI;

namespace Grasshopper2.Display;

/// <summary>
/// Sequential layout follows field declaration order, and the instance fields add up to 64 bytes
/// when IntPtr is 8 bytes wide, so reordering, resizing or adding fields changes the layout that
/// Size fixes.
/// </summary>
[Serializable]
[StructLayout(LayoutKind.Sequential, Pack = 4, Size = 64)]
internal struct MeshDisplaySettings : IComparable<MeshDisplaySettings>
{
    internal float darkDesaturation, colorSkewness, stripeWidth, stripeContrast, brightness;
    /// <summary>
    /// Bits 0 to 4 hold the boolean switches, bits 5 to 9 the option and bits 10 to 12 Lmax; no
    /// code here assigns higher bits.
    /// </summary>
    internal uint flags;
    private const int WireframeBit = 0, FlatShadedBit = 1, SoupBit = 2, StripingBit = 3, StipplingBit = 4,
                      OptionShift = 5, LmaxShift = 10;
    private const uint
                       OptionMask = 0b1_1111_00000,     // 5 bits
                       LmaxMask = 0b111_00000_00000;    // 3 bits
    private const uint DefaultOption = 15, DefaultLmax = 2;

    private static uint Mask(int bit) => 1u << bit;
    internal bool Wireframe { get => (flags & Mask(WireframeBit)) != 0; set => flags = value ? flags | Mask(WireframeBit) : flags & ~Mask(WireframeBit); }
    internal bool FlatShaded { get => (flags & Mask(FlatShadedBit)) != 0; set => flags = value ? flags | Mask(FlatShadedBit) : flags & ~Mask(FlatShadedBit); }
    internal bool Soup { get => (flags & Mask(SoupBit)) != 0; set => flags = value ? flags | Mask(SoupBit) : flags & ~Mask(SoupBit); }
    internal bool Striping { get => (flags & Mask(StripingBit)) != 0; set => flags = value ? flags | Mask(StripingBit) : flags & ~Mask(StripingBit); }
    internal bool Stippling { get => (flags & Mask(StipplingBit)) != 0; set => flags = value ? flags | Mask(StipplingBit) : flags & ~Mask(StipplingBit); }
    /// <summary>
    /// Values above 4 are stored as 4, so 7 becomes 4; the clamp keeps the value inside its 3-bit
    /// field instead of spilling into bit 13.
    /// </summary>
    internal uint Lmax { get => (flags & LmaxMask) >> LmaxShift; set { uint v = value > 4 ? 4u : value; flags = (flags & ~LmaxMask) | (v << LmaxShift); } }

    internal uint weldedThickness, unweldedThickness;
    internal ulong diffuseColor, emissionColor, ditheringPattern;
    internal IntPtr context = IntPtr.Zero;

    private void InitShaderFlags()
    {
        // The option is reset to 15 on every call, while Lmax keeps any non-zero value already
        // present and falls back to 2 only when its three bits are zero.
        flags = (flags & ~OptionMask) | (DefaultOption << OptionShift);
        if ((flags & LmaxMask) == 0)            /* if unset */
            flags = (flags & ~LmaxMask) | (DefaultLmax << LmaxShift);
    }

    public MeshDisplaySettings()
    {
        darkDesaturation = 0.0f;
        colorSkewness = 0.1f;
        stripeWidth = 0.0f;
        stripeContrast = 1.0f;
        brightness = 0.3f;
        flags = 0;

        weldedThickness = unweldedThickness = 1;

        diffuseColor = 0xFFFF00000000FFFFUL;
        emissionColor = 0xFFFF0000FFFF0000UL;
        ditheringPattern = 0;
        context = IntPtr.Zero;
        InitShaderFlags();
    }

    /// <summary>
    /// Each missing metadata entry falls back to its own default, and skewness defaults to 1.3 here
    /// against 0.1 in the parameterless constructor.
    /// </summary>
    public MeshDisplaySettings(MetaData meta)
    {
        brightness = 0.3f;
        ditheringPattern = 0;
        flags = 0;

        if (meta.Get(new MetaName("Desaturation"), out double _desaturation))
            darkDesaturation = (float)_desaturation;
        else darkDesaturation = 0.0f;

        if (meta.Get(new MetaName("Skewness"), out double _skewness))
            colorSkewness = (float)_skewness;
        else colorSkewness = 1.3f;

        // Striping is switched on only when the entry exists and is true, and only then are the
        // width and contrast entries read; otherwise width and contrast are reset to 0 and 1.
        if (meta.Get(new MetaName("Striping"), out bool boardStriping) & boardStriping)
        {
            flags |= Mask(StripingBit);
            if (meta.Get(new MetaName("StripeWidth"), out double _stripewidth))
                stripeWidth = (float)_stripewidth;
            else stripeWidth = 4.0f;
            if (meta.Get(new MetaName("StripeContrast"), out double _stripecontrast))
                stripeContrast = (float)_stripecontrast;
            else stripeContrast = 1.0f;
        }
        else
        {
            flags &= ~Mask(StripingBit);
            stripeWidth = 0.0f;
            stripeContrast = 1.0f;
        }

        if (meta.Get(new MetaName("Stippling"), out bool boardStippling) & boardStippling)
        {
            flags |= Mask(StipplingBit);
            // The mask is used only if it is exactly 8 bytes long; BitConverter reads them in the
            // machine's byte order, so on a little-endian machine byte i supplies bits 8i to 8i+7.
            // Any other length, or a missing entry, falls back to the fixed pattern below.
            if (meta.Get(new MetaName("StipplingMask"), out byte[]? board_sparsityArray)
                && board_sparsityArray != null && board_sparsityArray.Length == sizeof(ulong))
            {
                ditheringPattern = BitConverter.ToUInt64(board_sparsityArray, 0);
            }
            else ditheringPattern = BitConverter.ToUInt64(
                [
                    0b00001111,
                    0b00001111,
                    0b00001111,
                    0b00001111,
                    0b11110000,
                    0b11110000,
                    0b11110000,
                    0b11110000
                ], 0);
        }
        else
        {
            // ditheringPattern stays 0 when stippling is off.
            flags &= ~Mask(StipplingBit);
        }

        if (meta.Get(new MetaName("Brightness"), out double _br)) brightness = (float)_br;
        else brightness = 0.30f;

        weldedThickness = unweldedThickness = 1;

        if (meta.Get(StandardNames.Display.Diffuse, out Types.Colour.Colour difcol))
            diffuseColor = ColourConversion.ShadingColour(difcol);
        else
            diffuseColor = 0xFFFF00000000FFFFUL;

        if (meta.Get(new MetaName("Emission"), out Types.Colour.Colour emicol))
            emissionColor = ColourConversion.ShadingColour(emicol);
        else
            emissionColor = 0xFFFF0000FFFF0000UL;
        context = IntPtr.Zero;
        InitShaderFlags();

        // These run after InitShaderFlags so the entries override its defaults. A negative int
        // cast to uint becomes very large and is then clamped, Lmax to 4 and the option to 31. An
        // Lmax entry of 0 is kept as 0, because the default check has already run.
        if (meta.Get(new MetaName("Lmax"), out int l))
            Lmax = (uint)l;
        if (meta.Get(new MetaName("Option"), out int o))
        {
            uint uo = (uint)o;
            if (uo > 31) uo = 31;
            flags = (flags & ~OptionMask) | (uo << OptionShift);
        }
    }
    /// <summary>
    /// Thicknesses are 0 here rather than 1, and the initial stripe width of 20 and contrast of 0
    /// remain whenever the hatching does not select Thin or Wide.
    /// </summary>
    public MeshDisplaySettings(RuntimeFaceGuise fg)
    { 
        diffuseColor = ColourConversion.WithTransparency(ColourConversion.ShadingColour(fg.Diffuse), fg.Transparency);
        emissionColor = ColourConversion.WithTransparency(ColourConversion.ShadingColour(fg.Emission), fg.Transparency);
        colorSkewness = 1.3f;
        darkDesaturation = 0;
        stripeWidth = 20;
        stripeContrast = 0;
        weldedThickness = unweldedThickness = 0;
        brightness = 0.3f;
        ditheringPattern = 0ul;
        flags = 0;
        context = IntPtr.Zero;
        // Because flags was cleared just above, the Unset case leaves striping off exactly like
        // Flat.
        switch (fg.Hatching)
        {
          case Stripe.Flat:
            Striping = false;
            break;
          case Stripe.Thin:
            Striping = true;
            stripeWidth = 5;
            stripeContrast = 0.4f;
            break;
          case Stripe.Wide:
            Striping = true;
            stripeWidth = 20;
            stripeContrast = 0.7f;
            break;
          case Stripe.Unset:
            break;
          default:
            Striping = false;
            break;
        }
        InitShaderFlags();
    }
    public override string ToString()
    {
        var diffuse = ColourConversion.ToEto(diffuseColor);
        var emission = ColourConversion.ToEto(emissionColor);
        return $"MeshDisplaySettings[" +
               $"Diffuse=({diffuse.R:F2},{diffuse.G:F2},{diffuse.B:F2},{diffuse.A:F2}), " +
               $"Emission=({emission.R:F2},{emission.G:F2},{emission.B:F2},{emission.A:F2}), " +
               $"Brightness={brightness:F2}, Skewness={colorSkewness:F2}, Desat={darkDesaturation:F2}, " +
               $"Striping={Striping}, StripeW={stripeWidth:F1}, StripeC={stripeContrast:F2}, " +
               $"Stippling={Stippling}, Lmax={Lmax}, Option={(flags & OptionMask) >> 5}]";
    }

    /// <summary>
    /// Orders lexicographically by the colours, then the whole flags word, then the float
    /// parameters, thicknesses, pattern and finally the context address. float.CompareTo treats NaN
    /// as equal to NaN and below every number, so Unset values tie with each other on brightness
    /// and sort before set values that match on the earlier keys.
    /// </summary>
    public int CompareTo(MeshDisplaySettings other)
    {
        int o;
        if ((o = this.diffuseColor.CompareTo(other.diffuseColor)) != 0) return o;
        if ((o = this.emissionColor.CompareTo(other.emissionColor)) != 0) return o;
        if ((o = this.flags.CompareTo(other.flags)) != 0) return o;
        if ((o = this.brightness.CompareTo(other.brightness)) != 0) return o;
        if ((o = this.colorSkewness.CompareTo(other.colorSkewness)) != 0) return o;
        if ((o = this.darkDesaturation.CompareTo(other.darkDesaturation)) != 0) return o;
        if ((o = this.stripeWidth.CompareTo(other.stripeWidth)) != 0) return o;
        if ((o = this.stripeContrast.CompareTo(other.stripeContrast)) != 0) return o;
        if ((o = this.weldedThickness.CompareTo(other.weldedThickness)) != 0) return o;
        if ((o = this.unweldedThickness.CompareTo(other.unweldedThickness)) != 0) return o;
        if ((o = this.ditheringPattern.CompareTo(other.ditheringPattern)) != 0) return o;
        return this.context.ToInt64().CompareTo(other.context.ToInt64());
    }
    /// <summary>
    /// Uses the same mapping as the face-guise constructor, but Unset leaves every field untouched,
    /// and the other cases change only the striping bit plus, for Thin and Wide, width and
    /// contrast.
    /// </summary>
    internal void SetHatching(Stripe s)
    {
        switch (s)
        {
          case Stripe.Unset:
            return;
          case Stripe.Flat:
            Striping = false;
            return;
          case Stripe.Thin:
            Striping = true;
            stripeWidth = 5.0f;
            stripeContrast = 0.40f;
            return;
          case Stripe.Wide:
            Striping = true;
            stripeWidth = 20.0f;
            stripeContrast = 0.70f;
            return;
          default:
            Striping = false;
            return;
        }
    }

     /// <summary>
     /// Compute an 8x8 ordered-dithering stippling pattern in which roughly offPercent
     /// of the pixels are cleared, with offPercent clamped to the range [0.0f, 99.0f].
     /// </summary>
     /// <param name="offPercent">Percentage of pixels to clear.</param>
    internal void SetStipplingTo(float offPercent)
    {
        byte[,] offset = // Bayer matrix
        {
            { 0, 48, 12, 60, 3, 51, 15, 63},
            { 32, 16, 44, 28, 35, 19, 47, 31},
            { 8, 56, 4, 52, 11, 59, 7, 55},
            { 40, 24, 36, 20, 43, 27, 39, 23},
            { 2, 50, 14, 62, 1, 49, 13, 61},
            { 34, 18, 46, 30, 33, 17, 45, 29},
            { 10, 58, 6, 54, 9, 57, 5, 53},
            { 42, 26, 38, 22, 41, 25, 37, 21}
        };

        // Example: 25 percent gives 25 / 100 * 64 = 16, so every cell holding a value below 16 is
        // cleared; 16 cells qualify, leaving 48 bits set. Clamping to 99 gives at most
        // round(63.36) = 63, so the cell holding 63 always stays set and the pattern never becomes
        // empty.
        float cl = Math.Clamp(offPercent, 0.0f, 99.0f);
        int off = (int)Math.Round(cl / 100.0f * 64.0f, MidpointRounding.AwayFromZero);
        off = Math.Clamp(off, 0, 64);
        ulong pattern = 0;
        for (int row = 0; row < 8; row++)
        {
            for (int col = 0; col < 8; col++)
            {
                if (offset[row, col] >= off)
                {
                    // The bit index is row-major: row 0 fills bits 0 to 7 and row 7 fills bits 56
                    // to 63.
                    int mask_bit = row * 8 + col;
                    pattern |= (1ul << mask_bit);
                }
            }
        }
        // Calling this also turns stippling on, whatever its previous state.
        Stippling = true;
        ditheringPattern = pattern;
    }
    /// <summary>
    /// NaN brightness marks the value as unset, while every other field keeps the parameterless
    /// defaults.
    /// </summary>
    internal static MeshDisplaySettings Unset => new MeshDisplaySettings() { brightness = float.NaN };
}
