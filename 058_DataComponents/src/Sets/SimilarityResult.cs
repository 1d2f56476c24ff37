/*
 * Outcome codes of a similarity check: success, or the reason it failed.
 */
namespace DataComponents.Sets;

internal enum SimilarityResult
{
    Success,
    NullMismatch,
    UnsupportedHintType,
    MissingSearchType
}
