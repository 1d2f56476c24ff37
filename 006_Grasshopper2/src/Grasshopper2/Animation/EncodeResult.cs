/*
 * Immutable outcome of an encode: success flag, message and file path, with null strings stored as
 * empty.
 */
namespace Grasshopper2.Animation
{
  internal sealed class EncodeResult
  {
    internal EncodeResult(bool success, string message, string file)
    {
      Success = success;
      Message = message ?? string.Empty;
      File = file ?? string.Empty;
    }

    public bool Success { get; }
    public string Message { get; }
    public string File { get; }
  }
}
