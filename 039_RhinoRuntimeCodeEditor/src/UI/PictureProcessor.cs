/*
 * Animates queued pictures on a timer. Draw adds a picture and starts the timer if needed. Each
 * tick draws every picture's next frame and drops pictures whose HasFrames is false. The timer
 * stops once the queue is empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Runtime.Code.Editor.UI;

public abstract class PictureProcessor<TTimer> : Processor<IPicture>
{
    protected readonly TTimer m_timer;

    protected abstract void SetInterval(double interval);
    protected abstract bool IsTimerStarted();
    protected abstract void StartTimer();
    protected abstract void StopTimer();

    protected PictureProcessor(TTimer timer, int fps)
        : base(fps)
    {
        m_timer = timer;
    }

    public void Draw(IPicture picture)
    {
        // A picture already queued is ignored, so it advances one frame per tick.
        if (m_queue.Contains(picture))
        {
            return;
        }
        m_queue.Add(picture);
        RefreshTimer(m_queue);
    }

    protected void OnTimer() => TryDrawQueue();

    protected void TryDrawQueue()
    {
        // ToArray copies the queue first, so pictures can be removed during the loop.
        foreach (var picture in m_queue.ToArray())
        {
            TryDraw(picture);
            if (!picture.HasFrames)
            {
                m_queue.Remove(picture);
            }
        }
        RefreshTimer(m_queue);
    }

    protected void RefreshTimer(IEnumerable<IPicture> pictures)
    {
        RefreshTimer(pictures.Any());
    }

    protected void RefreshTimer(bool keepDrawing)
    {
        if (keepDrawing)
        {
            if (!IsTimerStarted())
            {
                // The interval is applied each time the timer starts.
                SetInterval(m_interval);
                StartTimer();
            }
        }
        else if (IsTimerStarted())
        {
            StopTimer();
        }
    }

    protected static void TryDraw(IPicture picture)
    {
        // Exceptions from one picture are swallowed, so the other pictures keep drawing.
        try
        {
            picture.NextFrame();
        }
        catch
        {
            // NOTE: Occasionally exceptions can slip past.
        }
    }
}
