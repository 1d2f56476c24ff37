/*
 * Turns the text after a preview rule's '->' arrow into an immutable value that is a colour, a
 * gradient or no argument at all, keeping the original text. Parse tries colour before gradient,
 * and equality and hashing rely on the kind and the stored text rather than on the parsed colour
 * or gradient.
 */
using System;

using Eto.Drawing;

using Grasshopper.Types.Colour;

namespace Grasshopper.Preview
{
    public struct RuleArgument : IEquatable<RuleArgument>
    {
        #region [Static Ctors]

        public static RuleArgument Parse(string notation, out string error)
        {
            notation = notation.Trim();

            error = null;

            // An empty notation means no argument was intended.
            if (string.IsNullOrEmpty(notation))
                return new RuleArgument();

            // Else an argument was attempted, so at the next steps the intent becomes more definite.

            // (0) Is it a colour specification?
            var colour = ParseColour(notation);
            // Colour is tried first, so text accepted by both parsers becomes a colour argument.
            if (colour.Kind != ArgumentKind.None) return colour;

            // (1) Perhaps a gradient notation?
            var gradient = ParseGradient(notation);
            if (gradient.Kind != ArgumentKind.None) return gradient;

            // Else it is unknown.
            error = "Rule argument is not formatted correctly: " + notation;
            // On failure an argument without a kind is returned, the same shape as the
            // empty-notation result, but with the error message set.
            return new RuleArgument();
        }

        #region [Parsing Subroutines]

        private static RuleArgument ParseColour(string notation)
        {
            Color colour;
            // Any parse result other than Failure counts as success; the notation as written, not
            // a canonical form of the colour, is kept as Text.
            if (ColourConversions.TryParseColour(notation, out colour, true, true) != RhinoColourParseResult.Failure)
                return new RuleArgument(notation, colour);

            return new RuleArgument();
        }

        private static RuleArgument ParseGradient(string notation)
        {
            Gradient gradient;
            if (StandardGradients.TryParse(notation, out gradient))
                return new RuleArgument(notation, gradient);

            return new RuleArgument();
        }

        #endregion

        #endregion

        RuleArgument(string text, Color colour)
        {
            this._text = text;
            this._colour = colour;

            this._gradient = null;

            this._kind = ArgumentKind.Colour;
        }

        RuleArgument(string text, Gradient gradient)
        {
            this._text = text;

            // Colour is left at its default for gradients; Kind tells which of the two values is
            // meaningful.
            this._colour = default(Color);

            // A null gradient is rejected, so a Gradient-kind argument always has a gradient to
            // evaluate.
            this._gradient = gradient ?? throw new ArgumentNullException(nameof(gradient));

            this._kind = ArgumentKind.Gradient;
        }

        #region [Properties]

        public string Text => this._text;

        public Color Colour => this._colour;

        public Gradient Gradient => this._gradient;

        public ArgumentKind Kind => this._kind;

        #endregion

        #region [Functionality]

        public override string ToString()
        {
            if (this.Kind == ArgumentKind.None) return string.Empty;

            return this.Text ?? string.Empty;
        }

        public override int GetHashCode()
        {
            // Hashes on Text only, which stays consistent with Equals because equal arguments
            // share the same text.
            return (this.Text ?? string.Empty).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is RuleArgument)
            {
                var obiter = (RuleArgument)obj;
                return this.Equals(obiter);
            }

            return false;
        }

        public bool Equals(RuleArgument other)
        {
            // Two arguments match only on the same kind and exactly the same text compared
            // ordinally, so two different spellings of one colour are different arguments.
            if (this.Kind != other.Kind) return false;

            return string.Equals(this.Text, other.Text, StringComparison.Ordinal);
        }

        #endregion

        #region [Fields]

        private readonly string _text;

        private readonly Color _colour;

        private readonly Gradient _gradient;

        private readonly ArgumentKind _kind;

        #endregion
    }
}
