/*
 * Holds one bitmap per cache entry. It starts empty, can be filled with a quick image, and can
 * later be replaced by a pretty one, with `State` recording which. The setters check that the
 * image size includes the padding on both sides and then take a private lock. A quick image is
 * ignored once any image is cached, and a pretty image is ignored once a pretty one is set, so the
 * quality only ever moves upward. `Quality` is derived from `Texture` and `State` rather than
 * stored.
 */
using System;
using Eto.Drawing;

namespace Grasshopper2.Imaging
{
    internal class MultiResolutionTexture : IMultiResolutionTexture
    {
        private readonly Object _lock = new Object();

        public MultiResolutionTexture(Size resolution0, Size resolution1, Int32 padding)
        {
            if (resolution0.IsEmpty)
            {
                throw new ArgumentException("Resolution0 may not be an empty size.");
            }

            if (resolution1.IsEmpty)
            {
                throw new ArgumentException("Resolution1 may not be an empty size.");
            }

            if (padding < 0)
            {
                throw new ArgumentException("Padding may not be negative.");
            }

            QuickSize = resolution0;
            PrettySize = resolution1;
            Padding = padding;
        }

        public Bitmap Texture { get; private set; }

        /// <summary>
        /// A texture still in `PrettyComputing` that holds its quick bitmap reports `Quick`; only
        /// `PrettyCached` reports `Pretty`.
        /// </summary>
        public MultiResolutionQuality Quality => Texture is null ? MultiResolutionQuality.None :
          State == TextureState.PrettyCached ? MultiResolutionQuality.Pretty : MultiResolutionQuality.Quick;

        public Size QuickSize { get; }
        public Size PrettySize { get; }
        public Int32 Padding { get; }

        public void SetQuickTexture(Bitmap image)
        {
            if (image is null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            // Padding is added on both sides: a `QuickSize` of 64 × 64 with padding 2 needs a 68 ×
            // 68 image.
            if (image.Width != QuickSize.Width + 2 * Padding)
            {
                throw new ArgumentException("Image width must be QuickSize.Width + 2 * Padding.");
            }

            if (image.Height != QuickSize.Height + 2 * Padding)
            {
                throw new ArgumentException("Image height must be QuickSize.Height + 2 * Padding.");
            }

            lock (_lock)
            {
                // Without this check, a quick render finishing after the pretty one would
                // downgrade the entry, or overwrite a quick image already cached.
                if (State == TextureState.PrettyCached || State == TextureState.QuickCached)
                {
                    return;
                }

                Texture = image;
                State = TextureState.QuickCached;
            }
        }

        public void SetPrettyTexture(Bitmap image)
        {
            if (image is null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            if (image.Width != PrettySize.Width + 2 * Padding)
            {
                throw new ArgumentException("Image width must be PrettySize.Width + 2 * Padding.");
            }

            if (image.Height != PrettySize.Height + 2 * Padding)
            {
                throw new ArgumentException("Image height must be PrettySize.Height + 2 * Padding.");
            }

            lock (_lock)
            {
                if (State == TextureState.PrettyCached)
                {
                    return;
                }

                Texture = image;
                State = TextureState.PrettyCached;
            }
        }

        /// <summary>
        /// `LazyTextureCache` also writes this property directly, setting the computing states and
        /// restoring earlier states after a cancelled render.
        /// </summary>
        internal TextureState State { get; set; }
    }
}
