using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization.Json;

namespace RhinoCodeEditor.Editor.Panels.Codes.Editors;

partial class MonacoEditContext
{
  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      // Readiness is set to false first, so calls that wait after this point return without
      // touching the widget.
      _isReady = false;

      _monaco.EditorInitialized -= OnEditorInitialized;
      EndEditorEvents();
      EndCodeEvents();

      // Not awaited. The widget is disposed later, once initialization has finished or the wait
      // has timed out.
      DisposeAsync();
    }

    base.Dispose(disposing);
  }

  private async Task DisposeAsync()
  {
    // Never let these tasks sit idle for more than 2 seconds after dispose,
    // but don't take more time than needed if we can touch all the threads now.
    using var tokenSource = new CancellationTokenSource(2000);
    await Task.Run(() => WaitInit(tokenSource.Token));

    _pullTextTask.Dispose();
    _pullBreakpointTask.Dispose();
    _pushTextTask.Dispose();
    _pushBreakpointTask.Dispose();

    _monaco.Dispose();
    RhinoCode.Logger.Debug("Disposed monaco...");
  }

  /// <summary>
  /// Busy-spins on a pool thread until the widget reports it is initialized or the 2000 ms token
  /// fires.
  /// </summary>
  private void WaitInit(CancellationToken token)
  {
    RhinoCode.Logger.Debug("Wait for monaco init before dispose...");
    while (!_monaco.EditorIsInitialized)
    {
      if (token.IsCancellationRequested)
      {
        RhinoCode.Logger.Debug("Monaco dispose cancelled after timeout");
        return;
      }
    }
  }
}
