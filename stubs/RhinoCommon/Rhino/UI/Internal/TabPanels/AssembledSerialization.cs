// Stand-in for the host SDK: reads a tool bar layout file (.rui); it succeeds when the file exists.
using System.IO;

namespace Rhino.UI.Internal.TabPanels
{
  public static class AssembledSerialization
  {
    public readonly struct ReadResult
    {
      public ReadResult(bool success) { IsSuccess = success; }
      public bool IsSuccess { get; }
    }

    public static ReadResult TryDeserialize(string path, out RuiLayout rui)
    {
      rui = File.Exists(path) ? new RuiLayout(path) : null;
      return new ReadResult(rui is not null);
    }
  }
}
