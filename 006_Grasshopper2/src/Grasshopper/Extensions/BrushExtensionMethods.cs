/*
 * Builds two-colour chequerboard bitmaps and texture brushes that tile them. A white and
 * light-grey texture is built once on first use and shared by every brush, and the brush overloads
 * pass from an offset to a translation matrix to a general transform.
 */
using System;
using Eto.Drawing;

namespace Grasshopper.Extensions
{
    public static class BrushExtensionMethods
    {
        /// <summary>
        /// Side of one square in pixels, so the shared texture is twice this each way.
        /// </summary>
        private const int ChequerSize = 10;
        private static readonly object _chequerLock = new object();
        private static Bitmap _chequerTexture;

        public static Bitmap ChequerTexture
        {
            get
            {
                // The outer check skips locking once the texture exists, and the inner one stops a
                // waiting thread from building it again.
                if (_chequerTexture == null)
                {
                    // mutex
                    lock (_chequerLock)
                    {
                        if (_chequerTexture == null)
                        {
                            _chequerTexture = ChequerTextureCustom(ChequerSize, Colors.White, Colors.LightGrey);
                        }
                    }
                }
                return _chequerTexture;
            }
        }

        public static Bitmap ChequerTextureCustom(int size, Color colour0, Color colour1)
        {
            if (size < 1)
                throw new ArgumentException("size must be larger than zero");

            // Size 10 gives a 20x20 image: colour0 fills the top-left and bottom-right 10x10
            // quadrants and colour1 the other two, so tiling alternates.
            var image = new Bitmap(2 * size, 2 * size, PixelFormat.Format32bppRgba);
            using (var data = image.Lock())
            {

                // clear it
                data.ClearRectangle(new Rectangle(0, 0, size, size), colour0);
                data.ClearRectangle(new Rectangle(size, 0, size, size), colour1);
                data.ClearRectangle(new Rectangle(0, size, size, size), colour1);
                data.ClearRectangle(new Rectangle(size, size, size, size), colour0);

            }
            return image;
        }


        public static TextureBrush ChequerBrush()
        {
            return ChequerBrush(PointF.Empty);
        }

        public static TextureBrush ChequerBrush(PointF offset)
        {
            using (var transform = Matrix.FromTranslation(offset))
                return ChequerBrush(transform);
        }

        public static TextureBrush ChequerBrush(IMatrix transform)
        {
            // Null falls back to an identity matrix.
            if (transform == null)
                transform = Matrix.Create();

            return new TextureBrush(ChequerTexture, 1.0f) { Transform = transform };
        }


    }
}
