/*
 * Keeps four message colours and turns any mix of info, warning and error flags into a fill brush.
 * One flag gives a solid brush; two or three give a tiled diagonal stripe texture. Textures are
 * drawn on first need and cached per instance. Every change through the With methods, Fade or
 * Interpolate builds a new instance, so a cache never outlives the colours it was drawn from.
 * Success plays no part in building brushes.
 */
using System;
using Grasshopper.Extensions;
using GrasshopperIO;
using Eto.Drawing;

namespace Grasshopper.UI.Skinning
{
	public class MessagingSkin : IStorable
	{
		public static readonly MessagingSkin Default = new MessagingSkin(
			StandardColours.Ivory,
			StandardColours.AndroidGreen,
			StandardColours.NordicYellow,
			StandardColours.SpanishRed);

		/// <summary>
		/// Lazily drawn stripe textures, one per flag combination GetTexture handles; null until
		/// first requested.
		/// </summary>
		private Bitmap _infoError;
		private Bitmap _infoWarning;
		private Bitmap _warningError;
		private Bitmap _infoWarningError;

		public MessagingSkin(Color info, Color success, Color warning, Color error)
		{
			this.Info = info;
			this.Success = success;
			this.Warning = warning;
			this.Error = error;
		}

		public Color Info { get; }
		public Color Success { get; }
		public Color Warning { get; }
		public Color Error { get; }

		public MessagingSkin WithInfo(Color colour)
		{
			// Returns this when the colour is unchanged, which also keeps any textures already
			// drawn.
			if (this.Info.Equals(colour)) return this;
			return new MessagingSkin(colour, this.Success, this.Warning, this.Error);
		}

		public MessagingSkin WithSuccess(Color colour)
		{
			if (this.Success.Equals(colour)) return this;
			return new MessagingSkin(this.Info, colour, this.Warning, this.Error);
		}

		public MessagingSkin WithWarning(Color colour)
		{
			if (this.Warning.Equals(colour)) return this;
			return new MessagingSkin(this.Info, this.Success, colour, this.Error);
		}

		public MessagingSkin WithError(Color colour)
		{
			if (this.Error.Equals(colour)) return this;
			return new MessagingSkin(this.Info, this.Success, this.Warning, colour);
		}

		public MessagingSkin Fade(float factor)
		{
			// Any factor other than exactly 1 multiplies each alpha, e.g. 0.5 turns alpha 0.8 into
			// 0.4.
			if (factor.Equals(1F)) return this;

			return new MessagingSkin
			(
				this.Info.WithA(this.Info.A * factor),
				this.Success.WithA(this.Success.A * factor),
				this.Warning.WithA(this.Warning.A * factor),
				this.Error.WithA(this.Error.A * factor)
			);
		}

		public MessagingSkin Interpolate(MessagingSkin other, float factor)
		{
			if (factor.Equals(0F)) return this;
			if (factor.Equals(1F)) return other;

			return new MessagingSkin
			(
				this.Info.MoveTo(other.Info, factor),
				this.Success.MoveTo(other.Success, factor),
				this.Warning.MoveTo(other.Warning, factor),
				this.Error.MoveTo(other.Error, factor)
			);
		}

		public Brush GetBrush(bool info, bool warning, bool error, PointF anchor = default)
		{
			// The tests run from no flag through single flags, so reaching the texture branch
			// means at least two flags are set, which GetTexture requires.
			if (!info && !warning && !error) return null;
			if (!warning && !error) return new SolidBrush(this.Info);
			if (!info && !error) return new SolidBrush(this.Warning);
			if (!info && !warning) return new SolidBrush(this.Error);

			// The tile is drawn through a 0.3 scale combined with a translation by anchor, so a 32
			// pixel tile covers about 9.6 units.
			var brush = new TextureBrush(this.GetTexture(info, warning, error))
			{
				Transform = Matrix.Multiply
				(
					Matrix.FromScale(0.3f, 0.3f),
					Matrix.FromTranslation(anchor)
				)
			};
			return brush;
		}

		private Bitmap GetTexture(bool info, bool warning, bool error)
		{
			// All three flags are tested before any pair, so the three-colour texture takes
			// precedence. Each ?? assignment draws a texture once and reuses it afterwards.
			if (info && warning && error) return this._infoWarningError ?? (this._infoWarningError = CreateTexture(this.Info, this.Warning, this.Error));
			if (warning && error) return this._warningError ?? (this._warningError = CreateTexture(this.Warning, this.Error));
			if (info && warning) return this._infoWarning ?? (this._infoWarning = CreateTexture(this.Info, this.Warning));
			if (info && error) return this._infoError ?? (this._infoError = CreateTexture(this.Info, this.Error));
			throw new ArgumentException($"{nameof(MessagingSkin)}.{nameof(this.GetTexture)} may not be called with ({info},{warning},{error}) arguments.");
		}

		/// <summary>
		/// Paints b where x+y falls in 0 to 16 or 32 to 48 over an a background, giving 16 wide
		/// diagonal stripes. Their 32 period matches the tile size, so tiles meet without a seam.
		/// Polygon corners sit one pixel outside the bitmap so antialiasing leaves no soft border.
		/// </summary>
		private static Bitmap CreateTexture(Color a, Color b)
		{
			var bitmap = new Bitmap(32, 32, PixelFormat.Format24bppRgb);
			using (var graphics = new Graphics(bitmap))
			{
				graphics.Clear(a);
				graphics.AntiAlias = true;
				graphics.FillPolygon(b, new PointF(-1, -1), new PointF(17, -1), new PointF(-1, 17));
				graphics.FillPolygon(b, new PointF(-1, 33), new PointF(33, -1), new PointF(33, 15), new PointF(15, 33));
			}
			return bitmap;
		}

		private static Bitmap CreateTexture(Color a, Color b, Color c)
		{
			// Uses the same scheme on a 48 pixel tile with three 16 wide bands, ordered b, a, c
			// along x+y and repeating every 48. For example, pixel (20,20) has x+y of 40 and lands
			// in c.
			var bitmap = new Bitmap(48, 48, PixelFormat.Format24bppRgb);
			using (var graphics = new Graphics(bitmap))
			{
				graphics.Clear(a);
				graphics.AntiAlias = true;
				graphics.FillPolygon(b, new PointF(-1, -1), new PointF(17, -1), new PointF(-1, 17));
				graphics.FillPolygon(c, new PointF(49, 49), new PointF(31, 49), new PointF(49, 31));
				graphics.FillPolygon(b, new PointF(-1, 49), new PointF(49, -1), new PointF(49, 15), new PointF(15, 49));
				graphics.FillPolygon(c, new PointF(-1, 49), new PointF(49, -1), new PointF(33, -1), new PointF(-1, 33));
			}
			return bitmap;
		}

		void IStorable.Store(IWriter writer)
		{
			// Keys come from nameof, so renaming a property changes the stored key and older data
			// no longer reads back.
			writer.EtoColor(nameof(this.Info), this.Info);
			writer.EtoColor(nameof(this.Success), this.Success);
			writer.EtoColor(nameof(this.Warning), this.Warning);
			writer.EtoColor(nameof(this.Error), this.Error);
		}

		public MessagingSkin(IReader reader)
		{
			this.Info = reader.EtoColor(nameof(this.Info));
			this.Success = reader.EtoColor(nameof(this.Success));
			this.Warning = reader.EtoColor(nameof(this.Warning));
			this.Error = reader.EtoColor(nameof(this.Error));
		}
	}
}
