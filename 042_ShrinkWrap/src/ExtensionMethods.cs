/*
 * Adds a Transform extension that flattens its 4x4 matrix into a 16-element double array, laid out
 * either row by row or column by column.
 */
namespace ShrinkWrap
{
  internal static class ExtensionMethods
  {
    /// <summary>
    /// Converts a Transform to a double array in either row- or column-dominant order.
    /// </summary>
    /// <param name="xform">Rhino Transform.</param>
    /// <param name="rowDominant">Output dominance state.</param>
    /// <returns>Dominant-ordered double array.</returns>
    public static double[] ToDoubleArray(this Rhino.Geometry.Transform xform, bool rowDominant)
    {
      double[] fm = new double[16];
      // Row-dominant layout puts Mrc at index r*4+c, so fm[1] is M01 (row 0, column 1) and fm[4]
      // starts row 1.
      if (rowDominant)
      {
        fm[0] = xform.M00;
        fm[1] = xform.M01;
        fm[2] = xform.M02;
        fm[3] = xform.M03;

        fm[4] = xform.M10;
        fm[5] = xform.M11;
        fm[6] = xform.M12;
        fm[7] = xform.M13;

        fm[8] = xform.M20;
        fm[9] = xform.M21;
        fm[10] = xform.M22;
        fm[11] = xform.M23;

        fm[12] = xform.M30;
        fm[13] = xform.M31;
        fm[14] = xform.M32;
        fm[15] = xform.M33;
      }
      else
      {

        // Column-dominant layout is the transpose: Mrc sits at index c*4+r, so fm[1] is M10 and
        // the translation column M03, M13, M23 lands in fm[12..14].
        fm[0] = xform.M00;
        fm[1] = xform.M10;
        fm[2] = xform.M20;
        fm[3] = xform.M30;

        fm[4] = xform.M01;
        fm[5] = xform.M11;
        fm[6] = xform.M21;
        fm[7] = xform.M31;

        fm[8] = xform.M02;
        fm[9] = xform.M12;
        fm[10] = xform.M22;
        fm[11] = xform.M32;

        fm[12] = xform.M03;
        fm[13] = xform.M13;
        fm[14] = xform.M23;
        fm[15] = xform.M33;
      }
      return fm;
    }
  }
}
