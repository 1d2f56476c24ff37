/*
 * Request tagged "status" with no fields, asking a server to describe itself.
 */
namespace Rhino.Runtime.Code.Remote.Requests
{
  public class StatusGetRequest : RemoteRequest
  {
    public override string GetTypeTag()
    {
      return "status";
    }
  }
}
