using System;
using Eto.Drawing;
using Grasshopper.Extensions;
using GrasshopperIO;
using Rhino.Display;
using GH = Grasshopper;
using GdiColor = System.Drawing.Color;

namespace Grasshopper.Preview
{
    /// <summary>
    /// Specifies the appearance of the faces of a mesh.
    /// </summary>
    [IoId("00000000-6474-454f-94b3-8208e9a7d29f")]
    public sealed class FaceSemblance : IStorable
    {
        #region IO

        /// <summary>
        /// Initialises a face semblance.
        /// </summary>
        public FaceSemblance(Color? colour, float? diffuse, FaceHatching? style)
            : this(colour.HasValue ? colour.Value : Defaults.UnsetColour, colour.HasValue,
                diffuse.HasValue ? diffuse.Value : Defaults.UnsetNumber, diffuse.HasValue,
                style.HasValue ? style.Value : 0, style.HasValue)
        {

        }

        /// <summary>
        /// Initialises a face semblance.
        /// </summary>
        public FaceSemblance(Color diffuse, bool useDiffuse, float glow, bool useGlow,
            FaceHatching style, bool useStyle)
        {
            Diffuse = diffuse;
            Glow = glow;
            Style = style;
            // A flag survives only when its value is really set, so passing true with an unset
            // colour, glow or style still leaves the setting unspecified.
            UseDiffuse = useDiffuse && Defaults.IsSet(diffuse);
            UseGlow = useGlow && Defaults.IsSet(glow);
            UseStyle = useStyle && Defaults.IsSet(style);
        }

        /// <summary>
        /// Reads a face semblance from an archive.
        /// </summary>
        public FaceSemblance(IReader reader)
        {
            // Flags are read back as stored and are not checked against the values again, unlike
            // in the other constructor.
            Diffuse = reader.EtoColor("Diffuse");
            Glow = reader.Number32("Glow");
            Style = (FaceHatching)reader.Integer32("Style");
            UseDiffuse = reader.Boolean("UseDiffuse");
            UseGlow = reader.Boolean("UseGlow");
            UseStyle = reader.Boolean("UseStyle");
        }

