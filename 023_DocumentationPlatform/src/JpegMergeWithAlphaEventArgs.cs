using System;

namespace DocumentationPlatform
{
    /// <summary>
    /// Event arguments for a colour+alpha JPEG merge request.
    /// </summary>
    public sealed class JpegMergeWithAlphaEventArgs : EventArgs
    {
        /// <summary>
        /// Stores the three paths as given, with no check that the files exist or that CombinedFile
        /// ends in .png.
        /// </summary>
        public JpegMergeWithAlphaEventArgs(string colourFile, string alphaFile, string combinedFile)
        {
            ColourFile = colourFile;
            AlphaFile = alphaFile;
            CombinedFile = combinedFile;
        }

        /// <summary>
        /// Path of the colour JPEG.
        /// </summary>
        public string ColourFile { get; }

        /// <summary>
        /// Path of the alpha JPEG.
        /// </summary>
        public string AlphaFile { get; }

        /// <summary>
        /// Path of the merged PNG that will be produced.
        /// </summary>
        public string CombinedFile { get; }
    }
}
