namespace Grasshopper.Extensions
{
    /// <summary>
    /// The filter kernels a blur can use.
    /// </summary>
    public enum BlurProfile
    {
        /// <summary>
        /// Box function filtering.
        /// </summary>
        Block,
        /// <summary>
        /// Triangle function filtering.
        /// </summary>
        Triangle,
        /// <summary>
        /// Gaussian function filtering.
        /// </summary>
        Gaussian,
    }
}
