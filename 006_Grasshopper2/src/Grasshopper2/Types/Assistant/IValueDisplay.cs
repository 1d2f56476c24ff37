/*
 * A drawable preview of a value. It reports its height and draws into a context with the given
 * font, background and frame.
 */
using Drawing = Eto.Drawing;
using Context = Grasshopper2.Eto.Drawing.Context;

namespace Grasshopper2.Types.Assistant
{
  public interface IValueDisplay
  {
    DisplayHeight Height { get; }

    void Draw(Context context, Drawing.Font font, Drawing.Color background, ValueDisplayFrame frame);
  }
}
