/*
 * Lets colours in several colour spaces take part in the data system. Values are checked channel
 * by channel, described and formatted by name, parsed from text, and ordered by luminance. Editing
 * opens a modal colour picker. On screen, a colour appears as a swatch labelled with its channel
 * text and its nearest palette name.
 */
using Eto.Drawing;
using Grasshopper.Data;
using Grasshopper.Display;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Colour;
using Grasshopper.UI;
using Grasshopper.UI.ColourPicker;
using Math = System.Math;

namespace Grasshopper.Types.Assistants
{
    public sealed class ColourTypeAssistant : TypeAssistant<Colour.Colour>
    {
        public ColourTypeAssistant() : base("Colour")
        {
        }

        /// <summary>
        /// Returns the same reference, so copies share one Colour object.
        /// </summary>
        public override Colour.Colour Copy(Colour.Colour instance)
        {
            return instance;
        }

        /// <summary>
        /// Reports only the first bad channel found, in order: channels one to three, a fourth
        /// channel only in CMYK space, then alpha.
        /// </summary>
        public override bool Test(Colour.Colour instance, out string? invalidReason)
        {
            if (instance == null)
            {
                invalidReason = "Colour instance is null.";
                return false;
            }

            if (double.IsNaN(instance[0]))
            {
                invalidReason = "The first colour channel is not a valid number.";
                return false;
            }

            if (double.IsNaN(instance[1]))
            {
                invalidReason = "The seconds colour channel is not a valid number.";
                return false;
            }

            if (double.IsNaN(instance[2]))
            {
                invalidReason = "The third colour channel is not a valid number.";
                return false;
            }

            if (instance.Space == Space.Cmyk && double.IsNaN(instance[3]))
            {
                invalidReason = "The fourth colour channel is not a valid number.";
                return false;
            }

            if (float.IsNaN(instance.Alpha))
            {
                invalidReason = "The alpha colour channel is not a valid number.";
                return false;
            }

            invalidReason = null;
            return true;
        }

        public override string DescribePrimary(Pear<Colour.Colour> pear)
        {
            return pear.Item.ToNamedString();
        }

        public override string DescribeSecondary(Pear<Colour.Colour> pear)
        {
            return pear.Item.Space.ToString();
        }

        public override string Format(Colour.Colour instance)
        {
            return instance.ToNamedString();
        }

        /// <summary>
        /// TryParseColour signals success with a non-zero result, and the Eto colour is then cast
        /// to a Colour. Any other result reports the shared from-scratch parse failure.
        /// </summary>
        public override bool Parse(string text, out Colour.Colour? instance, out ParseFailure? failure)
        {
            if (ColourConversions.TryParseColour(text, out Color shade) != 0)
            {
                failure = null;
                instance = (Colour.Colour)shade;
                return true;
            }

            failure = ParseFromScratchFailure;
            instance = null;
            return false;
        }

        /// <summary>
        /// A null a only matches a null b, which the first check has already handled.
        /// </summary>
        public override bool Same(Colour.Colour? a, Colour.Colour? b)
        {
            if (a == b) return true;
            if (a == null) return false;
            return a.Equals(b);
        }

        /// <summary>
        /// Nulls sort before any colour. Two colours are then ordered by the luminance of their Eto
        /// forms, so different colours with equal luminance compare as 0.
        /// </summary>
        public override int Sort(Colour.Colour? a, Colour.Colour? b)
        {
            if (a == b) return 0;
            if (a == null) return -1;
            if (b == null) return 1;

            var shadeA = a.ToEto();
            var shadeB = b.ToEto();
            return shadeA.GetLuminance().CompareTo(shadeB.GetLuminance());
        }

        /// <summary>
        /// Writes each channel followed by alpha for three- and four-channel colours. Any other
        /// channel count falls back to the colour's own string.
        /// </summary>
        public override Prose.Text Text(Colour.Colour instance)
        {
            switch (instance.ChannelCount)
            {
                case 3:
                    return Prose.Text.Create("colour:",
                        instance.Space.ToString(),
                        instance[0], ",",
                        instance[1], ",",
                        instance[2], ",",
                        instance.Alpha);

                case 4:
                    return Prose.Text.Create("colour:",
                        instance.Space.ToString(),
                        instance[0], ",",
                        instance[1], ",",
                        instance[2], ",",
                        instance[3], ",",
                        instance.Alpha);

                default:
                    return Prose.Text.Create("colour:",
                        instance.Space.ToString(), ",",
                        instance.ToString());
            }
        }

        /// <summary>
        /// pear is set to the original value before the empty case is replaced. A cancelled picker
        /// therefore returns false with the caller's pear unchanged, even if it was empty.
        /// </summary>
        public override bool Pick(Pear<Colour.Colour> existing, out Pear<Colour.Colour> pear)
        {
            pear = existing;

            if (existing.IsEmpty)
            {
                // An empty pear is given a starting RGB colour so the picker has something to
                // show.
                existing = new Pear<Colour.Colour>(new Colour.Colour(Space.Rgb, 1, 1, 1, 0, 1f));
            }

            const PickerLayout layout = PickerLayout.Maximum;
            Colour.Colour? result = ColourPickerControl.ShowModal(existing.Item, layout);
            if (result == null) return false;

            pear = existing.WithItem(result);
            return true;
        }

        public override IDisplayProxy? Show(Pear<Colour.Colour> pair)
        {
            if (pair.IsEmpty)
                return base.Show(pair);

            return new Proxy(pair.Item);
        }

        /// <summary>
        /// Computes all its display text once in the constructor, so drawing only measures and
        /// paints.
        /// </summary>
        private sealed class Proxy : IDisplayProxy
        {
            public Proxy(Colour.Colour value)
            {
                Shade = value.ToEto();
                ABCD = value.ToString();
                // Looks up the nearest entry in the standard palette. A distance above 10 gives no
                // name, 1 to 10 gives an approximate name marked with "~", and under 1 gives the
                // exact name. A distance of 4 to "Red", for example, shows "~Red".
                var shade = NamedPalette.StandardCorePalette.Find(Shade, out double distance);
                if (distance > 10)
                {
                    Name = string.Empty;
                }
                else if (distance >= 1)
                {
                    Name = "~" + shade.Name;
                }
                else
                {
                    Name = shade.Name;
                }
            }

            private Color Shade { get; }
            private string ABCD { get; }
            private string Name { get; }

            public Height Height => Height.Compact;

            /// <summary>
            /// Fills the whole frame with the colour and draws text in a contrasting shade so it
            /// stays readable on that fill. The palette name is drawn at half opacity beside the
            /// channel text.
            /// </summary>
            void IDisplayProxy.Draw(Context context, Font font, Color background, DisplayFrame frame)
            {
                context.Graphics.FillRectangle(Shade, frame.Outer);

                var abcdTextSize = font.MeasureString(ABCD);
                var nameTextSize = font.MeasureString(Name);
                var textShade = Shade.Contrast(0.8f);
                frame.LayoutHorizontally(abcdTextSize, nameTextSize, out var abcdTextRectangle, out var nameTextRectangle);
                if (!string.IsNullOrWhiteSpace(ABCD))
                {
                    context.Graphics.DrawText(font, textShade, abcdTextRectangle.Location, this.ABCD);
                }

                if (!string.IsNullOrWhiteSpace(this.Name))
                {
                    context.Graphics.DrawText(font, textShade.WithA(0.5f), nameTextRectangle.Location, this.Name);
                }
            }
        }
    }
}
