// Stand-in for SharpBits.Base.JobType, the direction of a transfer job.
namespace SharpBits.Base
{
  public enum JobType
  {
    Download,
    Upload,
  }
}
