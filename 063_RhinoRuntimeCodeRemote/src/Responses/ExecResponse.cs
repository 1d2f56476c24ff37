/*
 * Response tagged "exec"; OK is one shared instance returned for plain executions.
 */
namespace Rhino.Runtime.Code.Remote.Responses
{
  public class ExecResponse : RemoteResponse
  {
    public override string GetTypeTag()
    {
      return "exec";
    }

    public static ExecResponse OK { get; } = new ExecResponse();
  }
}
