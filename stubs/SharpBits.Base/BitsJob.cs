// Stand-in for SharpBits.Base.BitsJob, a transfer job of the Windows Background Intelligent Transfer
// Service. Only the service hands jobs out, and there is none here (see BitsManager), so no job
// exists: the members are declared for the callers and have no body.
using System;
using System.Collections.Generic;

namespace SharpBits.Base
{
  public abstract class BitsJob
  {
    public abstract Guid JobId { get; }
    public abstract string DisplayName { get; }
    public abstract JobState State { get; }
    public abstract BitsError Error { get; }
    public abstract JobProgress Progress { get; }

    public abstract void AddFile(string remoteName, string localName);
    public abstract List<BitsFile> EnumFiles();
    public abstract void Resume();
    public abstract void Complete();
    public abstract void Cancel();
  }
}
