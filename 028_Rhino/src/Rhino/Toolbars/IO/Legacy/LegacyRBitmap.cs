/*
 * Wraps raw bitmap bytes, which can be given directly or decoded from a Base64 string.
 */
namespace Rhino.Toolbars.IO.Legacy
{
    internal record LegacyRBitmap
    {
        public byte[] Bytes { get; }

        /// <summary>
        /// Convert.FromBase64String throws FormatException on malformed input.
        /// </summary>
        public LegacyRBitmap(string byteString) : this(System.Convert.FromBase64String(byteString))
        {
        }

        public LegacyRBitmap(byte[] bytes)
        {
            this.Bytes = bytes;
        }
    }
}
