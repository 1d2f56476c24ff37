using Eto.Drawing;
using Point = Eto.Drawing.Point;
using Matrix = Eto.Drawing.Matrix;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Documentation;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Skinning;
using System;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// Object proxies are thread-safe, immutable markers for <see cref="T:Grasshopper2.Doc.IDocumentObject"/> types.
  /// Use object proxies to prepare documents, create object in documents or simply inquire about object nomens.
  /// </summary>
  public class ObjectProxy : GeneralProxy<IDocumentObject>
  {
    public ObjectProxy(IDocumentObject instance, Plugin plugin)
      : base(instance, instance.Nomen, plugin) { }

    protected ObjectProxy(Type type, Guid ioId, Nomen nomen, Plugin plugin)
      : base(type, ioId, nomen, plugin) { }

    protected override IIcon ExtractIconFromInstance(IDocumentObject instance)
      => instance.Icon;

    /// <summary>
    /// Draws a rasterized preview of this object.
    /// </summary>
    /// <remarks>This method is slower, but more thread-safe than using <see cref="DrawDirect"/>.</remarks>
    public Bitmap Draw(float scale = 1f, int padding = 10, Skin skin = null)
      => Draw(Emit(), scale, padding, skin);

    /// <summary>
    /// Draws a rasterized preview of the given document object. Is safe to call from any thread.
    /// </summary>
    /// <remarks>This method is slower, but more thread-safe than using <see cref="DrawDirect"/>.</remarks>
    public static Bitmap Draw(IDocumentObject obj, float scale = 1f, int padding = 10, Skin skin = null)
    {
      try { return DrawUnsafe(scale, padding, obj, skin); }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Does the actual work and may throw; only reached through Draw, which turns any failure into
    /// a null bitmap.
    /// </summary>
    private static Bitmap DrawUnsafe(float scale, int padding, IDocumentObject obj, Skin skin)
    {
      if (obj == null)
        throw new LoggedException("ObjectProxy.DrawUnsafe()", "Null object cannot be drawn.");

      skin ??= Skin.Current;

      // Manage attributes
      IAttributes att = obj.Attributes;
      // The first layout is only for measuring; the pivot is then shifted so the bounds start at
      // the origin and the layout is run again.
      att.Layout(skin.Shape);
      // Only computing stuff we need
      Rectangle bounds = att.Bounds.ToRectangle();
      Point pivot = att.Pivot.ToPoint();
      // Size after scaling, before padding. With bounds of 120 by 40 at a scale of 1.5, this gives
      // 180 by 60, and a padding of 10 makes the bitmap 200 by 80.
      int width = (int)(bounds.Width * scale);
      int height = (int)(bounds.Height * scale);
      // Translation moves the top-left corner of the bounds to (0,0)
      int tx = -bounds.Left;
      int ty = -bounds.Top;
      // Moves the object's own pivot, so the attributes of the object passed in are left laid out
      // at the shifted position afterwards.
      att.Pivot = att.Pivot.Move(tx, ty);
      att.Layout(skin.Shape);
      // Compute final output bitmap dimensions
      int outWidth = width + 2 * padding;
      int outHeight = height + 2 * padding;

      void ScaffoldBitmap(Graphics graphics)
      {
        graphics.Clear(OpenColor.Gray3.WithA(0f));
        // Runs after the scale transform, so the padding is divided by the scale to land as
        // exactly padding pixels in the output.
        graphics.TranslateTransform(padding / scale, padding / scale);
        graphics.PixelOffsetMode = PixelOffsetMode.Aligned;

        // Create context from the passed in graphics
        Context context = Context.CreateFromGraphics(graphics, Colors.Transparent);

        // Draw strokes and fills from back to front
        att.Draw(context, skin);
      }

      // Test to see if we have a custom rasterizer defined
      Func<int, int, float, Action<Graphics>, Bitmap> rasterizer = Painter.PreviewRasterizer;
      if (rasterizer != null)
      {
        // A rasterizer that returns null falls back to the default bitmap below, and does not mean
        // failure.
        Bitmap map = rasterizer(outWidth, outHeight, scale, ScaffoldBitmap);
        if (map != null)
          return map;
      }

      // Default bitmap output
      Bitmap output = new(outWidth, outHeight, PixelFormat.Format32bppRgba);
      using (Graphics graphics = new(output))
      {
        // Scale must be applied before ScaffoldBitmap adds its translation, or the padding offset
        // would come out wrong.
        graphics.ScaleTransform(scale);
        ScaffoldBitmap(graphics);
      }
      return output;
    }

    /// <summary>
    /// Draws this document object onto an <see cref="T:Eto.Drawing.Graphics"/> object, with a custom frame.
    /// Note that this does no extra processing, so the caller must assert ownership and uniqueness of all passed in objects.
    /// </summary>
    /// <param name="graphics">Eto.Drawing.Graphics object.</param>
    /// <param name="frame">Rectangle where to fit the object.</param>
    /// <param name="skin">A configured Skin to use drawing.</param>
    internal void DrawDirect(Graphics graphics, RectangleF frame, Action<Graphics, IDocumentObject> underlay = null, Action<Graphics, IDocumentObject> overlay = null, Skin skin = null)
      => DrawDirect(Emit(), graphics, frame, underlay, overlay, skin);

    internal static void DrawDirect(IDocumentObject obj, Graphics graphics, RectangleF frame, Action<Graphics, IDocumentObject> underlay = null, Action<Graphics, IDocumentObject> overlay = null, Skin skin = null)
    {
      if (obj == null)
        return;

      // Prepare for the element
      skin ??= Skin.Current;
      IAttributes att = obj.Attributes;
      att.Layout(skin.Shape);
      RectangleF bounds = att.Bounds;

      // Compute scale and translate to fit
      float scaleX = frame.Width / bounds.Width;
      float scaleY = frame.Height / bounds.Height;
      // Fits the object inside the frame while keeping its aspect ratio, and never enlarges it
      // more than 2x. A zero-sized bounds makes this division infinite, which the cap limits to 2.
      float scale = Maths.Min(scaleX, scaleY, 2f);
      float frameCenterX = frame.MiddleX;
      float frameCenterY = frame.MiddleY;
      // After this, these hold the offset from the bounds centre to the frame centre, not the
      // frame centre itself.
      frameCenterX -= bounds.MiddleX;
      frameCenterY -= bounds.MiddleY;

      // Pairs with RestoreTransform at the end, so the caller's transform survives. An exception
      // from the callbacks or from Draw would skip the restore.
      graphics.SaveTransform();

      // Setup transformation to a nice frame
      IMatrix transform = Matrix.Create();
      // Scaling about the bounds centre keeps that centre fixed, so the translation that follows
      // moves it exactly onto the frame centre.
      transform.Append(Matrix.FromScaleAt(scale, scale, (float)bounds.MiddleX, (float)bounds.MiddleY));
      transform.Append(Matrix.FromTranslation(frameCenterX, frameCenterY));
      graphics.MultiplyTransform(transform);
      graphics.PixelOffsetMode = PixelOffsetMode.Aligned;

      // Create context from the passed in graphics
      Context context = Context.CreateFromGraphics(graphics, Colors.Transparent);

      // Draw underlay
      underlay?.Invoke(graphics, obj);
      // Draw strokes and fills from back to front
      att.Draw(context, skin);
      // Draw overlay
      overlay?.Invoke(graphics, obj);

      // Reset transform
      graphics.RestoreTransform();
    }
  }
}
