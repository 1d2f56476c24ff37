/*
 * Keeps a duplicate-free queue of pictures and advances each one by a frame per tick. Subclasses
 * supply the timer, and RefreshTimer starts it when the queue gains an item and stops it once the
 * queue empties. Draw adds pictures to the queue; TryDrawQueue, run from the timer, drops any
 * picture that throws or has no frames left.
 */
using System;
using Eto.Forms;
using System.Collections.Generic;

namespace RhinoGreet.Layers
{
  public abstract class PictureProcessor
  {
    protected readonly List<IPicture> m_queue = new List<IPicture>();

    protected abstract bool IsTimerStarted();
    protected abstract void StartTimer();
    protected abstract void StopTimer();

    public void Draw(IPicture? picture)
    {
      if (null == picture)
        return;

      if (!m_queue.Contains(picture))
      {
        m_queue.Add(picture);
        RefreshTimer(m_queue.Count > 0);
      }
    }

    protected void TryDrawQueue()
    {
      // The loop walks a copy, so removing pictures inside it does not break the enumeration.
      var queue = m_queue.ToArray();
      foreach (var picture in queue)
      {
        if (!TryDraw(picture))
          m_queue.Remove(picture);
        else if (!picture.HasFrames)
          m_queue.Remove(picture);
      }

      RefreshTimer(m_queue.Count > 0);
    }

    protected void RefreshTimer(bool keepDrawing)
    {
      if (keepDrawing)
      {
        if (!IsTimerStarted())
          StartTimer();
      }
      else if(IsTimerStarted())
      {
        StopTimer();
      }
    }

    protected static bool TryDraw(IPicture picture)
    {
      try
      {
        picture.NextFrame();
        return true;
      }
      catch { }

      return false;
    }
  }
}
