/*
 * Lists the ways to choose an origin for a plane fitted to points, each labelled with a UI name, a
 * description and a colour name. The mean-style choices differ in how far outlying points pull the
 * result. For points at 0, 0 and 9 on a line, the average is 3, while the coordinate median and
 * the geometric median are both 0.
 */
#region Usings

using Grasshopper2.UI;

#endregion

namespace VectorComponents.Planes
{
    public enum FitPlaneOrigin
    {
        [UiName("Bounding Box")]
        [UiInfo("Centre of the bounding box containing all points.")]
        [UiTint("Yellow7")]
        BoundingBoxCentre = 0,

        [UiName("Spanning Circle")]
        [UiInfo("Centre of the spanning sphere containing all points.")]
        [UiTint("Yellow8")]
        SpanningSphereCentre = 1,

        [UiName("Average")]
        [UiInfo("Average of all coordinates.")]
        [UiTint("Orange7")]
        ArithmeticMean = 2,

        [UiName("Huber Centre")]
        [UiInfo("Average of all coordinates with outliers de-emphasised.")]
        [UiTint("Lime6")]
        HuberCentre = 3,

        [UiName("Geometric Median")]
        [UiInfo("Minimise the sum of all distances.")]
        [UiTint("Lime7")]
        GeometricMedian = 4,

        [UiName("Coordinate Median")]
        [UiInfo("Median of the x, y, and z coordinates.")]
        [UiTint("Teal6")]
        CoordinateMedian = 5,

        [UiName("Least Squareroot")]
        [UiInfo("Minimise the sum of the square roots of all distances.")]
        [UiTint("Blue7")]
        LeastSquareRoot = 6
    }
}
