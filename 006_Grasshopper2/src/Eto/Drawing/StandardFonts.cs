using Grasshopper2;
using Grasshopper2.Extensions;

namespace Eto.Drawing;

/// <summary>
/// Each method returns a font representing one of the standard typefaces: sans, mono, or serif.
/// These can be changed to other fonts with the corresponding methods.
/// </summary>
public static class StandardFonts
{
    /// <summary>
    /// Small and large are fixed two units below and above the system label size, so with a 12
    /// label the sizes are 10, 12 and 14.
    /// </summary>
    private static readonly float DefaultNormalSize = SystemFonts.Label().Size;
    private static readonly float DefaultSmallSize = DefaultNormalSize - 2f;
    private static readonly float DefaultLargeSize = DefaultNormalSize + 2f;

    /// <summary>
    /// Gets the font size in pixels corresponding to <paramref name="size"/>.
    /// </summary>
    public static float Size(FontSize size) => size switch
    {
        FontSize.Small => DefaultSmallSize,
        FontSize.Large => DefaultLargeSize,
        _ => DefaultNormalSize,
    };

    /// <summary>
    /// Replaces the most preferred installed typeface from a list of font families to use as 
    /// the standard sans-serif typeface.
    /// </summary>
    public static void SetSansSerifCascade(params string[] families)
    {
        // Fresh ThreadLocal caches drop fonts built from the old family; without them, Sans would
        // keep handing out fonts of the previous typeface.
        _sansFamily = FindMostPreferredFamily(families) ?? FontFamilies.Sans;
        _sansRegular0 = new System.Threading.ThreadLocal<Font>();
        _sansRegular1 = new System.Threading.ThreadLocal<Font>();
        _sansRegular2 = new System.Threading.ThreadLocal<Font>();
        _sansItalic0 = new System.Threading.ThreadLocal<Font>();
        _sansItalic1 = new System.Threading.ThreadLocal<Font>();
        _sansItalic2 = new System.Threading.ThreadLocal<Font>();
        _sansBold0 = new System.Threading.ThreadLocal<Font>();
        _sansBold1 = new System.Threading.ThreadLocal<Font>();
        _sansBold2 = new System.Threading.ThreadLocal<Font>();
    }
    
    /// <summary>
    /// Replaces the most preferred installed typeface from a list of font families to use as 
    /// the standard serif typeface.
    /// </summary>
    public static void SetSerifCascade(params string[] families)
    {
        // Serif fonts are never cached, so no caches need resetting here.
        _serifFamily = FindMostPreferredFamily(families) ?? FontFamilies.Serif;
    }

    /// <summary>
    /// Unlike the cascade setters, this takes a family directly; null falls back to the platform
    /// monospace family.
    /// </summary>
    internal static void SetMonoFamily(FontFamily family)
    {
        _monoFamily = family ?? FontFamilies.Monospace;
        _monoRegular = new System.Threading.ThreadLocal<Font>();
        _monoItalic = new System.Threading.ThreadLocal<Font>();
    }
    
    /// <summary>
    /// Replaces the most preferred installed typeface from a list of font families to use as 
    /// the standard mono typeface.
    /// </summary>
    public static void SetMonoCascade(params string[] families)
    {
        _monoFamily = FindMostPreferredFamily(families) ?? FontFamilies.Monospace;
        _monoRegular = new System.Threading.ThreadLocal<Font>();
        _monoItalic = new System.Threading.ThreadLocal<Font>();
    }
    
    /// <summary>
    /// Replaces the most preferred installed typeface from a list of font families to use as 
    /// the standard cursive typeface.
    /// </summary>
    public static void SetScriptCascade(params string[] families)
    {
        // Script fonts are built on every call, so changing the family takes effect immediately.
        _scriptFamily = FindMostPreferredFamily(families) ?? FontFamilies.Cursive;
    }

