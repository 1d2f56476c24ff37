/*
 * Holds the drawing options for colour-model views: the background, edge and grid colours, the
 * shadow strengths, and flags that turn each visual element on or off. The constructor is private,
 * so instances come only from the Default, Full and Minimal presets. These share the colours set
 * in the constructor and differ only in their flags. Each preset getter builds a new object, so
 * changing one result never affects later ones. RedrawRequired is left false by every preset and
 * is set by drawing code, for example YxyGram.Draw sets it when its texture is not yet at pretty
 * quality.
 */
using Grasshopper2.Imaging;
using Eto.Drawing;

namespace Grasshopper2.UI.ColourPicker.Models
{
	public sealed class ColourModelVisuals
	{
		private ColourModelVisuals()
		{
			// The colours and shadow strengths set here are the same for every preset, because
			// each preset runs this constructor first.
			BackColour = new Color(0.95f, 0.95f, 0.95f, 1.0f);

			PrimaryEdgeColour = Colors.Black;
			SecondaryEdgeColour = new Color(0.0f, 0.0f, 0.0f, 0.15f);
			PrimaryGridColour = new Color(0.0f, 0.0f, 0.0f, 0.15f);
			SecondaryGridColour = new Color(0.0f, 0.0f, 0.0f, 0.05f);

			ShadowStrengthDark = 0.05f;
			ShadowStrengthLight = 0.02f;
		}

		/// <summary>
		/// Full turns every flag on, while Minimal keeps only primary edges, pivot and texture.
		/// </summary>
		public static ColourModelVisuals Default => new() 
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
			IndirectIllumination = false, 
		};
		public static ColourModelVisuals Full => new()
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
			IndirectIllumination = true,
		};
		public static ColourModelVisuals Minimal => new()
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
			IndirectIllumination = false,
		};

		// Settings:
		public Color BackColour { get; set; }
		public Color PrimaryEdgeColour { get; set; }
		public Color SecondaryEdgeColour { get; set; }
		public Color PrimaryGridColour { get; set; }
		public Color SecondaryGridColour { get; set; }
		public float ShadowStrengthDark { get; set; }
		public float ShadowStrengthLight { get; set; }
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
		/// Drawing code sets this to ask for another pass, for example when a texture was still at
		/// low quality.
		/// </summary>
		public bool RedrawRequired { get; set; }
	}
}
