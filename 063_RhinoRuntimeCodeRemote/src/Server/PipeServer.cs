/*
 * Listens on this process's named pipe and answers one JSON line per connection, splitting the
 * work between a background thread and the platform's idle event. The Serve thread parses each
 * request and replies at once: status replies are built on that thread, while script, job and
 * other execute requests are only placed on a static queue and acknowledged. Each Idle event then
 * takes at most one queued request and runs it, so scripts run in the idle handler, not on the
 * pipe thread. Start launches the thread and hooks Idle; when Serve ends, the handler is unhooked.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using System.Threading;
using System.Collections.Concurrent;

using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Logging;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Remote.Client;
using Rhino.Runtime.Code.Remote.Requests;
using Rhino.Runtime.Code.Remote.Responses;
using Rhino.Runtime.Code.Storage;

using System.Diagnostics;

namespace Rhino.Runtime.Code.Remote.Server
{
  public class PipeServer : IRemoteServer
  {
    /// <summary>
    /// Static, so every PipeServer in the process shares one queue of pending executions; the pipe
    /// thread enqueues while the idle handler dequeues.
    /// </summary>
    private static readonly ConcurrentQueue<ExecRequest> s_execQueue = new ConcurrentQueue<ExecRequest>();

    protected readonly IPlatform m_platform;
    protected readonly ILogger m_logger;
    /// <summary>
    /// Runs Serve; it is created in the constructor but started only by Start, and as a background
    /// thread it does not keep the process alive.
    /// </summary>
    protected readonly Thread m_thread;
    /// <summary>
    /// Leaves null properties out of replies, such as ActiveViewport when there is no active
    /// document.
    /// </summary>
    protected readonly JsonSerializerOptions s_jsonOpts = new JsonSerializerOptions()
    {
      DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Built from the current process id, so the pipe name ends in this process's id.
    /// </summary>
    public PipeInfo PipeInfo { get; } = new PipeInfo();

    public PipeServer(IPlatform platform, ILogger logger)
    {
      m_platform = platform;
      m_logger = logger;

      m_thread = new Thread(Serve)
      {
        IsBackground = true
      };
    }

    public void Start()
    {
      m_logger?.Info("RhinoCode server starting on " + this.PipeInfo.Location);
      m_thread.Start();

      // Hooks the IPlatform overload, which drains the queue; requests that arrive between idle
      // events wait in the queue.
      m_platform.Idle += TakeOneRequest;
      AppDomain.CurrentDomain.UnhandledException += (s, e) =>
      {
        this.Stop();
      };
    }

    public void Stop()
    {
    }

    /// <summary>
    /// A failure while building the status becomes an ErrorResponse, so the client still gets a
    /// reply line.
    /// </summary>
    public virtual RemoteResponse GetStatus(StatusGetRequest status)
    {
      m_logger.Info($"RhinoCode server received status request: {status}");
      try
      {
        return GetStatus();
      }
      catch (Exception ex)
      {
        m_logger.Error($"RhinoCode server get status error: {ex}");
        return new ErrorResponse()
        {
          Message = "RhinoCode server get status error",
          StackTrace = ex.ToString()
        };
      }
    }

    /// <summary>
    /// Only enqueues and acknowledges, so the reply means the request was accepted, not that it
    /// ran; script and job requests get a reply of their own type with a newly generated JobId.
    /// </summary>
    public virtual RemoteResponse Execute(ExecRequest request)
    {
      if (request is ScriptExecRequest script)
      {
        m_logger.Info($"RhinoCode server received script exec request: {script}");
        s_execQueue.Enqueue(script);
        return new ScriptExecResponse();
      }
      else if (request is JobRequest job)
      {
        m_logger.Info($"RhinoCode server received job exec request: {job}");
        s_execQueue.Enqueue(job);
        return new JobResponse();
      }

      // Any other ExecRequest subclass is queued too and answered with the shared ExecResponse.OK.
      m_logger.Info($"RhinoCode server received exec request: {request}");
      s_execQueue.Enqueue(request);
      return ExecResponse.OK;
    }

    /// <summary>
    /// Serves one client at a time: each pass creates a new server stream, waits for a connection,
    /// handles one request line and disposes the stream, which closes the client's side.
    /// </summary>
    private void Serve()
    {
      try
      {
        while (true)
        {
          using (var pipe = new NamedPipeServerStream(this.PipeInfo.Name, PipeDirection.InOut))
          {
            pipe.WaitForConnection();
            m_logger.Info($"RhinoCode server client connected");
            try
            {
              var reader = new StreamReader(pipe);
              var writer = new StreamWriter(pipe);
              // If the client closes without writing, ReadLine returns null and deserializing it
              // throws; the catch below logs this, and the loop goes on.
              var payload = reader.ReadLine();
              // A tag other than status, script or job gives null here, TakeOneRequest then
              // returns null, no reply is written, and the client's ReadLine sees the pipe close.
              var request = GetRequest(payload);
              var response = TakeOneRequest(request);

              if (response != null)
              {
                // Serialized by the runtime type, so subclass fields such as jobId or processId
                // are included.
                var payloadOut = JsonSerializer.Serialize(response, response.GetType(), s_jsonOpts);
                writer.WriteLine(payloadOut);
                writer.Flush();
              }
            }
            catch (Exception ex)
            {
              m_logger.Error($"RhinoCode server client error: {ex}");
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Reached only when something outside the per-connection try fails, such as creating the
        // stream; the server then stops serving.
        m_logger.Error($"RhinoCode server error: {ex}");
      }
      finally
      {
        m_logger.Info("RhinoCode server shutting down");
        // Unhooks the idle handler, so queued requests no longer run once the pipe loop has ended.
        m_platform.Idle -= TakeOneRequest;
      }
    }

    protected RemoteRequest GetRequest(string payload)
    {
      // Reads the payload once as RequestTypeData to get the "$type" tag, then again as the chosen
      // concrete class.
      var typeData = JsonSerializer.Deserialize<RequestTypeData>(payload);
      return GetRequest(payload, typeData);
    }

    protected virtual RemoteRequest GetRequest(string payload, RequestTypeData typeData)
    {
      if (typeData.Meta.Version == "1.0")
      {
        // Only status, script and job are recognised; any other tag returns null instead of
        // throwing.
        if (typeData.RequestType == "status")
          return JsonSerializer.Deserialize<StatusGetRequest>(payload);
        else if (typeData.RequestType == "script")
          return JsonSerializer.Deserialize<ScriptExecRequest>(payload);
        else if (typeData.RequestType == "job")
          return JsonSerializer.Deserialize<JobRequest>(payload);
        else
          return null;
      }

      throw new Exception("Unknown request version");
    }

    /// <summary>
    /// Dispatch for a request read from the pipe: status is answered at once and execute requests
    /// are queued through Execute; anything else, including null, yields null.
    /// </summary>
    protected virtual RemoteResponse TakeOneRequest(RemoteRequest request)
    {
      if (request is StatusGetRequest getStatus)
        return GetStatus(getStatus);

      if (request is ExecRequest exec)
        return Execute(exec);

      return null;
    }

    /// <summary>
    /// Idle handler that runs at most one queued request per idle event, so a backlog of three
    /// requests needs three idle events.
    /// </summary>
    private void TakeOneRequest(IPlatform platform)
    {
      // Skips the work cheaply when nothing is queued.
      if (!s_execQueue.IsEmpty)
      {
        // requests can be accessed concurrently from all ends
        if (s_execQueue.TryDequeue(out var request))
        {
          // Errors from a script or job are logged and swallowed, so one failing request does not
          // stop later ones.
          try
          {
            // The client was already answered on the pipe, so results or errors from here never
            // reach it.
            if (request is ScriptExecRequest script)
              ExecScriptRequest(script);
            else if (request is JobRequest job)
              ExecJob(job);
            else
              Exec(request);
          }
          catch (Exception ex)
          {
            m_logger.Error($"RhinoCode server execute job error: {ex}");
          }
        }
      }
    }

    /// <summary>
    /// ActiveDocument is always an object, holding empty strings when there is no document, while
    /// ActiveViewport is null and so left out of the reply.
    /// </summary>
    protected virtual RemoteResponse GetStatus()
    {
      return new StatusResponse()
      {
        Id = this.PipeInfo.Name,
        ProcessId = this.PipeInfo.ProcessId,
        ProcessName = Process.GetCurrentProcess().ProcessName,
        ProcessVersion = m_platform.Id.Version.ToString(),
        ProcessAge = Convert.ToInt32(DateTime.Now.Subtract(Process.GetCurrentProcess().StartTime).TotalMinutes),
        ActiveDocument = new StatusDocument(m_platform.ActiveDocument),
        ActiveViewport = m_platform.ActiveDocument?.ActiveViewport?.Title
      };
    }

    protected virtual void ExecScriptRequest(ScriptExecRequest script)
    {
      m_logger.Info("RhinoCode server running script at " + script.Location);

      // When Location does not convert to a URI, the result is null, and the error is only logged.
      var uri = script.Location.ToUri();
      if (uri != null)
      {
        var ctx = CreateContext();
        // The context comes from CreateContext, which a subclass can override to change how the
        // script runs.
        RhinoCode.RunScript(uri, ctx);
      }
      else
        m_logger.Error($"{script.Location} is not a valid uri");
    }

    /// <summary>
    /// Job requests are only logged here; the method is virtual, so a subclass can act on them.
    /// </summary>
    protected virtual void ExecJob(JobRequest job)
    {
      m_logger.Info($"RhinoCode server received job request: {job}");
    }

    /// <summary>
    /// Other execute requests are only logged here; a subclass can override this method.
    /// </summary>
    protected virtual void Exec(ExecRequest exec)
    {
      m_logger.Info($"RhinoCode server received exec request: {exec}");
    }

    /// <summary>
    /// Creates a new RunContext for each script run.
    /// </summary>
    protected virtual RunContext CreateContext()
    {
      return new RunContext(false, false);
    }
  }
}
