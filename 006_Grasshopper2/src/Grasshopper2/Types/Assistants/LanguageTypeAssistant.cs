using System;
using System.Collections.Generic;
using System.Globalization;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Linguistic;
using Grasshopper2.UI.Icon;
using static Grasshopper2.Prose;

namespace Grasshopper2.Types.Assistants
{
    /// <summary>
    /// Stores, compares, parses and displays Language values, where Invariant stands for the
    /// culture-independent language.
    /// </summary>
    public sealed class LanguageTypeAssistant : TypeAssistant<Language>
    {
        public override IIcon Icon { get; } = StandardIcons.Parameters.Language;
        public LanguageTypeAssistant() : base("language") { }

        public override bool Same(Language a, Language b) => a.Equals(b);
        public override int Sort(Language a, Language b) => a.CompareTo(b);
        public override Text Text(Language instance) => Prose.Text.Create($"language:{instance}");
        /// <summary>
        /// Language is an enum, so the value itself is the copy.
        /// </summary>
        public override Language Copy(Language instance) => instance;

        public override bool Write(GrasshopperIO.IWriter writer, GrasshopperIO.Name location, Language instance)
        {
            // The constant is saved as its integer value, so renumbering a constant changes what
            // older files read back as.
            writer.Integer32(location, (int)instance);
            return true;
        }

        public override bool Read(GrasshopperIO.IReader reader, GrasshopperIO.Name location, out Language instance)
        {
            if (reader.HasItem(location))
            {
                // The stored integer is cast as it stands. Test reports when that value is not a
                // defined constant.
                instance = (Language)reader.Integer32(location);
                return true;
            }

            // When no item is stored, the result is Invariant and false.
            instance = Language.Invariant;
            return false;
        }

        /// <summary>
        /// Invariant has no useful English name or identifier, so it gets a fixed phrase. Other
        /// languages show their English name and LCID.
        /// </summary>
        public override string DescribePrimary(Data.Pear<Language> pear) => pear.Item == Language.Invariant ? "invariant language" : $"{pear.Item.Info().EnglishName} ({pear.Item.Info().LCID})";
        /// <summary>
        /// Secondary text is null for Invariant and never null for the others.
        /// </summary>
        public override string DescribeSecondary(Data.Pear<Language> pear) => pear.Item == Language.Invariant ? null : pear.Item.Info().NativeName ?? "";

        /// <summary>
        /// A null pear is left to the base display.
        /// </summary>
        public override IValueDisplay Show(Data.Pear<Language> pear) => pear == null ? base.Show(pear) : new DisplayProxy(pear.Item);

        public override string Format(Language instance) => instance == Language.Invariant ? "invariant" : instance.Info().EnglishName;

        /// <summary>
        /// The constructor name and the existing value play no part in parsing.
        /// </summary>
        public override Result<Language> Parse(string constructor, string text, Data.Pear<Language> existing) => TryParse(text);

        /// <summary>
        /// Reads a language out of a piece of text: "invariant" or "default", a decimal identifier such as
        /// <c>1033</c>, a hex identifier such as <c>0x0409</c>, the name of a constant, a culture tag such as
        /// <c>en-US</c>, a two or three letter ISO code, or (a fragment of) a language name.
        /// </summary>
        public static Result<Language> TryParse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return Result<Language>.Fail("Language notation cannot be empty.", text, 0, int.MaxValue);

            // Every later comparison is against this form, so "en_us" becomes "EN-US" and each
            // candidate name is upper-cased before it is compared.
            string trimmed = text.Trim().Replace('_', '-').ToUpperInvariant();

            if (string.Equals(trimmed, "INVARIANT", StringComparison.Ordinal)
             || string.Equals(trimmed, "DEFAULT", StringComparison.Ordinal))
                return Result<Language>.Succeed(Language.Invariant, text, 0, int.MaxValue);

