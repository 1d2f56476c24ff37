/*
 * Carries the name of a requested image to event handlers, one of which supplies a bitmap through
 * Fulfill. A null bitmap is ignored. A second non-null bitmap throws, so the first handler to
 * fulfil the request wins.
 */
using System;
using Eto.Drawing;

namespace Grasshopper2.Documentation
{
  public sealed class ImageRequestEventArgs : EventArgs
  {
    public ImageRequestEventArgs(string name)
    {
      Name = name ?? throw new ArgumentNullException(nameof(name));
    }

    public string Name { get; }

    internal Bitmap Image { get; private set; }

    public void Fulfill(Bitmap image)
    {
      if (image is null) return;

      if (Image is not null) throw new InvalidOperationException("The 'Fulfill()' method may only be called once.");

      Image = image;
    }
  }
}
