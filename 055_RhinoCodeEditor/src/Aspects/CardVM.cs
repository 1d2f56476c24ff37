/*
 * A base view model for pop-up cards with a location and a visibility flag, plus optional delayed
 * show and hide. Delays run through a single pending job held in m_job. Each show or hide call
 * first cancels that job, so only the most recent request can take effect. For example, a delayed
 * show followed by an immediate hide makes the waiting show find its token cancelled, and the card
 * is not shown.
 */
using System.Threading;
using System.Threading.Tasks;

using Eto.Drawing;

using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodeEditor.Aspects;

/// <summary>
/// Provides BaseVM for any Card.
/// </summary>
public class CardVM : Aspect, IEditorCard
{
  protected bool m_visible;
  protected Point m_location = Point.Empty;
  /// <summary>
  /// The delay in milliseconds used by subclasses for the later variants.
  /// </summary>
  protected int m_delay = 1000;
  /// <summary>
  /// The token source of the delay now waiting, or null when none is pending.
  /// </summary>
  protected CancellationTokenSource? m_job;

  public Point Location
  {
    get => m_location;
    set
    {
      if (m_location != value)
      {
        m_location = value;
        OnPropertyChanged();
      }
    }
  }
  public bool Visible
  {
    get => m_visible;
    set
    {
      if (m_visible != value)
      {
        m_visible = value;
        OnPropertyChanged();
      }
    }
  }

  protected async Task ShowCardLater(Point location, int delay)
  {
    if (await ShowLater(delay))
    {
      ShowCard(location);
    }
  }

  protected void ShowCard(Point location)
  {
    // Cancelling first stops a pending delayed hide from hiding the card again after this show.
    EndLaterJob();

    Location = location;
    if (Visible)
    {
      return;
    }

    Visible = true;
  }

  protected virtual async Task HideCardLater(int delay)
  {
    EndLaterJob();

    // A card that is already hidden skips the wait, and HideCard then does nothing. A visible card
    // waits, and it stays visible if the wait was cancelled.
    if (Visible && !await BeginLaterJob(delay))
    {
      return;
    }

    HideCard();
  }

  protected virtual void HideCard()
  {
    EndLaterJob();

    if (!Visible)
    {
      return;
    }

    Visible = false;
  }

  protected async Task<bool> ShowLater(int delay)
  {
    EndLaterJob();

    // An already visible card needs no wait, so the caller shows it at once and only its location
    // moves.
    if (Visible)
    {
      return true;
    }

    if (!await BeginLaterJob(delay))
    {
      return false;
    }

    return true;
  }

  protected async Task<bool> BeginLaterJob(int delay)
  {
    // Noting to do.
    if (delay == 0)
    {
      return true;
    }

    using var ts = new CancellationTokenSource();

    m_job = ts;
    // The token is not passed to the delay, so a cancelled wait still runs for its full length and
    // is detected only afterwards.
    await Task.Delay(delay);

    // Job cancelled
    if (ts.Token.IsCancellationRequested)
    {
      return false;
    }

    // m_job is cleared only when the wait finished without cancellation. A newer job stored in the
    // meantime would have cancelled this one first.
    m_job = null;
    return true;
  }

  protected void EndLaterJob()
  {
    m_job?.Cancel();
    m_job = null;
  }
}