            Language byIdentifier;
            // Identifiers are tried before names, so text made only of digits such as "1033"
            // always resolves by value and never by a name fragment.
            if (TryIdentifier(trimmed, out byIdentifier))
                return Result<Language>.Succeed(byIdentifier, text, 0, int.MaxValue);

            Language bySpelling;
            // All constants are tried exactly before any is tried as a fragment, so an exact hit
            // on a later constant beats a fragment hit on an earlier one.
            if (TryMatch(trimmed, exact: true, out bySpelling))
                return Result<Language>.Succeed(bySpelling, text, 0, int.MaxValue);

            Language byWords;
            if (TryMatch(trimmed, exact: false, out byWords))
                return Result<Language>.Succeed(byWords, text, 0, int.MaxValue);

            return Unknown(trimmed, text);
        }

        /// <summary>
        /// Builds the failure for text that names no language, saying what would have worked instead.
        /// </summary>
        private static Result<Language> Unknown(string trimmed, string text)
        {
            string plain = text.Trim();
            int cut = trimmed.IndexOf('-');

            // Numeric text reaching this point either named no defined constant or did not parse
            // at all.
            if (IsNumber(trimmed))
                return Result<Language>.Fail($"'{plain}' is not a locale identifier Grasshopper knows.", text, 0, int.MaxValue);

            // Only two-letter text is tried as a region, for example a two-letter country code
            // that is no language code.
            if (trimmed.Length == 2)
            {
                // A two letter word that is no language may be a region, in which case the cultures spoken
                // there are listed.
                List<string> tags = Spoken(trimmed);
                if (tags.Count > 0)
                    return Result<Language>.Fail($"'{plain}' is a region rather than a language. Spoken there Grasshopper knows {Summarise(tags)}.", text, 0, int.MaxValue);
            }

            // A hyphen after two or three letters is read as a language code followed by a region,
            // so for "EN-XX" the code is "en" and the region is "XX".
            if (cut == 2 || cut == 3)
            {
                string code = trimmed.Substring(0, cut).ToLowerInvariant();
                string region = trimmed.Substring(cut + 1);

                List<string> tags = Locales(code);
                if (tags.Count > 0)
                {
                    // This hint is added only when the region part is exactly "UK" and the
                    // language code is known.
                    string twin = string.Equals(region, "UK", StringComparison.Ordinal) ? " The region code for the United Kingdom is 'GB', not 'UK'." : string.Empty;
                    return Result<Language>.Fail($"'{plain}' is not a locale Grasshopper knows.{twin} For '{code}' it knows {Summarise(tags)}.", text, 0, int.MaxValue);
                }

                return Result<Language>.Fail($"'{plain}' is not a locale Grasshopper knows, and '{code}' is not one of its language codes.", text, 0, int.MaxValue);
            }

            return Result<Language>.Fail("Language notation takes a locale tag such as en-US, an identifier such as 1033, a two or three letter ISO code, or a language name.", text, 0, int.MaxValue);
        }

