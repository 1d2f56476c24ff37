namespace Grasshopper2.Doc.Attributes
{
    /// <summary>
    /// Used by <see cref="PinsAttributes"/> to specify the pin rendering type.
    /// </summary>
    enum PinStackShape
    {
        /// <summary>
        /// Values follow the position of a pin within its stack.
        /// </summary>
        None = 0,
        Interior = 1,
        Top = 2,
        Bottom = 3,
    }
}
