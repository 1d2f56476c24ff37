/*
 * Holds one bitmap for a key that starts at low resolution and can later be replaced by a
 * high-resolution one. The two setters check that each bitmap matches its size plus padding on
 * both sides. Under a private lock they move State forward: a quick bitmap never replaces an
 * existing one, and once the pretty bitmap is in, nothing replaces it. Quality is derived from
 * Texture and State rather than stored.
 */
using System;
using Eto.Drawing;

namespace Grasshopper.Imaging
{
    internal class MultiResolutionTexture : IMultiResolutionTexture
    {
        private readonly object _lock = new object();

        public MultiResolutionTexture(Size resolution0, Size resolution1, int padding)
        {
            if (resolution0.IsEmpty)
                throw new ArgumentException("Resolution0 may not be an empty size.");

            if (resolution1.IsEmpty)
                throw new ArgumentException("Resolution1 may not be an empty size.");

            if (padding < 0)
                throw new ArgumentException("Padding may not be negative.");

            QuickSize = resolution0;
            PrettySize = resolution1;
            Padding = padding;
        }

        public void SetQuickTexture(Bitmap image)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));

            // With QuickSize 32x32 and Padding 2, the bitmap must be exactly 36x36.
            if (image.Width != QuickSize.Width + 2 * Padding)
                throw new ArgumentException("Image width must be QuickSize.Width + 2 * Padding.");

            if (image.Height != QuickSize.Height + 2 * Padding)
                throw new ArgumentException("Image height must be QuickSize.Height + 2 * Padding.");

            lock (_lock)
            {
                // Ignored once any bitmap is cached, so a late quick render cannot overwrite a
                // pretty one.
                if (State == TextureState.PrettyCached || State == TextureState.QuickCached)
                    return;

                Texture = image;
                State = TextureState.QuickCached;
            }
        }

        public void SetPrettyTexture(Bitmap image)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));

            if (image.Width != PrettySize.Width + 2 * Padding)
                throw new ArgumentException("Image width must be PrettySize.Width + 2 * Padding.");

            if (image.Height != PrettySize.Height + 2 * Padding)
                throw new ArgumentException("Image height must be PrettySize.Height + 2 * Padding.");

            lock (_lock)
            {
                // A pretty bitmap may replace a quick one, but the first pretty bitmap to arrive
                // is kept.
                if (State == TextureState.PrettyCached)
                    return;

                Texture = image;
                State = TextureState.PrettyCached;
            }
        }

        /// <summary>
        /// Set outside the lock as well, for example to QuickComputing or PrettyComputing while a
        /// render is under way.
        /// </summary>
        internal TextureState State { get; set; }

        public Bitmap Texture { get; private set; }

        public MultiResolutionQuality Quality
        {
            get
            {
                // A texture in a computing state still reports Quick when a quick bitmap is
                // already present.
                if (Texture == null)
                    return MultiResolutionQuality.None;

                return State == TextureState.PrettyCached
                    ? MultiResolutionQuality.Pretty
                    : MultiResolutionQuality.Quick;
            }
        }

        public Size QuickSize { get; }

        public Size PrettySize { get; }

        public int Padding { get; }
    }
}
