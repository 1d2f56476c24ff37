/*
 * Shared UI-timer driver that advances animated pictures at 60 frames per second. Draw queues a
 * picture once and starts the timer. Each tick calls NextFrame on a snapshot of the queue, drops
 * pictures that report no more frames, and stops the timer once the queue is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace RhinoCodeEditor.Controls
{
    internal class PictureProcessor : Processor<Eto.Forms.UITimer, IPicture>
    {
        public static PictureProcessor Instance { get; } = new PictureProcessor(fps: 60);

        protected PictureProcessor(int fps) : base(new Eto.Forms.UITimer(), fps)
        {
            m_timer.Elapsed += OnTimer;
        }

        public void Draw(IPicture picture)
        {
            // Duplicates are ignored, so a picture advances at most once per tick.
            if (m_queue.Contains(picture)) return;
            m_queue.Add(picture);

            RefreshTimer(m_queue);
        }

        protected void OnTimer(object? sender, EventArgs e)
        {
            TryDrawQueue();
        }
        protected void TryDrawQueue()
        {
            // Looping over a copy lets items be removed during the loop, and TryDraw swallows
            // exceptions so one failing picture does not stop the others.
            foreach (var item in m_queue.ToArray())
            {
                TryDraw(item);

                if (!item.HasFrames)
                    _ = m_queue.Remove(item);
            }

            RefreshTimer(m_queue);
        }

        protected void RefreshTimer(IEnumerable<IPicture> pictures) => RefreshTimer(pictures.Any());
        protected void RefreshTimer(bool keepDrawing)
        {
            if (keepDrawing)
            {
                if (!m_timer.Started)
                {
                    // The interval is set only when the timer starts; at 60 fps it is 1/60 of a
                    // second, about 0.0167.
                    m_timer.Interval = m_interval;
                    m_timer.Start();
                }
            }
            else if (m_timer.Started)
                m_timer.Stop();
        }

        protected static void TryDraw(IPicture picture)
        {
            try { picture.NextFrame(); }
            catch { }
        }
    }
}
