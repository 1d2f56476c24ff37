namespace Grasshopper.Preview
{
    /// <summary>
    /// Represents what style a surface will be drawn as in the preview.
    /// </summary>
    public enum FaceStyle
    {
        /// <summary>
        /// None is the first member, so it is the default value.
        /// </summary>
        None,
        Flat,
        ThinWeak,
        ThinBold,
        WideWeak,
        WideBold
    }
}
