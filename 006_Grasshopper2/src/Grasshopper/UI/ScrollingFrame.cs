/*
 * Models a one-axis scroll bar. The thumb Size is the visible share of the content scaled into the
 * space above Minimum. For example, container 200, content 800 and minimum 20 give LeftOver 180,
 * Visible 0.25 and Size 20+45=65. Instances are immutable, and a drag returns a new frame.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using static System.Math;

namespace Grasshopper.UI
{
  public class ScrollingFrame
  {
    public ScrollingFrame(float container, float content, float minimum, float scroll)
    {
      Container = Max(1.0f, container);
      Content = Max(0.01f, content);
      Minimum = Max(1.0f, minimum);
      Scroll = scroll.Clip(0.0f, 1.0f);

      LeftOver = Max(0.0f, Container - Minimum);
      Visible = (Container / Content).Clip(0.0f, 1.0f);

      Size = Minimum + Visible * LeftOver;
      Size = Size.Clip(0.0f, Container);
    }

    public float Container { get; }
    public float Content { get; }
    public float Minimum { get; }

    public float Scroll { get; }

    public float LeftOver { get; }
    public float Visible { get; }

    public float Size { get; }

    /// <summary>
    /// With the example above and Scroll 0.5, the thumb runs from 67.5 to 132.5.
    /// </summary>
    public void ComputeBarLimits(out float lower, out float upper)
    {
      var cs = Container - Size;

      lower = Scroll * cs;
      upper = lower + Size;
    }
    public ScrollingFrame PerformBarDrag(float dx)
    {
      if (Content <= Container)
      {
        return this;
      }

      if (LeftOver <= 0.0f)
      {
        return this;
      }

      var cs = Container - Size;

      if (cs <= 0.0f)
      {
        return this;
      }

      // A drag in pixels becomes a scroll fraction by dividing it by the thumb's travel length.
      var dc = dx / cs;
      var sc = (Scroll + dc).Clip(0.0f, 1.0f);

      if (sc.Equals(Scroll))
      {
        return this;
      }

      return new ScrollingFrame(Container, Content, Minimum, sc);
    }
  }
}
