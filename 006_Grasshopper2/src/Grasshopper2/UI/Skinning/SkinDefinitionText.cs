namespace Grasshopper2.UI.Skinning
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Text form of a skin definition.
    /// <para>
    /// The form is <c>property = value</c>, one per line, with <c>//</c> starting a comment. Property
    /// names are the stable tokens of <see cref="SkinProperties"/>. A value is a colour, a number,
    /// a dash pattern or a style filter, or the name of another property of the same kind followed
    /// by modifiers, separated by <c>|</c>. Every property not named in the text simply keeps its
    /// built-in default.
    /// </para>
    /// </summary>
    public static class SkinDefinitionText
    {
        const string HeaderPrefix = "Skin.";
        const string AuthorKey = "Skin.Author";
        const string DescriptionKey = "Skin.Description";

        /// <summary>
        /// The text form written for a style value with no modifiers.
        /// </summary>
        public const string NoFilter = "None";

        /// <summary>
        /// The text form written for a dash pattern with no dashes, which is a solid wire.
        /// </summary>
        public const string SolidDash = "Solid";

        /// <summary>
        /// Writes a definition in the text form, with one line per property that is bound.
        /// Properties are grouped by the first two parts of their name.
        /// </summary>
        public static string Write(SkinDefinition definition)
        {
            if (definition == null) throw new ArgumentNullException(nameof(definition));

            var lines = new List<KeyValuePair<string, string>>();
            int width = 0;

            foreach (var id in SkinProperties.All)
            {
                var binding = definition[id];
                // Only bound properties are written. An unbound one keeps its default when the
                // text is read back.
                if (binding == null) continue;

                string token = SkinProperties.ToToken(id);
                // The widest token sets the padding, so every "=" lines up in one column.
                width = Math.Max(width, token.Length);
                lines.Add(new KeyValuePair<string, string>(token, binding.ToText()));
            }

            var text = new System.Text.StringBuilder();
            text.AppendLine("// Grasshopper 2 skin definition.");
            text.AppendLine("// A property is either set here, or inherits from another property through modifiers.");
            text.AppendLine("// Properties not listed keep their built-in default, except that an icon property");
            text.AppendLine("// follows the same property in the other mode when only that one is listed.");

            if (definition.Author.Length > 0 || definition.Description.Length > 0)
            {
                text.AppendLine();
                if (definition.Author.Length > 0)
                    text.AppendLine(AuthorKey.PadRight(DescriptionKey.Length) + " = " + definition.Author);

                // Each line of a multi-line description gets its own Skin.Description line. Parse
                // joins repeated Description lines with "\n", so the text survives a round trip.
                foreach (string line in definition.Description.Split('\n'))
                {
                    if (definition.Description.Length > 0)
                        text.AppendLine(DescriptionKey + " = " + line);
                }
            }

            string group = string.Empty;
            foreach (var pair in lines)
            {
                // The group is the token up to its second dot, so "A.B.C" belongs to group "A.B".
                // A blank line is written each time the group changes. Write relies on
                // SkinProperties.All giving tokens of one group next to each other.
                string inGroup = pair.Key.Substring(0, pair.Key.IndexOf('.', pair.Key.IndexOf('.') + 1));
                if (!inGroup.Equals(group, StringComparison.Ordinal))
                {
                    text.AppendLine();
                    group = inGroup;
                }
                text.Append(pair.Key.PadRight(width));
                text.Append(" = ");
                text.AppendLine(pair.Value);
            }

            return text.ToString();
        }

        /// <summary>
        /// Writes a colour as a text value, with its space.
        /// </summary>
        public static string WriteColour(Types.Colour.Colour colour)
        {
            if (colour == null) throw new ArgumentNullException(nameof(colour));

            string text;

            if (colour.Space == Types.Colour.Space.Oklab)
            {
                // An Oklab colour is written as oklch. Its a and b channels are turned into chroma
                // and hue, and lightness is kept as it is.
                Types.Colour.ColourConversions.Oklab_Oklch(colour[1], colour[2], out double chroma, out double hue);
                text = string.Format(
                    CultureInfo.InvariantCulture,
                    "oklch({0:0.####} {1:0.####} {2:0.##})",
                    colour[0], chroma, hue);
            }
            else
            {
                // Every space other than Oklab is written as hex sRGB, after conversion when
                // needed.
                var rgb = colour.Space == Types.Colour.Space.Rgb
                    ? colour
                    : colour.WithSpace(Types.Colour.Space.Rgb);

                text = string.Format(
                    "#{0:X2}{1:X2}{2:X2}",
                    Byte(rgb[0]),
                    Byte(rgb[1]),
                    Byte(rgb[2]));
            }

            // Alpha is written only when it would not round to 100%. For example, 0.5 gives " /
            // 50%", while 0.9996 gives nothing. TryParseNumber divides the percentage by 100 again
            // when reading.
            if (colour.Alpha < 0.9995f)
                text = text + " / " + Math.Round(colour.Alpha * 100.0).ToString(CultureInfo.InvariantCulture) + "%";

            return text;
        }

        /// <summary>
        /// The channel is clamped to 0..1 and scaled to a byte. For example, 0.5 gives 127.5, which
        /// Math.Round takes to 128, and 1.2 gives 255.
        /// </summary>
        static int Byte(double channel) => (int)Math.Round(Math.Max(0, Math.Min(1, channel)) * 255);

        /// <summary>
        /// Writes a length with at most three decimals.
        /// </summary>
        public static string WriteLength(double length) => Math.Round(length, 3).ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>
        /// Writes a style filter, which is none when it is empty.
        /// </summary>
        public static string WriteFilter(Modifier[]? filter)
        {
            if (filter == null || filter.Length == 0) return NoFilter;

            var text = new System.Text.StringBuilder();
            for (int i = 0; i < filter.Length; i++)
            {
                if (i > 0) text.Append(" | ");
                text.Append(filter[i].ToText());
            }
            return text.ToString();
        }

        /// <summary>
        /// Writes a dash pattern, which is solid when it is empty.
        /// </summary>
        public static string WriteDash(float[]? dash)
        {
            if (dash == null || dash.Length == 0) return SolidDash;

            var text = new System.Text.StringBuilder();
            for (int i = 0; i < dash.Length; i++)
            {
                if (i > 0) text.Append(' ');
                text.Append(Math.Round(dash[i], 3).ToString("0.###", CultureInfo.InvariantCulture));
            }
            return text.ToString();
        }

        /// <summary>
        /// Parses a dash pattern, a solid wire, or nothing at all.
        /// </summary>
        public static bool TryParseDash(string? text, out float[] dash, out string? error)
        {
            // When the parse fails, the out value is left null, and callers must check the return
            // value first.
            dash = null!;
            error = null;

            text = (text ?? string.Empty).Trim();
            // Empty text and "Solid" both give an empty pattern, which is the form WriteDash
            // writes as Solid.
            if (text.Length == 0 || text.Equals(SolidDash, StringComparison.OrdinalIgnoreCase))
            {
                dash = Array.Empty<float>();
                return true;
            }

            var tokens = text.Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            var lengths = new float[tokens.Length];
            float total = 0;

            for (int i = 0; i < tokens.Length; i++)
            {
                if (!TryParseNumber(tokens[i], out double length) || length < 0)
                {
                    error = "'" + tokens[i] + "' is not a dash or gap length. Use numbers that are not negative, in multiples of the wire width, or Solid.";
                    return false;
                }
                lengths[i] = (float)length;
                total += lengths[i];
            }

            // Single zero lengths are allowed, but a pattern with all zero lengths is refused
            // because it would draw nothing.
            if (total <= 0)
            {
                error = "A dash pattern needs at least one length above zero.";
                return false;
            }

            dash = lengths;
            return true;
        }

        /// <summary>
        /// Parses a style filter, which is one or more colour modifiers separated by <c>|</c>.
        /// </summary>
        public static bool TryParseFilter(string? text, out Modifier[] filter, out string? error)
        {
            filter = null!;
            error = null;

            text = (text ?? string.Empty).Trim();
            // Empty text and "None" both give an empty filter, which WriteFilter writes back as
            // None.
            if (text.Length == 0 || text.Equals(NoFilter, StringComparison.OrdinalIgnoreCase))
            {
                filter = Array.Empty<Modifier>();
                return true;
            }

            var parts = text.Split('|');
            var modifiers = new Modifier[parts.Length];

            for (int i = 0; i < parts.Length; i++)
            {
                if (!Modifier.TryParse(parts[i], out modifiers[i], out error))
                    return false;

                // A filter may hold colour modifiers only, even though Modifier.TryParse also
                // accepts other kinds.
                if (modifiers[i].Kind != PropertyType.Colour)
                {
                    error = "'" + parts[i].Trim() + "' is not a colour modifier, and a filter is made of colour modifiers only.";
                    return false;
                }
            }

            filter = modifiers;
            return true;
        }

        /// <summary>
        /// Parses a plain number, which may have a leading plus sign.
        /// </summary>
        internal static bool TryParseNumber(string? text, out double value)
        {
            value = 0;

            text = (text ?? string.Empty).Trim();
            if (text.Length == 0) return false;

            bool percentage = false;
            // A trailing "%" divides the number by 100, so "50%" gives 0.5. A trailing "°" is only
            // dropped, so "30°" gives 30.
            if (text.EndsWith("%", StringComparison.Ordinal))
            {
                percentage = true;
                text = text.Substring(0, text.Length - 1);
            }
            else if (text.EndsWith("°", StringComparison.Ordinal))
            {
                text = text.Substring(0, text.Length - 1);
            }

            if (text.StartsWith("+", StringComparison.Ordinal)) text = text.Substring(1);

            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return false;

            if (percentage) value /= 100;

            // double.TryParse accepts "NaN" and "Infinity" in the invariant culture, so both are
            // refused here.
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        /// <summary>
        /// Parses a whole number of percent, with or without the sign.
        /// </summary>
        internal static bool TryParsePercent(string? text, out int value)
        {
            value = 0;

            text = (text ?? string.Empty).Trim();
            if (text.EndsWith("%", StringComparison.Ordinal) || text.EndsWith("°", StringComparison.Ordinal))
                text = text.Substring(0, text.Length - 1);

            if (text.StartsWith("+", StringComparison.Ordinal)) text = text.Substring(1);

            // Unlike TryParseNumber, the number is returned as it stands, so "50%" gives 50. A "°"
            // suffix is also dropped.
            return int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Reads a definition from the text form into <paramref name="definition"/>. Lines that
        /// cannot be read are collected into <paramref name="errors"/> and the rest are still read,
        /// so that one mistyped line does not throw away the whole definition.
        /// </summary>
        /// <returns>True when the whole text was read without error.</returns>
        public static bool Parse(string? text, SkinDefinition definition, List<string> errors)
        {
            if (definition == null) throw new ArgumentNullException(nameof(definition));

            // With no list given, errors still go into a local list, so the return value stays
            // correct.
            errors = errors ?? new List<string>();
            // The list may already hold entries. Success means only that this call added none.
            int start = errors.Count;

            text = StripBlockComments(text ?? string.Empty);
            var lines = text.Split('\n');

            for (int line = 0; line < lines.Length; line++)
            {
                string raw = lines[line];
                // The first "//" anywhere on the line starts a comment, including one inside a
                // value.
                int comment = raw.IndexOf("//", StringComparison.Ordinal);
                if (comment >= 0) raw = raw.Substring(0, comment);
                raw = raw.Trim();

                if (raw.Length == 0) continue;

                // The line splits at the first "=", so a value may itself contain "=".
                int equals = raw.IndexOf('=');
                if (equals < 0)
                {
                    errors.Add($"Line {line + 1}: expected 'property = value'.");
                    continue;
                }

                string key = raw.Substring(0, equals).Trim();
                string value = raw.Substring(equals + 1).Trim();

                if (key.StartsWith(HeaderPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    if (key.Equals(AuthorKey, StringComparison.OrdinalIgnoreCase))
                    {
                        definition.Author = value;
                        continue;
                    }

                    if (key.Equals(DescriptionKey, StringComparison.OrdinalIgnoreCase))
                    {
                        definition.Description = definition.Description.Length == 0
                            ? value
                            : definition.Description + "\n" + value;
                        continue;
                    }

                    // Any other Skin.* header key is skipped without an error.
                    continue;
                }

                if (!SkinProperties.TryParse(key, out PropertyId id))
                {
                    errors.Add($"Line {line + 1}: '{key}' is not a skin property.");
                    continue;
                }

                if (!TryParseBinding(value, SkinProperties.KindOf(id), out Binding binding, out string inner))
                {
                    errors.Add($"Line {line + 1}: {inner}");
                    continue;
                }

                try
                {
                    // Bind can still refuse a parsed binding. Its ArgumentException is reported
                    // against this line instead of stopping the read.
                    definition.Bind(id, binding);
                }
                catch (ArgumentException e)
                {
                    errors.Add($"Line {line + 1}: {e.Message}");
                }
            }

            return errors.Count == start;
        }

        /// <summary>
        /// Removes <c>/* ... */</c> blocks, keeping the line breaks so that later errors
        /// still point at the right line.
        /// </summary>
        static string StripBlockComments(string text)
        {
            var builder = new System.Text.StringBuilder(text.Length);
            int at = 0;

            while (at < text.Length)
            {
                int open = text.IndexOf("/*", at, StringComparison.Ordinal);
                if (open < 0)
                {
                    builder.Append(text, at, text.Length - at);
                    break;
                }

                builder.Append(text, at, open - at);

                int close = text.IndexOf("*/", open + 2, StringComparison.Ordinal);
                if (close < 0)
                {
                    // An unclosed block is kept as text, so its lines are read and reported.
                    builder.Append(text, open, text.Length - open);
                    break;
                }

                // Only the line breaks inside a block are kept, so the line numbers after it do
                // not shift.
                for (int i = open; i < close; i++)
                {
                    if (text[i] == '\n') builder.Append('\n');
                }

                at = close + 2;
            }

            return builder.ToString();
        }

        /// <summary>
        /// Reads a value and its modifiers. Colour and number values are literal; a dash property
        /// can also be a dash pattern and a filter property can also be a style filter. An inherited
        /// value names another property of the same kind.
        /// </summary>
        public static bool TryParseBinding(string? text, PropertyType kind, out Binding binding, out string? error)
        {
            binding = null!;
            error = null;

            text = (text ?? string.Empty).Trim();
            if (text.Length == 0) { error = "Missing value."; return false; }

            string[] parts = text.Split('|');

            // For a filter or dash property, the value is read as a literal unless its first part
            // names a property. A literal filter or dash therefore cannot begin with a property
            // token.
            if (kind == PropertyType.Filter &&
                !SkinProperties.TryParse(parts[0], out _))
            {
                if (!TryParseFilter(text, out Modifier[] filter, out error))
                    return false;

                binding = Binding.Literal(SkinValue.From(filter));
                return true;
            }

            if (kind == PropertyType.Dash &&
                !SkinProperties.TryParse(parts[0], out _))
            {
                if (!TryParseDash(text, out float[] dash, out error))
                    return false;

                binding = Binding.Literal(SkinValue.From(dash));
                return true;
            }

            if (SkinProperties.TryParse(parts[0], out PropertyId source))
            {
                // Inheritance is only allowed between properties of the same kind.
                if (SkinProperties.KindOf(source) != kind)
                {
                    error = $"'{parts[0].Trim()}' is a {SkinProperties.KindOf(source)} property and cannot be inherited by a {kind} property.";
                    return false;
                }

                var modifiers = new Modifier[parts.Length - 1];

                for (int i = 1; i < parts.Length; i++)
                {
                    if (!Modifier.TryParse(parts[i], out modifiers[i - 1], out error))
                        return false;

                    // Each modifier must act on the kind of the property being set. A colour
                    // modifier on a number property is refused.
                    if (modifiers[i - 1].Kind != kind)
                    {
                        error = $"'{parts[i].Trim()}' does not apply to a {kind} property.";
                        return false;
                    }
                }

                binding = Binding.Inherit(source, modifiers);
                return true;
            }

            // A "|" after something that is not a property is refused, because modifiers only
            // follow an inherited value.
            if (parts.Length > 1)
            {
                error = "'" + parts[0].Trim() + "' is not a property; only inherited values take modifiers.";
                return false;
            }

            if (kind == PropertyType.Colour)
            {
                if (!TryParseColour(text, out Types.Colour.Colour colour))
                {
                    error = "'" + text + "' is not a colour. Use #RRGGBB, oklch(L C H), oklab(L a b) or rgb(r g b), with an optional '/ alpha'.";
                    return false;
                }

                binding = Binding.Literal(SkinValue.From(colour));
                return true;
            }

            // Every kind left over from the checks above is read as a plain number.
            if (!TryParseNumber(text, out double number))
            {
                error = "'" + text + "' is not a number.";
                return false;
            }

            binding = Binding.Literal(SkinValue.From(number));
            return true;
        }

        /// <summary>
        /// Parses a colour in <c>#RRGGBB</c>, <c>#RRGGBBAA</c>, <c>#RGB</c>, <c>oklch(L C H)</c>,
        /// <c>oklab(L a b)</c> or <c>rgb(r g b)</c>, with an optional <c>/ alpha</c>.
        /// </summary>
        public static bool TryParseColour(string? text, out Types.Colour.Colour colour)
        {
            colour = null!;

            text = (text ?? string.Empty).Trim();
            if (text.Length == 0) return false;

            float alpha = 1;
            int slash = text.LastIndexOf('/');
            // The alpha slash is taken only when it comes after any "(". A hex value has no "(",
            // so its slash always counts. For example, "#FF8800 / 50%" splits into the colour and
            // 0.5.
            if (slash >= 0 && text.IndexOf('(') < slash)
            {
                if (!TryParseNumber(text.Substring(slash + 1), out double value) || value < 0 || value > 1)
                    return false;

                alpha = (float)value;
                text = text.Substring(0, slash).Trim();
            }

            if (text.StartsWith("#", StringComparison.Ordinal))
            {
                if (!TryParseHex(text.Substring(1), out double r, out double g, out double b, out float hexAlpha))
                    return false;

                // A hex alpha and a slash alpha multiply. For example, "#RRGGBB80 / 50%" gives
                // about 0.502 × 0.5 = 0.25.
                colour = Types.Colour.Colour.FromRgb(r, g, b, alpha * hexAlpha);
                return true;
            }

            int open = text.IndexOf('(');
            if (open <= 0 || !text.EndsWith(")", StringComparison.Ordinal)) return false;

            // The function name is compared in lower case, so "OKLCH(...)" is accepted.
            string kind = text.Substring(0, open).Trim().ToLowerInvariant();
            var channels = text.Substring(open + 1, text.Length - open - 2)
                               .Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // Exactly three channels are required. Spaces, commas and tabs all separate them.
            if (channels.Length != 3) return false;

            var values = new double[3];
            for (int i = 0; i < 3; i++)
            {
                if (!TryParseNumber(channels[i], out values[i])) return false;
            }

            switch (kind)
            {
                case "oklch":
                    colour = Types.Colour.Colour.FromOklch(values[0], values[1], values[2], alpha);
                    return true;

                case "oklab":
                    colour = Types.Colour.Colour.FromOklab(values[0], values[1], values[2], alpha);
                    return true;

                case "rgb":
                case "srgb":
                    // rgb() accepts either 0 to 1 or 0 to 255.
                    if (values[0] > 1 || values[1] > 1 || values[2] > 1)
                    {
                        for (int i = 0; i < 3; i++) values[i] = values[i] / 255;
                    }
                    colour = Types.Colour.Colour.FromRgb(values[0], values[1], values[2], alpha);
                    return true;

                default:
                    return false;
            }
        }

        static bool TryParseHex(string hex, out double r, out double g, out double b, out float alpha)
        {
            r = g = b = 0;
            alpha = 1;

            // Short hex doubles each digit, so "f80" becomes "ff8800". A short form never carries
            // alpha.
            if (hex.Length == 3)
                hex = new string(new[] { hex[0], hex[0], hex[1], hex[1], hex[2], hex[2] });

            if (hex.Length != 6 && hex.Length != 8) return false;

            for (int i = 0; i < hex.Length; i++)
            {
                if (!Uri.IsHexDigit(hex[i])) return false;
            }

            r = Convert.ToInt32(hex.Substring(0, 2), 16) / 255.0;
            g = Convert.ToInt32(hex.Substring(2, 2), 16) / 255.0;
            b = Convert.ToInt32(hex.Substring(4, 2), 16) / 255.0;

            if (hex.Length == 8)
                alpha = Convert.ToInt32(hex.Substring(6, 2), 16) / 255f;

            return true;
        }
    }
}
