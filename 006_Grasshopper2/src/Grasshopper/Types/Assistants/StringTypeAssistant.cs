/*
 * Adapts plain .NET strings to the type-assistant contract and decides how text values are
 * described and drawn. Validation, copying, parsing and formatting all accept the string
 * unchanged, and equality and sorting are ordinal. Show picks a proxy: empty pears get the default
 * description, single-line text gets SingleLineDisplayProxy, and anything else gets
 * MultilineDisplayProxy. Both proxies pass each line through ToDisplayString, which makes
 * invisible whitespace readable and sets an indicator flag that dims the line when drawn.
 */
using Eto.Drawing;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Display;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Special;
using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using Rhino.Render;
using Rhino.UI.Gumball;
using System;
using System.Linq;

namespace Grasshopper.Types.Assistants
{
    public sealed class StringTypeAssistant : TypeAssistant<string>
    {
        /// <summary>
        /// Parallel to _whitespaceChars: the name at index i describes the character at index i, so
        /// both arrays must keep the same order and length (19 entries each).
        /// </summary>
        private static readonly string[] _whitespaceNames = { "null-char", "space", "non-breaking space", "thin space", "mid space", "thick space", "figure space", "en-space", "em-space", "punctuation space", "hair space", "narrow space", "mathematical space", "ideographic space", "zero space", "horizontal tab", "vertical tab", "line-feed", "return" };
        private static readonly char[] _whitespaceChars = { '\x0000', ' ', '\x00A0', '\x2009', '\x2005', '\x2004', '\x2007', '\x2002', '\x2003', '\x2008', '\x200A', '\x202F', '\x205F', '\x3000', '\x200B', '\t', '\x000B', '\n', '\r' };

        #region display proxies
        /// <summary>
        /// Draws one compact row of text, with an optional 20-pixel icon at the right edge when
        /// ToDisplayIcon recognises the text.
        /// </summary>
        private sealed class SingleLineDisplayProxy : IDisplayProxy
        {
            private readonly IIcon _icon;

            private readonly bool _indicator;

            private readonly CachedTrimmedText _line;

            public Height Height { get; } = Height.Compact;


            public SingleLineDisplayProxy(string line)
            {
                _icon = ToDisplayIcon(line);
                _line = new CachedTrimmedText(ToDisplayString(line, out _indicator));
            }


            void IDisplayProxy.Draw(Context context, Font font, Color background, DisplayFrame frame)
            {
                var surface = frame.Inner;

                if (_icon != null)
                {
                    // The icon's 20x20 square is centred 10 units left of the right edge, so it
                    // sits flush against that edge; the text area then loses the same 20 units so
                    // the text cannot run under the icon.
                    var icon = RectangleF.FromCenter(surface.MiddleRight.Move(-10, 0), new SizeF(20, 20));
                    _icon.Draw(new IconContext(context, icon, background));
                    surface.Width -= 20;
                }

                // Indicator text, such as spelled-out whitespace, is drawn at 30% opacity to set
                // it apart from literal content.
                using var brush = new SolidBrush(background.Contrast().WithA(_indicator ? 0.3f : 1));
                _line.Draw(context.Graphics, brush, font, surface);
            }
        }

        /// <summary>
        /// Draws one row per line, each DataPanelAttributes.SizeUnit tall, and caps the row count
        /// at 32.
        /// </summary>
        private sealed class MultilineDisplayProxy : IDisplayProxy
        {
            private readonly bool[] _indicators;

            private readonly CachedTrimmedText[] _lines;

            public MultilineDisplayProxy(string value)
            {
                var lines = value.SplitLines();
                _indicators = new bool[lines.Length];

                if (lines.Length > 32)
                {
                    var subset = new string[32];
                    _indicators = new bool[32];

                    Array.Copy(lines, subset, 30);

                    subset[30] = $"  ↓  ({lines.Length - 32 + 1} lines omitted)";
                    _indicators[30] = true;

                    subset[31] = lines.Last();

                    lines = subset;
                }

                _lines = new CachedTrimmedText[lines.Length];

                for (int i = 0; i < lines.Length; i++)
                {
                    _lines[i] = new CachedTrimmedText(ToDisplayString(lines[i], out var indicator));
                    // The check keeps the marker row's forced indicator, because ToDisplayString
                    // reports false for the marker text itself.
                    if (!_indicators[i]) _indicators[i] = indicator;
                }

                // The proxy height is one custom unit per drawn row, including the marker row.
                Height = Height.Custom(lines.Length);
            }


            public Height Height { get; }


            void IDisplayProxy.Draw(Context context, Font font, Color background, DisplayFrame frame)
            {
                var unit = DataPanelAttributes.SizeUnit;
                var surface = frame.Inner;
                // The frame is narrowed to a single row and then moved down one unit per line.
                surface.Height = unit;

                using var brushContent1 = new SolidBrush(background.Contrast());
                using var brushContent2 = new SolidBrush(background.Contrast(0.3f));

                for (int i = 0; i < _lines.Length; i++)
                {
                    _lines[i].Draw(context.Graphics, _indicators[i] ? brushContent2 : brushContent1, font, surface);
                    surface.Y += unit;
                }
            }
        }
        #endregion

