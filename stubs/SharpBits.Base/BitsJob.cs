// Stand-in for SharpBits.Base.BitsJob, a transfer job of the Background Intelligent Transfer Service
// (see BitsManager), working over HTTP. A job is created suspended; Resume queues it, and its files
// are transferred one after the other on the thread pool: Queued, Connecting, Transferring, then
// Transferred, or Error with the reason (an HTTP error status or a failed connection; no retry).
// A download is fetched with GET into a temporary file beside its local name; Complete gives each
// fully transferred file its local name and ends the job; Cancel stops the transfer, deletes the
// temporary files and ends the job. An upload follows the service's upload protocol: a session is
// created with a BITS_POST request, the file is sent as one fragment, and the session is closed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace SharpBits.Base
{
  public class BitsJob
  {
    static readonly HttpClient s_http = new HttpClient();
    const string UploadProtocol = "{7df0354d-249b-430f-820d-3d2a9bef4931}";

    readonly BitsManager m_manager;
    readonly JobType m_type;
    readonly List<BitsFile> m_files = new List<BitsFile>();
    readonly CancellationTokenSource m_stop = new CancellationTokenSource();
    readonly object m_lock = new object();
    JobState m_state = JobState.Suspended;
    BitsError m_error;
    ulong m_bytesTotal, m_bytesTransferred;
    Task m_transfer;

    internal BitsJob(BitsManager manager, string displayName, JobType type)
    {
      m_manager = manager;
      m_type = type;
      DisplayName = displayName;
      JobId = Guid.NewGuid();
    }

    public Guid JobId { get; }
    public string DisplayName { get; }

    public JobState State
    {
      get { lock (m_lock) return m_state; }
    }

    public BitsError Error
    {
      get { lock (m_lock) return m_error; }
    }

    public JobProgress Progress
    {
      get { lock (m_lock) return new JobProgress(m_bytesTotal, m_bytesTransferred); }
    }

    public void AddFile(string remoteName, string localName)
    {
      var folder = Path.GetDirectoryName(Path.GetFullPath(localName));
      var temporary = Path.Combine(folder, "BIT" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".tmp");
      lock (m_lock)
        m_files.Add(new BitsFile(remoteName, localName, temporary));
    }

    public List<BitsFile> EnumFiles()
    {
      lock (m_lock)
        return new List<BitsFile>(m_files);
    }

    public void Resume()
    {
      lock (m_lock)
      {
        if (m_state != JobState.Suspended)
          return;
        m_state = JobState.Queued;
        m_transfer = Task.Run(() => TransferAsync(m_stop.Token));
      }
    }

    public void Complete()
    {
      if (!End(JobState.Acknowledged) || m_type != JobType.Download)
        return;
      foreach (var file in EnumFiles())
      {
        if (file.Transferred)
        {
          File.Delete(file.LocalName);
          File.Move(file.TemporaryName, file.LocalName);
        }
        else
          File.Delete(file.TemporaryName);
      }
    }

    public void Cancel()
    {
      if (!End(JobState.Cancelled) || m_type != JobType.Download)
        return;
      foreach (var file in EnumFiles())
        File.Delete(file.TemporaryName);
    }

    /// <summary>Stops the transfer and takes the job out of the manager; false if it had ended already.</summary>
    bool End(JobState state)
    {
      Task transfer;
      lock (m_lock)
      {
        if (m_state == JobState.Acknowledged || m_state == JobState.Cancelled)
          return false;
        m_state = state;
        transfer = m_transfer;
      }
      m_stop.Cancel();
      transfer?.Wait();
      m_manager.Remove(this);
      return true;
    }

    async Task TransferAsync(CancellationToken stop)
    {
      try
      {
        foreach (var file in EnumFiles())
        {
          SetState(JobState.Connecting);
          var transferred = m_type == JobType.Download ? await DownloadAsync(file, stop) : await UploadAsync(file, stop);
          if (!transferred)
            return;
          file.Transferred = true;
        }
        SetState(JobState.Transferred);
      }
      catch (Exception e) when (!stop.IsCancellationRequested)
      {
        Fail(e.HResult, e.Message);
      }
      catch
      {
        // Stopped by Complete or Cancel.
      }
    }

    async Task<bool> DownloadAsync(BitsFile file, CancellationToken stop)
    {
      using (var response = await s_http.GetAsync(file.RemoteName, HttpCompletionOption.ResponseHeadersRead, stop))
      {
        if (!response.IsSuccessStatusCode)
          return Fail(response);
        lock (m_lock)
          m_bytesTotal += (ulong)(response.Content.Headers.ContentLength ?? 0);
        SetState(JobState.Transferring);
        using (var source = await response.Content.ReadAsStreamAsync())
        using (var target = File.Create(file.TemporaryName))
        {
          var buffer = new byte[81920];
          int read;
          while ((read = await source.ReadAsync(buffer, 0, buffer.Length, stop)) > 0)
          {
            await target.WriteAsync(buffer, 0, read, stop);
            lock (m_lock)
              m_bytesTransferred += (ulong)read;
          }
        }
      }
      return true;
    }

    async Task<bool> UploadAsync(BitsFile file, CancellationToken stop)
    {
      var bytes = File.ReadAllBytes(file.LocalName);
      lock (m_lock)
        m_bytesTotal += (ulong)bytes.Length;

      string session;
      using (var response = await PostAsync(file.RemoteName, "Create-Session", null, new ByteArrayContent(new byte[0]), stop))
      {
        if (!response.IsSuccessStatusCode)
          return Fail(response);
        session = response.Headers.TryGetValues("BITS-Session-Id", out var ids) ? ids.First() : null;
      }

      SetState(JobState.Transferring);
      var fragment = new ByteArrayContent(bytes);
      if (bytes.Length > 0)
        fragment.Headers.ContentRange = new ContentRangeHeaderValue(0, bytes.Length - 1, bytes.Length);
      using (var response = await PostAsync(file.RemoteName, "Fragment", session, fragment, stop))
        if (!response.IsSuccessStatusCode)
          return Fail(response);
      lock (m_lock)
        m_bytesTransferred += (ulong)bytes.Length;

      using (var response = await PostAsync(file.RemoteName, "Close-Session", session, new ByteArrayContent(new byte[0]), stop))
        return response.IsSuccessStatusCode || Fail(response);
    }

    static Task<HttpResponseMessage> PostAsync(string url, string packetType, string session, HttpContent content, CancellationToken stop)
    {
      var request = new HttpRequestMessage(new HttpMethod("BITS_POST"), url) { Content = content };
      request.Headers.Add("BITS-Packet-Type", packetType);
      if (session == null)
        request.Headers.Add("BITS-Supported-Protocols", UploadProtocol);
      else
        request.Headers.Add("BITS-Session-Id", session);
      return s_http.SendAsync(request, stop);
    }

    /// <summary>Moves a running job on; a job that has ended keeps its state.</summary>
    void SetState(JobState state)
    {
      lock (m_lock)
        if (m_state == JobState.Queued || m_state == JobState.Connecting || m_state == JobState.Transferring)
          m_state = state;
    }

    bool Fail(HttpResponseMessage response)
    {
      var status = (int)response.StatusCode;
      return Fail(unchecked((int)0x80190000) | status, "HTTP status " + status + ": " + response.ReasonPhrase);
    }

    bool Fail(int errorCode, string description)
    {
      lock (m_lock)
      {
        if (m_state == JobState.Queued || m_state == JobState.Connecting || m_state == JobState.Transferring)
        {
          m_state = JobState.Error;
          m_error = new BitsError(errorCode, description);
        }
      }
      return false;
    }
  }
}