    private static FontFamily? FindMostPreferredFamily(params string[] families)
    {
        // A null or empty list yields null so the caller falls back to the platform default
        // family.
        if (families is null || families.Length == 0)
            return null;
        // Blank names are dropped before matching, so a list of only blanks also yields null.
        families = families.RemoveAll(String.IsNullOrWhiteSpace);
        if (families.Length == 0)
            return null;

        var alternates = new FontFamily[families.Length];
        // A match at index 0 returns at once; later matches are only remembered, so the whole
        // installed list is scanned at most once.
        foreach (var installed in Fonts.AvailableFontFamilies)
        {
            var name = installed.Name;
            for (int i = 0; i < families.Length; i++)
            {
                if (!String.Equals(name, families[i].Trim(), StringComparison.OrdinalIgnoreCase))
                    continue;
                if (i == 0)
                    return installed; // first family is always the most preferred one
                alternates[i] = installed;
                // Indices in families stay aligned with alternates, so the ranking is kept.
                break; // this installed family has been matched
            }
        }

        // the found family closest to the most preferred family wins
        for (int i = 1; i < alternates.Length; i++)
        {
            if (alternates[i] is not null)
                return alternates[i];
        }

        return null;
    }

    /// <summary>
    /// Gets a font belonging to the Sans typeface.
    /// </summary>
    public static Font Sans(
        FontSize size = FontSize.Normal,
        FontStyle style = FontStyle.None) => style switch
    {
        FontStyle.Bold => SansBold(size),
        FontStyle.Italic => SansItalic(size),
        _ => SansRegular(size),
    };

    /// <summary>
    /// Each thread lazily builds its own Font per size, so a Font instance is never shared between
    /// threads.
    /// </summary>
    private static Font SansRegular(FontSize size)
    {
        switch (size)
        {
            case FontSize.Small:
            {
                // IsValueCreated is per thread, so every thread builds its own copy on first use.
                if (!_sansRegular0.IsValueCreated)
                    _sansRegular0.Value = new Font(_sansFamily, Size(size));
                return _sansRegular0.Value;
            }
            case FontSize.Large:
            {
                if (!_sansRegular2.IsValueCreated)
                    _sansRegular2.Value = new Font(_sansFamily, Size(size));
                return _sansRegular2.Value;
            }
            default:
            {
                if (!_sansRegular1.IsValueCreated)
                    _sansRegular1.Value = new Font(_sansFamily, Size(size));
                return _sansRegular1.Value;
            }
        }
    }
    private static Font SansBold(FontSize size)
    {
        switch (size)
        {
            case FontSize.Small:
            {
                if (!_sansBold0.IsValueCreated)
                    _sansBold0.Value = new Font(_sansFamily, Size(size), FontStyle.Bold);
                return _sansBold0.Value;
            }
            case FontSize.Large:
            {
                if (!_sansBold2.IsValueCreated)
                    _sansBold2.Value = new Font(_sansFamily, Size(size), FontStyle.Bold);
                return _sansBold2.Value;
            }
            default:
            {
                if (!_sansBold1.IsValueCreated)
                    _sansBold1.Value = new Font(_sansFamily, Size(size), FontStyle.Bold);
                return _sansBold1.Value;
            }
        }
    }
    private static Font SansItalic(FontSize size)
    {
        switch (size)
        {
            case FontSize.Small:
            {
                if (!_sansItalic0.IsValueCreated)
                    _sansItalic0.Value = new Font(_sansFamily, Size(size), FontStyle.Italic);
                return _sansItalic0.Value;
            }
            case FontSize.Large:
            {
                if (!_sansItalic2.IsValueCreated)
                    _sansItalic2.Value = new Font(_sansFamily, Size(size), FontStyle.Italic);
                return _sansItalic2.Value;
            }
            default:
            {
                if (!_sansItalic1.IsValueCreated)
                    _sansItalic1.Value = new Font(_sansFamily, Size(size), FontStyle.Italic);
                return _sansItalic1.Value;
            }
        }
    }
    
    /// <summary>
    /// Gets a font belonging to the Monospace typeface.
    /// </summary>
    public static Font Mono(
        FontSize size = FontSize.Normal,
        FontStyle style = FontStyle.None) => style switch
    {
        FontStyle.Bold => MonoBold(size),
        FontStyle.Italic => MonoItalic(size),
        _ => MonoRegular(size),
    };

