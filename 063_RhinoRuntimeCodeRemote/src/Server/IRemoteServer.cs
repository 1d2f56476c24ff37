/*
 * Server side of the protocol: start and stop listening, and answer status and execute requests.
 */
using Rhino.Runtime.Code.Remote.Requests;

namespace Rhino.Runtime.Code.Remote.Server
{
  public interface IRemoteServer
  {
    void Start();
    void Stop();
    RemoteResponse GetStatus(StatusGetRequest status);
    RemoteResponse Execute(ExecRequest request);
  }
}