        /// <summary>
        /// Whether the text is made of decimal digits only, optionally after a <c>0X</c> prefix.
        /// </summary>
        private static bool IsNumber(string trimmed)
        {
            // Only decimal digits count here, even after the 0X prefix, so "0X1A" is not treated
            // as a number by this check.
            string digits = trimmed.StartsWith("0X", StringComparison.Ordinal) ? trimmed.Substring(2) : trimmed;
            if (digits.Length == 0)
                return false;

            foreach (char c in digits)
            {
                if (!char.IsDigit(c))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The culture names of the constants whose region has the given two letter code.
        /// </summary>
        private static List<string> Spoken(string region)
        {
            List<string> tags = new List<string>();

            foreach (Language language in Enum.GetValues(typeof(Language)))
            {
                CultureInfo info = CultureOf(language);
                // Cultures with an empty name are skipped, since no region or tag could be read
                // from them.
                if (info == null || string.IsNullOrEmpty(info.Name))
                    continue;

                try
                {
                    // RegionInfo throws for cultures without a region, and those are skipped.
                    if (string.Equals(new RegionInfo(info.Name).TwoLetterISORegionName, region, StringComparison.OrdinalIgnoreCase))
                        tags.Add(info.Name);
                }
                catch (Exception)
                {
                    // A culture with no region of its own has nothing the region can be matched against.
                }
            }

            // Sorting makes the listed tags come out in the same order whatever order the
            // constants are enumerated in.
            tags.Sort(StringComparer.OrdinalIgnoreCase);
            return tags;
        }

        /// <summary>
        /// The culture names of the constants whose two or three letter ISO language code is the given one.
        /// </summary>
        private static List<string> Locales(string code)
        {
            List<string> tags = new List<string>();

            foreach (Language language in Enum.GetValues(typeof(Language)))
            {
                CultureInfo info = CultureOf(language);
                if (info == null || string.IsNullOrEmpty(info.Name))
                    continue;

                if (string.Equals(info.TwoLetterISOLanguageName, code, StringComparison.OrdinalIgnoreCase)
                 || string.Equals(info.ThreeLetterISOLanguageName, code, StringComparison.OrdinalIgnoreCase))
                    tags.Add(info.Name);
            }

            tags.Sort(StringComparer.OrdinalIgnoreCase);
            return tags;
        }

        private static string Summarise(List<string> tags)
        {
            // At most eight tags are listed. With twelve, the first eight are shown followed by
            // "and 4 more".
            int shown = Math.Min(8, tags.Count);
            string listed = string.Join(", ", tags.ToArray(), 0, shown);

            if (tags.Count > shown)
                listed += $" and {tags.Count - shown} more";

            return listed;
        }

        /// <summary>
        /// Reads a decimal identifier, or a hex one after a <c>0X</c> prefix, and accepts it only when a
        /// constant with that value is defined.
        /// </summary>
        private static bool TryIdentifier(string trimmed, out Language language)
        {
            language = Language.Invariant;

            string digits = trimmed;
            int radix = 10;
            if (digits.StartsWith("0X", StringComparison.Ordinal))
            {
                digits = digits.Substring(2);
                radix = 16;
            }

            if (digits.Length == 0)
                return false;

            int value;
            try
            {
                // Text that is not a number in the radix, or that overflows an Int32, throws and
                // counts as no identifier.
                value = Convert.ToInt32(digits, radix);
            }
            catch (Exception)
            {
                return false;
            }

            // A number only becomes a language when a constant has exactly that value. Any other
            // number falls through to name matching and then to the failure text.
            if (!Enum.IsDefined(typeof(Language), value))
                return false;

            language = (Language)value;
            return true;
        }

        /// <summary>
        /// Matches the text against the name of each constant and the names of its culture, either exactly or,
        /// for text of three characters or more, as a fragment. The first constant that matches wins.
        /// </summary>
        private static bool TryMatch(string trimmed, bool exact, out Language match)
        {
            match = Language.Invariant;

            // Fragments shorter than three characters are refused, so "EN" on its own can only
            // match exactly and never as part of a longer name.
            if (!exact && trimmed.Length < 3)
                return false;

            foreach (Language candidate in Enum.GetValues(typeof(Language)))
            {
                // Invariant is reachable only through the "invariant" and "default" words, never
                // through a name match.
                if (candidate == Language.Invariant)
                    continue;

                // The constant's own name comes before its culture names, and the first constant
                // in enumeration order that matches wins.
                if (exact ? Same(candidate.ToString(), trimmed) : Holds(candidate.ToString(), trimmed))
                {
                    match = candidate;
                    return true;
                }

                CultureInfo info = CultureOf(candidate);
                if (info == null)
                    continue;

                if (exact)
                {
                    if (!Same(info.Name, trimmed)
                     && !Same(info.TwoLetterISOLanguageName, trimmed)
                     && !Same(info.ThreeLetterISOLanguageName, trimmed)
                     && !Same(info.ThreeLetterWindowsLanguageName, trimmed)
                     && !Same(info.EnglishName, trimmed)
                     && !Same(info.DisplayName, trimmed)
                     && !Same(info.NativeName, trimmed))
                        continue;

                    match = candidate;
                    return true;
                }

                if (Holds(info.EnglishName, trimmed) || Holds(info.DisplayName, trimmed) || Holds(info.NativeName, trimmed))
                {
                    match = candidate;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Whether a name, in upper case, is the text. An empty name never matches.
        /// </summary>
        private static bool Same(string field, string trimmed)
        {
            return !string.IsNullOrEmpty(field) && string.Equals(field.ToUpperInvariant(), trimmed, StringComparison.Ordinal);
        }

        private static bool Holds(string field, string trimmed)
        {
            return !string.IsNullOrEmpty(field) && field.ToUpperInvariant().IndexOf(trimmed, StringComparison.Ordinal) >= 0;
        }

        /// <summary>
        /// Any exception from Info is read as the constant having no culture.
        /// </summary>
        private static CultureInfo CultureOf(Language language)
        {
            try
            {
                return language.Info();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override int Hash(Language instance) => base.Hash(instance);

        public override bool Test(Language instance, out string invalidReason)
        {
            if (!Enum.IsDefined(typeof(Language), instance))
            {
                invalidReason = "Language is a not a known constant.";
                return false;
            }

            invalidReason = null;
            return true;
        }

        /// <summary>
        /// Draws a language in two rows. The left gutter holds a flag, or the country code where no
        /// flag is drawn. The English name sits on the first row and the faded native name on the
        /// second. The locale and a money sample go in a right-aligned column when there is room.
        /// </summary>
        private sealed class DisplayProxy : IValueDisplay
        {
            private const int Rows = 2;

            private readonly Language _language;
            private readonly string _country;
            private readonly string _code;
            private readonly string _locale;
            private readonly string _detail;
            private readonly string _money;
            private readonly string _currency;
            private readonly CachedTrimmedText _english;
            private readonly CachedTrimmedText _native;

            /// <summary>
            /// The amount shown in the culture's own currency format.
            /// </summary>
            private const double Sample = 1234.56;

            public DisplayHeight Height { get; } = DisplayHeight.Lean;

            public DisplayProxy(Language language)
            {
                // Every field is filled at construction, so drawing only measures and paints.
                Describe(language, out string english, out string native, out _locale, out _detail, out _money, out _currency);
                _english = new CachedTrimmedText(english);
                _native = new CachedTrimmedText(native);

                FindCountry(language, out _country, out _code);
                _language = language;
            }

            /// <summary>
            /// The names, locale, identifier and money sample to show for a language. The invariant one gets a
            /// fixed description instead of the framework's answers for it.
            /// </summary>
            private static void Describe(Language language, out string english, out string native, out string locale, out string detail, out string money, out string currency)
            {
                locale = null;
                detail = null;
                money = null;
                currency = null;

                if (language == Language.Invariant)
                {
                    english = "Invariant";
                    native = "culture independent";
                    return;
                }

                string identifier = ((int)language).ToString(CultureInfo.InvariantCulture);
                // Four hex digits padded with zeros, so 1033 shows as 0x0409.
                detail = $"0x{(int)language:X4}";

                CultureInfo info = Culture(language);
                if (info == null)
                {
                    // The constant has no culture of its own, so the identifier is all there is to show for it.
                    english = "Unknown language";
                    // An empty native name leaves the second line blank.
                    native = string.Empty;
                    locale = identifier;
                    return;
                }

                locale = $"{info.Name} ({identifier})";

                // A specific culture is named after its neutral parent, which leaves the region out of the name.
                CultureInfo name = info.Parent;
                // The parent of a neutral culture is the invariant one, whose name is empty, so
                // such a culture names itself instead.
                CultureInfo self = string.IsNullOrEmpty(name.Name) ? info : name;
                english = self.EnglishName;
                native = self.NativeName;

                // A native name that repeats the English one adds nothing.
                if (string.Equals(native, english, StringComparison.Ordinal))
                    native = string.Empty;

                Money(info, out money, out currency);
            }

            /// <summary>
            /// The sample amount in the culture's currency format, and the English name and ISO code of the
            /// currency of the culture's region.
            /// </summary>
            private static void Money(CultureInfo info, out string money, out string currency)
            {
                money = null;
                currency = null;

                try
                {
                    // Two decimals, set on a clone so the culture itself is left alone.
                    CultureInfo format = (CultureInfo)info.Clone();
                    // The clone keeps the change away from the culture returned by Info. Two
                    // decimals make 1234.56 show as "$1,234.56" for en-US.
                    format.NumberFormat.CurrencyDecimalDigits = 2;

                    money = Sample.ToString("C", format);
                }
                catch (Exception)
                {
                    return;
                }

                // The generic currency sign means the culture has no symbol of its own.
                if (money.IndexOf('¤') >= 0)
                {
                    money = null;
                    return;
                }

                try
                {
                    RegionInfo region = new RegionInfo(info.Name);
                    currency = $"{region.CurrencyEnglishName} ({region.ISOCurrencySymbol})";
                }
                catch (Exception)
                {
                    // A culture with no region of its own has no currency either.
                }
            }

            private static CultureInfo Culture(Language language)
            {
                try
                {
                    return language.Info();
                }
                catch (Exception)
                {
                    return null;
                }
            }

            /// <summary>
            /// The country of a specific culture, for its flag. Neutral cultures and the invariant one have none,
            /// and neither has a region whose code is not two letters.
            /// </summary>
            private static void FindCountry(Language language, out string country, out string code)
            {
                country = null;
                code = null;

                if (language == Language.Invariant)
                    return;

                CultureInfo info = Culture(language);
                // Neutral cultures have no region, so they get neither a flag nor a code.
                if (info == null || info.IsNeutralCulture)
                    return;

                try
                {
                    RegionInfo region = new RegionInfo(info.Name);
                    if (!IsCountry(region.TwoLetterISORegionName))
                        return;

                    country = region.EnglishName;
                    code = region.TwoLetterISORegionName;
                }
                catch (Exception)
                {
                    // Not a culture that has a region of its own to be read back out of.
                }
            }

            private static bool IsCountry(string code)
            {
                // Only two letters count as a country, so numeric region codes such as three-digit
                // ones get no flag or code.
                return code != null && code.Length == 2 && char.IsLetter(code[0]) && char.IsLetter(code[1]);
            }

            public void Draw(Context context, Font font, Color background, ValueDisplayFrame frame)
            {
                RectangleF rect = frame.Inner;

                // The flag gutter is as wide as the row is high, but no more than a third of the width.
                float width = Math.Min(rect.Height, rect.Width / 3f);

                rect.SplitHorizontal(rect.X + width, out RectangleF flag, out RectangleF names);

                DrawFlag(context, font, background, flag, frame);
                DrawNames(context.Graphics, font, background, names.AdjustSides(-5, 0, 0, 0), frame);
            }

            private void DrawFlag(Context context, Font font, Color background, RectangleF gutter, ValueDisplayFrame frame)
            {
                RectangleF box = gutter.ToInnerSquare();
                // The square is taken from inside the gutter and pushed against its left edge.
                box.X = gutter.X;

                // Where no flag is drawn the country code stands in for it; without a code the gutter stays empty.
                bool shown = LanguageFlags.Draw(context.Graphics, box, _language);
                if (!shown)
                {
                    if (_code != null)
                        DrawCode(context.Graphics, font, background, box);
                    else
                        return;
                }

                // The country detail is added only when a flag or a code was actually drawn.
                frame.AddDetail(box, _country);
            }

            /// <summary>
            /// The width of the text, or zero when there is none.
            /// </summary>
            private static float Measure(Font font, string text)
            {
                return string.IsNullOrEmpty(text) ? 0f : font.MeasureString(text).Width;
            }

            /// <summary>
            /// Draws a faded text aligned right against the edge of the row, with a detail for it.
            /// </summary>
            private static void DrawColumn(Graphics graphics, Font font, Color fore, RectangleF row, string text, string detail, ValueDisplayFrame frame)
            {
                if (string.IsNullOrEmpty(text))
                    return;

                SizeF size = font.MeasureString(text);
                // The text is vertically centred in the row and sits flush against its right edge.
                RectangleF box = new RectangleF(row.Right - size.Width, row.Y + 0.5f * (row.Height - size.Height), size.Width, size.Height);

                graphics.DrawText(font, fore.WithA(0.4f), box.Location, text);
                frame.AddDetail(box, detail);
            }

            private void DrawCode(Graphics graphics, Font font, Color background, RectangleF box)
            {
                Color outline = background.Contrast(0.8f);

                graphics.DrawRectangle(outline.WithA(0.2f), box);

                // The font shrinks until the code fits inside a margin of the outline.
                SizeF size = font.MeasureString(_code);
                RectangleF margin = box.AdjustSides(-2, -1);

                if (size.Width > margin.Width || size.Height > margin.Height)
                {
                    // The smaller of the two ratios keeps both dimensions inside the margin. A
                    // code 30 wide in a margin 20 wide gives a scale of about 0.67.
                    float shrink = Math.Min(margin.Width / size.Width, margin.Height / size.Height);
                    font = font.Resize(font.Size * shrink);
                    size = font.MeasureString(_code);
                }

                PointF at = new PointF(box.MiddleX - 0.5f * size.Width, box.MiddleY - 0.5f * size.Height);
                graphics.DrawText(font, outline.WithA(0.5f), at, _code);
            }

            private void DrawNames(Graphics graphics, Font font, Color background, RectangleF box, ValueDisplayFrame frame)
            {
                // The font is shrunk so two lines fit. The locale and the money sample go in a right-hand column
                // when there is room for both, otherwise the locale alone when there is room for that.
                float half = box.Height / 2f;
                float whole = font.Ascent + font.Descent + font.Leading;

                // The scale never goes above one, so fonts are only ever shrunk. With a half
                // height of 8 and a line height of 12 the scale is about 0.67. Below 0.99 is the
                // point at which a resize is considered worth making.
                float scale = Math.Min(1f, half / whole);
                if (scale < 0.99f)
                    font = font.Resize(font.Size * scale);

                Color ink = background.Contrast(0.8f);

                RectangleF top = new RectangleF(box.X, box.Y, box.Width, half);
                RectangleF bottom = new RectangleF(box.X, box.Y + half, box.Width, half);

                float space = font.MeasureString("0").Width;
                float side = Math.Max(Measure(font, _locale), Measure(font, _money));

                // The two-row column is used only when the wider of locale and money plus one
                // digit's space takes less than 60% of the width. Otherwise the locale alone is
                // tried against 50%.
                if (side > 0 && side + space < 0.6f * box.Width)
                {
                    // Locale beside the English name, money beside the native one.
                    DrawColumn(graphics, font, ink, top, _locale, _detail, frame);
                    DrawColumn(graphics, font, ink, bottom, _money, _currency, frame);

                    // The name rows are narrowed by the column width plus the space, so the
                    // trimmed names stop before the right-hand text.
                    top.Width -= side + space;
                    bottom.Width -= side + space;
                }
                else
                {
                    float beside = Measure(font, _locale);
                    if (beside > 0 && beside + space < 0.5f * box.Width)
                    {
                        DrawColumn(graphics, font, ink, top, _locale, _detail, frame);
                        top.Width -= beside + space;
                    }
                }

                using (SolidBrush write = new SolidBrush(ink))
                {
                    _english.Draw(graphics, write, font, top, -1, 0);
                }

                using (SolidBrush native = new SolidBrush(ink.WithA(0.4f)))
                {
                    _native.Draw(graphics, native, font, bottom, -1, 0);
                }
            }
        }
    }
}
