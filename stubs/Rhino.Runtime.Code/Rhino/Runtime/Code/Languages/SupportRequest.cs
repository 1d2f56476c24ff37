// Stand-in for the host scripting core (Rhino.Runtime.Code): a request to a language's editor support, which can be cancelled.

namespace Rhino.Runtime.Code.Languages;

public sealed class SupportRequest
{
  public SupportRequest() : this(CancellationToken.None) { }

  public SupportRequest(CancellationToken token) { Token = token; }

  /// <summary>A request whose answers come back on <paramref name="context"/>.</summary>
  public SupportRequest(SynchronizationContext context) : this(CancellationToken.None) { Context = context; }

  public static SupportRequest Empty { get; } = new SupportRequest();

  public CancellationToken Token { get; }

  /// <summary>The synchronization context of the caller, where results are handed back (none off a UI thread).</summary>
  public SynchronizationContext Context { get; private set; }

  public static SupportRequest FromCurrentSynchronizationContext() => new SupportRequest { Context = SynchronizationContext.Current };

  /// <summary>Runs <paramref name="action"/> unless the request was cancelled; true when it ran.</summary>
  public bool TryInvoke(Action action)
  {
    if (Token.IsCancellationRequested) return false;
    action();
    return true;
  }
}
