// Stand-in for SharpBits.Base.JobProgress, the byte counts of a transfer job at the time it is read
// (see BitsJob). BytesTotal stays 0 while the size is not known.
namespace SharpBits.Base
{
  public class JobProgress
  {
    internal JobProgress(ulong bytesTotal, ulong bytesTransferred)
    {
      BytesTotal = bytesTotal;
      BytesTransferred = bytesTransferred;
    }

    public ulong BytesTotal { get; }
    public ulong BytesTransferred { get; }
  }
}
