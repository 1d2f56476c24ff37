namespace Grasshopper.Types.Colour
{
    public enum LinguisticResolution
    {
        /// <summary>
        /// The default when no linguistic match is made; the others grow more complex in the order
        /// shown.
        /// </summary>
        None,
        /// <summary>
        /// Describes a standard colour exactly.
        /// </summary>
        Exact,
        /// <summary>
        /// Describes a standard colour using a descriptor (e.g. 'orchid', 'pale orchid', 'darkish orchid').
        /// </summary>
        Modifier,
        /// <summary>
        /// Describes a colour as a compound of two standard hues (e.g. 'yellow-torch', '6% yellow-orchid', 'messy yellow-orchid'). 
        /// </summary>
        Compound,
        /// <summary>
        /// Describes a colour as a heavily modified compound of two standard hues (e.g. 'messy clear yellow-orchid', '6% messy intense yellow-orchid').
        /// </summary>
        ModifiedCompound
    }
}
