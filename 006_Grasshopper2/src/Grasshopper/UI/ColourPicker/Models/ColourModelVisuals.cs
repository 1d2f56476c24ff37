/*
 * Holds the switches and colours that tell a colour-model view which layers to draw, plus a
 * RedrawRequired flag a drawer can raise. The constructor is private, so instances come from the
 * Default, Full and Minimal presets. Each preset getter builds a fresh object, so a caller can
 * change it without affecting later calls. YxyGram.Draw reads the layer flags and
 * PrimaryEdgeColour, and it sets RedrawRequired when its texture is not yet at Pretty quality.
 */
using Eto.Drawing;

namespace Grasshopper.UI.ColourPicker.Models
{
    public sealed class ColourModelVisuals
    {
        #region Mode

        /// <summary>
        /// Edges, hidden edges, pivot, texture, gamut and direct lighting are on; grids, pivot
        /// axes, pivot popup, transparency and indirect lighting are off.
        /// </summary>
        public static ColourModelVisuals Default
        {
            get
            {
                return new ColourModelVisuals
                {
                    PrimaryEdges = true,
                    SecondaryEdges = true,
                    PrimaryGrid = false,
                    SecondaryGrid = false,
                    HiddenEdges = true,
                    Pivot = true,
                    PivotAxes = false,
                    PivotPopup = false,
                    Texture = true,
                    Gamut = true,
                    Transparency = false,
                    DirectIllumination = true,
                    IndirectIllumination = false
                };
            }
        }

        /// <summary>
        /// Every layer flag is switched on.
        /// </summary>
        public static ColourModelVisuals Full
        {
            get
            {
                return new ColourModelVisuals()
                {
                    PrimaryEdges = true,
                    SecondaryEdges = true,
                    PrimaryGrid = true,
                    SecondaryGrid = true,
                    HiddenEdges = true,
                    Pivot = true,
                    PivotAxes = true,
                    PivotPopup = true,
                    Texture = true,
                    Gamut = true,
                    Transparency = true,
                    DirectIllumination = true,
                    IndirectIllumination = true
                };
            }
        }

        /// <summary>
        /// Only primary edges, pivot and texture are on.
        /// </summary>
        public static ColourModelVisuals Minimal
        {
            get
            {
                return new ColourModelVisuals()
                {
                    PrimaryEdges = true,
                    SecondaryEdges = false,
                    PrimaryGrid = false,
                    SecondaryGrid = false,
                    HiddenEdges = false,
                    Pivot = true,
                    PivotAxes = false,
                    PivotPopup = false,
                    Texture = true,
                    Gamut = false,
                    Transparency = false,
                    DirectIllumination = false,
                    IndirectIllumination = false
                };
            }
        }

        #endregion Mode

        /// <summary>
        /// Colours and shadow strengths are the same for every preset, and any flag a preset does
        /// not set stays false.
        /// </summary>
        private ColourModelVisuals()
        {
            BackColour = new Color(0.95f, 0.95f, 0.95f, 1.0f);
            PrimaryEdgeColour = Colors.Black;
            // Secondary edges and the primary grid share black at 15% opacity, and the secondary
            // grid is fainter at 5%.
            SecondaryEdgeColour = new Color(0f, 0f, 0f, 0.15f);
            PrimaryGridColour = new Color(0f, 0f, 0f, 0.15f);
            SecondaryGridColour = new Color(0f, 0f, 0f, 0.05f);
            ShadowStrengthDark = 0.05f;
            ShadowStrengthLight = 0.02f;
        }

        #region Colours

        public Color BackColour { get; set; }

        public Color PrimaryEdgeColour { get; set; }
        public Color SecondaryEdgeColour { get; set; }

        public Color PrimaryGridColour { get; set; }
        public Color SecondaryGridColour { get; set; }

        public float ShadowStrengthDark { get; set; }
        public float ShadowStrengthLight { get; set; }

        #endregion Colours

        #region Rendering

        /// <summary>
        /// HiddenEdges is on in Default and Full and off in Minimal.
        /// </summary>
        public bool HiddenEdges { get; set; }
        public bool PrimaryEdges { get; set; }
        public bool SecondaryEdges { get; set; }

        public bool PrimaryGrid { get; set; }
        public bool SecondaryGrid { get; set; }

        public bool Pivot { get; set; }
        public bool PivotAxes { get; set; }
        public bool PivotPopup { get; set; }

        public bool Texture { get; set; }
        public bool Gamut { get; set; }
        public bool Transparency { get; set; }
        public bool DirectIllumination { get; set; }
        public bool IndirectIllumination { get; set; }

        /// <summary>
        /// No preset sets this flag, so it starts false.
        /// </summary>
        public bool RedrawRequired { get; set; }

        #endregion Rendering
    }
}
