/*
 * Draws oriented 3D text in Rhino viewports from a plane, a string and a size, with optional
 * alignment, colour, font, bold and italic inputs. Each Process call builds a Rhino Text3d and
 * appends it, with its optional colour, to a list stored in the solution's custom data under the
 * key "Tx"; the component has no outputs. DisplayWires reads that same list and draws each text in
 * either the selection colour, its own colour, or the standard point colour. It also widens the
 * viewport extents by each text's estimated bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eto;
using Eto.Drawing;

using Rhino.Geometry;
using Rhino.Display;
using Rhino.DocObjects;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;

using Rhino.UI;
using Rhino;

namespace DisplayComponents.Colours
{
    /// <summary>
    /// Each member maps one-to-one in Process onto Rhino's TextHorizontalAlignment (Centre becomes
    /// Center).
    /// </summary>
    public enum AlignH
    {
        [UiInfo("Align left edge of text with the plane Y-axis.")]
        [UiTint("Yellow6")]
        Left,

        [UiInfo("Align horizontal centre of text with the plane Y-axis.")]
        [UiTint("Yellow7")]
        Centre,

        [UiInfo("Align right edge of text with the plane Y-axis.")]
        [UiTint("Yellow8")]
        Right,
    }

    [IoId("00000000-E877-4626-ABEF-69587B640F6B")]
    [Author("ObleDor")]
    public sealed class DrawText3D : ModularComponent
    {
        public DrawText3D()
          : base(new Nomen("Text 3D", "Draw 3D oriented text in the Rhino viewports.", "Display", "Visuals", 1, (Rank)21))
        { }

        public DrawText3D(IReader reader)
          : base(reader)
        { }

        /// <summary>
        /// Serves both as the text input's nickname and as the custom-data key. Process and
        /// DisplayWires must use the same key to find the shared list.
        /// </summary>
        const string TextKey = "Tx";

        /// <summary>
        /// Pairs a Text3d with its optional colour. The bounding box is estimated once here, so
        /// redraws reuse it instead of estimating it again each time.
        /// </summary>
        private sealed class DisplayText
        {
            public readonly Rhino.Display.Text3d Text;
            /// <summary>
            /// A null colour means no override, so drawing falls back to the guise's point colour.
            /// </summary>
            public readonly Color? Colour;
            public readonly BoundingBox Bounds;

            public DisplayText(Rhino.Display.Text3d text, Color? colour)
            {
                // A null text is rejected immediately, so every stored entry is drawable.
                Text = text ?? throw new ArgumentNullException(nameof(text));
                Colour = colour;
                Bounds = Text.EstimateBoundingBox();
            }
        }

        protected override void AddInputs(ModularInputAdder inputs)
        {
            inputs.RegularAdder.AddPlane("Plane", "Pl", "Text plane.", Access.Item).Set(Plane.WorldXY);
            inputs.RegularAdder.AddText("Text", TextKey, "Text to display.", Access.Item).Set("[Text]");
            // Size is a Field rather than a plain number; Process samples it at the plane origin.
            inputs.RegularAdder.AddField("Size", "Sz", "Size of text in world units.", new UiNumber(2, 3m, 1e-1m, 1e2m), Access.Item);
            // Hidden modular inputs are grouped under "Alignment" and "Styling"; alignment
            // defaults to Centre and Middle.
            inputs.AddHiddenEnum<AlignH>("Horizontal", "Ha", "Horizontal alignment of text with respect to the plane origin.", "Alignment", OpenColor.Red4, AlignH.Centre, Access.Item);
            inputs.AddHiddenEnum<AlignV>("Vertical", "Va", "Vertical alignment of text with respect to the plane origin.", "Alignment", OpenColor.Red6, AlignV.Middle, Access.Item);
            // Colour and Font may be missing, so their GetItem calls in Process can return false.
            inputs.AddHiddenColour("Colour", "Cl", "Optional colour override.", "Styling", OpenColor.Orange6, Access.Item, Requirement.MayBeMissing);
            inputs.AddHiddenText("Font", "Ft", "Optional fontface override.", "Styling", OpenColor.Violet5, Access.Item, Requirement.MayBeMissing);
            inputs.AddHiddenBoolean("Bold", "Bb", "If true, and if the fontface supports it, the text will be bolded.", "Styling", OpenColor.Indigo5, Access.Item).Set(false);
            inputs.AddHiddenBoolean("Italic", "Ii", "If true, and if the fontface supports it, the text will be italicised.", "Styling", OpenColor.Blue5, Access.Item).Set(false);
        }

        /// <summary>
        /// No outputs are declared; the component's only effect is viewport drawing.
        /// </summary>
        protected override void AddOutputs(ModularOutputAdder outputs)
        {
        }

        protected override void Process(IDataAccess access)
        {
            // Indices follow declaration order: 0 plane, 1 text, 2 size, 3–4 alignment, 5 colour,
            // 6 font, 7 bold, 8 italic.
            access.GetItem(0, out Plane loc);
            access.GetItem(1, out string text);
            access.GetItem(2, out Field sz);
            access.GetItem(3, out AlignH horz);
            access.GetItem(4, out AlignV vert);

            // Height comes from the field's value at the plane origin. For example, a constant
            // field of 3 gives text 3 world units tall.
            Rhino.Display.Text3d txt = new Rhino.Display.Text3d(text, loc, sz.ScalarAt(loc.Origin));

            switch (horz)
            {
                case AlignH.Left:
                    txt.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Left;
                    break;

                case AlignH.Centre:
                    txt.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Center;
                    break;

                case AlignH.Right:
                    txt.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Right;
                    break;
            }

            // Each AlignV case sets the Rhino alignment of the same name. A value not listed here
            // would leave the Text3d's own default.
            switch (vert)
            {
                case AlignV.Top:
                    txt.VerticalAlignment = Rhino.DocObjects.TextVerticalAlignment.Top;
                    break;

                case AlignV.MiddleOfTop:
                    txt.VerticalAlignment = Rhino.DocObjects.TextVerticalAlignment.MiddleOfTop;
                    break;

                case AlignV.BottomOfTop:
                    txt.VerticalAlignment = Rhino.DocObjects.TextVerticalAlignment.BottomOfTop;
                    break;

                case AlignV.Middle:
                    txt.VerticalAlignment = Rhino.DocObjects.TextVerticalAlignment.Middle;
                    break;

                case AlignV.MiddleOfBottom:
                    txt.VerticalAlignment = Rhino.DocObjects.TextVerticalAlignment.MiddleOfBottom;
                    break;

                case AlignV.Bottom:
                    txt.VerticalAlignment = Rhino.DocObjects.TextVerticalAlignment.Bottom;
                    break;

                case AlignV.BottomOfBoundingBox:
                    txt.VerticalAlignment = Rhino.DocObjects.TextVerticalAlignment.BottomOfBoundingBox;
                    break;
            }

            // Stays null when no colour is supplied, which DisplayWires reads as "use the point
            // colour".
            Color? color = null;

            if (access.GetItem(5, out Colour col))
            {
                color = col.ToEto();
            }

            // Font, bold and italic are applied only when GetItem succeeds; otherwise the Text3d
            // keeps its defaults.
            if(access.GetItem(6, out string fc))
            {
                txt.FontFace = fc;
            }

            if (access.GetItem(7, out bool bold))
            {
                txt.Bold = bold;
            }

            if (access.GetItem(8, out bool italic))
            {
                txt.Italic = italic;
            }

            // The entry, including its bounds estimate, is built before taking the lock, so the
            // locked section stays short.
            var entry = new DisplayText(txt, color);

            // Holding the lock makes get-or-create-then-add a single step. Without it, two calls
            // could each create a list, and one Set would discard the other's texts.
            lock(access.CustomData)
            {
                if(!access.CustomData.Get(TextKey, out List<DisplayText> texts))
                {
                    texts = new List<DisplayText>();
                    access.CustomData.Set(TextKey, texts);
                }

                texts.Add(entry);
            }

            return;
        }

        /// <summary>
        /// The base wires are drawn first, then every text collected during the last solution.
        /// </summary>
        public override void DisplayWires(DisplayPipeline pipeline, Guises guises, ref BoundingBox extents)
        {
            base.DisplayWires(pipeline, guises, ref extents);

            // Before any solution there is no state data, so the null-conditional yields null and
            // nothing is drawn.
            FleetingCustomData custom = this.State.Data?.CustomData;

            if (custom is null)
                return;

            if (!custom.Get(TextKey, out List<DisplayText> texts))
            {
                return;
            }

            // Choose the selected guise's point colour when the component is selected, otherwise
            // the standard one.
            Color col = this.Selected ? guises.Selected.Points.Colour : guises.Standard.Points.Colour;

            bool sel = this.Selected;

            // If the selected guise defines no point colour, selection stops forcing one colour on
            // all texts. Per-text overrides then win again, and texts without an override still
            // use col.
            if (sel && !guises.Selected.Points.HasColour)
            {
                sel = false;
            }

            foreach (DisplayText txt in texts)
            {
                Color c;
                // Priority order: selection colour, then the per-text override, then col. For
                // example, when unselected, a text with a red override draws red and one without
                // draws in the standard point colour.
                if (sel)
                {
                    c = col;
                }
                else if (txt.Colour is Color tcol)
                {
                    c = tcol;
                }
                else
                {
                    c = col;
                }

                // ToGdi converts the Eto colour into the colour type Rhino's pipeline takes.
                pipeline.Draw3dText(txt.Text, c.ToGdi());

                // Extents are passed by ref, so unioning here makes the caller's extents cover
                // every drawn text.
                extents = BoundingBox.Union(extents, txt.Bounds);
            }

            return;
        }
    }
}
