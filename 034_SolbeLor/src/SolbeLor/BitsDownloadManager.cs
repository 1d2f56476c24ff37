/*
 * Drives file downloads through Windows BITS and keeps each download's state in an XML file beside
 * the target (target path + ".job"). BeginDownload, RetryDownload and CancelDownload all start
 * with GetDownloadState. That method first sweeps every BITS job carrying this manager's display
 * name, resuming suspended jobs and writing errored or finished jobs back into their state files,
 * then reloads the requested state and reconciles it with its live job. BeginDownload and
 * RetryDownload create jobs and record their IDs, CancelDownload and Reset tear jobs and files
 * down, and DownloadState holds the serialized fields and the staleness rule.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SharpBits.Base;
using Security.WinTrust;

namespace SolbeLor
{
  public class BitsDownloadManager : IDownloadManager
  {
    /// <summary>
    /// Single shared instance, created on the first read of Instance; the private constructor
    /// leaves Instance as the only way to get a manager.
    /// </summary>
    static BitsDownloadManager instance;

    #region IDownloadManager Implementation

    public static BitsDownloadManager Instance
    {
      get
      {
        if (instance == null)
        {
            instance = new BitsDownloadManager();
        }
        return instance;
      }
    }

    /// <summary>
    /// Held for the whole of GetDownloadState, so the sweep and the state-file reads and writes of
    /// one caller do not interleave with another's.
    /// </summary>
    object locker = new object();

    private BitsDownloadManager() {}

    /// <summary>
    /// Ownership marker for jobs in the user's BITS queue: Reset and ProcessBitsJobs select jobs by
    /// exact match on this name, so jobs created under a different name are ignored by both.
    /// </summary>
    private string JobTitle { get { return "TelteRaUpdate-5-Download"; } }
 
    /// <summary>
    /// Returns null when there is no state file, when the queue can't be enumerated, or when a
    /// saved InTransit state was thrown away (job gone, not single-file, or pointing at another
    /// URL); BeginDownload reads null as "start fresh".
    /// </summary>
    public DownloadState GetDownloadState(String remotePath, String localPath)
    {
      lock (locker)
      {
        // The sweep runs first so that jobs which finished or failed since the last call have
        // already written Downloaded, WaitingToRetry or FileNotFound into the state file that Load
        // reads next.
        if (!ProcessBitsJobs())
        {
          // Access denied while enumerating BITS jobs on first run.
          return null;
        }
        
        BitsDownloadState s = BitsDownloadState.Load(remotePath, localPath);
        if (s != null)
        {
          // Replaces the path read from XML with the caller's, so the Save and Delete calls below
          // act on the requested location.
          s.LocalPath = localPath;

          if (s.DownloadStatus == DownloadStatus.InTransit)
          {
            // Check for job in BITS queue
            var job = s.GetBitsJob();

            if (job == null)
            {
              // No job - file was deleted. Start a new one.
              BitsDownloadState.Delete(s, CancelDownloadOptions.DeletePayload);
              return null;
            }

            // An invalid job has already been cancelled inside IsJobValid; only the state file and
            // payload are left to remove.
            if (!IsJobValid(job))
            {
              BitsDownloadState.Delete(s, CancelDownloadOptions.DeletePayload);
              return null;
            }

            // Case-insensitive comparison of the job's file URL with the requested one; index 0
            // exists because IsJobValid has just confirmed exactly one file.
            if (string.Compare(job.EnumFiles()[0].RemoteName, remotePath, true) != 0)
            {
              // We've restarted downloading the product.                              
              Log.Warning("Existing job has a different source URL.\r\n  BITS Job Source: {0}\r\n  Expected source: {1}\r\n\r\nCanceling Job", job.EnumFiles()[0].RemoteName, remotePath);
              job.Cancel();
              BitsDownloadState.Delete(s, CancelDownloadOptions.DeletePayload);              
              return null;
            }
          }
          else if (s.DownloadStatus == DownloadStatus.Downloaded &&
                   s.ValidateDigitalSignature)
          {
            // To prevent an attack on the system by replacing the downloaded msi with
            // a malicious one sitting in the cache
            if (WinTrust.VerifyEmbeddedSignature(localPath))
            {
              s.DigitalSignatureStatus = DigitalSignatureStatus.Valid;
            }
            else
            {
              s.DigitalSignatureStatus = DigitalSignatureStatus.NotValid;
              // Once DownloadStatus leaves Downloaded this branch no longer runs on later queries,
              // so a failed signature keeps the state at DigitalSignatureNotValid until the state
              // is deleted.
              s.DownloadStatus = DownloadStatus.DigitalSignatureNotValid;                            
            }
            // The signature is checked again on each query, and the result is persisted. NotValid
            // also changes DownloadStatus so callers see the failure.
            s.Save();
          }
        }

        // Null here only if no state file existed or Load failed to read it.
        return s;
      }
    }

    /// <summary>
    /// Takes neither the lock nor the sweep. It cancels every job with this manager's title, then
    /// deletes the whole download cache directory recursively; each step logs its own failure, so a
    /// failed cancel does not stop the directory delete.
    /// </summary>
    public void Reset()
    {
      Log.Debug("Resetting Download Manager; Deleting BITS jobs and locally cached files.");

      // Delete all the BITS jobs
      try
      {
        var macJobs = from j in BitsManager.Manager.EnumJobs()
                      where j.DisplayName == JobTitle
                      select j;
        foreach (BitsJob job in macJobs)
        {
          job.Cancel();
        }
      }
      catch (Exception e)
      {
        Log.Exception(e, "Error deleting BITS jobs in ResetDownloadManager");
      }

      // Delete the directories
      try
      {
        // Any .job state files stored under this root go with it, so later GetDownloadState calls
        // for those paths return null.
        Directory.Delete(DownloadCacheRoot, true);              
      }
      catch (Exception e)
      {
        Log.Exception(e, "Error deleting locally cached files in ResetDownloadManager"); 
      }
    }

    /// <summary>
    /// No-retry form: retryCount 0, so the first RetryDownload call finds CurrentTry 0 equal to
    /// MaximumRetryCount 0 and returns MaximumRetriesReached without starting a new job.
    /// </summary>
    public DownloadState BeginDownload(String remotePath, String localPath, bool validateDigitalSignature)
    {
      return BeginDownload(remotePath, localPath, 0, new TimeSpan(0), validateDigitalSignature);
    }

    /// <summary>
    /// Any existing state is returned as it is, so calling again for a download that is running,
    /// finished or failed only reports it. Only when no state exists is a job created and its state
    /// file written; null means the job could not be created.
    /// </summary>
    public DownloadState BeginDownload(string remotePath, string localPath, int retryCount, TimeSpan retryInterval, bool validateDigitalSignature)
    {
      var state = GetDownloadState(remotePath, localPath);
      if (state != null) return state;

      Log.Debug("Begin Download '{0}' -> '{1}'", remotePath, localPath);
      
      var info = new BitsDownloadState(remotePath, localPath);

      Directory.CreateDirectory(Path.GetDirectoryName(localPath));
      var job = CreateBitsJob(info);
      if (job == null) return null;
      // This ID is the only link that GetBitsJob, Load and Delete have to the live BITS job.
      info.BitsJobID = job.JobId;
      info.MaximumRetryCount = retryCount;
      info.RetryInterval = retryInterval;
      info.ValidateDigitalSignature = validateDigitalSignature;
      info.Save();
      return info;
    }

    /// <summary>
    /// Counts attempts in CurrentTry and starts one new job per call. Example with
    /// MaximumRetryCount 2: the first two calls move CurrentTry 0→1→2, and the third sets
    /// MaximumRetriesReached and returns without starting a job.
    /// </summary>
    public DownloadState RetryDownload(string remotePath, string localPath)
    {
      var state = GetDownloadState(remotePath, localPath);
      var info = state as BitsDownloadState;
      if (info == null)
      {
        // State is stored on disk by mcneelupdate.exe. If we kill the process while it's downloading, it won't save the state.
        // The caller should just re-call BeginDownload. 
        return null;
      }

      if (info.CurrentTry == info.MaximumRetryCount)
      {
        info.DownloadStatus = DownloadStatus.MaximumRetriesReached;
        info.Save();

        // The caller can check for this status and display an appropriate message.
        return info;
      }

      // Cancel the job and delete the partially downloaded file.
      CancelDownload(info.RemoteUrl, info.LocalPath, CancelDownloadOptions.DeletePayload);

      // CancelDownload deleted the state file and payload, but this in-memory copy survives and is
      // saved again below with the new job ID.
      info.CurrentTry++;

      Log.Debug("Retry #{0} for Download '{1}' -> '{2}'. Last retry {3}", info.CurrentTry, remotePath, localPath, info.DownloadLastAttempted);

      // Set after the log line, so the log shows the previous attempt's time; the stored message
      // built next shows this attempt's time.
      info.DownloadLastAttempted = DateTime.Now;
      info.RemoteUrl = remotePath;
      info.LocalPath = localPath;
      var message = string.Format("Retry #{0} for Download '{1}' -> '{2}'. Last retry {3}", info.CurrentTry, remotePath, localPath, info.DownloadLastAttempted);
      // InTransit leaves PercentComplete as it was, and setting the status also stamps
      // DateLastUpated.
      info.SetStatus(DownloadStatus.InTransit, message);
      var job = CreateBitsJob(info);
      info.BitsJobID = job.JobId;
      info.Save();
      return info;
    }

    /// <summary>
    /// Does nothing when GetDownloadState finds no state. Otherwise it cancels the live job,
    /// deletes the state file and, with DeletePayload, the local file.
    /// </summary>
    public void CancelDownload(string remotePath, string localPath, CancelDownloadOptions options)
    {
      var state = GetDownloadState(remotePath, localPath);
      var info = state as BitsDownloadState;
      if (info == null) return;
      Log.Debug("Cancel Download '{0}' -> '{1}'", remotePath, localPath);
      BitsDownloadState.Delete(info, options);
    }

    #endregion
    
    public string DownloadCacheRoot { get { return Directories.DownloadCache; } }

    /// <summary>
    /// New BITS jobs start suspended, so Resume is what queues the transfer. Any failure along the
    /// way is logged and returns null.
    /// </summary>
    private BitsJob CreateBitsJob(BitsDownloadState info)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(info.LocalPath));
            BitsJob job = BitsManager.Manager.CreateJob(JobTitle, JobType.Download);
            job.AddFile(info.RemoteUrl, info.LocalPath);
            job.Resume();
            return job;
        }
        catch (Exception e)
        {
            Log.Exception(e, "CreateBitsJob() error for {0} -> {1}", info.RemoteUrl, info.LocalPath);
            return null;
        }
    }

    /// <summary>
    /// A rejected job is also cancelled here, so callers only need to clean up their own state
    /// afterwards.
    /// </summary>
    private bool IsJobValid(BitsJob job)
    {      
      // Check that the BitsJob has a single file matching the original job 
      var macFiles = job.EnumFiles();
      if (macFiles.Count != 1)
      {
        Log.Warning("Expected only one file per download job: {0}",job.JobId);
        job.Cancel();
        return false;
      }
      return true;
    }

    /// <summary>
    /// Processes all download jobs (BITS) associated with us
    /// </summary>
    /// <returns>whether the manager's BITS job list is valid</returns>
    private bool ProcessBitsJobs()
    {
      List<BitsJob> macJobs = null;
      try
      {
        macJobs = BitsManager.Manager.EnumJobs();
      }
      catch (Exception e)
      {
        Log.Exception(e, "Access denied while enumerating BITS jobs for current user: " + Environment.UserName); 
         
        // Return false - there's no point in querying any individual BITS jobs
        return false;
      }

      // Jobs in the user's queue that carry other names are left untouched.
      List<BitsJob> filteredJobs = new List<BitsJob>();
      foreach(BitsJob j in macJobs)
      {
        if (j.DisplayName == JobTitle) { 
          filteredJobs.Add(j);         
        }
      }

      foreach(BitsJob job in filteredJobs)
      {
        // Suspended jobs are resumed and Transient_error jobs are only logged. Error becomes
        // FileNotFound or WaitingToRetry, and Transferred becomes Downloaded; all other states are
        // left alone.
        switch (job.State)
        {
          case JobState.Suspended:
            if (IsJobValid(job)) {
              Log.Debug("BITS resuming suspended job '{0}'", job.JobId);
              job.Resume();
            }
            break;
          case JobState.Transient_error:
            try
            {              
              if (IsJobValid(job)) {
                foreach (BitsFile bitsFile in job.EnumFiles())
                {
                  string remote = bitsFile.RemoteName;
                  string local = bitsFile.LocalName;
                  string jobError = "";
                  if (job.Error != null)
                  {
                    jobError = job.Error.Description;
                  }
                  Log.Debug("Download in transient error state '{0}': (BITS Job ID {1}) for '{2}' -> '{3}'", jobError, job.JobId, remote, local);              
                }
              }
            }
            catch (Exception e)
            {
              Log.Exception(e, "BITS Job in Transient State");
            }
            break;
          case JobState.Error:
            try
            {
              bool doJobComplete = true;
              if (IsJobValid(job)) {
                var bitsFiles = job.EnumFiles();
                string remote = bitsFiles[0].RemoteName;
                string local = bitsFiles[0].LocalName;
                var info = BitsDownloadState.Load(remote, local);
                // If the local path in the job doesn't match, then we have old jobs 
                // from the machine from a previous install.
                if (info == null)
                {
                  doJobComplete = false;
                  Log.Error("BITS Job Error ({0}:{1}) without matching DownloadManager job.\r\nCancelling job {2} for {3} -> {4}", job.Error.ErrorCode, job.Error.Description, job.JobId, remote, local);
                  job.Cancel();
                  // Leaves the switch from inside the try, so the orphaned job gets no Save and no
                  // Complete.
                  break;
                 }
                
                // A substring match on the BITS error text: a description containing "404" gives
                // FileNotFound, and every other error gives WaitingToRetry, which leaves the retry
                // decision to the caller.
                if (job.Error.Description != null && job.Error.Description.Contains("404"))
                {
                  Log.Warning("File not found for try {4} of {5}. (BITS error {0}:{1}) for '{2}' -> '{3}'", job.Error.ErrorCode, job.Error.Description, remote, local, info.CurrentTry, info.MaximumRetryCount);
                  info.DownloadStatus = DownloadStatus.FileNotFound;
                }
                else
                {
                  Log.Warning("Download Failed for try {4} of {5}. Waiting for Retry. (BITS error {0}:{1}) for '{2}' -> '{3}'", job.Error.ErrorCode, job.Error.Description, remote, local, info.CurrentTry, info.MaximumRetryCount);
                  info.DownloadStatus = DownloadStatus.WaitingToRetry;
                }

                // Remember whether the job errored.
                info.Save();

                if (doJobComplete)
                {
                  // Complete the job so we can unlock the file, etc.
                  job.Complete();
                }
              }
            }
            catch(Exception e)
            {
              // A job whose handling threw is cancelled, so the next sweep does not meet it again.
              job.Cancel();
              Log.Exception(e, "BITS Job in Error State");
            }
            break;
          case JobState.Transferred:
            try
            {
              if (IsJobValid(job)) {
                bool doJobComplete = true;
                var bitsFiles= job.EnumFiles();
                string remote = bitsFiles[0].RemoteName;
                string local = bitsFiles[0].LocalName;
                var info = BitsDownloadState.Load(remote, local);
                // If the local path doesn't match, then we have old jobs from
                // the machine from a previous install.
                if (info == null)
                {
                  doJobComplete = false;
                  Log.Warning("BITS Job transferred without matching DownloadManager job.\r\nCancelling job {0} for {1} -> {2}", job.JobId, remote, local);
                  job.Cancel();
                  break;
                }
                
                // Save we're now downloaded.
                info.SetStatus(DownloadStatus.Downloaded, "");

                Log.Debug("Download complete for '{0}' -> '{1}'", remote, local);                                    
                info.Save();

                if (doJobComplete)
                {
                  // Completing makes BITS move its temporary file to the local name; the payload
                  // appears at LocalPath only after this call.
                  job.Complete();
                }
              }
            }
            catch(Exception e)
            {
              job.Cancel();
              Log.Exception(e, "BITS Job in Complete State");
            }
            break;
          case JobState.Queued:
          case JobState.Transferring:
          case JobState.Cancelled:
          case JobState.Acknowledged:
          case JobState.Connecting:
          default:
            break;
        }
      }
      // True even when individual jobs failed; false only when enumerating the queue threw.
      return true;
    }

    /// <summary>
    /// Adds the BITS job ID to the base state and persists itself with XmlSerializer at LocalPath +
    /// ".job".
    /// </summary>
    [Serializable]
    public class BitsDownloadState : DownloadState
    {
      protected BitsDownloadState() : base() { }

      public BitsDownloadState(string remoteUrl, string localPath) : base(remoteUrl, localPath) { }
      
      public Guid BitsJobID { get; set; }

      /// <summary>
      /// Any exception from the lookup is logged and turned into null, which callers treat as "no
      /// live job".
      /// </summary>
      public BitsJob GetBitsJob()
      {       
        try
        {
          return BitsManager.Manager.GetById(BitsJobID);
        }
        catch (Exception e)
        {
          Log.Exception(e);
        }
        return null;
      }

      /// <summary>
      /// Builds a temporary instance only to work out the .job path. Returns null if the file is
      /// missing or can't be read or parsed; otherwise returns the deserialized state, refreshed
      /// with live byte counts from its job.
      /// </summary>
      static public BitsDownloadState Load(string remoteUrl, string localPath)
      {
        var info = new BitsDownloadState(remoteUrl, localPath);
        if (!File.Exists(info.JobFilePath)) return null;
        TextReader reader = null;
        try
        {
          var serializer = new XmlSerializer(typeof(BitsDownloadState));
          reader = new StreamReader(info.JobFilePath);          
          BitsDownloadState dlInfo = (BitsDownloadState)serializer.Deserialize(reader);
          reader.Close();

          // Update the key properties for the caller
          if (dlInfo != null)
          {
            // If this lookup throws, the catch below returns null, so the whole saved state is
            // treated as absent.
            var job = BitsManager.Manager.GetById(dlInfo.BitsJobID);
            if (job != null)
            {
              if (job != null)
              {
                dlInfo.TotalBytes = job.Progress.BytesTotal;
                if (job.Progress.BytesTotal > 0)
                {
                  // Stores a fraction: 500 of 1000 bytes gives 0.5. When BytesTotal is 0 (size not
                  // yet known) the saved value is kept.
                  dlInfo.PercentComplete = (job.Progress.BytesTransferred / (decimal)job.Progress.BytesTotal);
                }
              }
            }
          }
          return dlInfo;

        }
        catch (Exception ex)
        {
          Log.Exception(ex);
        }
        finally
        {
          // Runs again to cover the exception path; closing an already closed reader has no
          // effect.
          if (reader != null) reader.Close();
        }
        return null;
      }

      /// <summary>
      /// Downloaded forces PercentComplete to 100 and any status other than InTransit resets it to
      /// 0, so a restarted in-flight download keeps its earlier progress.
      /// </summary>
      public void SetStatus(DownloadStatus status, string message)
      {
        if (status == DownloadStatus.Downloaded)
        {
          PercentComplete = 100;
        }
        else if(status != DownloadStatus.InTransit)
        {
          PercentComplete = 0;
        }
        DownloadStatus = status;
        LastMessage = message;
      }

      /// <summary>
      /// Rewrites the whole file each time and creates the directory first, so the first save to a
      /// new path works.
      /// </summary>
      private void Save(string filename)
      {
        Directory.CreateDirectory(Path.GetDirectoryName(filename));
        var serializer = new XmlSerializer(typeof(BitsDownloadState));
        TextWriter writer = new StreamWriter(filename);
        serializer.Serialize(writer, this);
        writer.Flush();
        writer.Close();
      }

      public void Save()
      {
        Save(JobFilePath);
      }

      /// <summary>
      /// Example: C:\cache\setup.msi keeps its state in C:\cache\setup.msi.job, so Load, Save and
      /// Delete all depend on LocalPath being set.
      /// </summary>
      private string JobFilePath
      {
        get
        {
          return LocalPath + ".job";
        }
      }

      /// <summary>
      /// Cancels the live job if there is one, deletes the payload only for DeletePayload, then
      /// deletes the state file. An exception at any step is logged and skips the steps after it.
      /// </summary>
      static public void Delete(BitsDownloadState info, CancelDownloadOptions options)
      {
        try
        {
          var job = info.GetBitsJob();
          if (job != null) job.Cancel();
          if (options == CancelDownloadOptions.DeletePayload && File.Exists(info.LocalPath))
          {
            File.Delete(info.LocalPath);
          }
          File.Delete(info.JobFilePath);
        }
        catch (Exception e)
        {
          Log.Exception(e);
        }
      }
    }
  }

  /// <summary>
  /// Every public read/write property round-trips through the XML state file.
  /// </summary>
  [Serializable]
  public class DownloadState
  {
    protected DownloadState(){}

    protected DownloadState(string remoteUrl, string localPath)
    {
      RemoteUrl = remoteUrl;
      LocalPath = localPath;
      DownloadLastAttempted = DateTime.Now;
    }

    /// <summary>
    /// Reads PercentComplete on a 0–100 scale: TotalBytes 2000 at 50 gives 1000. The cast drops the
    /// fraction and throws OverflowException above int.MaxValue.
    /// </summary>
    public int DownloadedBytes
    {
      get { return (int)(TotalBytes * PercentComplete/100); }
    }

    public int CurrentTry { get; set; }

    public int MaximumRetryCount { get; set; }

    public TimeSpan RetryInterval { get; set; }
 
    DownloadStatus m_status;
    public DownloadStatus DownloadStatus
    {
      get
      {
        return m_status;
      }
      set
      {
        m_status = value;
        // Every status assignment refreshes this timestamp, and IsStale measures from it.
        DateLastUpated = DateTime.Now;
      }
    }

    public decimal PercentComplete { get; set; }
    public decimal TotalBytes { get; set; }
    public DateTime DateLastUpated { get; set; }
    public DateTime DownloadLastAttempted { get; set; }
    public string LastMessage { get; set; }
    public string RemoteUrl { get; set; }
    public string LocalPath { get; set; }

    /// <summary>
    /// InTransit is never stale and ErrorOnDownload or Cancelled always are; any other status is
    /// stale once its last status change is older than age. For example, with age 7 days, a
    /// Downloaded state updated 8 days ago returns true.
    /// </summary>
    public bool IsStale(TimeSpan age)
    {
      switch (DownloadStatus)
      {
        case DownloadStatus.InTransit:
          // Nothing should be stale if it's still running. In case the BITS job frees
          // up and immediately fails.
          return false;
        case DownloadStatus.ErrorOnDownload:
        case DownloadStatus.Cancelled:
          // Force these into a stale state to get removed
          return true;
        default:
          return DateTime.Now - DateLastUpated > age;
      }
    }

    public bool ValidateDigitalSignature { get; set; }
    public DigitalSignatureStatus DigitalSignatureStatus { get; set; }
  }

}
