// Stand-in for SharpBits.Base.BitsManager, the client of the Windows Background Intelligent Transfer
// Service. There is no such service here: listing, creating and finding jobs throw
// PlatformNotSupportedException, which the callers catch and log, so no download or upload starts.
using System;
using System.Collections.Generic;

namespace SharpBits.Base
{
  public class BitsManager
  {
    public static BitsManager Manager { get; } = new BitsManager();

    public List<BitsJob> EnumJobs() => throw NoService();

    public BitsJob CreateJob(string displayName, JobType jobType) => throw NoService();

    public BitsJob GetById(Guid jobId) => throw NoService();

    static Exception NoService() => new PlatformNotSupportedException("The Background Intelligent Transfer Service is not available on this machine.");
  }
}
