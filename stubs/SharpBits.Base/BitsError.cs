// Stand-in for SharpBits.Base.BitsError, the error of a failed transfer job; no job exists here (see
// BitsJob).
namespace SharpBits.Base
{
  public abstract class BitsError
  {
    public abstract int ErrorCode { get; }
    public abstract string Description { get; }
  }
}
