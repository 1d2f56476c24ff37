using System.Threading;
using Eto.Drawing;
using Rhino.Runtime.Code.Editor.UI;
namespace RhinoCodeEditor.UI;

/// <summary>
/// Shared picture processor whose timer fires every 16 ms and hands each queued draw to the UI
/// thread.
/// </summary>
public class PictureProcessor: Rhino.Runtime.Code.Editor.UI.PictureProcessor
{
  /// <summary>
  /// The singleton instance of the picture processor.
  /// </summary>
  static public PictureProcessor Instance { get; } = new PictureProcessor(16);

  protected readonly int m_interval;
  protected readonly Timer m_timer;
  
  protected bool m_started;

  /// <summary>
  /// Protected constructor to enforce singleton pattern.
  /// </summary>
  protected PictureProcessor(int interval)
  {
    // Period in milliseconds between ticks once the timer is started.
    m_interval = interval;
    // Created without a due time, so no tick fires until StartTimer calls Change.
    m_timer = new Timer(OnTimerTick);
  }

  /// <inheritdoc />
  protected override bool IsTimerStarted() => m_started;

  /// <inheritdoc />
  protected override void StartTimer()
  {
    // Set before the timer is armed so the first tick, due at once, already sees the flag.
    m_started = true;
    // Due time 0 fires the first tick immediately, then repeats every m_interval milliseconds.
    m_timer.Change(0, m_interval);
  }

  /// <inheritdoc />
  protected override void StopTimer() 
  {
    // Disarms both the due time and the period before the flag clears.
    m_timer.Change(Timeout.Infinite, Timeout.Infinite);
    m_started = false;
  }

  /// <summary>
  /// Do the bitmap processing based on the synchronization context.
  /// </summary>
  void OnTimerTick(object state)
  {
    // A tick already queued on a pool thread can still arrive after StopTimer; this check drops
    // it.
    if (m_started)
    {
      // Timer callbacks run off the UI thread, so drawing is marshalled through the Eto
      // application.
      Eto.Forms.Application.Instance.AsyncInvoke(TryDrawQueue);
    }
  }
}
