namespace Rhino.Toolbars.IO.Legacy
{
    /// <summary>
    /// The float style a dock bar last had, as the file stores it (a number); read and written back
    /// unchanged.
    /// </summary>
    enum LegacyMruFloatStyle
    {
        None = 0x0000
    }
}
