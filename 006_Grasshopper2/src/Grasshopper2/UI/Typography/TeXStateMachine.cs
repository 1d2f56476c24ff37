/*
 * Tracks nested formatting while TeX-like markup is read. Each BeginMacro pushes an entry onto the
 * macro stack, plus onto whichever of the font, colour and style stacks that macro changes.
 * EndMacro pops the latest macro and undoes only those same stacks, so callers must pair every
 * accepted BeginMacro with one EndMacro. The Font, Colour, Style, Traits and sub/superscript
 * properties all read the tops of these stacks. The pop helpers never remove the last entry, so
 * the body settings pushed by the constructor stay underneath.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;


namespace Grasshopper2.UI.Typography
{
    internal sealed class TeXStateMachine
    {
        /// <summary>
        /// Parallel stacks whose tops give the current state. The macro stack records which of the
        /// other stacks each open macro pushed onto.
        /// </summary>
        private readonly Stack<Font> _fonts = new();
        private readonly Stack<Color> _colours = new();
        private readonly Stack<TeXMacro> _macros = new();
        private readonly Stack<TeXFontStyle> _styles = new();
        private readonly TeXFonts _texFonts;

        public TeXStateMachine(TeXFonts fonts)
        {
            _texFonts = fonts;
            // These bottom entries make Peek safe before any macro opens. The Pop helpers keep at
            // least one item, so these entries survive an unmatched EndMacro.
            _macros.Push(TeXMacro.Text);
            _fonts.Push(fonts.BodyFont);
            _colours.Push(fonts.BodyTint);
            _styles.Push(TeXFontStyle.Body);
        }

        public bool Subscript { get; private set; }

        public bool Superscript { get; private set; }

        public bool SubOrSuperscript => Subscript || Superscript;

        /// <summary>
        /// The style stack always keeps its base entry, so Peek is what normally runs here.
        /// </summary>
        public TeXFontStyle Style => _styles.Count == 0 ? TeXFontStyle.Body : _styles.Peek();

        public TeXBoxTraits Traits
        {
            get
            {
                TeXBoxTraits traits = TeXBoxTraits.None;

                // Only Math and Code styles add a trait. Body adds none.
                switch (Style)
                {
                    case TeXFontStyle.Math:
                        traits |= TeXBoxTraits.Math;
                        break;

                    case TeXFontStyle.Code:
                        traits |= TeXBoxTraits.Code;
                        break;
                }

                // Stack enumeration runs from top to bottom. Any open Colour macro at any depth
                // sets ExplicitColour, even when a later Text or Code macro has pushed its own
                // tint.
                foreach (var macro in _macros)
                {
                    if (macro is TeXMacro.Colour)
                    {
                        traits |= TeXBoxTraits.ExplicitColour;
                        break;
                    }
                }

                return traits;
            }
        }

        /// <summary>
        /// Line breaks are suppressed inside Math and Code regions. Text nested inside them pushes
        /// Body again and allows breaks.
        /// </summary>
        public bool SuppressBreaks => Style != TeXFontStyle.Body;

        public Color Colour => _colours.Count == 0 ? Colors.Black : _colours.Peek();

        public Font Font
        {
            get
            {
                // Both sub- and superscript text use the same FontToSuperScript conversion of the
                // current top font.
                var font = _fonts.Peek();
                if (SubOrSuperscript)
                {
                    return TeX.FontToSuperScript(font);
                }

                return font;
            }
        }

        /// <summary>
        /// Only subscripts move. The offset comes from the full-size top font, not the reduced one.
        /// For example, ascent 12 and descent 3 give 3.996 + 1.5 = 5.496. Superscript boxes are
        /// returned unchanged.
        /// </summary>
        public TeXBox ApplyVerticalOffset(TeXBox box)
        {
            if (Subscript)
            {
                var font = _fonts.Peek();
                var ascnt = 0.333f * font.Ascent;
                var ddest = 0.5f * font.Descent;
                return box.WithTypographicOffset(ascnt + ddest);
            }

            return box;
        }

        /// <summary>
        /// Matching is ordinal and exact, except for colour, which matches by prefix so the value
        /// can follow inside brackets. An unknown command returns false and leaves all state
        /// untouched, so the caller must not call EndMacro for it.
        /// </summary>
        public bool BeginMacro(string command)
        {
            if (string.Equals(command, "emph", StringComparison.Ordinal))
            {
                ParseEmph();
                return true;
            }

            if (string.Equals(command, "bold", StringComparison.Ordinal))
            {
                ParseBold();
                return true;
            }

            if (string.Equals(command, "text", StringComparison.Ordinal))
            {
                ParseText();
                return true;
            }

            if (string.Equals(command, "code", StringComparison.Ordinal))
            {
                ParseCode();
                return true;
            }

            if (string.Equals(command, "math", StringComparison.Ordinal) ||
                string.Equals(command, "maths", StringComparison.Ordinal))
            {
                ParseMath();
                return true;
            }

            if (StartsWith(command, "color[") ||
                StartsWith(command, "colour["))
            {
                ParseColour(command);
                return true;
            }

            if (string.Equals(command, "sub", StringComparison.Ordinal) ||
                string.Equals(command, "_", StringComparison.Ordinal))
            {
                ParseSubscript();
                return true;
            }

            if (string.Equals(command, "super", StringComparison.Ordinal) ||
                string.Equals(command, "^", StringComparison.Ordinal))
            {
                ParseSuperscript();
                return true;
            }

            return false;
        }

        private static bool StartsWith(string command, string prefix)
        {
            // Guards against a null command. The string.Equals checks above already return false
            // for null.
            if (command is null)
            {
                return false;
            }

            return command.StartsWith(prefix, StringComparison.Ordinal);
        }

        private void ParseEmph()
        {
            _macros.Push(TeXMacro.Emph);
            // Styles toggle relative to the current top font, so emph inside emph returns to
            // upright.
            _fonts.Push(Emphasise(_fonts.Peek()));
        }

        private void ParseBold()
        {
            _macros.Push(TeXMacro.Bold);
            _fonts.Push(Embolden(_fonts.Peek()));
        }
        
        private void ParseText()
        {
            // Resets the font, colour and style to body settings even inside math or code. The
            // matching EndMacro restores the outer ones.
            _macros.Push(TeXMacro.Text);
            _styles.Push(TeXFontStyle.Body);
            _colours.Push(_texFonts.BodyTint);
            _fonts.Push(_texFonts.BodyFont);
        }

        private void ParseCode()
        {
            _macros.Push(TeXMacro.Code);
            _styles.Push(TeXFontStyle.Code);
            _colours.Push(_texFonts.CodeTint);
            _fonts.Push(_texFonts.CodeFont);
        }

        private void ParseMath()
        {
            _macros.Push(TeXMacro.Math);
            _styles.Push(TeXFontStyle.Math);
            _colours.Push(_texFonts.MathTint);
            _fonts.Push(_texFonts.MathFont);
        }

        internal static readonly Color InvalidColour = Colors.DeepPink;

        // A colour is specified as follows:
        // colour[value]
        // color[value]
        private void ParseColour(string command)
        {
            // The macro is pushed even when parsing fails, and a colour is always pushed too, so
            // EndMacro's PopColour stays balanced.
            _macros.Push(TeXMacro.Colour);

            int ind = command.IndexOf('[');
            if (ind < 0 || !command.EndsWith("]"))
            {
                _colours.Push(InvalidColour);
                return;
            }

            // The value is taken from just after the first '[' and loses every trailing ']'. For
            // example, "colour[red]" yields "red".
            var colmand = command.Substring(ind + 1);
            colmand = colmand.TrimEnd(']');
            var pres = Parsing.Interpret.Colour(Parsing.Fragments.Create(colmand, Parsing.Fragmentation.Default), false);
            if (pres.Success)
            {
                _colours.Push(pres.Value.ToEto());
                return;
            }

            _colours.Push(InvalidColour);
        }

        private void ParseSubscript()
        {
            _macros.Push(TeXMacro.Sub);
            // Opening one clears the other, so the innermost sub or super wins.
            Subscript = true;
            Superscript = false;
        }

        private void ParseSuperscript()
        {
            _macros.Push(TeXMacro.Super);
            Subscript = false;
            Superscript = true;
        }

        public bool EndMacro()
        {
            if (_macros.Count == 0)
            {
                return false;
            }

            // Each macro kind undoes exactly the stacks its Parse method pushed onto. Sub and
            // Super push only a macro, so ending them just recomputes the flags.
            TeXMacro command = _macros.Pop();
            switch (command)
            {
                case TeXMacro.Text:
                case TeXMacro.Math:
                case TeXMacro.Code:
                    {
                        PopColour();
                        PopStyle();
                        PopFont();
                        return true;
                    }

                case TeXMacro.Sub:
                case TeXMacro.Super:
                    {
                        SetSubSuperProperties();
                        return true;
                    }

                case TeXMacro.Emph:
                case TeXMacro.Bold:
                    {
                        PopFont();
                        return true;
                    }

                case TeXMacro.Colour:
                    {
                        PopColour();
                        return true;
                    }
            }

            // Reached only for a macro value that none of the cases handle. The macro has still
            // been popped.
            return false;
        }

        private void PopFont()
        {
            // The count check keeps the constructor's base entry. This also holds when the base
            // Text macro itself is ended.
            if (_fonts.Count > 1)
            {
                _fonts.Pop();
            }
        }

        private void PopColour()
        {
            if (_colours.Count > 1)
            {
                _colours.Pop();
            }
        }

        private void PopStyle()
        {
            if (_styles.Count > 1)
            {
                _styles.Pop();
            }
        }

        /// <summary>
        /// After a Sub or Super is popped, the nearest remaining one, searched top-down, sets its
        /// flag again. For example, super then sub, ending sub, leaves Superscript true. If none
        /// remain, both flags stay false.
        /// </summary>
        private void SetSubSuperProperties()
        {
            Subscript = false;
            Superscript = false;

            foreach (TeXMacro macro in _macros)
            {
                if (macro == TeXMacro.Sub)
                {
                    Subscript = true;
                    return;
                }
                else if (macro == TeXMacro.Super)
                {
                    Superscript = true;
                    return;
                }
            }
        }

        private static Font Embolden(Font font)
        {
            var style = font.FontStyle;
            // XOR toggles bold, so bold nested in bold text turns bold off.
            style ^= FontStyle.Bold;
            return new Font(font.Family, font.Size, style, font.FontDecoration);
        }

        private static Font Emphasise(Font font)
        {
            var style = font.FontStyle;
            // Toggles italic the same way Embolden toggles bold, and keeps the family, size and
            // decoration.
            if (style.HasFlag(FontStyle.Italic))
            {
                style &= ~(FontStyle.Italic);
            }
            else
            {
                style |= FontStyle.Italic;
            }

            var result = new Font(font.Family, font.Size, style, font.FontDecoration);
            // The new font is passed to WithStyleOf along with the original font it was derived
            // from.
            return Grasshopper2.Eto.Drawing.TextRendering.WithStyleOf(result, font);
        }
    }
}
