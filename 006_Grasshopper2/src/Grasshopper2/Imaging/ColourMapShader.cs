/*
 * Delegate that makes an Eto colour from integer pixel coordinates and Double u and v values.
 */
namespace Grasshopper2.Imaging
{
  public delegate global::Eto.Drawing.Color ColourMapShader(Int32 x, Int32 y, Double u, Double v);
}
