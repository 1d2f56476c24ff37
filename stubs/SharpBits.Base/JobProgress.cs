// Stand-in for SharpBits.Base.JobProgress, the byte counts of a transfer job; no job exists here (see
// BitsJob).
namespace SharpBits.Base
{
  public abstract class JobProgress
  {
    public abstract ulong BytesTotal { get; }
    public abstract ulong BytesTransferred { get; }
  }
}
