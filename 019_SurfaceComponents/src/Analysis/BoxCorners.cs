/*
 * Extracts the eight corner points of a box, one point output per corner. AddOutputs creates the
 * outputs in a fixed order by looping over three-character corner codes. Process must write the
 * corners in that same order, because each output is addressed only by its index: output 0 is
 * "---" and PointAt(0,0,0), and output 5 is "+-+" and PointAt(1,0,1). Each code character picks
 * the min ('-') or max ('+') end along x, y and z of the box's own frame. Only outputs that
 * ModularOutputs reports as visible are computed.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI;

using GrasshopperIO;

using Eto.Drawing;

using Rhino.Geometry;
using Grasshopper2.Eto.Drawing;

namespace SurfaceComponents.Analysis
{
    [IoId("00000000-8209-4842-90cc-64cb8865f014")]
    [Author("ObleDor")]
    public sealed class BoxCorners : ModularComponent
    {
        #region constructors

        public BoxCorners() : base(
          new Nomen(
            name: "Box Corners",
            info: "Extract the eight corners of a box.",
            chapter: "Surface",
            section: "Analysis",
            slot: 2))
        { }
        public BoxCorners(IReader reader) : base(reader) { }

        #endregion

        #region component methods

        protected override void AddInputs(ModularInputAdder inputs)
        {
            var x = inputs.RegularAdder.AddBox("Box", "Bx", "Box for corner point extraction.");
            x.Set(new Box(Plane.WorldXY, new Interval(-1.0, 1.0), new Interval(-0.5, 0.5), new Interval(0.0, 0.25)));
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            // Maps a code character to "min" for '-' and to "max" for any other character, which
            // here means '+'.
            static string D(char n) => n == '-' ? "min" : "max";

            // The first four codes have z at min and take orange shades, and the last four have z
            // at max and take cyan. Within each group the x,y order runs min-min, max-min,
            // max-max, min-max, and Process mirrors this order.
            foreach ((var cornerCode, var color) in new[] { ("---", OpenColor.Orange5), ("+--", OpenColor.Orange4), ("++-", OpenColor.Orange3), ("-+-", OpenColor.Orange2), ("--+", OpenColor.Cyan5), ("+-+", OpenColor.Cyan4), ("+++", OpenColor.Cyan3), ("-++", OpenColor.Cyan2) })
            {
                string stub = cornerCode[0] == '-' ? "left" : "right";
                string spam = cornerCode[1] == '-' ? "front" : "back";
                string spro = cornerCode[2] == '-' ? "lower" : "upper";

                // For "+-+", n is "(x:max, y:min, z:max)", d is "→↙↑" and displayLocation is
                // "upper right front".
                string n = $"(x:{D(cornerCode[0])}, y:{D(cornerCode[1])}, z:{D(cornerCode[2])})";
                string d = $"{(cornerCode[0] == '-' ? '←' : '→')}{(cornerCode[1] == '-' ? '↙' : '↗')}{(cornerCode[2] == '-' ? '↓' : '↑')}";
                string displayLocation = $"{spro} {stub} {spam}";

                // The fourth argument is "Lower" or "Upper", taken from the z character. The icon
                // key is "Corner" plus the code, for example "Corner+-+".
                outputs.AddPoint($"{Prose.ToSentenceCase(displayLocation)} point", d, $"Point in the {displayLocation} corner. {n}", cornerCode[2] == '-' ? "Lower" : "Upper", color).CustomValues.Set("__icon", $"Corner{cornerCode}");
            }
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Box box);

            // PointAt takes normalised box parameters, so 0 and 1 are the min and max ends of each
            // box interval.
            if (ModularOutputs.IsVisible(0)) access.SetItem(0, box.PointAt(0, 0, 0));
            if (ModularOutputs.IsVisible(1)) access.SetItem(1, box.PointAt(1, 0, 0));
            if (ModularOutputs.IsVisible(2)) access.SetItem(2, box.PointAt(1, 1, 0));
            if (ModularOutputs.IsVisible(3)) access.SetItem(3, box.PointAt(0, 1, 0));

            if (ModularOutputs.IsVisible(4)) access.SetItem(4, box.PointAt(0, 0, 1));
            if (ModularOutputs.IsVisible(5)) access.SetItem(5, box.PointAt(1, 0, 1));
            if (ModularOutputs.IsVisible(6)) access.SetItem(6, box.PointAt(1, 1, 1));
            if (ModularOutputs.IsVisible(7)) access.SetItem(7, box.PointAt(0, 1, 1));
        }

        #endregion
    }
}
