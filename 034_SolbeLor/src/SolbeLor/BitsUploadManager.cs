/*
 * Zips local files and hands the archive to BITS as an upload job, then sweeps earlier upload
 * jobs. ZipAndUploadFiles makes the zip name unique with a new GUID, rewrites that name in the
 * remote URL, writes the archive through ZipWrapper, queues the job and calls Cleanup. Cleanup
 * deletes the local files of finished or failed jobs with this class's title, then completes or
 * cancels those jobs. A job queued in the same call is collected only if it has already finished;
 * otherwise a later call picks it up.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using SharpBits.Base;

namespace SolbeLor
{
  /// <summary>
  /// Uploads TelteRaUpdate logs to the server via BITS
  /// </summary>
  class BitsUploadManager: IUploadManager
  {
    /// <summary>
    /// Jobs are selected by exact match on this name, kept apart from the download manager's name.
    /// </summary>
    private string JobTitle { get { return "TelteRaUpdate-5-Upload"; } }

    /// <summary>
    /// Upload one or more files via BITS
    /// </summary>
    /// <param name="localFiles">name of files on disk</param>
    /// <param name="zipFileName">the name of the zip file to create</param>
    /// <param name="remotePath">the URL for BITS</param>
    public void ZipAndUploadFiles(string[] localFiles, string zipFileName, string remotePath)
    {
      // Empty for a bare file name such as the one UploadLogfile passes, in which case
      // Path.Combine places the zip in the current working directory.
      string localDir = Path.GetDirectoryName(zipFileName);     
      string name = Path.GetFileNameWithoutExtension(zipFileName);
      string extension = Path.GetExtension(zipFileName);

      // Example: C:\logs\a.zip becomes C:\logs\a-<guid>.zip, and every occurrence of "a.zip" in
      // remotePath is replaced with that new name, so the server file matches the local one.
      string guid = Guid.NewGuid().ToString();
      string newName = name + "-" + guid + extension;
      string newZipFileName = Path.Combine(localDir, newName);
      remotePath = remotePath.Replace(Path.GetFileName(zipFileName), newName);
      
      // The archive is finished and closed before the upload is queued, so BITS reads a complete
      // file.
      ZipWrapper Zip = new ZipWrapper(newZipFileName);
      Zip.AddFiles(localFiles);
      Zip.Close();
      UploadFile(newZipFileName, remotePath);
      Cleanup();
    }

    /// <summary>
    /// Upload one file via BITS
    /// </summary>
    /// <param name="localFile">name of file on disk</param>
    /// <param name="zipFileName">the name of the zip file to create</param>
    /// <param name="remotePath">the URL for BITS</param>
    public void ZipAndUploadFile(string localFile, string zipFileName, string remotePath)
    {      
      ZipAndUploadFiles(new string[1] {localFile}, zipFileName, remotePath);
    }

    /// <summary>
    /// Upload a file via BITS
    /// </summary>
    /// <param name="localPath">name of file on disk</param>
    public void UploadLogfile(string localPath)
    {      
      // The remote URL ends in this same zip name, which ZipAndUploadFiles then swaps for its
      // GUID-suffixed name.
      string zipFileName = string.Format("mcneelupdate-log-{0}.zip", Guid.NewGuid()); 
      ZipAndUploadFile(localPath, zipFileName, string.Format("http://{0}.errorreports.example/mcneelupdate/{1}", RhinoBuildConstants.MAJOR_VERSION, zipFileName));
    }

    /// <summary>
    /// Upload a file via BITS a file
    /// </summary>
    /// <param name="localPath">name of file on disk</param>
    /// <param name="remotePath">the URL for BITS</param>
    private void UploadFile(string localPath, string remotePath)
    {
      // Failures are only logged; ZipAndUploadFiles still runs Cleanup, and its caller gets no
      // sign that nothing was queued.
      try
      {
        BitsJob job = BitsManager.Manager.CreateJob(JobTitle, JobType.Upload);
        job.AddFile(remotePath, localPath);
        job.Resume();
      }
      catch (Exception e)
      {
        Log.Exception(e, "UploadFile failed");
      }
    }

    /// <summary>
    /// Cleanup any outstanding BITS jobs
    /// </summary>
    void Cleanup()
    {
      try
      {
        var macJobs = from j in BitsManager.Manager.EnumJobs()
                      where j.DisplayName == JobTitle
                      select j;

        foreach (BitsJob job in macJobs)
        {
          switch (job.State)
          {
            case JobState.Transferred:
            case JobState.Error:
              try
              {               
                // Local files are deleted for successful and failed uploads alike; a failed delete
                // is logged and the loop moves on.
                var bitsFiles = job.EnumFiles();
                StringBuilder filename = new StringBuilder();
                foreach (BitsFile bitsFile in bitsFiles)
                {
                  filename.Append(bitsFile.LocalName + " -> " + bitsFile.RemoteName).Append("\r\n");
                  try
                  {
                    File.Delete(bitsFile.LocalName);
                  }
                  catch
                  {
                    Log.Warning("Unable to delete '{0}'", bitsFile.LocalName);
                  }
                }

                if (job.State == JobState.Transferred)
                {
                  Log.Debug("BITS Upload succeeded for: {0}", filename.ToString()); 
                  // Complete or Cancel takes the job out of the queue, so a later sweep does not
                  // process it again.
                  job.Complete();
                }
                else if (job.State == JobState.Error)
                {                  
                  Log.Debug("BITS Upload failed: {0} (Error {1} - {2})", filename.ToString(), job.Error.ErrorCode, job.Error.Description);
                  job.Cancel();
                }
                else
                {
                  Log.Warning("Unexpected Job State: " + job.State.ToString());
                }
              }
              catch (Exception e)
              {
                Log.Exception(e, "BITS Job in Complete State");
              }
              break;
            case JobState.Cancelled:
            case JobState.Suspended:
            case JobState.Transient_error:
            case JobState.Queued:
            case JobState.Transferring:
            case JobState.Acknowledged:
            case JobState.Connecting:
            default:
              break;
          }
        }
      }
      catch(Exception e)
      {
        Log.Exception(e, "Cleanup failed");
      }
    }
  }

  /// <summary>
  /// Class for zipping files
  /// </summary>
  class ZipWrapper
  {
    /// <summary>
    /// Writes to a newly created file; Close has to run before the archive is readable, because
    /// Finish writes the zip directory.
    /// </summary>
    ICSharpCode.SharpZipLib.Zip.ZipOutputStream ZipToWrite;

    public ZipWrapper(string ZipFilename)
    {
      ZipToWrite = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(ZipFilename));
    }

    public void AddFiles(string[] files)
    {
      // Calculate the common prefix, which we won't store with the zip entry.
      string commonPrefix = string.Empty;
      if (files.Length == 1)
      {
        // With one file the prefix is its own directory, so the entry becomes the bare file name.
        commonPrefix = Path.GetDirectoryName(files[0]);
      }
      if (files.Length > 1)
      {
        commonPrefix = Path.GetDirectoryName(files[0]);
        // Narrows the prefix against each further directory, comparing lower-cased characters
        // rather than whole folder names. Example: C:\Logs\A and c:\logs\b give c:\logs\.
        for (int i = 1; i < files.Length;++i)
        {
          var firstPath = commonPrefix.ToLowerInvariant();
          var secondPath = Path.GetDirectoryName(files[i]).ToLowerInvariant();          
          var max = Math.Min(firstPath.Length, secondPath.Length);
          int j;
          for (j=0; j < max; j++)
          {
            if (firstPath[j] != secondPath[j]) break;
          }
          commonPrefix = firstPath.Substring(0, j);
        }
      }

      foreach (string f in files)
      {
        WriteFileToZip(f, commonPrefix);
      }
    }

    public void Close()
    {
      ZipToWrite.Finish();
      ZipToWrite.Close();
    }

    private void WriteFileToZip(string Filename, string BasePath)
    {
      byte[] data = File.ReadAllBytes(Filename);
      string zipEntryName = Filename.ToLowerInvariant();
      if (!string.IsNullOrWhiteSpace(BasePath))
      {
        // Entry names are lower-cased. Replace removes every occurrence of the prefix, then
        // leading backslashes are trimmed; prefix c:\logs and file C:\Logs\run.txt give run.txt.
        zipEntryName = Filename.ToLowerInvariant().Replace(BasePath.ToLowerInvariant(), String.Empty).TrimStart('\\');
      }
      ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(zipEntryName);
      entry.DateTime = File.GetLastWriteTime(Filename);

      entry.Size = data.Length;
      // Size and checksum come from the bytes already in memory, so they are known before
      // PutNextEntry writes the entry header.
      entry.Crc = Crc32.Compute(data);

      ZipToWrite.PutNextEntry(entry);

      ZipToWrite.Write(data, 0, data.Length);
    }    
  }   
}
