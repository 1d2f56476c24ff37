/*
 * Immutable bundle of number-line drawing settings: spacing, font family, tick and label
 * placement, and separate tick and label styles for short and long marks. Each With method copies
 * every setting into a new instance except the one it replaces, so calls can chain, as in
 * NumberPicker's rail drawing.
 */
using System;
using Eto.Drawing;

namespace Grasshopper.UI.Numberline
{
    public class Properties
    {
        public Properties(float spacing, FontFamily font, TickShape tickShape, LabelPlace labelPlace, TickProperties shortTicks, TickProperties longTicks, LabelProperties shortLabels, LabelProperties longLabels)
        {
            TickStyle = tickShape;
            LabelStyle = labelPlace;
            LongTicks = longTicks;
            ShortTicks = shortTicks;
            LongLabels = longLabels;
            ShortLabels = shortLabels;
            // A null font throws, and spacing below 1 is raised to 1 (0 or -5 becomes 1). The With
            // methods all go through this constructor, so the same rules apply to them.
            Font = font ?? throw new ArgumentNullException(nameof(font));
            Spacing = Math.Max(1f, spacing);
        }


        public static Properties Default
        {
            get
            {
                // Built anew on each access from the system label font family, with spacing 20 and
                // ticks and labels placed below.
                FontFamily family = SystemFonts.Label().Family;
                return new Properties(20, family, TickShape.Below, LabelPlace.Below, TickProperties.DefaultShort, TickProperties.DefaultLong, LabelProperties.DefaultShort, LabelProperties.DefaultLong);
            }
        }
        public TickShape TickStyle { get; }
        public LabelPlace LabelStyle { get; }
        public TickProperties ShortTicks { get; }
        public TickProperties LongTicks { get; }
        public LabelProperties ShortLabels { get; }
        public LabelProperties LongLabels { get; }
        public FontFamily Font { get; }
        public float Spacing { get; }


        public Properties WithTickShape(TickShape style) => new Properties(
            Spacing, Font, style, LabelStyle, ShortTicks, LongTicks, ShortLabels, LongLabels);
        public Properties WithLabelPlace(LabelPlace style) => new Properties(
            Spacing, Font, TickStyle, style, ShortTicks, LongTicks, ShortLabels, LongLabels);
        public Properties WithFontFamily(FontFamily family) => new Properties(
            Spacing, family, TickStyle, LabelStyle, ShortTicks, LongTicks, ShortLabels, LongLabels);
        public Properties WithSpacing(float spacing) => new Properties(
            spacing, Font, TickStyle, LabelStyle, ShortTicks, LongTicks, ShortLabels, LongLabels);
        /// <summary>
        /// Replaces both tick styles together and keeps the label styles.
        /// </summary>
        public Properties WithTickProperties(TickProperties @short, TickProperties @long)
        {
            return new Properties(
                Spacing, Font, TickStyle, LabelStyle, @short, @long, ShortLabels, LongLabels);
        }
        public Properties WithLabelProperties(LabelProperties @short, LabelProperties @long)
        {
            return new Properties(
                Spacing, Font, TickStyle, LabelStyle, ShortTicks, LongTicks, @short, @long);
        }

        /// <summary>
        /// Applies one colour to all four tick and label styles, keeping their lengths, thicknesses
        /// and sizes.
        /// </summary>
        public Properties WithColours(Color allColours) => new Properties(
                Spacing, Font, TickStyle, LabelStyle,
                ShortTicks.WithColour(allColours), LongTicks.WithColour(allColours),
                ShortLabels.WithColour(allColours), LongLabels.WithColour(allColours));
    }
}
