/*
 * Common base for requests that the server queues and runs later on an idle event.
 */
namespace Rhino.Runtime.Code.Remote.Requests
{
  public abstract class ExecRequest : RemoteRequest
  {
  }
}
