/*
 * Computes the length and position of a scrollbar thumb from the container length, content length,
 * minimum thumb length and a 0..1 scroll fraction. Instances are immutable, so a drag produces a
 * new frame through PerformBarDrag.
 */
using System;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI;

public class ScrollingFrame
{
    public ScrollingFrame(float container, float content, float minimum, float scroll)
    {
        // Inputs are clamped so the divisions below never see zero: container and minimum are at
        // least 1, content is at least 0.01, and scroll is in 0..1.
        Container = Math.Max(1, container);
        Content = Math.Max(0.01f, content);
        Minimum = Math.Max(1, minimum);
        Scroll = scroll.Clip(0, 1);

        // Example: container 200, content 800 and minimum 20 give LeftOver 180, Visible 0.25 and
        // Size 20 + 45 = 65.
        LeftOver = Math.Max(0, Container - Minimum);
        Visible = (Container / Content).Clip(0, 1);
        Size = Minimum + Visible * LeftOver;
        Size = Size.Clip(0f, Container);
    }

    public float Container { get; }
    public float Content { get; }
    public float Minimum { get; }
    public float Scroll { get; }

    public float LeftOver { get; }
    public float Visible { get; }
    public float Size { get; }

    public void ComputeBarLimits(out float min, out float max)
    {
        float leftOver = Container - Size;

        // The thumb travels over Container - Size; continuing the example, scroll 0.5 gives 0.5 ×
        // 135 = 67.5 to 132.5.
        min = Scroll * leftOver;
        max = min + Size;
    }

    public ScrollingFrame PerformBarDrag(float dx)
    {
        // Returns this unchanged when the content fits, the thumb cannot move, or the clamped
        // scroll does not change.
        if (Content <= Container)
            return this;

        if (LeftOver <= 0)
            return this;

        float additionalLeftOver = Container - Size;
        if (additionalLeftOver <= 0)
            return this;

        // Pixel movement becomes a scroll fraction of the thumb's travel: with travel 135, dx 27
        // adds 0.2.
        float fracX = dx / additionalLeftOver;
        float scroll = (Scroll + fracX).Clip(0, 1);

        if (scroll.Equals(Scroll))
            return this;

        return new ScrollingFrame(Container, Content, Minimum, scroll);
    }
}
