/*
 * Declares the client side of the remote protocol: a status query and three execute overloads
 * chosen by request type, each in a blocking and a Task-returning form.
 */
using Rhino.Runtime.Code.Remote.Requests;
using Rhino.Runtime.Code.Remote.Responses;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Remote.Client
{
  public interface IRemoteClient
  {
    StatusResponse GetStatus();
    Task<StatusResponse> GetStatusAsync();

    ScriptExecResponse Execute(ScriptExecRequest script);
    Task<ScriptExecResponse> ExecuteAsync(ScriptExecRequest script);

    JobResponse Execute(JobRequest job);
    Task<JobResponse> ExecuteAsync(JobRequest job);

    ExecResponse Execute(ExecRequest request);
    Task<ExecResponse> ExecuteAsync(ExecRequest request);
  }
}
