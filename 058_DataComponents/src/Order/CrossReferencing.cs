/*
 * Filters for combining items from several lists into groups, judged by the index each element has
 * in its own list.
 */
using Grasshopper2.Extensions;
using Grasshopper2.UI;

namespace DataComponents.Order;

public enum CrossReferencing
{
    [UiInfo("Create all possible groups."), UiTint("Blue5")]
    All,

    /// <summary>
    /// Diagonal removes only the groups whose indices are all equal, while Coincident keeps only
    /// the groups whose indices all differ.
    /// </summary>
    [UiInfo("Create only those groups whose elements do not all share the same index."), UiTint("Lime5")]
    Diagonal,

    [UiInfo("Create only those groups whose elements all have different indices."), UiTint("Lime6")]
    Coincident,

    /// <summary>
    /// The triangle rules require indices that rise or fall through the group, and their strict
    /// forms also exclude equal indices.
    /// </summary>
    [UiName("Upper Triangle"), UiInfo("Create only those groups whose later elements have higher or equal indices."), UiTint("Teal5")]
    UpperTriangle,

    [UiName("Upper Triangle Strict"), UiInfo("Create only those groups whose later elements have higher indices."), UiTint("Teal6")]
    UpperTriangleStrict,

    [UiName("Lower Triangle"), UiInfo("Create only those groups whose later elements have lower or equal indices."), UiTint("Cyan5")]
    LowerTriangle,

    [UiName("Lower Triangle Strict"), UiInfo("Create only those groups whose later elements have lower indices"), UiTint("Cyan6")]
    LowerTriangleStrict
}
