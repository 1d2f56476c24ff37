/*
 * Three noise variants; Monochrome is the default zero value.
 */
namespace Grasshopper2.Extensions
{
  public enum NoiseFlavour
  {
    Monochrome,
    MonochromeNonLinear,
    Coloured
  }
}