        public StringTypeAssistant() : base("Text")
        {
        }

        public override bool Test(string instance, out string invalidReason)
        {
            invalidReason = null;
            return true;
        }

        public override string Copy(string instance) => instance;

        /// <summary>
        /// Reports the UTF-16 character count, and 0 for null or empty input; it always succeeds.
        /// </summary>
        public override bool Length(string instance, out double length)
        {
            if (string.IsNullOrEmpty(instance))
                length = 0;
            else
                length = instance.Length;
            return true;
        }

        /// <summary>
        /// Gives the list label: "null", "empty" or "whitespace" for those cases, the text itself
        /// when it is one line, and otherwise the first line plus a count, e.g. four lines give
        /// "first (+3 more lines)".
        /// </summary>
        public override string DescribePrimary(Pear<string> pear)
        {
            if (pear.IsEmpty)
                return "null";

            if (pear.Item.Length == 0)
                return "empty";

            if (string.IsNullOrWhiteSpace(pear.Item))
                return "whitespace";

            if (pear.Item.IsSingleLineString())
                return pear.Item;

            var lines = pear.Item.SplitLines();
            return lines.Length == 2 ? $"{lines[0]} (+1 more line)" : $"{lines[0]} (+{lines.Length -1} more lines)";
        }

        public override string Format(string instance) => instance;

        public override bool Parse(string text, out string instance, out ParseFailure failure)
        {
            failure = null;
            instance = text;
            return true;
        }

        /// <summary>
        /// Ordinal comparison, so equality and order are case-sensitive and culture-independent.
        /// </summary>
        public override bool Same(string a, string b) => string.Equals(a, b, StringComparison.Ordinal);

        public override int Sort(string a, string b) => string.CompareOrdinal(a, b);

        public override Prose.Text Text(string instance) => Prose.Text.Create("text:" + instance);

        public override bool Write(IWriter writer, Name location, string instance)
        {
            writer.String(location, instance);
            return true;
        }

        public override bool Read(IReader reader, Name location, out string instance)
        {
            instance = reader.String(location);
            return true;
        }

        /// <summary>
        /// Empty pears fall back to the default description proxy, so the other proxies never see a
        /// missing item.
        /// </summary>
        public override IDisplayProxy Show(Pear<string> pear)
        {
            if (pear.IsEmpty)
                return new DefaultDescriptionDisplayProxy<string>(pear, this.DescribeLazyBoth(pear));

            if (pear.Item.IsSingleLineString())
                return new SingleLineDisplayProxy(pear.Item);

            return new MultilineDisplayProxy(pear.Item);
        }

        #region display string formatting
        /// <summary>
        /// Matches the trimmed, lower-cased text against ten fixed words and returns the icon of
        /// the same name; any other text gets no icon.
        /// </summary>
        private static IIcon ToDisplayIcon(string text)
        {
            switch (text.ToLowerInvariant().Trim())
            {
                case "pear": return AbstractIcon.FromName("Pear");
                case "lime": return AbstractIcon.FromName("Lime");
                case "lemon": return AbstractIcon.FromName("Lemon");
                case "orange": return AbstractIcon.FromName("Orange");
                case "banana": return AbstractIcon.FromName("Banana");
                case "cherry": return AbstractIcon.FromName("Cherry");
                case "apricot": return AbstractIcon.FromName("Apricot");
                case "kumquat": return AbstractIcon.FromName("Kumquat");
                case "dewberry": return AbstractIcon.FromName("Dewberry");
                case "eggplant": return AbstractIcon.FromName("Eggplant");
            }

            return null;
        }

        /// <summary>
        /// Returns readable text plus an indicator flag that tells the proxies to dim the line.
        /// </summary>
        private static string ToDisplayString(string text, out bool indicator)
        {
            // Whitespace-only input is spelled out character by character and joined with '+',
            // e.g. " \t" becomes "space+horizontal tab"; characters missing from the table read
            // "whitespace".
            if (string.IsNullOrWhiteSpace(text))
            {
                indicator = true;

                if (text == null)
                    return "null";

                if (text.Length == 0)
                    return "empty";

                var result = new string[text.Length];

                for (int i = 0; i < text.Length; i++)
                {
                    var index = _whitespaceChars.FirstIndexOf(text[i]);
                    if (index >= 0)
                        result[i] = _whitespaceNames[index];
                    else
                        result[i] = "whitespace";
                }

                return string.Join("+", result);
            }

            // Only leading and trailing runs are marked: spaces become '·' and tabs become '»',
            // and each scan stops at the first other character, e.g. "\tab c " becomes "»ab c·".
            var chars = text.ToCharArray();

            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] == ' ')
                    chars[i] = '\u00b7';
                else if (chars[i] == '\t')
                    chars[i] = '\u00bb';
                else
                    break;
            }

            for (int i = chars.Length - 1; i >= 0; i--)
            {
                if (chars[i] == ' ')
                    chars[i] = '\u00b7';
                else if (chars[i] == '\t')
                    chars[i] = '\u00bb';
                else
                    break;
            }

            text = new string(chars);
            // Tabs that remain inside the text are widened to two spaces.
            text = text.Replace("\t", "  ");
            indicator = false;
            return text;
        }
        #endregion
    }
}
