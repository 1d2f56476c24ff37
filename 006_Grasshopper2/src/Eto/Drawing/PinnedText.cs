namespace Eto.Drawing;

public class PinnedText
{
    private float _dx;
    private float _dy;

    /// <summary>
    /// Pins text to the left side of a frame.
    /// </summary>
    public static PinnedText Left(string text, Font font, RectangleF frame, float offset)
    {
        // Measured once here and never again, so later font or text changes are not reflected in
        // the offsets.
        var TS = font.MeasureString(text);
        var X = offset;
        // Centres vertically within the frame. Text 12 high in a frame 20 high gives Y = 4. Taller
        // text gives a negative offset.
        var Y = 0.5f * (frame.Height - TS.Height);
        return new PinnedText(text, font, frame, X, Y);
    }

    /// <summary>
    /// Pins text to the right side of a frame.
    /// </summary>
    public static PinnedText Right(string text, Font font, RectangleF frame, float offset)
    {
        var TS = font.MeasureString(text);
        // The offset moves the text inward from the right edge. Frame 100 wide, text 30 wide,
        // offset 5 gives X = 65.
        var X = 1f * (frame.Width - TS.Width) - offset;
        var Y = 0.5f * (frame.Height - TS.Height);
        return new PinnedText(text, font, frame, X, Y);
    }

    /// <summary>
    /// Pins text in the horizontal centre of a frame.
    /// </summary>
    public static PinnedText Centre(string text, Font font, RectangleF frame, float offset)
    {
        var TS = font.MeasureString(text);
        // Here the offset shifts the text rightward from the centred position, unlike Right, where
        // it moves the text leftward.
        var X = 0.5f * (frame.Width - TS.Width) + offset;
        var Y = 0.5f * (frame.Height - TS.Height);
        return new PinnedText(text, font, frame, X, Y);
    }

    /// <summary>
    /// dx and dy are relative to the frame's top-left, so they stay valid when the frame moves.
    /// </summary>
    private PinnedText(string text, Font font, RectangleF frame, float dx, float dy)
    {
        Text = text;
        Font = font;
        Frame = frame;
        _dx = dx;
        _dy = dy;
    }

    /// <summary>
    /// Font used for rendering. This font is shared.
    /// </summary>
    public Font Font
    {
        get;
    }

    /// <summary>
    /// Text being rendered.
    /// </summary>
    public string Text
    {
        get;
    }

    /// <summary>
    /// Text frame. Can be translated -- see <see cref="Rebase"/>.
    /// </summary>
    public RectangleF Frame
    {
        get;
    }

    /// <summary>
    /// Translate the text frame.
    /// </summary>
    public PinnedText Rebase(PointF newFrameLocation)
    {
        // The stored offsets are reused without measuring again, so the text keeps its place
        // relative to the new frame.
        return new PinnedText
            (
                Text,
                Font,
                new RectangleF(newFrameLocation, Frame.Size),
                _dx,
                _dy
            );
    }

    public void Draw(Graphics graphics, Color colour)
    {
        // Converts the frame-relative offsets to an absolute draw position.
        var P = new PointF(Frame.Left + _dx, Frame.Top + _dy);
        graphics.DrawText(Font, colour, P, Text);
    }
}
