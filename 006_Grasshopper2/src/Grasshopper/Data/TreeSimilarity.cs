namespace Grasshopper.Data
{
    /// <summary>
    /// Members are ordered from least to most similar, so each later value implies every earlier
    /// condition holds.
    /// </summary>
    public enum TreeSimilarity
    {
        /// <summary>
        /// When trees differ in shape (paths).
        /// </summary>
        Distinct,
        /// <summary>
        /// When trees are equally-shaped (paths).
        /// </summary>
        Paths,
        /// <summary>
        /// When trees are equally-shaped and paths and twigs for each 
        /// path are equally-lengthed.
        /// </summary>
        PathsTwigs,
        /// <summary>
        /// When trees are equally-shaped and paths, twigs, and elements
        /// of corresponding twigs are pair-wise type-wise equal.
        /// </summary>
        PathsTwigsItems,
        /// <summary>
        /// When trees are equal shaped and paths, twigs, elements of 
        /// corresponding twigs are all pair-wise type-wise equal and
        /// meta-wise equal.
        /// </summary>
        PathsTwigsItemsMeta,
    }
}
