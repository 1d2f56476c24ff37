/*
 * Builds two rectangles on a plane from a standard paper size: the whole sheet and the area left
 * inside the margins. Process reads the five inputs by index, in the order AddInputs registers
 * them. It looks up the sheet's width and height in millimetres from the two switch tables and
 * multiplies them and both margins by one unit factor. It swaps width and height for landscape,
 * then writes the sheet to output 0 and the inset area to output 1. The origin plane marks the
 * top-left corner, so both rectangles extend along +X and -Y.
 */
using System;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino;
using Rhino.Geometry;

namespace CurveComponents.Polygons
{
    /// <summary>
    /// "Rectangle From Paper" component.
    /// </summary>
    [IoId("00000000-e309-4023-82b8-6a09b7a61009")]
    [Author("ObleDor")]
    public sealed class RectangleFromPaper : Component, IPinCushion
    {
        /// <summary>
        /// The Nomen gives the display name, description, category and subcategory.
        /// </summary>
        public RectangleFromPaper()
          : base(new Nomen("Rectangle From Paper", "Create a rectangle out of a " +
            "standard paper size.", "Curve", "Polygon"))
        { }

        public RectangleFromPaper(IReader reader)
          : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // Inputs are read in Process by position, so this order (plane 0, paper 1, landscape
            // 2, horizontal margin 3, vertical margin 4) must match the GetItem indices there.
            var origin = inputs.AddPlane("Origin", "Pl", "Location and orientation " +
              "of the top-left corner of the paper.", Access.Item)
              .Set(Plane.WorldXY);

            var paper = inputs.AddEnum("Paper Type", "Pt", "Paper size standard.",
              PaperSize.A4);

            // The default of false keeps the table dimensions unswapped, which is portrait because
            // every height entry is larger than its width entry.
            var landscape = inputs.AddBoolean("Landscape", "Ls",
              "Landscape orientation of paper.",
              ("Landscape", "The rectangle will be in landscape orientation."),
              ("Portrait", "The rectangle will be in portrait orientation."),
              Access.Item)
              .Set(false);

            // Margins are entered in millimetres and scaled by the same factor as the paper. Each
            // one is taken off both opposite edges, so the content width shrinks by twice this
            // value.
            var hMargin = inputs.AddNumber("Horizontal Margin", "Mh", "Horizontal " +
              "margin along the left and right edges of the paper.", Access.Item).Set(0.0);

            var vMargin = inputs.AddNumber("Vertical Margin", "Mv", "Vertical margin " +
              "along the top and bottom edges of the paper.", Access.Item).Set(0.0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            // Output 0 is the full sheet and output 1 the inset area, matching the SetItem indices
            // at the end of Process.
            outputs.AddRectangle("Paper Boundary", "Pb", "Rectangle describing the " +
              "outer boundary of the page.", Access.Item);

            outputs.AddRectangle("Paper Contents", "Pc", "Rectangle describing the size " +
              "of the page once the margins have been subtracted.", Access.Item);
        }

        /// <summary>
        /// Returns the short side of the sheet in millimetres, for example 210 for A4. Any enum
        /// value not listed throws, so a new PaperSize member needs an entry here and in
        /// PaperHeight.
        /// </summary>
        public static double PaperWidth(PaperSize size) => size switch
        {
            PaperSize.FourA0 => 1682,
            PaperSize.TwoA0 => 1189,
            PaperSize.A0 => 841,
            PaperSize.A1 => 594,
            PaperSize.A2 => 420,
            PaperSize.A3 => 297,
            PaperSize.A4 => 210,
            PaperSize.A5 => 148,

            PaperSize.B0 => 1000,
            PaperSize.B1 => 707,
            PaperSize.B2 => 500,
            PaperSize.B3 => 353,
            PaperSize.B4 => 250,
            PaperSize.B5 => 176,

            PaperSize.P1 => 560,
            PaperSize.P2 => 430,
            PaperSize.P3 => 280,
            PaperSize.P4 => 215,
            PaperSize.P5 => 140,
            PaperSize.P6 => 105,

            PaperSize.Letter => 216,
            PaperSize.HalfLetter => 140,
            PaperSize.GovLetter => 203,

            PaperSize.Legal => 216,
            PaperSize.GovLegal => 216,
            PaperSize.JuniorLegal => 127,

            PaperSize.Ledger => 279,

            _ => throw new ArgumentOutOfRangeException("Unknown paper size: " +
                                                     size.ToString()),
        };

        /// <summary>
        /// Returns the long side in millimetres, for example 297 for A4. For every listed size it
        /// is larger than PaperWidth, which is what lets the landscape swap mean a 90 degree turn.
        /// </summary>
        public static double PaperHeight(PaperSize size) => size switch
        {
            PaperSize.FourA0 => 2378,
            PaperSize.TwoA0 => 1682,
            PaperSize.A0 => 1189,
            PaperSize.A1 => 841,
            PaperSize.A2 => 594,
            PaperSize.A3 => 420,
            PaperSize.A4 => 297,
            PaperSize.A5 => 210,

            PaperSize.B0 => 1414,
            PaperSize.B1 => 1000,
            PaperSize.B2 => 707,
            PaperSize.B3 => 500,
            PaperSize.B4 => 353,
            PaperSize.B5 => 250,

            PaperSize.P1 => 860,
            PaperSize.P2 => 560,
            PaperSize.P3 => 430,
            PaperSize.P4 => 280,
            PaperSize.P5 => 210,
            PaperSize.P6 => 140,

            PaperSize.Letter => 279,
            PaperSize.HalfLetter => 216,
            PaperSize.GovLetter => 254,

            PaperSize.Legal => 356,
            PaperSize.GovLegal => 330,
            PaperSize.JuniorLegal => 203,

            PaperSize.Ledger => 432,

            _ => throw new ArgumentOutOfRangeException("Unknown paper size: " +
                                                     size.ToString()),
        };

        /// <summary>
        /// Declares the unit system pin as the only pin this component supports.
        /// </summary>
        System.Collections.Generic.IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get { yield return UnitSystemPin.Id; }
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Plane origin);
            access.GetItem(1, out PaperSize size);
            access.GetItem(2, out bool landscape);
            access.GetItem(3, out double hMargin);
            access.GetItem(4, out double vMargin);
            // Both table values are in millimetres, so this factor converts them and the margins
            // into the unit system used for the output geometry.
            access.GetUnitScaling(Rhino.UnitSystem.Millimeters, out double factor);

            // Get the dimensions of the paper
            double w = factor * PaperWidth(size);
            double h = factor * PaperHeight(size);

            // Scale margins to correct unit size
            hMargin *= factor;
            // Worked case: A4 with factor 1 and no landscape gives w 210 and h 297. With landscape
            // set, the swap makes w 297 and h 210.
            vMargin *= factor;

            // Flip the dimensions if we're in landscape mode
            if(landscape) Maths.Swap(ref w, ref h);

            // Form a rectangle from these dimensions
            var rec = new Rectangle3d(origin, new Interval(0, w), new Interval(-h, 0));

            // Create an inset paper from the margins
            var insetRec = new Rectangle3d(origin, new Interval(0 + hMargin, w - hMargin),
                                                   new Interval(-h + vMargin, -vMargin));

            // The sheet spans X from 0 to w and Y from -h to 0 in the origin plane. The inset
            // spans hMargin to w - hMargin and -h + vMargin to -vMargin. For A4 portrait with both
            // margins 10, that is X 10 to 200 and Y -287 to -10, a 190 by 277 content area.
            access.SetItem(0, rec);
            access.SetItem(1, insetRec);
        }
    }
}
