// Stand-in for SharpBits.Base.BitsManager, the client of the Windows Background Intelligent Transfer
// Service (BITS), which this machine does not have. A small working replacement: the jobs of this
// process are kept in memory, from CreateJob until they are completed or cancelled, and each job
// transfers its files over HTTP on the thread pool (see BitsJob).
using System;
using System.Collections.Generic;

namespace SharpBits.Base
{
  public class BitsManager
  {
    public static BitsManager Manager { get; } = new BitsManager();

    readonly List<BitsJob> m_jobs = new List<BitsJob>();

    public List<BitsJob> EnumJobs()
    {
      lock (m_jobs)
        return new List<BitsJob>(m_jobs);
    }

    /// <summary>A new job is suspended and has no files; Resume starts its transfer.</summary>
    public BitsJob CreateJob(string displayName, JobType jobType)
    {
      var job = new BitsJob(this, displayName, jobType);
      lock (m_jobs)
        m_jobs.Add(job);
      return job;
    }

    /// <summary>Null for an unknown job, or one that was completed or cancelled.</summary>
    public BitsJob GetById(Guid jobId)
    {
      lock (m_jobs)
        return m_jobs.Find(j => j.JobId == jobId);
    }

    internal void Remove(BitsJob job)
    {
      lock (m_jobs)
        m_jobs.Remove(job);
    }
  }
}
