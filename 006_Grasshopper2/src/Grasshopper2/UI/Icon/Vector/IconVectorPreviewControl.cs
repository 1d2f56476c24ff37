/*
 * Shows an IIcon on a pannable, zoomable canvas and can export a VectorIcon to several file
 * formats. Each repaint runs OnDraw, which draws a background grid and axes from the current
 * projection, then a dashed outline of the IconSize area, then the icon itself in content
 * coordinates. Changing Icon repaints the control, while changing IconSize or double-clicking
 * moves the camera through FocusOnIcon. When the constructor is asked to, it adds a Save floating
 * button whose handler picks the export format from the index of the chosen dialog filter.
 */
using System;
using System.IO;

using GrasshopperIO;

using Grasshopper2.Diagnostics;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

using Rhino;

using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Animation;

using Eto.Drawing;
using Eto.Forms;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.UI.Icon.Vector
{
  /// <summary>
  /// A control for displaying basic Vector icons.
  /// </summary>
  public class IconVectorPreviewControl : FlexControl
  {
    private IIcon _icon;
    private Size _size;

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    public IconVectorPreviewControl(bool exportToFile)
    {
      this.Draw += OnDraw;

      this.AllowZoom = true;
      this.AllowPan = true;

      // The view starts zoomed in 8 times, so a small icon near the content origin fills more of
      // the control.
      this.Projection.SetZoom(8f);
      // The outline and the icon's drawing bounds come from this size, not from the icon's own
      // size, until IconSize is set.
      _size = new Size(100, 100);

      this.MouseDoubleClick += (_, __) =>
        {
          var icon = this.Icon;
          if (icon == null) { return; }
          // Icons that are not VectorIcon have no stored size, so a 24 by 24 area is assumed, the
          // same fallback the parameterless FocusOnIcon uses.
          var size = new Size(24, 24);
          if (icon is VectorIcon vector) { size = vector.Size; }
          FocusOnIcon(size);
        };

      if (exportToFile)
      {
        var exportIcon = StandardIcons.Arrow(null, StandardIcons.ArrowDirection.S);
        FloatingButtons.Add(FloatingPosition.TopRight, "Save", "Save the current icon to a *.ghicon file.", Colors.Crimson, exportIcon, SaveFileButtonClick);
      }
    }

    /// <summary>
    /// Gets or sets the type of icon to display.
    /// </summary>
    public IIcon Icon
    {
      get => _icon;
      set
      {
        // Setting the same reference again skips the repaint.
        if (_icon == value) { return; }
        _icon = value;
        this.Invalidate();
      }
    }

    /// <summary>
    /// Size of the icon, in pixels.
    /// </summary>
    public Size IconSize
    {
      get => _size;
      set
      {
        if (_size == value) { return; }
        _size = value;
        FocusOnIcon(_size);
      }
    }

    /// <summary>
    /// Focus on the icon.
    /// Use this method to automatically size a camera to look at a vector icon.
    /// </summary>
    public void FocusOnIcon()
    {
      var icon = this.Icon;
      if (icon == null) { return; }

      if (icon is VectorIcon vector) { FocusOnIcon(vector.Size); }
      else { FocusOnIcon(new Size(24, 24)); }
    }

    /// <summary>
    /// Focus on the icon.
    /// Use this method to automatically size a camera to look at a vector icon of a given size.
    /// </summary>
    /// <param name="size">Referenced size of the icon.</param>
    public void FocusOnIcon(Size size)
    {
      // An empty size would give a degenerate target rectangle, so the camera is left where it is.
      if (size.IsEmpty) { return; }
      var bounds = new Rectangle(0, 0, size.Width, size.Height);
      bounds = bounds.AdjustSides(4);
      // The camera moves over a Normal duration to frame the icon rectangle, which has been
      // adjusted by 4 units on each side so it is not flush with the control edges.
      this.Navigate(bounds, (0.1f, 100f), Duration.Normal);
    }

    /// <summary>
    /// Saves the current *.ghicon to file.
    /// </summary>
    private Response SaveFileButtonClick(FloatingButton sender, MouseEventArgs e)
    {
      var vector = this.Icon as VectorIcon;
      // Only VectorIcon can be exported; other icons are ignored, and the click still counts as
      // handled.
      if (vector == null) { return Response.Handled; }

      try
      {
        var saveFileDialog = new SaveFileDialog()
        {
          FileName = System.IO.Path.GetFileNameWithoutExtension(RhinoDoc.ActiveDoc.Name),
          Title = "Save Icon as a separate file"
        };
        // The order of these filters matters, because the branches below switch on
        // CurrentFilterIndex. Inserting or moving a filter changes which export runs.
        saveFileDialog.Filters.Add(new FileFilter("Grasshopper Icon", ".ghicon"));
        saveFileDialog.Filters.Add(new FileFilter("Scalable Vector Graphics", ".svg"));
        saveFileDialog.Filters.Add(new FileFilter("OSX Icon Set", ".iconset"));
        saveFileDialog.Filters.Add(new FileFilter("OSX Icons + Shadows", ".iconset"));
        saveFileDialog.Filters.Add(new FileFilter("Image (100%)", ".png"));
        saveFileDialog.Filters.Add(new FileFilter("Image (200%)", ".png"));
        saveFileDialog.Filters.Add(new FileFilter("Image (400%)", ".png"));
        saveFileDialog.Filters.Add(new FileFilter("Image (800%)", ".png"));
        if (saveFileDialog.Show() == DialogResult.Ok)
        {
          // Any exception from the dialog or a writer is caught and logged below, so a failed
          // export never escapes the button handler.
          if (saveFileDialog.CurrentFilterIndex == 0)
          {
            IO.WriteStorableToFile(vector, saveFileDialog.FileName);
          }
          else if (saveFileDialog.CurrentFilterIndex == 1)
          {
            System.IO.File.WriteAllText(saveFileDialog.FileName, vector.ToSvgXml());
          }
          else if (saveFileDialog.CurrentFilterIndex == 2 || saveFileDialog.CurrentFilterIndex == 3)
          {
            char pathSeparator = Path.DirectorySeparatorChar;
            // Icon sets ignore the chosen file name and are written into an icon.iconset subfolder
            // of the chosen directory, which is created when it is missing.
            var outputDir = saveFileDialog.Directory.LocalPath;
            if (!outputDir.EndsWith(pathSeparator.ToString()))
              outputDir += pathSeparator.ToString();
            outputDir += $"icon.iconset{pathSeparator}";

            if (!Directory.Exists(outputDir))
              Directory.CreateDirectory(outputDir);

            var sizes = new int[] { 16, 32, 64, 128, 256, 512, 1024 };
            var retinaSizes = new int[] { 32, 64, 256, 512, 1024 }; // one extra due to 128x128@2x = 256x256
            foreach (var size in sizes)
            {
              using (var bitmap = ToBitmap(
                vector,
                size,
                saveFileDialog.CurrentFilterIndex == 3?true:false
                ))
              {
                bitmap.Save($"{outputDir}icon_{size}x{size}@1x.png", ImageFormat.Png);
              }
            }
            foreach (var size in retinaSizes)
            {
              using (var bitmap = ToBitmap(
                vector,
                size * 2,
                saveFileDialog.CurrentFilterIndex == 3?true:false
                ))
              {
                bitmap.Save($"{outputDir}icon_{size}x{size}@2x.png", ImageFormat.Png);
              }
            }
          }
          else if (saveFileDialog.CurrentFilterIndex == 4)
          {
            // PNG exports scale the icon's own size by 1, 2, 4 or 8 over a backdrop with zero
            // alpha.
            vector.DrawToBitmap(vector.Size, 0, new Color(0.9f, 0.9f, 0.9f, 0.0f)).Save(saveFileDialog.FileName);
          }
          else if (saveFileDialog.CurrentFilterIndex == 5)
          {
            vector.DrawToBitmap(vector.Size*2, 0, new Color(0.9f, 0.9f, 0.9f, 0.0f)).Save(saveFileDialog.FileName);
          }
          else if (saveFileDialog.CurrentFilterIndex == 6)
          {
            vector.DrawToBitmap(vector.Size*4, 0, new Color(0.9f, 0.9f, 0.9f, 0.0f)).Save(saveFileDialog.FileName);
          }
          else if (saveFileDialog.CurrentFilterIndex == 7)
          {
            vector.DrawToBitmap(vector.Size*8, 0, new Color(0.9f, 0.9f, 0.9f, 0.0f)).Save(saveFileDialog.FileName);
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "IconVectorPreviewControl.SaveFileButtonClick()");
      }

      return Response.Handled;
    }

    // Create a Bitmap of the given size and optionally draws a sold drop shadow below the icon.
    static Bitmap ToBitmap(VectorIcon icon, int size, bool dropShadow)
    {
      // The icon is drawn square at size by size pixels on a transparent backdrop, and this bitmap
      // is returned as is when no shadow is wanted.
      var bitmap = icon.DrawToBitmap(new Size(size, size), 0, new Color(0.9f, 0.9f, 0.9f, 0f));
      if (!dropShadow) { return bitmap; }

      // The clone becomes the shadow layer, so the icon's pixels in the original bitmap are read
      // and written separately from it.
      using (var shadowMap = bitmap.Clone())
      {
        using (var display = bitmap.Lock())
        {
          using (var shadow = shadowMap.Lock())
          {
            for (int x = 0; x < shadowMap.Width; ++x)
            {
              for (int y = 0; y < shadowMap.Height; ++y)
              {
                var pixel = shadow.GetPixel(x, y);
                // Every pixel turns black at a quarter of its alpha, so the shadow follows the
                // icon's silhouette.
                pixel = new Color(0, 0, 0, 0.25f * (float)(pixel.A));
                shadow.SetPixel(x, y, pixel);
              }
            }

            // Blur and offset grow with the bitmap. For size 256 the blur radius is 21 and the
            // offset is 10 pixels. For size 16 the radius is 1 and the offset is 0.
            int blurRadius = size / 12;
            int yOffset = blurRadius / 2;
            shadow.Blur(Imaging.Shaders.BlurProfileType.Gaussian, blurRadius, blurRadius, 1);

            for (int x = 0; x < shadowMap.Width; ++x)
            {
              for (int y = 0; y < shadowMap.Height; ++y)
              {
                var foreground = display.GetPixel(x, y);
                // Only pixels that are not fully opaque take shadow. Each is composited over the
                // shadow pixel yOffset rows above it, so the shadow appears shifted down. The
                // first yOffset rows get no shadow.
                if (foreground.A < 1f && y >= yOffset)
                {
                  var background = shadow.GetPixel(x, y - yOffset);
                  foreground = background.Composite(foreground);
                  display.SetPixel(x, y, foreground);
                }
              }
            }
          }
        }
      }
      return bitmap;
    }

    /// <summary>
    /// Custom draw event handler.
    /// </summary>
    private void OnDraw(object sender, ControlDrawEventArgs e)
    {
      // Nothing is drawn when the clip region is empty.
      if (e.Graphics.Content.ClipBounds.IsEmpty) { return; }

      if (!this.InnerBounds.IsEmpty)
      {
        Grid.LineStyle lines = Grid.LineStyle.Default;
        lines = lines.WithColours(this.BackgroundColor.Contrast(0.2f), this.BackgroundColor.Contrast(0.2f));
        lines = lines.WithFrequency(4);

        // The grid is built again on every repaint from the current background colour, with lines
        // every 4 units and contrasted against the background.
        var grid = new Grid.OrthoGrid
        (
          Grid.AxisStyle.DefaultX,
          Grid.AxisStyle.DefaultY,
          lines,
          lines,
          //default MarkStyle
          Grid.MarkStyle.Default
        );

        var c = Projection.Origin;
        var a = new SizeF(Projection.Zoom, Projection.Zoom);
        // Passing the projection's origin and zoom makes the grid pan and zoom with the content,
        // even though it is drawn in control coordinates.
        grid.Setup(this.InnerBounds, c, a);
        grid.Draw(e.Graphics.ControlContext, Grid.GridElements.Lines | Grid.GridElements.Axes);
      }

      var icon = this.Icon;
      if (icon != null)
      {
        var size = new Size(_size.Width, _size.Height);
        var bounds = new Rectangle(new Point(0, 0), size);
        IconContext context;
        using (Pen pen = new Pen(this.BackgroundColor.Contrast(0.8f), 1f))
        {
          var boundsF = this.Map(bounds, CoordinateSystem.Content, CoordinateSystem.Control);
          // Three points draw only the bottom and right edges of the icon area. The grid axes
          // already lie along the other two edges.
          var landmarks = new PointF[] { boundsF.BottomLeft, boundsF.BottomRight, boundsF.TopRight };
          pen.SetDash(3f, 3f);
          e.Graphics.ControlContext.Graphics.DrawLines(pen, landmarks);
        }

        // The icon is drawn last, so it sits on top of the grid. It is drawn in the content
        // context, so the projection places and scales it.
        context = new IconContext(e.Graphics.ContentContext, bounds, this.BackgroundColor);
        icon.Draw(context);
      }
    }
  }
}
