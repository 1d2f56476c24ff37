// Stand-in for SharpBits.Base.JobState, the states of a transfer job as the service reports them.
namespace SharpBits.Base
{
  public enum JobState
  {
    Queued,
    Connecting,
    Transferring,
    Suspended,
    Error,
    Transient_error,
    Transferred,
    Acknowledged,
    Cancelled,
  }
}
