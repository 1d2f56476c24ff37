// Stand-in for SharpBits.Base.BitsError, why a transfer job failed (see BitsJob). An HTTP error
// status gives the code 0x80190000 plus the status and the description "HTTP status <status>: ...";
// any other failure gives the exception's code and message.
namespace SharpBits.Base
{
  public class BitsError
  {
    internal BitsError(int errorCode, string description)
    {
      ErrorCode = errorCode;
      Description = description;
    }

    public int ErrorCode { get; }
    public string Description { get; }
  }
}
