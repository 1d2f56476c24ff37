/*
 * Holds the resolved look of a face (diffuse and emission colours, opacity and hatching) as an
 * immutable value keyed by a text string, whose hash alone drives equality and ordering; a
 * DisplayMaterial is built on first request, cached in the instance and released by Dispose.
 */
using System;
using System.Drawing;

using Rhino.Display;

using Grasshopper.Extensions;

namespace Grasshopper.Preview
{
    /// <summary>Moddable copy of the properties of a display material.</summary>
    struct ResolvedFaceSemblance : IComparable<ResolvedFaceSemblance>, IEquatable<ResolvedFaceSemblance>
    {
        public readonly Color Diffuse;
        public readonly Color Emission;
        public readonly double Transparency;
        public readonly FaceHatching Hatching;

        public readonly string Text;
        public readonly int Hash;

        private DisplayMaterial _mat;

        public ResolvedFaceSemblance(Color diffuse, Color emission, double transparency, FaceHatching hatching)
        {
            this.Hatching = hatching;
            // Unspecified hatching is normalised to flat, so the stored value is never
            // NotSpecified.
            if (this.Hatching == FaceHatching.NotSpecified) this.Hatching = FaceHatching.Flat;

            this.Diffuse = diffuse;
            this.Emission = emission;
            // Stored as the inverse of the input, rounded to three decimals and clipped to 0..1;
            // e.g. an input transparency of 0.25 is kept as 0.75.
            this.Transparency = 1.0 - (Math.Round(transparency, 3).Clip(0.0, 1.0));

            // The key holds only the RGB channels of both colours plus Transparency; alpha
            // channels and hatching take no part in it, nor in equality.
            this.Text = string.Format("{0}.{1}.{2}.{3}.{4}.{5}.{6}",
                this.Diffuse.R, this.Diffuse.G, this.Diffuse.B,
                this.Emission.R, this.Emission.G, this.Emission.B, this.Transparency);

            this.Hash = this.Text.GetHashCode();
            // Zero is remapped to one, so a constructed instance never carries a zero Hash.
            if (this.Hash == 0) this.Hash = 1;

            this._mat = null;
        }

        public override string ToString()
        {
            return this.Text;
        }

        public override int GetHashCode()
        {
            return this.Hash;
        }

        public bool Equals(ResolvedFaceSemblance other)
        {
            return this.Hash == other.Hash;
        }

        public int CompareTo(ResolvedFaceSemblance other)
        {
            return this.Hash.CompareTo(other.Hash);
        }

        internal void Dispose()
        {
            this._mat?.Dispose();
        }

        public DisplayMaterial Material()
        {
            // Created once per instance, with black for the second and third colour arguments and
            // zero for the fifth; later calls return the same object.
            this._mat = this._mat ?? new DisplayMaterial(this.Diffuse, Color.Black, Color.Black, this.Emission, 0.0, this.Transparency);
            return this._mat;
        }
    }
}
