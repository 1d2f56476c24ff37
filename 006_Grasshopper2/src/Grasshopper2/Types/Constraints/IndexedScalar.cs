/*
 * Pairs a scalar with its index in the constraint system.
 */
namespace Grasshopper2.Types.Constraints
{
  public sealed class IndexedScalar(int index, Scalar scalar)
  {

    public int Index => index;
    public Scalar Scalar => scalar;
    public double Value => scalar.Value;
  }
}