        /// <summary>
        /// Writes a face semblance to an archive.
        /// </summary>
        public void Store(IWriter writer)
        {
            writer.EtoColor("Diffuse", Diffuse);
            writer.Number32("Glow", Glow);
            writer.Integer32("Style", (int)Style);
            writer.Boolean("UseDiffuse", UseDiffuse);
            writer.Boolean("UseGlow", UseGlow);
            writer.Boolean("UseStyle", UseStyle);
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the diffuse colour.
        /// </summary>
        public Color Diffuse { get; }

        /// <summary>
        /// Gets whether or not the diffuse colour is specified.
        /// </summary>
        public bool UseDiffuse { get; }

        /// <summary>
        /// Gets the glow.
        /// </summary>
        public float Glow { get; }

        /// <summary>
        /// Gets whether or not the glow is specified.
        /// </summary>
        public bool UseGlow { get; }

        /// <summary>
        /// Gets the hatching style.
        /// </summary>
        public FaceHatching Style { get; }

        /// <summary>
        /// Gets whether or not the style is specified.
        /// </summary>
        public bool UseStyle { get; }

        #endregion

        /// <summary>
        /// Gets a display material that represents a face semblance for
        /// a <see cref="DisplayMesh"/>.
        /// </summary>
        /// <param name="mesh">The mesh of interest.</param>
        /// <param name="fallback">The semblance that succeeds the mesh semblance.</param>
        /// <param name="selected">The semblance that succeeds the fallback semblance.</param>
        public static DisplayMaterial Combine(DisplayMesh mesh, FaceSemblance fallback,
            FaceSemblance selected)
        {
            // Priority runs from the mesh's own values, then the fallback, then the selected
            // semblance, which overrides both wherever it specifies a value.
            var diffuse = mesh.HasColour ? mesh.Colour : fallback.Diffuse.ToGdi();
            var glow = mesh.HasGlow ? mesh.Glow : fallback.Glow;

            if (selected != null)
            {
                if (selected.UseDiffuse)
                    diffuse = selected.Diffuse.ToGdi();

                if (selected.UseGlow)
                    glow = selected.Glow;
            }

            // Emission is computed before the alpha is stripped, so it keeps the diffuse colour's
            // original alpha.
            var emission = EmissionFromDiffuse(diffuse, glow);
            // Alpha becomes a 0 to 1 opacity, e.g. A = 191 gives 0.749, so the material
            // transparency is 1 − 0.749 = 0.251.
            var transparency = diffuse.A / 255.0;

            // The alpha is moved into the material transparency and the diffuse colour made
            // opaque, so the transparency is not applied a second time through the colour.
            if (transparency < 1)
                diffuse = GdiColor.FromArgb(diffuse.R, diffuse.G, diffuse.B);

            return new DisplayMaterial
            {
                Diffuse = diffuse,
                Transparency = 1 - transparency,
                Emission = emission,
                Shine = 0,
            };
        }
        /// <summary>
        /// Same layering as Combine, but also resolves the hatching style and returns the opacity
        /// itself rather than a material transparency.
        /// </summary>
        internal static ResolvedFaceSemblance FullyResolve(DisplayMesh mesh, FaceSemblance fallback, FaceSemblance selected)
        {
            var diffuse = mesh.HasColour ? mesh.Colour : fallback.Diffuse.ToGdi();
            var glow = mesh.HasGlow ? mesh.Glow : fallback.Glow;
            var style = mesh.HasStyle ? mesh.Style : fallback.Style;

            if (selected != null)
            {
                if (selected.UseDiffuse)
                    diffuse = selected.Diffuse.ToGdi();

                if (selected.UseGlow)
                    glow = selected.Glow;

                if (selected.UseStyle)
                    style = selected.Style;
            }

            var emission = EmissionFromDiffuse(diffuse, glow);
            var transparency = diffuse.A / 255.0;

            if (transparency < 1)
                diffuse = GdiColor.FromArgb(diffuse.R, diffuse.G, diffuse.B);

            return new ResolvedFaceSemblance(diffuse, emission, transparency, style);
        }
        /// <summary>
        /// Resolves without a mesh, so the fallback alone provides the base values.
        /// </summary>
        internal static ResolvedFaceSemblance FullyResolve(FaceSemblance fallback, FaceSemblance selected)
        {
            var diffuse = fallback.Diffuse.ToGdi();
            var glow = fallback.Glow;
            var style = fallback.Style;

            if (selected != null)
            {
                if (selected.UseDiffuse)
                    diffuse = selected.Diffuse.ToGdi();

                if (selected.UseGlow)
                    glow = selected.Glow;

                if (selected.UseStyle)
                    style = selected.Style;
            }

            var emission = EmissionFromDiffuse(diffuse, glow);
            var transparency = diffuse.A / 255.0;

            if (transparency < 1)
                diffuse = GdiColor.FromArgb(diffuse.R, diffuse.G, diffuse.B);

            return new ResolvedFaceSemblance(diffuse, emission, transparency, style);
        }

        /// <summary>
        /// Gets an emission colour from a diffuse colour for a given glow.
        /// </summary>
        public static GdiColor EmissionFromDiffuse(GdiColor diffuse, float glow)
        {
            // Glow is a percentage: 0 or less gives no emission and 100 or more gives the diffuse
            // colour unchanged.
            if (glow <= 0f)
                return GdiColor.Black;
            if (glow >= 100f)
                return diffuse;

            // Between the limits each channel is scaled and truncated, e.g. glow 40 on red 200
            // gives 0.4 × 200 = 80.
            var scale = 0.01f * glow;
            scale = scale.Clip(0, 1);

            var r = (int)(scale * diffuse.R);
            var g = (int)(scale * diffuse.G);
            var b = (int)(scale * diffuse.B);

            return GdiColor.FromArgb(diffuse.A, r, g, b);
        }

        /// <summary>
        /// Gets a new copy of this semblance with a specified diffuse colour.
        /// </summary>
        public FaceSemblance WithDiffuse(Color diffuse)
        {
            return new FaceSemblance(diffuse, true, Glow, UseGlow, Style, UseStyle);
        }

        /// <summary>
        /// Gets a new copy of this semblance with a specified glow.
        /// </summary>
        public FaceSemblance WithGlow(float emission)
        {
            return new FaceSemblance(Diffuse, UseDiffuse, emission, true, Style, UseStyle);
        }

        /// <summary>
        /// Gets a new copy of this semblance with a specified hatching style.
        /// </summary>
        public FaceSemblance WithStyle(FaceHatching style)
        {
            return new FaceSemblance(Diffuse, UseDiffuse, Glow, UseGlow, style, true);
        }

        /// <summary>
        /// Gets a new copy of this semblance without a diffuse colour.
        /// </summary>
        public FaceSemblance WithoutDiffuse()
        {
            return new FaceSemblance(Diffuse, false, Glow, UseGlow, Style, UseStyle);
        }

        /// <summary>
        /// Gets a new copy of this semblance without a glow.
        /// </summary>
        public FaceSemblance WithoutGlow()
        {
            return new FaceSemblance(Diffuse, UseDiffuse, Glow, false, Style, UseStyle);
        }

        /// <summary>
        /// Gets a new copy of this semblance without a hatching style.
        /// </summary>
        public FaceSemblance WithoutStyle()
        {
            return new FaceSemblance(Diffuse, UseDiffuse, Glow, UseGlow, Style, false);
        }

        /// <summary>
        /// Gets a new copy of this appearance with a specified tint.
        /// </summary>
        public FaceSemblance WithColour(Color tint)
        {
            // Unlike WithDiffuse this keeps the current UseDiffuse flag, so the tint takes effect
            // only where a diffuse colour was already specified.
            return new FaceSemblance(tint, UseDiffuse, Glow, UseGlow, Style, UseStyle);
        }

        internal static FaceSemblance ResolveSoft(FaceSemblance basis, PointSemblance fallback)
        {
            return Resolve(basis, fallback, true);
        }
        internal static FaceSemblance ResolveHard(FaceSemblance basis, PointSemblance fallback)
        {
            return Resolve(basis, fallback, false);
        }
        /// <summary>
        /// Soft and hard resolution differ only in the flag passed to Defaults.Resolve.
        /// </summary>
        static FaceSemblance Resolve(FaceSemblance basis, PointSemblance fallback, bool soft)
        {
            // A missing basis starts from the standard faces without a diffuse colour, so that the
            // colour is taken from the point fallback.
            if (basis == null)
                basis = Defaults.StandardFaces.WithoutDiffuse();
            if (fallback == null)
                throw new ArgumentNullException(nameof(fallback));

            var diffuse = basis.Diffuse;
            var glow = basis.Glow;
            var style = basis.Style;
            var useDiffuse = basis.UseDiffuse;
            var useGlow = basis.UseGlow;
            var useStyle = basis.UseStyle;

            // The diffuse colour comes from the point colour; glow and style come from the
            // defaults, which are passed as unspecified.
            Defaults.Resolve(ref diffuse, ref useDiffuse, Defaults.AutoDiffuseColour(fallback.Colour),
                fallback.UseColour, soft);
            Defaults.Resolve(ref glow, ref useGlow, Defaults.Glow, false, soft);
            Defaults.Resolve(ref style, ref useStyle, FaceHatching.Flat, false, soft);

            return new FaceSemblance(diffuse, useDiffuse, glow, useGlow, style, useStyle);
        }
        internal static FaceSemblance ResolveSoft(FaceSemblance basis, FaceSemblance fallback)
        {
            return Resolve(basis, fallback, true);
        }
        internal static FaceSemblance ResolveHard(FaceSemblance basis, FaceSemblance fallback)
        {
            return Resolve(basis, fallback, false);
        }
        static FaceSemblance Resolve(FaceSemblance basis, FaceSemblance fallback, bool soft)
        {
            // A missing basis returns the fallback itself before the fallback is checked, so a
            // null fallback is returned without an exception.
            if (basis == null)
                return fallback;
            if (fallback == null)
                throw new ArgumentNullException(nameof(fallback));

            var diffuse = basis.Diffuse;
            var glow = basis.Glow;
            var style = basis.Style;
            var useDiffuse = basis.UseDiffuse;
            var useGlow = basis.UseGlow;
            var useStyle = basis.UseStyle;

            Defaults.Resolve(ref diffuse, ref useDiffuse, fallback.Diffuse, fallback.UseDiffuse,
                soft);
            Defaults.Resolve(ref glow, ref useGlow, fallback.Glow, fallback.UseGlow, soft);
            Defaults.Resolve(ref style, ref useStyle, fallback.Style, fallback.UseStyle, soft);

            return new FaceSemblance(diffuse, useDiffuse, glow, useGlow, style, useStyle);
        }
    }
}
