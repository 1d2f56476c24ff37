// Stand-in for a platform's graphics handler: draws nothing, but keeps the transform stack and the clip
// (as real matrix maths, so code that maps points through CurrentTransform works) and measures text
// through the font.
using System.Collections.Generic;
using System.Reflection;
using Eto.Drawing;

namespace Eto.Headless
{
  public class GraphicsHandler : Handler
  {
    readonly Stack<IMatrix> saved = new Stack<IMatrix>();
    IMatrix transform = new MatrixHandler();
    RectangleF clip; // in device coordinates

    protected override object Call(string name, MethodInfo method, object[] args)
    {
      switch (name)
      {
        case "CreateFromImage":
          Values["Image"] = args[0];
          clip = new RectangleF(((Bitmap)args[0]).Size);
          return null;
        case "MeasureString":
          return ((Font)args[0]).MeasureString((string)args[1]);
        case "TranslateTransform":
          transform.Translate((float)args[0], (float)args[1]);
          return null;
        case "RotateTransform":
          transform.Rotate((float)args[0]);
          return null;
        case "ScaleTransform":
          transform.Scale((float)args[0], (float)args[1]);
          return null;
        case "MultiplyTransform":
          transform.Prepend((IMatrix)args[0]);
          return null;
        case "SaveTransform":
          saved.Push(transform.Clone());
          return null;
        case "RestoreTransform":
          transform = saved.Pop();
          return null;
        case "get_CurrentTransform":
          return transform.Clone();
        case "get_ClipBounds":
          return transform.Inverse().TransformRectangle(clip);
        case "SetClip":
          // A path given to SetClip leaves the clip as it was in this stub, unlike Eto's
          // platforms, which clip drawing to the path's shape.
          if (args[0] is RectangleF rectangle)
            clip = transform.TransformRectangle(rectangle);
          return null;
        case "ResetClip":
          clip = Values.TryGetValue("Image", out var image) ? new RectangleF(((Bitmap)image).Size) : RectangleF.Empty;
          return null;
      }
      return base.Call(name, method, args);
    }
  }
}
