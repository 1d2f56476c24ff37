/*
 * Base layout result that carries only the rectangle a card draws into. Empty is a shared instance
 * with an empty rectangle.
 */
using Eto.Drawing;

namespace RhinoCodeEditor.Components
{
  public class MessageCardLayout
  {
    public static MessageCardLayout Empty { get; } = new MessageCardLayout();

    public Rectangle Bounds { get; protected set; } = Rectangle.Empty;

    public MessageCardLayout() { }

    public MessageCardLayout(Rectangle bounds)
    {
      Bounds = bounds;
    }
  }
}
