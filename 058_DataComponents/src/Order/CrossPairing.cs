/*
 * Filters for pairing items of a list with each other. They keep every pair, every pair except an
 * item with itself, or only the upper or lower triangle. The strict triangle variants also exclude
 * self-pairs.
 */
using Grasshopper2.UI;

namespace DataComponents.Order;

public enum CrossPairing
{
    [UiInfo("Create all possible pairs."), UiTint("Gray 8")]
    All,

    [UiInfo("Create all possible pairs without pairing items up with themselves."), UiTint("Green 8")]
    Diagonal,

    [UiName("Upper Triangle"), UiInfo("Only pair up items with themselves or later ones."), UiTint("Teal 7")]
    UpperTriangle,

    [UiName("Upper Triangle Strict"), UiInfo("Only pair up items with later ones."), UiTint("Teal 6")]
    UpperTriangleStrict,

    [UiName("Lower Triangle"), UiInfo("Only pair up items with themselves or earlier ones."), UiTint("Lime 7")]
    LowerTriangle,

    [UiName("Lower Triangle Strict"), UiInfo("Only pair up items with earlier ones."), UiTint("Lime 6")]
    LowerTriangleStrict
}