    /// <summary>
    /// Only the normal size is cached; small and large return a new Font on every call, which the
    /// caller then owns.
    /// </summary>
    private static Font MonoRegular(FontSize size)
    {
        if (size == FontSize.Normal)
        {
            if (!_monoRegular.IsValueCreated)
            {
                var font = new Font(_monoFamily, Size(size));
                _monoRegular.Value = font;
                return font;
            }
            return _monoRegular.Value;
        }
        return new Font(_monoFamily, Size(size));
    }
    /// <summary>
    /// Bold mono is never cached and is always a new instance.
    /// </summary>
    private static Font MonoBold(FontSize size)
    {
        return new Font(_monoFamily, Size(size), FontStyle.Bold);
    }
    private static Font MonoItalic(FontSize size)
    {
        if (size == FontSize.Normal)
        {
            if (!_monoItalic.IsValueCreated)
            {
                var font = new Font(_monoFamily, Size(size), FontStyle.Italic);
                _monoItalic.Value = font;
                return font;
            }
            return _monoItalic.Value;
        }
        return new Font(_monoFamily, Size(size), FontStyle.Italic);
    }

    /// <summary>
    /// Gets a font belonging to the Serif typeface.
    /// </summary>
    public static Font Serif(
        FontSize size = FontSize.Normal,
        FontStyle style = FontStyle.None)
    {
        // Any style other than Bold or Italic, including combined flags, falls back to regular.
        return style switch
        {
            FontStyle.None => new Font(_serifFamily, Size(size)),
            FontStyle.Bold => new Font(_serifFamily, Size(size), FontStyle.Bold),
            FontStyle.Italic => new Font(_serifFamily, Size(size), FontStyle.Italic),
            _ => new Font(_serifFamily, Size(size)),
        };
    }
    
    /// <summary>
    /// Gets a font belonging to the Script typeface.
    /// </summary>
    public static Font Script(
        FontSize size = FontSize.Normal,
        FontStyle style = FontStyle.None) =>
        new(_scriptFamily, Size(size), style);

#pragma warning disable CS0618 // Type or member is obsolete
    
    /// <summary>
    /// Initial families come from the configured cascades; the Set methods later replace them.
    /// </summary>
    private static FontFamily _sansFamily =
        new(Folders.TypefaceSansSerifCascade());
    private static FontFamily _monoFamily =
        new(Folders.TypefaceMonospaceCascade());
    private static FontFamily _serifFamily =
        new(Folders.TypefaceSerifCascade());
    private static FontFamily _scriptFamily =
        new(Folders.TypefaceScriptCascade());

#pragma warning restore CS0618 // Type or member is obsolete

    /// <summary>Sans regular small font.</summary>
    private static System.Threading.ThreadLocal<Font> _sansRegular0 = new();
    /// <summary>Sans regular normal font.</summary>
    private static System.Threading.ThreadLocal<Font> _sansRegular1 = new();
    /// <summary>Sans regular large font.</summary>
    private static System.Threading.ThreadLocal<Font> _sansRegular2 = new();
    /// <summary>Sans bold small font.</summary>
    private static System.Threading.ThreadLocal<Font> _sansBold0 = new();
    /// <summary>Sans bold normal font.</summary>
    private static System.Threading.ThreadLocal<Font> _sansBold1 = new();
    /// <summary>Sans bold large font.</summary>
    private static System.Threading.ThreadLocal<Font> _sansBold2 = new();
    /// <summary>Sans italic small font.</summary>
    private static System.Threading.ThreadLocal<Font> _sansItalic0 = new();
    /// <summary>Sans italic normal font.</summary>
    private static System.Threading.ThreadLocal<Font> _sansItalic1 = new();
    /// <summary>Sans italic large font.</summary>
    private static System.Threading.ThreadLocal<Font> _sansItalic2 = new();
    /// <summary>Mono regular normal font.</summary>
    private static System.Threading.ThreadLocal<Font> _monoRegular = new();
    /// <summary>Mono italic normal font.</summary>
    private static System.Threading.ThreadLocal<Font> _monoItalic = new();
}
