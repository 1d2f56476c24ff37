namespace Grasshopper.UI
{
    /// <summary>
    /// How many objects a selection holds.
    /// </summary>
    public enum PluralityState
    {
        /// <summary>
        /// Selection contains no objects.
        /// </summary>
        Empty,
        /// <summary>
        /// Selection contains a single object.
        /// </summary>
        Singular,
        /// <summary>
        /// Selection contains more than one object.
        /// </summary>
        Plural
    }
}
