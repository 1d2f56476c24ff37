using System.Threading;
using System.Threading.Tasks;

namespace Grasshopper2.Components.Descriptive;

public interface IAiBackend
{
  AiProvider Provider { get; }

  /// <summary>
  /// Has a setter, so the owner can attach or swap the two-string transcript sink at any time.
  /// </summary>
  public System.Action<string, string> TranscriptCallback { get; set; }

  /// <summary>
  /// Generate next assistant message (and any tool calls).
  /// </summary>
  Task<AiBackendResponse> Generate(AiMessage[] history, AiTool[] tools, CancellationToken cancellation);
}
