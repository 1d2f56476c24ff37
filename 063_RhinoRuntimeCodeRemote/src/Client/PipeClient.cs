/*
 * Sends one JSON request per connection over a local named pipe and turns the single-line JSON
 * reply back into a typed response. Every public call goes through Post, which connects, writes
 * the serialized request as one line, reads one line back and hands it to GetResponse to pick the
 * concrete class from its "$type" tag. The async variants run Post on the thread pool. Failures
 * are caught and returned as an ErrorResponse instead of thrown, so the typed methods' "as" casts
 * yield null in that case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Logging;
using Rhino.Runtime.Code.Remote.Requests;
using Rhino.Runtime.Code.Remote.Responses;

using System.Diagnostics;

namespace Rhino.Runtime.Code.Remote.Client
{
  public class PipeClient : IRemoteClient
  {
    public static ILogger Logger { get; set; }

    /// <summary>
    /// Probes each pipe from PipeInfo.GetPipes in turn and keeps only real status replies; a pipe
    /// that times out or errors yields an ErrorResponse, which the cast turns into null, so it is
    /// skipped.
    /// </summary>
    public static IEnumerable<StatusResponse> GetServerInstances()
    {
      List<StatusResponse> rhinoStats = new List<StatusResponse>();
      foreach (var pipeInfo in PipeInfo.GetPipes())
      {
        Logger?.Debug("Found pipe at " + pipeInfo.Location);
        var client = new PipeClient(pipeInfo);
        var status = client.GetStatus();
        if (status != null)
          rhinoStats.Add(status);
      }

      return rhinoStats;
    }

    /// <summary>
    /// Same as GetServerInstances, but it awaits each probe before starting the next, so pipes are
    /// still queried one at a time.
    /// </summary>
    public static async Task<IEnumerable<StatusResponse>> GetServerInstancesAsync()
    {
      List<StatusResponse> rhinoStats = new List<StatusResponse>();
      foreach (var pipeInfo in PipeInfo.GetPipes())
      {
        Logger?.Debug("Found pipe at " + pipeInfo.Location);
        var client = new PipeClient(pipeInfo);
        var status = await client.GetStatusAsync();
        if (status != null)
          rhinoStats.Add(status);
      }

      return rhinoStats;
    }

    public PipeInfo PipeInfo { get; }
    /// <summary>
    /// Leaves null properties out of the request line, so an unset field such as Configs is not
    /// sent at all.
    /// </summary>
    protected readonly JsonSerializerOptions s_jsonOpts = new JsonSerializerOptions()
    {
      DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    public PipeClient(string serverId)
    {
      this.PipeInfo = new PipeInfo(serverId);
    }

    public PipeClient(PipeInfo pipeInfo)
    {
      this.PipeInfo = pipeInfo;
    }

    public StatusResponse GetStatus()
    {
      return Post(new StatusGetRequest()) as StatusResponse;
    }

    public async Task<StatusResponse> GetStatusAsync()
    {
      return await PostAsync(new StatusGetRequest()) as StatusResponse;
    }

    public ScriptExecResponse Execute(ScriptExecRequest script)
    {
      return Post(script) as ScriptExecResponse;
    }

    public async Task<ScriptExecResponse> ExecuteAsync(ScriptExecRequest script)
    {
      return await PostAsync(script) as ScriptExecResponse;
    }

    public JobResponse Execute(JobRequest job)
    {
      return Post(job) as JobResponse;
    }

    public async Task<JobResponse> ExecuteAsync(JobRequest job)
    {
      return await PostAsync(job) as JobResponse;
    }

    public ExecResponse Execute(ExecRequest request)
    {
      return Post(request) as ExecResponse;
    }

    public async Task<ExecResponse> ExecuteAsync(ExecRequest request)
    {
      return await PostAsync(request) as ExecResponse;
    }

    /// <summary>
    /// Reads the payload twice: first only as ResponseTypeData to learn the "$type" tag, then as
    /// the concrete response class chosen from that tag.
    /// </summary>
    protected virtual RemoteResponse GetResponse(string payload)
    {
      var typeData = JsonSerializer.Deserialize<ResponseTypeData>(payload);
      return GetResponse(payload, typeData);
    }

    /// <summary>
    /// A tag outside the five known ones is not treated as an error and yields the shared
    /// ExecResponse.OK instance; an "error" tag becomes an ErrorResponse, which the typed public
    /// methods then cast to null.
    /// </summary>
    protected virtual RemoteResponse GetResponse(string payload, ResponseTypeData typeData)
    {
      if (typeData.Meta.Version == "1.0")
      {
        if (typeData.ResponseType == "status")
          return JsonSerializer.Deserialize<StatusResponse>(payload);
        else if (typeData.ResponseType == "script")
          return JsonSerializer.Deserialize<ScriptExecResponse>(payload);
        else if (typeData.ResponseType == "job")
          return JsonSerializer.Deserialize<JobResponse>(payload);
        else if (typeData.ResponseType == "error")
          return JsonSerializer.Deserialize<ErrorResponse>(payload);
        else if (typeData.ResponseType == "exec")
          return JsonSerializer.Deserialize<ExecResponse>(payload);
        else
          return ExecResponse.OK;
      }

      throw new Exception("Unknown response version");
    }

    /// <summary>
    /// Wraps the blocking Post in Task.Run, so the async methods hold a thread-pool thread for the
    /// whole connect, write and read exchange instead of doing asynchronous I/O.
    /// </summary>
    private Task<RemoteResponse> PostAsync(RemoteRequest request)
    {
      return Task.Run(() =>
      {
        return Post(request);
      });
    }

    /// <summary>
    /// Each call opens a fresh connection on the local machine (".") and disposes it afterwards;
    /// the protocol is one request line and one response line per connection.
    /// </summary>
    private RemoteResponse Post(RemoteRequest request)
    {
      Logger?.Debug("Connecting => " + this.PipeInfo.Name);
      using (var pipe = new NamedPipeClientStream(
        ".",
        this.PipeInfo.Name,
        PipeDirection.InOut))
      {
        try
        {
          // Waits at most 50 milliseconds; if no server is listening, Connect throws
          // TimeoutException, which is handled below.
          pipe.Connect(50);
          var writer = new StreamWriter(pipe);
          var reader = new StreamReader(pipe);

          // Serializes by the runtime type, so subclass fields such as location or endpoint are
          // written along with "$type" and "$meta".
          var requestOut = JsonSerializer.Serialize(request, request.GetType(), s_jsonOpts);
          Logger?.Debug("Request => " + requestOut);
          // The newline ends the request for the server's ReadLine, and Flush pushes it out before
          // this side blocks on the read.
          writer.WriteLine(requestOut);
          writer.Flush();

          // If the server closes the pipe without replying, ReadLine returns null and
          // deserializing it throws, which becomes an ErrorResponse below.
          var responseIn = reader.ReadLine();
          Logger?.Debug("Response => " + responseIn);
          return GetResponse(responseIn);
        }
        catch (TimeoutException ex)
        {
          // The exception's message and stack trace are returned as a response object, so callers
          // never see the exception itself.
          Logger?.Error("Post timeout on " + this.PipeInfo.Name);
          return new ErrorResponse()
          {
            Message = ex.Message,
            StackTrace = ex.StackTrace
          };
        }
        catch (Exception ex)
        {
          Logger?.Error("Post error " + ex.Message);
          return new ErrorResponse()
          {
            Message = ex.Message,
            StackTrace = ex.StackTrace
          };
        }
      }
    }
  }
}
