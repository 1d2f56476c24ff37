/*
 * Builds and caches square halftone textures for slices of the CMY cube, keyed on a decimal
 * magenta level. Each key is first rounded to one of 256 steps and clipped to 0..1, so keys that
 * differ slightly share a texture. Each texture is a CMY dot pattern whose screen angles shift
 * with the key; it is then blurred and, when padding is set, framed.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Imaging;
using System;
using System.Threading;

namespace Grasshopper2.UI.ColourPicker.Models
{
	/// <summary>
	/// Texture generation for CMY colour cube pivots.
	/// </summary>
	public sealed class CmyCubeCache : LazyTextureCache<decimal>
	{
		public CmyCubeCache(int lowQuality, int highQuality, int padding)
			: base(new Size(lowQuality, lowQuality), new Size(highQuality, highQuality), padding) { }

		/// <summary>
		/// Equals 1/255, which maps a level from 0..255 back into 0..1.
		/// </summary>
		private static readonly decimal ByteToDecimal = 0.0039215686274509803921568627451m;
		protected override decimal ProcessKey(decimal key)
		{
			// Discretise into 255 levels:
			key = Math.Round(key * 255.0m, MidpointRounding.AwayFromZero) * ByteToDecimal;
			// This clip catches keys outside 0..1, for example 1.2 gives 306/255, which is clipped
			// to 1.0.
			key = key.Clip(0.0m, 1.0m);

			return key;
		}
		protected override Bitmap CreateTexture(Size size, int padding, decimal key, CancellationToken token)
		{
			// For key 0 the angles are -10, 25 and 55 degrees, and for key 1 they are 10, 29 and
			// 69 degrees. The cell size is the width divided by 30 using integer division, so 12
			// at 360 pixels.
			float del = (float)(key * 20.0m);
			CmyHalftone defaultHalftone = new(size.Width / 30, -10.0f + del, 25.0f + (0.2f * del), 55.0f + (0.7f * del))
			{ MagentaNorm = (float)key };

			Bitmap frame = ColourMap.CreateFromDelegate(size.Width, size.Height, defaultHalftone.ShaderDelegate).ToBitmap();
			using (BitmapData data = frame.Lock())
			{
				// Anti-alias output before returning:
				data.Blur(Imaging.Shaders.BlurProfileType.Gaussian, 2, 2, 1);
				if (padding > 0)
					data.FrameEdges(padding);
			}
			return frame;
		}
	}
}
