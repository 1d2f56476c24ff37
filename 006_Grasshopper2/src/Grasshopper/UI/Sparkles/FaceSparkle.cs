/*
 * Sweeps a slanted band of light across a path, using one bitmap texture that is built once and
 * shared by every instance. The face is a function evaluated on each Draw; the rectangle and
 * fixed-path constructors wrap their input into that form. Draw advances an eased animation,
 * scales the texture to the face's longer side, slides it left as time grows, fades its opacity in
 * and out, and fills the path on content or control graphics depending on AttachedToContent.
 */
using System;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using JetBrains.Annotations;

namespace Grasshopper.UI.Sparkles
{
  /// <summary>
  /// Models a sparkle that appears on a face.
  /// </summary>
  public sealed class FaceSparkle : ISparkle
  {
    readonly Animated<double> _animation;

    /// <summary>
    /// The texture is three sizes wide and one tall, with the band drawn in its middle third.
    /// </summary>
    static readonly int _textureSize = 100;
    static readonly object _lock = new object();
    /// <summary>
    /// Built lazily by Texture under _lock and never replaced afterwards.
    /// </summary>
    static Bitmap _texture;

    /// <summary>
    /// Initialises a sparkle over a surface edge.
    /// </summary>
    public FaceSparkle(RectangleF face, bool attachedToContent)
      : this(RecToPath(face), attachedToContent) { }

    static GraphicsPath RecToPath(RectangleF rec)
    {
      var path = new GraphicsPath();
      path.AddRectangle(rec);
      return path;
    }

    /// <summary>
    /// Initialises a sparkle over a surface edge.
    /// </summary>
    public FaceSparkle([NotNull] GraphicsPath face, bool attachedToContent)
      : this(() => face, attachedToContent) { }

    /// <summary>
    /// Initialises a sparkle over a surface edge.
    /// </summary>
    public FaceSparkle([NotNull] Func<GraphicsPath> face, bool attachedToContent)
    {
      if (face == null) { throw new ArgumentNullException(nameof(face)); }
      Face = face;
      AttachedToContent = attachedToContent;
      _animation = Animators.Unfinished(0.0, 1.0, Duration.Slow, Motion.EaseIn);
      // Reading Texture here builds the bitmap on the first construction, so a failure appears
      // when the sparkle is created rather than when it is drawn.
      if (Texture == null)
        throw new InvalidProgramException("Shimmer texture could not be created.");
    }

    public DateTime Start => _animation.Time0;
    public DateTime End => _animation.Time1;
    public bool Sparkling => _animation.State != State.Finished;

    public bool AttachedToContent { get; }

    public Func<GraphicsPath> Face { get; }

    [CanBeNull]
    static Bitmap Texture
    {
      get
      {
        // Double-checked: the outer test skips the lock once the bitmap exists, and the inner test
        // stops a second waiting thread from building it again.
        if (_texture == null)
        {
          lock (_lock)
          {
            if (_texture == null)
            {
              var bmp = new Bitmap(3 * _textureSize, _textureSize, PixelFormat.Format32bppRgba);
              var gfx = new Graphics(bmp);
              gfx.Clear(Colors.Transparent);
              // Opaque white at the top fades to transparent white over one texture height,
              // repeating beyond that.
              var brush = new LinearGradientBrush(new Color(1, 1, 1), new Color(1, 1, 1, 0),
                new PointF(0, 0), new PointF(0, _textureSize))
              { Wrap = GradientWrapMode.Repeat };
              // A parallelogram running from x 100–150 at the top to 150–200 at the bottom (with
              // size 100) forms a slanted stripe, leaving the outer thirds transparent.
              gfx.FillPolygon(
                brush,
                new[]
                {
                  new PointF(1 * _textureSize, 0 * _textureSize), new PointF(1.5f * _textureSize, 0 * _textureSize),
                  new PointF(2 * _textureSize, 1 * _textureSize), new PointF(1.5f * _textureSize, 1 * _textureSize),
                });
              brush.Dispose();
              gfx.Dispose();
              _texture = bmp;
            }
          }
        }
        return _texture;
      }
    }

    public void Draw([NotNull] ControlGraphics graphics)
    {
      var time = (double) graphics.AssociatedControl.Animate(_animation);
      if (_animation.State == State.Finished) { return; }
      var face = Face();
      if (face == null) { return; }
      var tex = Texture;
      if (tex == null) { return; }

      var box = face.Bounds;
      var len = Math.Max(box.Width, box.Height);
      // 0.25 + sin(πt) is 0.25 at the start and end and peaks at 1.25 at t = 0.5; after clipping,
      // the band is fully opaque roughly from t = 0.27 to t = 0.73.
      var aph = 0.25f + (float) Math.Sin(time * Math.PI);
      var fill = new TextureBrush(tex, aph.Clip(0, 1));

      // Maps the texture height onto the face's longer side: a face 200 wide gives scl 2, so the
      // texture covers 600 by 200.
      var scl = len / _textureSize;
      // The slide grows to two scaled texture sizes by t = 1, carrying the stripe from right of
      // the face's left edge to left of it.
      var trx = (float) time * scl * 2 * _textureSize;
      var focus = Matrix.FromScale(scl, scl);
      var slide = Matrix.FromTranslation(box.Left - trx, box.Top);
      var xform = Matrix.Multiply(focus, slide);
      fill.Transform = xform;
      (AttachedToContent ? graphics.Content : graphics.Control).FillPath(fill, face);
      fill.Dispose();
    }

  }
}
