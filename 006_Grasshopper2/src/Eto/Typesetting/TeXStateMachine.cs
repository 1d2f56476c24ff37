/*
 * Tracks nested typesetting state while markup macros open and close. The state is kept as four
 * parallel stacks of macro kinds, fonts, colours and font styles, plus subscript and superscript
 * flags. The constructor seeds each stack with the body settings from the supplied TeXFonts.
 * BeginMacro pushes onto a subset of stacks chosen by the command, and EndMacro pops the top macro
 * and undoes exactly that subset. Font, Colour, Style and Traits read the stack tops, so each
 * successful BeginMacro must be paired with one EndMacro for the stacks to stay aligned.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;

namespace Eto.Typesetting
{
    /// <summary>
    /// Represents the TeX parser's state machine, which governs font choice, boxes and features.
    /// </summary>
    internal sealed class TeXStateMachine
    {
        /// <summary>
        /// Gets the colour used to indicate an invalid <c>\colour</c> assignment.
        /// </summary>
        internal static readonly Color InvalidColour = Colors.DeepPink;

        #region Fields

        /// <summary>
        /// Supplies the body, code and maths fonts and tints that the text, code and math macros
        /// push.
        /// </summary>
        private readonly TeXFonts _texFonts;

        private readonly Stack<Font> _fonts = new Stack<Font>();

        private readonly Stack<Color> _colours = new Stack<Color>();

        /// <summary>
        /// Holds the open macros with the innermost on top; EndMacro uses the popped kind to decide
        /// which other stacks to pop.
        /// </summary>
        private readonly Stack<TeXMacro> _macros = new Stack<TeXMacro>();
        private readonly Stack<TeXFontStyle> _styles = new Stack<TeXFontStyle>();

        #endregion

        /// <summary>
        /// Creates a new <see cref="TeXStateMachine"/> instance.
        /// </summary>
        /// <param name="fonts">The base font to start at.</param>
        public TeXStateMachine(TeXFonts fonts) 
        {
            this._texFonts = fonts;

            // These seeded entries form the floor: the Pop helpers always leave one element, so
            // unbalanced closers fall back to body settings rather than emptying a stack.
            this._macros.Push(TeXMacro.Text);
            this._fonts.Push(fonts.BodyFont);
            this._colours.Push(fonts.BodyTint);
            this._styles.Push(TeXFontStyle.Body);
        }

        /// <summary>
        /// Gets whether or not the current stack is subscripted.
        /// </summary>
        public Boolean Subscript { get; private set; } = false;

        /// <summary>
        /// Gets whether or not the current stack is superscripted.
        /// </summary>
        public Boolean Superscript { get; private set; } = false;

        /// <summary>
        /// Gets whether or not the current stack is either subscripted or superscripted.
        /// </summary>
        public Boolean SubOrSuperscript => Subscript || Superscript;

        /// <summary>
        /// Gets the current font style.
        /// </summary>
        public TeXFontStyle Style => _styles.Count > 0 ? _styles.Peek() : TeXFontStyle.Body;

        /// <summary>
        /// Gets the features and traits of the current font style on the state machine stack.
        /// </summary>
        public TeXBoxTraits Traits
        {
            get
            {
                TeXBoxTraits flags = TeXBoxTraits.None;

                TeXFontStyle style = Style;

                switch (style)
                {
                    case TeXFontStyle.Math:
                        flags |= TeXBoxTraits.Math;
                        break;

                    case TeXFontStyle.Code:
                        flags |= TeXBoxTraits.Code;
                        break;
                }

                // Stack enumeration runs from the innermost macro outward; an open colour macro at
                // any depth marks the traits as explicitly coloured.
                foreach (TeXMacro macro in _macros)
                {
                    if (macro != TeXMacro.Colour)
                    {
                        continue;
                    }

                    flags |= TeXBoxTraits.ExplicitColour;
                    break;
                }

                return flags;
            }
        }

        /// <summary>
        /// Gets whether or not this <see cref="TeXStateMachine"/> states suppressing breaking.
        /// </summary>
        public Boolean SuppressBreaks => Style != TeXFontStyle.Body;

        /// <summary>
        /// Gets the current colour.
        /// </summary>
        public Color Colour => (_colours.Count > 0) ? _colours.Peek() : Colors.Black;

        /// <summary>
        /// Gets the current font.
        /// </summary>
        public Font Font
        {
            get
            {
                Font currentFont = this._fonts.Peek();

                if (this.SubOrSuperscript)
                {
                    // Subscript and superscript get the same scaled font; only ApplyVerticalOffset
                    // tells them apart.
                    return TeX.FontToSuperScript(currentFont);
                }

                return currentFont;
            }
        }

        /// <summary>
        /// Applies any vertical offset to a <see cref="TeXBox"/> instance.
        /// </summary>
        public TeXBox ApplyVerticalOffset(TeXBox box)
        {
            // Only subscripts are shifted, using the unscaled top font: with Ascent 12 and Descent
            // 3 the offset is 0.333 × 12 + 0.5 × 3 ≈ 5.5. Superscript boxes are returned unchanged
            // here.
            if (this.Subscript)
            {
                Font fn = this._fonts.Peek();

                Single riseAmount = 0.333f * fn.Ascent;
                Single typExtra = 0.5f * fn.Descent;
                return box.WithTypographicOffset(riseAmount + typExtra);
            }

            return box;
        }

        /// <summary>
        /// Processes the beginning of a state transition, sorting it out into a stack of state.
        /// </summary>
        public Boolean BeginMacro(String command)
        {
            // A null or unrecognised command matches no branch and returns false without touching
            // any stack.
            if (string.Equals(command, "emph", StringComparison.Ordinal))
            {
                this.ParseEmph();
            }
            else if (string.Equals(command, "bold", StringComparison.Ordinal))
            {
                this.ParseBold();
            }
            else if (string.Equals(command, "text", StringComparison.Ordinal))
            {
                this.ParseText();
            }
            else if (string.Equals(command, "code", StringComparison.Ordinal))
            {
                this.ParseCode();
            }
            else if (string.Equals(command, "math", StringComparison.Ordinal) || string.Equals(command, "maths", StringComparison.Ordinal))
            {
                this.ParseMath();
            }
            else if (StartsWith(command, "color[") || StartsWith(command, "colour["))
            {
                // Only the prefix is checked here; ParseColour validates the bracketed
                // specification.
                this.ParseColour(command);
            }
            else if (string.Equals(command, "sub", StringComparison.Ordinal) || string.Equals(command, "_", StringComparison.Ordinal))
            {
                this.ParseSubscript();
            }
            else if (string.Equals(command, "super", StringComparison.Ordinal) || string.Equals(command, "^", StringComparison.Ordinal))
            {
                this.ParseSuperscript();
            }
            else
            {
                return false;
            }

            return true;
        }

        private static Boolean StartsWith(String command, String prefix)
        {
            if (command == null)
            {
                return false;
            }
            return command.StartsWith(prefix, StringComparison.Ordinal);
        }

        private void ParseEmph()
        {
            this._macros.Push(TeXMacro.Emph);
            this._fonts.Push(this.Emphasise(this._fonts.Peek()));
        }

        private void ParseBold()
        {
            this._macros.Push(TeXMacro.Bold);
            this._fonts.Push(this.Embolden(this._fonts.Peek()));
        }

        private void ParseText()
        {
            this._macros.Push(TeXMacro.Text);
            this._styles.Push(TeXFontStyle.Body);
            this._colours.Push(this._texFonts.BodyTint);
            this._fonts.Push(this._texFonts.BodyFont);
        }

        private void ParseCode()
        {
            this._macros.Push(TeXMacro.Code);
            this._styles.Push(TeXFontStyle.Code);
            this._colours.Push(this._texFonts.CodeTint);
            this._fonts.Push(this._texFonts.CodeFont);
        }

        private void ParseMath()
        {
            this._macros.Push(TeXMacro.Math);
            this._styles.Push(TeXFontStyle.Math);
            this._colours.Push(this._texFonts.MathTint);
            this._fonts.Push(this._texFonts.MathFont);
        }

        private void ParseColour(String command)
        {
            // The macro is pushed before validation, and every path below pushes exactly one
            // colour, which EndMacro later pops.
            this._macros.Push(TeXMacro.Colour);

            // The colour spec is everything between the first [ and the final ].
            // A malformed specification falls back to an error colour.
            Int32 open = command.IndexOf('[');
            // Requires a '[' and a trailing ']'. TrimEnd then strips every trailing ']', so the
            // spec is the text after the first '[' minus the closing brackets.
            if ((open < 0) || !command.EndsWith("]"))
            {
                this._colours.Push(InvalidColour);
                return;
            }

            Grasshopper2.Parsing.Result<Grasshopper2.Types.Colour.Colour> colour = Grasshopper2.Parsing.Interpret.Colour(Grasshopper2.Parsing.Fragments.Create(command.Substring(open + 1).TrimEnd(']'), Grasshopper2.Parsing.Fragmentation.Default), false);

            if (colour.Success)
            {
                this._colours.Push(colour.Value.ToEto());
                return;
            }

            // A spec that fails to parse still pushes a colour, keeping the colour stack in step
            // with the macro stack.
            this._colours.Push(InvalidColour);
        }

        private void ParseSubscript()
        {
            this._macros.Push(TeXMacro.Sub);

            // The flags are exclusive, and the innermost script macro wins, so \super opened
            // inside \sub clears Subscript until it closes.
            this.Subscript = true;
            this.Superscript = false;
        }

        private void ParseSuperscript()
        {
            this._macros.Push(TeXMacro.Super);

            this.Subscript = false;
            this.Superscript = true;
        }

        /// <summary>
        /// Processes the end of a state transition, sorting it out into a stack of state.
        /// </summary>
        public Boolean EndMacro()
        {
            // The seeded Text macro can itself be popped. Its colour, style and font remain
            // because the Pop helpers refuse the last element, and any further call then returns
            // false.
            if (_macros.Count == 0)
            {
                return false;
            }

            // Each case undoes exactly the stacks that the matching Parse method pushed; a new
            // macro kind needs a case here that pops the same set.
            switch (this._macros.Pop())
            {
                case TeXMacro.Text:
                case TeXMacro.Code:
                case TeXMacro.Math:
                    this.PopColour();
                    this.PopStyle();
                    this.PopFont();
                    break;

                case TeXMacro.Sub:
                case TeXMacro.Super:
                    // Sub and super push only a macro, so closing one just recomputes both flags
                    // from the macros still open.
                    this.SetSubSuperProperties();
                    break;

                case TeXMacro.Emph:
                case TeXMacro.Bold:
                    this.PopFont();
                    break;

                case TeXMacro.Colour:
                    this.PopColour();
                    break;

                default:
                    return false;
            }

            return true;
        }

        private void PopFont()
        {
            // Keeping one font guarantees that the Peek calls in Font and ApplyVerticalOffset
            // never meet an empty stack.
            if (this._fonts.Count > 1) { this._fonts.Pop(); }
        }

        private void PopColour()
        {
            if (this._colours.Count > 1) { this._colours.Pop(); }
        }

        private void PopStyle()
        {
            if (this._styles.Count > 1) { this._styles.Pop(); }
        }

        private void SetSubSuperProperties()
        {
            this.Subscript = false;
            this.Superscript = false;

            // Scans from the innermost macro outward and stops at the first script macro; for
            // example, in \super{a\sub{b}c}, closing the sub restores Superscript for c.
            foreach (TeXMacro m in this._macros)
            {
                if (m == TeXMacro.Sub)
                {
                    this.Subscript = true;
                    return;
                }

                if (m == TeXMacro.Super)
                {
                    this.Superscript = true;
                    return;
                }
            }
        }

        private Font Embolden(Font font)
        {
            // XOR toggles bold, so \bold nested inside \bold returns to the non-bold weight.
            FontStyle style = font.FontStyle ^ FontStyle.Bold;
            return new Font(font.Family, font.Size, style, font.FontDecoration);
        }

        private Font Emphasise(Font font)
        {
            // Italic is toggled the same way, so nested \emph alternates between italic and
            // upright.
            FontStyle style = font.FontStyle;
            if (style.HasFlag(FontStyle.Italic)) { style &= ~FontStyle.Italic; }
            else { style |= FontStyle.Italic; }
            return new Font(font.Family, font.Size, style, font.FontDecoration);
        }
    }
}
