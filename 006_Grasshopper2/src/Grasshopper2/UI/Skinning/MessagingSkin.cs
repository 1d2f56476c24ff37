/*
 * Holds three read-only colours for info, warning and error messages and turns any mix of those
 * message kinds into a brush. GetBrush returns a solid brush when only one kind is present. For
 * two or three kinds it returns a texture brush whose striped bitmap comes from GetTexture, which
 * builds it once per combination through one of the CreateTexture overloads and keeps it in a
 * field. WithInfo, Fade, Interpolate and the other variants build new instances, so each
 * instance's cached bitmaps keep matching its own colours.
 */
using System;

using Eto.Drawing;
using Grasshopper2.Extensions;

using GrasshopperIO;
using Matrix = Eto.Drawing.Matrix;


namespace Grasshopper2.UI.Skinning
{

	/// <summary>
	/// Represents a trichromatic colour scheme.
	/// </summary>
	public class MessagingSkin : IStorable
	{

		/// <summary>
		/// Striped textures, one per multi-kind combination, created on first request by
		/// GetTexture; they never need rebuilding because the colours cannot change after
		/// construction.
		/// </summary>
		private Bitmap _infoError;
		private Bitmap _infoWarning;
		private Bitmap _warningError;
		private Bitmap _infoWarningError;

		/// <inheritdoc />
		public MessagingSkin(Color info, Color warning, Color error)
		{
			Info = info;
			Warning = warning;
			Error = error;
		}


		/// <summary>
		/// A colour.
		/// </summary>
		public Color Info { get; }

		/// <summary>
		/// A colour.
		/// </summary>
		public Color Warning { get; }

		/// <summary>
		/// A colour.
		/// </summary>
		public Color Error { get; }

		/// <summary>
		/// Creates a variant of this scheme.
		/// </summary>
		public MessagingSkin WithInfo(Color colour)
		{
			// Returns the same instance when nothing would change, which also keeps its cached
			// textures; WithWarning and WithError use the same shortcut.
			if (Info.Equals(colour)) return this;
			return new MessagingSkin(colour, Warning, Error);
		}

		/// <summary>
		/// Creates a variant of this scheme.
		/// </summary>
		public MessagingSkin WithWarning(Color colour)
		{
			if (Warning.Equals(colour)) return this;
			return new MessagingSkin(Info, colour, Error);
		}

		/// <summary>
		/// Creates a variant of this scheme.
		/// </summary>
		public MessagingSkin WithError(Color colour)
		{
			if (Error.Equals(colour)) return this;
			return new MessagingSkin(Info, Warning, colour);
		}

		/// <summary>
		/// Creates a variant of this scheme.
		/// </summary>
		public MessagingSkin Fade(float factor)
		{
			// Only alpha is scaled: factor 0.5 turns an opaque colour half transparent. A factor
			// of exactly 1 returns this instance.
			if (factor.Equals(1F)) return this;
			return new MessagingSkin(Info.WithA(Info.A * factor), Warning.WithA(Warning.A * factor), Error.WithA(Error.A * factor));
		}

		/// <summary>
		/// Creates a variant of this scheme.
		/// </summary>
		public MessagingSkin Interpolate(MessagingSkin other, float factor)
		{
			// Exact factors 0 and 1 return one of the two existing instances; anything between
			// blends each colour pair with MoveTo.
			if (factor.Equals(0F)) return this;
			if (factor.Equals(1F)) return other;
			return new MessagingSkin(Info.MoveTo(other.Info, factor), Warning.MoveTo(other.Warning, factor), Error.MoveTo(other.Error, factor));
		}


		/// <summary>
		/// Get a tri-chromatic <see cref="Brush"/> for the given set of
		/// messages.
		/// </summary>
		public Brush GetBrush(bool info, bool warning, bool error, PointF anchor = default(PointF))
		{
			// Null is returned when no kind is set, so callers must check before painting. A
			// single kind gets a plain solid brush and needs no texture.
			if (!info && !warning && !error) return null;
			if (!warning && !error) return new SolidBrush(Info);
			if (!info && !error) return new SolidBrush(Warning);
			if (!info && !warning) return new SolidBrush(Error);

			// Only two or three set flags reach this point, so GetTexture's exception cannot fire
			// from here. The transform combines a 0.3 scale with a translation to anchor.
			var brush = new TextureBrush(GetTexture(info, warning, error)) { Transform = Matrix.Multiply(Matrix.FromScale(0.3F, 0.3F), Matrix.FromTranslation(anchor)) };

			return brush;
		}

