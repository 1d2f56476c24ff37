/*
 * Previews an icon on a pannable, zoomable canvas and can export a vector icon to disk or to
 * generated C# source. The constructor wires the draw handler and can add floating Save and C#
 * buttons, whose click handlers act only when the current icon is a VectorIcon. Setting Icon shows
 * or hides the C# button and repaints, and setting IconSize animates the view to the new icon
 * area. Each paint draws a contrast grid first, then a dashed outline of the icon area, then the
 * icon itself in content coordinates.
 */
using System;
using System.IO;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using GrasshopperIO;
using Rhino;

namespace Grasshopper.UI.Icon.Vector
{
  public class IconVectorPreviewControl : FlexControl
  {
    private IIcon _icon;
    private Size _size;

    public IconVectorPreviewControl(bool exportToFile, bool exportToCs)
    {
      base.Draw += OnDraw;
      base.AllowZoom = true;
      base.AllowPan = true;

      Projection.SetZoom(8.0f);
      _size = new Size(24, 24);

      if (exportToFile)
      {
        var save = StandardIcons.Arrow(null, StandardIcons.ArrowDirection.S);
        base.FloatingButtons.Add(FloatingPosition.TopRight, "Save", "Save the current icon to a *.ghicon file.", Colors.Crimson, save, SaveFileButtonClick, null, null);
      }
      if (exportToCs)
      {
        var mesh = StandardIcons.Text("C#", (Kel)SpecialColour.Foreground, 0.8f, true, false);
        base.FloatingButtons.Add(FloatingPosition.TopRight, "C#", "Export as C# code.", Colors.Crimson, mesh, ExportCodeButtonClick, null, null);
      }
    }

    #region Inputs and Outputs

    public IIcon Icon
    {
      get => _icon;
      set
      {
        if (_icon == value)
          return;
        _icon = value;

        // Hide the Export Code button when we're not using a VectorIcon.
        if (Icon is VectorIcon)
          FloatingButtons.Show("C#");
        else
          FloatingButtons.Hide("C#");
        
        // Invalidate
        Invalidate();
      }
    }

    public Size IconSize
    {
      get => _size;
      set
      {
        if (_size == value)
          return;
        _size = value;

        // The target view is the icon area starting at the content origin, for example 0,0 to
        // 24,24 at the default size, widened with AdjustSides(5) before the animated navigation.
        var viewport = new RectangleF(0.0f, 0.0f, value.Width, value.Height);
        viewport.AdjustSides(5.0f);
        Navigate(viewport, (0.1f, 100.0f), Duration.Normal);
        Invalidate();
      }
    }

    #endregion

