using Eto.Drawing;

namespace RhinoCodeEditor.Components
{
  public static class Extensions
  {
    const string ELLIPSIS = "...";

    /// <summary>
    /// Configures <paramref name="control"/> with <paramref name="configure"/> and returns it, so a control can be set up
    /// where it is created.
    /// </summary>
    public static T Apply<T>(this T control, System.Action<T> configure)
    {
      configure(control);
      return control;
    }

    /// <summary>
    /// Null or whitespace text gives an empty string. Otherwise three characters are cut at a time
    /// until the text fits within the width minus the ellipsis width, and the ellipsis is then
    /// appended. Text shorter than three characters is never cut.
    /// </summary>
    public static string FitText(this string text, Font font, int width, string ellipsis = ELLIPSIS)
    {
      if (string.IsNullOrWhiteSpace(text))
      {
        return string.Empty;
      }

      bool clipped = false;
      int end = width - (int)font.MeasureString(ellipsis).Width;
      SizeF extent = font.MeasureString(text);
      while (extent.Width >= end && text.Length >= 3)
      {
        text = text.Substring(0, text.Length - 3);
        extent = font.MeasureString(text);
        clipped = true;
      }

      if (clipped)
      {
        return text + ellipsis;
      }

      return text;
    }
    
    public static GraphicsPath CreateRoundedRectanglePath(this Rectangle rect, int cornerRadius)
    {
        var path = new GraphicsPath();
        // Each corner arc uses a square twice the radius, traced clockwise from the top left. For
        // example, a radius of 4 gives 8 by 8 arcs.
        int diameter = cornerRadius * 2;
        var size = new Size(diameter, diameter);
        var arc = new Rectangle(rect.Location, size);

        // top left arc
        path.AddArc(arc, 180, 90);

        // top right arc
        arc.X = rect.Right - diameter;
        path.AddArc(arc, 270, 90);

        // bottom right arc
        arc.Y = rect.Bottom - diameter;
        path.AddArc(arc, 0, 90);

        // bottom left arc
        arc.X = rect.Left;
        path.AddArc(arc, 90, 90);

        path.CloseFigure();
        return path;
    }
  }
}