		private Bitmap GetTexture(bool info, bool warning, bool error)
		{

			// The all-three test must come first, because each two-kind test below would also
			// match when every flag is set.
			if (info & warning & error)
				return _infoWarningError ?? (_infoWarningError = CreateTexture(Info, Warning, Error));

			if (warning & error)
				return _warningError ?? (_warningError = CreateTexture(Warning, Error));

			if (info & warning)
				return _infoWarning ?? (_infoWarning = CreateTexture(Info, Warning));

			if (info & error)
				return _infoError ?? (_infoError = CreateTexture(Info, Error));

			// Reached only with zero or one flag set.
			throw new ArgumentException(nameof(MessagingSkin) + '.' + nameof(GetTexture) + $" may not be called with ({info},{warning},{error}) arguments.");
		}

		/// <summary>
		/// Draws equal diagonal stripes on a 32-pixel tile. Measured by x+y, colour b fills 0–16
		/// and 32–48 and colour a fills 16–32 and 48–64, so the pattern repeats every 32 and tiles
		/// without a break.
		/// </summary>
		private static Bitmap CreateTexture(Color a, Color b)
		{

			const int SIZE = 32;

			var tex = new Bitmap(SIZE, SIZE, PixelFormat.Format24bppRgb);
			using (var g = new Graphics(tex))
			{
				g.Clear(a);
				g.AntiAlias = true;
				// Polygon corners sit one pixel outside the tile so the stripes cover its edges
				// fully despite anti-aliasing.
				g.FillPolygon(b, new PointF(-1F, -1F), new PointF(17F, -1F), new PointF(-1F, 17F));
				g.FillPolygon(b, new PointF(-1F, 33F), new PointF(33F, -1F), new PointF(33F, 15F), new PointF(15F, 33F));
			}
			return tex;
		}

		/// <summary>
		/// Three-colour version on a 48-pixel tile. By x+y, b covers 0–16 and 48–64, a covers 16–32
		/// and 64–80, and c covers 32–48 and 80–96, giving stripes 16 wide that repeat every 48.
		/// </summary>
		private static Bitmap CreateTexture(Color a, Color b, Color c)
		{
			const int SIZE = 48;

			var tex = new Bitmap(SIZE, SIZE, PixelFormat.Format24bppRgb);
			using (var g = new Graphics(tex))
			{
				g.Clear(a);
				g.AntiAlias = true;
				g.FillPolygon(b, new PointF(-1F, -1F), new PointF(SIZE / 3F + 1, -1F), new PointF(-1F, SIZE / 3F + 1));
				g.FillPolygon(c, new PointF(SIZE + 1F, SIZE + 1F), new PointF(2 * SIZE / 3F - 1, SIZE + 1F), new PointF(SIZE + 1F, 2 * SIZE / 3F - 1));
				g.FillPolygon(b, new PointF(-1F, SIZE + 1F), new PointF(SIZE + 1F, -1F), new PointF(SIZE + 1F, SIZE / 3F - 1), new PointF(SIZE / 3F - 1, SIZE + 1F));
				// Drawn last, so this c band wins along the x+y = 48 edge it shares with the b
				// band before it.
				g.FillPolygon(c, new PointF(-1F, SIZE + 1F), new PointF(SIZE + 1F, -1F), new PointF(2 * SIZE / 3F + 1, -1F), new PointF(-1F, 2 * SIZE / 3F + 1));
			}
			return tex;
		}

		/// <inheritdoc />
		void IStorable.Store(IWriter writer)
		{
			// Explicit interface implementation, so it is reachable only through IStorable; the
			// keys must match those the IReader constructor reads.
			writer.EtoColor("Info", Info);
			writer.EtoColor("Warning", Warning);
			writer.EtoColor("Error", Error);
		}

		/// <inheritdoc />
		public MessagingSkin(IReader reader)
		{
			Info = reader.EtoColor("Info");
			Warning = reader.EtoColor("Warning");
			Error = reader.EtoColor("Error");
		}


		/// <summary>
		/// The standard <see cref="MessagingSkin"/>.
		/// </summary>
		public static readonly MessagingSkin Default = new MessagingSkin(Color.FromRgb(0x22B8CF), Color.FromRgb(0xFAB005), Color.FromRgb(0xE03131));

		public static readonly MessagingSkin DefaultDim = new MessagingSkin(Color.FromRgb(0x828282), Color.FromRgb(0xF08C00), Color.FromRgb(0xC92A2A));

	}
}