    /// <summary>
    /// Trigger when the user clicks the save button. Opens a file dialog where the user can store the icon.
    /// </summary>
    private Response SaveFileButtonClick(FloatingButton sender, MouseEventArgs e)
    {
      if (!(Icon is VectorIcon icon))
        return Response.Handled;

      // Any exception below, whether from the dialog or from the file writes, is logged rather
      // than propagated.
      try
      {
        var dialog = new SaveFileDialog
        {
          FileName = Path.GetFileNameWithoutExtension(RhinoDoc.ActiveDoc.Name),
          Title = "Save Icon as a separate file"
        };
        // The branches below depend on this filter order: 0 is ghicon, 1 is SVG, 2 and 3 are
        // iconset without and with shadows, and 4 to 7 are PNG at 1x, 2x, 4x and 8x.
        dialog.Filters.Add(new FileFilter("Grasshopper Icon", ".ghicon"));
        dialog.Filters.Add(new FileFilter("Scalable Vector Graphics", ".svg"));
        dialog.Filters.Add(new FileFilter("OSX Icon Set", ".iconset"));
        dialog.Filters.Add(new FileFilter("OSX Icons + Shadows", ".iconset"));
        dialog.Filters.Add(new FileFilter("Image (100%)", ".png"));
        dialog.Filters.Add(new FileFilter("Image (200%)", ".png"));
        dialog.Filters.Add(new FileFilter("Image (400%)", ".png"));
        dialog.Filters.Add(new FileFilter("Image (800%)", ".png"));

        if (dialog.ShowDialog(ParentWindow) == DialogResult.Ok)
        {
          if (dialog.CurrentFilterIndex == 0)
            IO.WriteStorableToFile(icon, dialog.FileName);
          
          else if (dialog.CurrentFilterIndex == 1)
            File.WriteAllText(dialog.FileName, icon.ToSvgXml());
          
          else if (dialog.CurrentFilterIndex is 2 or 3)
          {
            // The iconset ignores the chosen file name and writes into an icon.iconset folder in
            // the chosen directory. A directory D becomes D/icon.iconset/, and the separator is
            // added only when it is missing.
            var separator = Path.DirectorySeparatorChar;
            var root = dialog.Directory.LocalPath;
            if (!root.EndsWith(separator.ToString()))
              root += separator.ToString();
            root = root + "icon.iconset" + separator;

            if (!Directory.Exists(root))
              Directory.CreateDirectory(root);

            // Generate all icon files on a baseline 1x scaling factor:
            var singleSizes = new[] { 16, 32, 64, 128, 256, 512, 1024 };
            // then duplicate all except 16x16:
            var doubleSizes = new[] { 32, 64, 256, 512, 1024 };
            foreach (var size in singleSizes)
            {
              using (var bitmap = ToBitmap(icon, size, dialog.CurrentFilterIndex == 3))
                bitmap.Save($"{root}icon_{size}x{size}@1x.png", ImageFormat.Png);
            }
            foreach (var size in doubleSizes)
            {
              using (var bitmap = ToBitmap(icon, 2 * size, dialog.CurrentFilterIndex == 3))
                bitmap.Save($"{root}icon_{size}x{size}@2x.png", ImageFormat.Png);
            }
          }

          else if (dialog.CurrentFilterIndex is 4 or 5 or 6 or 7)
          {
            // Index 4 gives factor 1, 5 gives 2, 6 gives 4 and 7 gives 8, so a 24x24 icon saved at
            // index 6 comes out at 96x96.
            var factor = 1 << (dialog.CurrentFilterIndex - 4);
            var size = icon.Size * factor;
            // Alpha is zero, so the background is fully transparent even though its colour
            // channels are grey.
            var grey = new Color(0.9f, 0.9f, 0.9f, 0.0f);
            icon.DrawToBitmap(size, 0, grey).Save(dialog.FileName);
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "IconVectorPreviewControl.SaveFileButtonClick()");
      }

      return Response.Handled;
    }

    /// <summary>
    /// Renders a square bitmap of the given pixel size. With dropShadow, it blends a blurred,
    /// darkened copy of the icon under the non-opaque pixels, then returns the original bitmap
    /// modified in place.
    /// </summary>
    private static Bitmap ToBitmap(VectorIcon icon, int size, bool dropShadow)
    {
      var bitmap = icon.DrawToBitmap(new Size(size, size), 0, new Color(0.9f, 0.9f, 0.9f, 0.0f));
      if (!dropShadow)
        return bitmap;

      // Duplicate the bitmap, and improvise a drop shadow on it.
      using var shadow = bitmap.Clone();
      using (var source = bitmap.Lock())
      using (var target = shadow.Lock())
      {
        // Establish the shadow pixels:
        for (var x = 0; x < shadow.Width; x++)
        {
          for (var y = 0; y < shadow.Height; y++)
          {
            var pixel = target.GetPixel(x, y);
            // Each shadow pixel becomes black with a quarter of the icon's alpha, so an opaque
            // pixel becomes 0.25 alpha and a transparent pixel stays clear.
            pixel = new Color(0.0f, 0.0f, 0.0f, 0.25f * pixel.A);
            target.SetPixel(x, y, pixel);
          }
        }

        // Blur the shadow a bit:
        var sigma = size / 12;
        var shift = sigma / 2;
        target.Blur(BlurProfile.Gaussian, sigma, sigma, 1);

        // Draw the main bitmap atop the shadow bitmap, with the shadow shifted downwards a bit:
        for (var x = 0; x < shadow.Width; x++)
        {
          for (var y = 0; y < shadow.Height; y++)
          {
            var c1 = source.GetPixel(x, y);
            // Fully opaque icon pixels are kept unchanged. The top shift rows are skipped because
            // the shadow is read from shift rows above, which would be a negative row there.
            if (c1.A >= 1.0f || y < shift)
              continue;
            var c0 = target.GetPixel(x, y - shift);
            c1 = c0.Composite(c1);
            source.SetPixel(x, y, c1);
          }
        }
      }

      return bitmap;
    }

    /// <summary>
    /// Trigger when the user clicks the export code button. Opens up the PreviewCode console and fills it with the
    /// generated code for code duplication.
    /// </summary>
    private Response ExportCodeButtonClick(FloatingButton sender, MouseEventArgs e)
    {
      var doc = RhinoDoc.ActiveDoc;
      // Without an active document the click is consumed and no code window opens.
      if (doc == null)
        return Response.Handled;
      if (Icon is not VectorIcon icon)
        return Response.Ignored;

      var docName = doc.Name ?? "Unnamed";
      // The generated method is named after the document, so Bracket.3dm yields a method named
      // Bracket, and a document without a name yields Unnamed.
      var csCode = icon.GenerateCsCode("MyIcons", "CustomIcons", docName.Replace(".3dm", string.Empty));

      var form = IconCodeEditorControl.ShowForm(null);
      form.Code = csCode;

      return Response.Handled;
    }

    /// <summary>
    /// Raised when the Flex Container's displaying area needs to be drawn.
    /// </summary>
    /// <param name="sender">Sender of the event.</param>
    /// <param name="e">Event node.</param>
    private void OnDraw(object sender, ControlDrawEventArgs e)
    {
      #region 1. Draw Grids

      var gridX = Grid.LineStyle.Default;
      var gridY = Grid.LineStyle.Default;

      gridX = gridX.WithColours(BackgroundColor.Contrast(0.2f), BackgroundColor.Contrast(0.2f));
      gridY = gridY.WithColours(BackgroundColor.Contrast(0.2f), BackgroundColor.Contrast(0.2f));

      gridX = gridX.WithFrequency(4);
      gridY = gridY.WithFrequency(4);
      var markStyle = Grid.MarkStyle.Default;

      var grid = new Grid.OrthoGrid(Grid.AxisStyle.DefaultX, Grid.AxisStyle.DefaultY, gridX, gridY, markStyle);
      var origin = Projection.Origin;
      var spacing = new SizeF(Projection.Zoom, Projection.Zoom);
      grid.Setup(InnerBounds, origin, spacing);
      grid.Draw(e.Graphics.ControlContext, Grid.GridElements.Axes | Grid.GridElements.Lines);

      #endregion

      #region 2. Draw Icon

      if (Icon is { } icon)
      {
        var size = _size;
        var bounds = new Rectangle(new Point(0, 0), size);
        using (var pen = new Pen(BackgroundColor.Contrast(0.8f), 1.0f))
        {
          // The icon rectangle is mapped from content to control pixels. Only its bottom and right
          // edges are drawn, as a dashed polyline with 3-pixel dashes and gaps.
          var mapped = Map(bounds, CoordinateSystem.Content, CoordinateSystem.Control);
          var points = new []{mapped.BottomLeft, mapped.BottomRight, mapped.TopRight};
          pen.SetDash(new float[] { 3.0f, 3.0f});
          e.Graphics.ControlContext.Graphics.DrawLines(pen, points);
        }

        // The icon is drawn through the content context, so it pans and zooms with the grid, while
        // the outline above is drawn in control space.
        var context = new IconContext(e.Graphics.ContentContext, bounds, BackgroundColor);
        icon.Draw(context);
      }

      #endregion
    }
  }
}
