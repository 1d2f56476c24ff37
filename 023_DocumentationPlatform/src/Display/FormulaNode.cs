using System.Collections.Generic;

namespace DocumentationPlatform.Display
{
    /// <summary>
    /// A node in the formula tree.
    /// </summary>
    internal sealed class FormulaNode
    {
        /// <summary>
        /// Nodes are built only through the factory methods below, and each one sets just the
        /// fields its kind uses.
        /// </summary>
        private FormulaNode(FormulaKind kind, string text = null)
        {
            Kind = kind;
            Text = text;
        }

        public FormulaKind Kind { get; }

        /// <summary>Glyph, identifier, number, or text content.</summary>
        public string Text { get; }

        /// <summary>Row: child items.</summary>
        public List<FormulaNode> Items { get; private set; }

        /// <summary>Atom this node is attached to (scripts, accent).</summary>
        public FormulaNode Nucleus { get; private set; }

        /// <summary>
        /// Scripts: either one may be null, but the parser never creates a Scripts node with both
        /// null.
        /// </summary>
        public FormulaNode Sub { get; private set; }
        public FormulaNode Sup { get; private set; }

        /// <summary>Fraction.</summary>
        public FormulaNode Numerator { get; private set; }
        /// <summary>
        /// Either part may be null when an argument was missing; the writer then writes an empty
        /// row.
        /// </summary>
        public FormulaNode Denominator { get; private set; }

        /// <summary>Root. Index is null for square roots.</summary>
        public FormulaNode Radicand { get; private set; }
        /// <summary>
        /// A null index selects msqrt rather than mroot.
        /// </summary>
        public FormulaNode Index { get; private set; }

        /// <summary>
        /// Fence: opening and closing delimiter glyphs. Either may be empty
        /// when written with a null delimiter (<c>\left.</c> / <c>\right.</c>).
        /// </summary>
        public FormulaNode Body { get; private set; }
        /// <summary>
        /// Delimiter glyphs, not nodes; an empty string means no delimiter is written.
        /// </summary>
        public string Open { get; private set; }
        public string Close { get; private set; }

        /// <summary>Scripts: placed as limits above and below. Operators: limits may move.</summary>
        public bool Limits { get; private set; }

        /// <summary>Fraction: whether the bar is drawn.</summary>
        public bool Rule { get; private set; }

        /// <summary>Accent: mark is placed under the nucleus rather than above it.</summary>
        public bool Below { get; private set; }

        /// <summary>Accent: the mark stretches to the width of the operand.</summary>
        public bool Stretchy { get; private set; }

        /// <summary>Accent: the operand is a rule, a line drawn below or over it.</summary>
        public bool IsRule { get; private set; }

        /// <summary>Accent: the mark is written as a true accent.</summary>
        public bool Tucked { get; private set; }

        /// <summary>Style switch: display (true) or text (false).</summary>
        public bool Display { get; private set; }

        /// <summary>Space: width as a MathML length.</summary>
        public string Width { get; private set; }


        /// <summary>
        /// The list is kept, not copied, and the parser later appends to it for an unclosed group.
        /// </summary>
        public static FormulaNode Row(List<FormulaNode> items) =>
            new FormulaNode(FormulaKind.Row) { Items = items };

        /// <summary>
        /// Limits only matters for operators, where it enables movable limits in the output.
        /// </summary>
        public static FormulaNode Leaf(FormulaKind kind, string text, bool limits = false) =>
            new FormulaNode(kind, text) { Limits = limits };

        public static FormulaNode Space(string width) =>
            new FormulaNode(FormulaKind.Space) { Width = width };

        public static FormulaNode Fraction(FormulaNode numerator, FormulaNode denominator, bool rule) =>
            new FormulaNode(FormulaKind.Fraction) { Numerator = numerator, Denominator = denominator, Rule = rule };

        public static FormulaNode Root(FormulaNode radicand, FormulaNode index) =>
            new FormulaNode(FormulaKind.Root) { Radicand = radicand, Index = index };

        public static FormulaNode Scripts(FormulaNode nucleus, FormulaNode sub, FormulaNode sup, bool limits) =>
            new FormulaNode(FormulaKind.Scripts) { Nucleus = nucleus, Sub = sub, Sup = sup, Limits = limits };

        public static FormulaNode Fence(string open, FormulaNode body, string close) =>
            new FormulaNode(FormulaKind.Fence) { Open = open, Body = body, Close = close };

        public static FormulaNode Accent(
            FormulaNode nucleus,
            string mark,
            bool stretchy,
            bool tucked,
            bool below,
            bool rule) =>
            new FormulaNode(FormulaKind.Accent, mark)
            {
                Nucleus = nucleus,
                Stretchy = stretchy,
                Tucked = tucked,
                Below = below,
                IsRule = rule
            };

        /// <summary>
        /// Style shares the Body field with Fence.
        /// </summary>
        public static FormulaNode Style(FormulaNode body, bool display) =>
            new FormulaNode(FormulaKind.Style) { Body = body, Display = display };

        public static FormulaNode Error(string text) =>
            new FormulaNode(FormulaKind.Error, text);

        public override string ToString()
        {
            // Used for debugging output only; the text is shown without escaping.
            return string.IsNullOrEmpty(Text) ? "[" + Kind + "]" : "[" + Kind + " '" + Text + "']";
        }
    }
}
