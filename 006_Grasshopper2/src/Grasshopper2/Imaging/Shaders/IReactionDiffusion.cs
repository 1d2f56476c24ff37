/*
 * Computes new a and b NumberMaps from the current pair over one time step.
 */
namespace Grasshopper2.Imaging.Shaders
{
  public interface IReactionDiffusion
  {
    void Compute(NumberMap a, NumberMap b, out NumberMap aPrime, out NumberMap bPrime, Single timeStep);
  }
}
