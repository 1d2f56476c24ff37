using DocumentationPlatform.Display;
using Eto.Drawing;
using Grasshopper2.Data;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Imaging;
using Grasshopper2.Parsing;
using Grasshopper2.SpecialObjects;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Constraints;
using Grasshopper2.Types.Constraints.Consol;
using Grasshopper2.UI.Skinning;
using GrasshopperIO;
using Newtonsoft.Json;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Text;

namespace Grasshopper2.Documentation
{
  /// <summary>
  /// Standardized wrappers for commonly used methods. By wrapping methods in
  /// this class, we gain robustness to failure and standard rendering options.
  /// </summary>
  static partial class Painter
  {
    #region Hot spots

    /// <summary>
    /// Analyse a single component preview and compute the hot spots
    /// of its input and output parameters.
    /// </summary>
    /// <param name="id">Id of the object in question.</param>
    /// <returns></returns>
    internal static ParameterHotSpot[] ObjectPreviewHotSpots(Guid id)
    {
      #region Forget about networks (hotspots are only relevant for a single node)

      ObjectProxy op = ObjectProxies.FindById(id);
      if (op is null) return null; // Can't find object to instantiate type!
      if (op.Emit(null) is not Components.Component co) return null; // Not a component!
      Skin skin = PreviewSkin ?? Skin.Current;
      int scale = PreviewScale;
      // Integer division, so the border is a third of the scaled ExampleBottom, rounded down.
      int border = ExampleBottom * scale / 3;

      #endregion

      #region Render node to bitmap

      IAttributes at = co.Attributes;
      at.Layout(skin.Shape);
      RectangleF bo = at.Bounds;
      int left = System.Convert.ToInt32(bo.Left);
      int top = System.Convert.ToInt32(bo.Top);
      int right = System.Convert.ToInt32(bo.Right);
      int bottom = System.Convert.ToInt32(bo.Bottom);
      // The bounds are rounded to whole units before scaling. For example, a width of 0 to 120 at
      // scale 2 with a border of 10 gives 120*2+20 = 260 pixels.
      int w = (right - left) * scale + (2 * border);
      int h = (bottom - top) * scale + (2 * border);
      // A degenerate layout yields no hot spots rather than an empty array.
      if (w <= 0 || h <= 0) return null;

      // Shift the pivot so that the laid-out bounds start at the origin, then lay out again. The
      // capsule and the parameter bounds read later are then in bitmap space, before scaling and
      // border.
      at.Pivot = new PointF(at.Pivot.X - left, at.Pivot.Y - top);
      at.Layout(skin.Shape);
      RectangleF capsule = at.Bounds;
      CornerRadii corners = skin.Shape.Corners;
      // Corner radii shrink with the form fade only when it is below 1. They are never enlarged.
      if (skin.Fades.Form < 1)
        corners = corners * skin.Fades.Form;
      float unit = scale / 4f;

      #endregion

      #region Create hot spots

      var spots = new List<ParameterHotSpot>();
      Components.ComponentParameters pars = co.Parameters;
      // The first flag is set only for the first parameter on a side and the second only for the
      // last. A single parameter gets both.
      for (int j = 0; j < pars.InputCount; j++)
        dho(pars.Input(j), "input", (j == 0), (j == pars.InputCount - 1));
      for (int j = 0; j < pars.OutputCount; j++)
        dho(pars.Output(j), "output", (j == 0), (j == pars.OutputCount - 1));

      #endregion

      return spots.ToArray();

      #region Subroutines

      void dho(Parameters.IParameter par, string name, bool btm, bool top)
      {
        var at = par.Attributes;
        // The parameter bounds in the pixel space of w and h (scaled, shifted by the border), as
        // fractions of the image size.
        var bounds = new System.Drawing.RectangleF(
          (at.Bounds.Left * scale + border) / w, (at.Bounds.Top * scale + border) / h,
          at.Bounds.Width * scale / w, at.Bounds.Height * scale / h);
        // The first parameter on a side takes the capsule's upper corner radius on that side, the
        // last its lower one.
        bool input = name == "input";
        float upper = btm ? (input ? corners.UpperLeft : corners.UpperRight) * scale : 0f;
        float lower = top ? (input ? corners.LowerLeft : corners.LowerRight) * scale : 0f;
        var radii = input ? (upper, 0f, 0f, lower) : (0f, upper, lower, 0f);
        spots.Add(new ParameterHotSpot(bounds, par.Nomen.Name, par.Nomen.Info, par.TypeAssistantWeak?.Name, name,
          par.Access.ToString(), par.Requirement.ToString(), radii));
      }

      #endregion
    }

    #endregion

    /// <summary>
    /// Create an icon for a command. These are hard-cut 64x64 images, rendered
    /// ahead of time because it is easier to generate them in a 2D paint program.
    /// </summary>
    /// <param name="c">Character to render.</param>
    /// <param name="path">File to save to.</param>
    /// <param name="apex">Colour of top-left of letter shape.</param>
    /// <param name="text">Colour of letter.</param>
    /// <returns>Success if true, unsuccessful if false.</returns>
    internal static bool PaintCharIcon(char c, string path, Color apex, Color text)
    {
      using (var bmp = new Bitmap(64, 64, PixelFormat.Format32bppRgba))
      {
        using (var gfx = new Graphics(bmp))
        {
          var bo = new RectangleF(0, 0, bmp.Width, bmp.Height);
          // The slab sits 6 pixels inside the 64x64 canvas. The text box sits a further 6 pixels
          // inside the slab.
          bo = bo.AdjustSides(-6);
          SlabF slab = new SlabF(bo, thickness: 3, 4);
          bo = bo.AdjustSides(-6);

          gfx.Clear(Colors.Transparent);
          // The icon shows the letter twice, upper case then lower case. Any non-letter shows "#?"
          // instead.
          string s = $"{char.ToUpper(c)}{char.ToLower(c)}";
          if (!char.IsLetter(c)) { s = "#?"; }

          Font f = StandardFonts.Sans(FontSize.Normal, FontStyle.Bold);
          SizeF m = f.MeasureString(s);
          // The font is scaled by the smaller of the two fit ratios so the text fits both ways.
          // For example, if the text box is twice the text width but only 1.5 times its height,
          // the size grows by 1.5.
          float x = bo.Width / m.Width;
          float y = bo.Height / m.Height;
          f = f.Resize(f.Size * Math.Min(y, x));

          gfx.DrawShape(slab, apex);
          gfx.DrawCenteredText(bo.Center, f, text, s);
        }

        bmp.Save(path);
      }

      return true;
    }

    /// <summary>
    /// Convert a descriptor string into a .png file containing a
    /// solid colour block representing any colour parsed from it.
    /// </summary>
    /// <param name="colourDescriptor"></param>
    /// <param name="path"></param>
    /// <returns>Success if true, unsuccessful if false.</returns>
    internal static bool PaintColourPreview(string colourDescriptor, string path)
    {
      var parse = Interpret.Colour(Fragments.Create(colourDescriptor, Fragmentation.Default), false);

      if (!parse.Success) { return false; }
      Color cl = parse.Value.ToEto();
      // Alpha is forced to 1 so parsed transparency never shows. The bitmap has no alpha channel
      // anyway.
      cl = cl.WithA(1);

      using (var bmp = new Bitmap(9, 9, PixelFormat.Format24bppRgb))
      {
        using (var bd = bmp.Lock())
        {
          for (int x = 0; x < bmp.Width; x++)
            for (int y = 0; y < bmp.Height; y++)
              bd.SetPixel(x, y, cl);
        }

        bmp.Save(path);
      }

      return true;
    }

    /// <summary>
    /// Convert a descriptor string into a .png file containing a
    /// solid colour gradient representing any gradient parsed from it.
    /// </summary>
    /// <param name="gradientDescriptor"></param>
    /// <param name="path"></param>
    /// <returns></returns>
    internal static bool PaintGradientPreview(string gradientDescriptor, string path)
    {
      var parse = Interpret.Gradient(Fragments.Create(gradientDescriptor, Fragmentation.Default));

      if (!parse.Success) { return false; }
      Gradient grad = parse.Value;
      int w = 50;
      int h = ExamplePadding;

      using (var bmp = new Bitmap(w, h, PixelFormat.Format24bppRgb))
      {
        using (var bd = bmp.Lock())
        {
          (double a, double b) = grad.ApparentDomain;
          for (int x = 0; x < bmp.Width; x++)
          {
            // t runs from 0 up to (w-1)/w and never reaches 1. With w = 50 the last column samples
            // 0.98 of the way from a to b.
            double t = (double)x / bmp.Width;
            t = a + t * (b - a);
            Color cl = grad.ColourAt(t);

            for (int y = 0; y < bmp.Height; y++)
              bd.SetPixel(x, y, cl);
          }
        }

        bmp.Save(path);
      }

      return true;
    }

    /// <summary>
    /// Create a preview path to heal a documentation graphic caption.
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    internal static bool PaintTableCaptionAnchor(string path)
    {
      using (var bmp = new Bitmap(1, 1, PixelFormat.Format32bppRgba))
      {
        // The image is a single pixel.
        bmp.SetPixel(0, 0, Color.FromArgb(100, 100, 100, 1));
        bmp.Save(path);
      }

      return true;
    }

    private static Guid[] ScribbleIdArray => new Guid[] { IO.GetIoId(typeof(ScribbleObject)) };

    /// <summary>
    /// Find a file with a given name, compute bounds and render an example.
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="path">Path to save example png</param>
    /// <param name="background">Background colour to use.</param>
    /// <param name="dropShadows">True to drop shadows on all objects.</param>
    /// <returns></returns>
    internal static bool PaintFilePreview(string fileName, string path, Color background, bool dropShadows)
    {
      #region Find and load file

      Document doc = FindAndLoadDocument(fileName, ScribbleIdArray, out Rectangle bounds);
      if (doc is null) return false;
      bool result = PaintFilePreview(doc, path, bounds, background, dropShadows);
      // The document is closed whether or not painting succeeded.
      doc.Close();
      return result;

      #endregion
    }

    /// <summary>
    /// Render a saved document to file.
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="path"></param>
    /// <param name="bounds"></param>
    /// <param name="background"></param>
    /// <param name="dropShadows"></param>
    /// <param name="skin"></param>
    /// <returns></returns>
    internal static bool PaintFilePreview(Document doc, string path, Rectangle bounds, Color background, bool dropShadows, Skin skin = null)
    {
      // Documents solve unless they opt out with SolveExample = false.
      bool solveExample = doc.CustomValues.Get("SolveExample", true);
      
      if (solveExample)
      {
        try
        {
          // A failing solution is ignored, so the example renders in whatever state it reached.
          doc.Solution.StartWait();
        }
        catch { }
      }

      #region Create bitmap from simulated screenshot

      skin ??= PreviewSkin ?? Skin.Current;

      // Width adds one ExampleBottom and the paint shifts right by half of it, which gives equal
      // side margins. Height adds two: one above the objects and one below them for notes.
      int w = ExampleScaling * (bounds.Width + ExampleBottom);
      int h = ExampleScaling * (bounds.Height + ExampleBottom + ExampleBottom); // For note space

      Action<Graphics> paint = gfx =>
      {
        gfx.Clear(background);
        gfx.TranslateTransform(-bounds.Left + ExampleBottom / 2, -bounds.Top + ExampleBottom);
        // Groups go under the wires and the wires under the other objects.
        var context = Eto.Drawing.Context.CreateFromGraphics(gfx, background);
        var attributes = doc.Objects.ObjectsAboveWires(false).Select(o => o.Attributes).ToArray();
        foreach (var group in doc.Objects.Groups)
          group.Attributes.Draw(context, skin);
        new UI.Canvas.WireRepository(doc).DrawWires(context, skin, bounds, bounds, attributes);
        foreach (var attribute in attributes)
          attribute.Draw(context, skin);
        ReportOverlaps(doc, path);
      };

      // The rasterizer is optional and may return null. It receives the scaling itself, so no
      // scale transform is applied on that path.
      Bitmap bmp = PreviewRasterizer?.Invoke(w, h, ExampleScaling, paint);

      // Without a rasterizer, or when it failed, draw into a plain bitmap.
      if (bmp is null)
      {
        bmp = new Bitmap(w, h, PixelFormat.Format32bppRgba);
        using (Graphics gfx = new Graphics(bmp))
        {
          // Only this fallback scales the graphics.
          gfx.ScaleTransform(ExampleScaling);
          paint(gfx);
        }
      }

      #endregion

      // Disposes the bitmap from either source.
      using (bmp)
      {
        #region Shade objects

        if (dropShadows)
        {
          // The shadow is computed from the finished image, so the background colour takes part in
          // it.
          using (var bda = bmp.Lock())
            bda.DropShadow(BitmapExtensionMethods.ShadowStyle.Wide, 0.35f, 0.95f, true);
        }

        #endregion

        bmp.Save(path);

        return true;
      }
    }

    private static void ReportOverlaps(Document doc, string path)
    {
      Action<string> report = OverlapReport;

      #region Check for inter-object overlap

      // Without a report sink the pairwise check is skipped entirely.
      if (report is null) return; // No report wired, skip the check.
      string name = System.IO.Path.GetFileName(path);
      IDocumentObject[] objs = doc.Objects.ObjectsAboveWires(false).ToArray();
      int issues = 0;
      for (int i = 0; i < objs.Length; i++)
      {
        // Starting at i+1 visits each unordered pair once.
        for (int j = i + 1; j < objs.Length; j++)
        {
          RectangleF bi = objs[i].Attributes.Bounds;
          RectangleF bj = objs[j].Attributes.Bounds;
          if (!bi.Intersects(bj)) continue;
          RectangleF isc = RectangleF.Intersect(bi, bj);
          // Overlaps thinner than one canvas unit, such as touching edges, are not reported.
          if (isc.Width < 1 || isc.Height < 1) continue;
          issues++;
          report(
            $"  OVERLAP {name}: '{objs[i].Nomen.Name}' x '{objs[j].Nomen.Name}' shares {isc.Width:F0}x{isc.Height:F0} canvas units");
        }
      }
      if (issues == 0)
        report($"  clean   {name} ({objs.Length} objects, no overlap)");

      #endregion
    }

    /// <summary>
    /// Find a file with a given name, compute bounds and collect the hot spots of its objects.
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="boxes">Normalized object boxes.</param>
    /// <param name="guids">Object type ids.</param>
    /// <param name="words">Object descriptions.</param>
    /// <returns></returns>
    internal static bool HotSpotFilePreview(string fileName, out RectangleF[] boxes, out Guid[] guids, out string[] words)
    {
      boxes = null;
      guids = null;
      words = null;

      #region Find and load file

      Document doc = FindAndLoadDocument(fileName, ScribbleIdArray, out Rectangle bounds);
      if (doc is null) return false;

      #endregion

      #region Create normalized range function

      // Padding is uneven, with 30 units at the bottom. The boxes are normalized against this
      // enlarged rectangle, not the bare object bounds.
      bounds = bounds.AdjustSides(ExamplePadding, ExamplePadding, ExamplePadding, 30);
      var ix = new Interval(bounds.Left, bounds.Right);
      var iy = new Interval(bounds.Top, bounds.Bottom);
      // This maps the left or top edge to 0 and the right or bottom edge to 1.
      float dx(float x) { return (float)ix.NormalizedParameterAt(x); }
      float dy(float y) { return (float)iy.NormalizedParameterAt(y); }

      #endregion

      #region Create arrays

      boxes = new RectangleF[doc.Objects.Count];
      guids = new Guid[doc.Objects.Count];
      words = new string[doc.Objects.Count];

      int i = 0;
      Guid id = default;
      foreach (var attr in doc.Objects.Attributes)
      {
        // Groups and objects without an IO id are skipped. This is why i can end below the object
        // count.
        if (attr.Owner is GroupObject) continue;
        if (IO.TryGetIoId(attr.Owner.GetType(), out id))
        {
          float l = dx(attr.Bounds.Left);
          float t = dy(attr.Bounds.Top);
          float r = dx(attr.Bounds.Right);
          float b = dy(attr.Bounds.Bottom);
          boxes[i] = RectangleF.FromSides(l, t, r, b);
          guids[i] = id;
          words[i] = ObjectProxies.Describe(id, NameDescription.QuotedWordCase, TypeDescription.NormalLowerCase, null);
          i++;
        }
      }

      // There may have been some filtering out of Unknowns.
      Array.Resize(ref guids, i);
      Array.Resize(ref boxes, i);
      Array.Resize(ref words, i);

      #endregion

      #region Sort arrays

      // Sort by X-value, then by Y-value.
      var vals = boxes.Convert(b => b.MiddleX * 100 + b.MiddleY);
      var index = new int[i];
      for (int j = 0; j < i; j++) index[j] = j;
      // Sorting the keys reorders the index array with them. The three arrays are then permuted
      // together so they stay aligned.
      Array.Sort(vals, index);
      var b2 = new RectangleF[i];
      var g2 = new Guid[i];
      var w2 = new string[i];
      for (int j = 0; j < i; j++)
      {
        b2[j] = boxes[index[j]];
        g2[j] = guids[index[j]];
        w2[j] = words[index[j]];
      }
      boxes = b2;
      guids = g2;
      words = w2;

      #endregion

      return true;
    }

    /// <summary>
    /// Find a file and load it. Remove filtered objects and compute the
    /// bounds of what remains.
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="omitFilter"></param>
    /// <returns></returns>
    private static Document FindAndLoadDocument(string fileName, Guid[] omitFilter, out Rectangle bounds)
    {
      bounds = default;

      /// STAGE 1: FIND FILE.
      string file = Docs.Database.FindFile(fileName);
      if (string.IsNullOrWhiteSpace(file))
        return null;

      /// STAGE 2: LOAD DOCUMENT INTO MEMORY         
      var io = new DocumentIO(null, false, false, false, true);
      bool r = io.Open(file, null, null);
      if (!r) return null;
      Document doc = io.Document;
      if (doc is null) return null;

      #region Filter out unwanted objects

      if (omitFilter != null)
      {
        // Ids are collected first, so the collection is not changed while it is being enumerated.
        var marked = new List<Guid>();
        foreach (var fo in doc.Objects.Forwards)
        {
          Guid id = IO.GetIoId(fo.GetType());
          if (omitFilter.Contains(id)) // Delete
            marked.Add(fo.InstanceId);
        }
        foreach (Guid id in marked)
          doc.Objects.Remove(id);
      }

      #endregion

      Skin skin = PreviewSkin ?? Skin.Current;
      // Every object must be laid out before AttributeBounds is meaningful.
      foreach (var at in doc.Objects.Attributes)
        at.Layout(skin.Shape);

      bounds = doc.Objects.AttributeBounds.ToRectangle();
      return doc;
    }

    /// <summary>
    /// Split text at a separator character, skipping empty entries.
    /// </summary>
    private static string[] SplitClean(string text, char splitter)
    {
      // Runs of separators, and leading or trailing ones, produce no empty entries. Empty text
      // gives an empty array.
      var list = new List<string>();
      var buffer = new StringBuilder();
      foreach (char c in text)
      {
        if (c == splitter)
        {
          if (buffer.Length > 0)
            list.Add(buffer.ToString());
          buffer.Clear();
        }
        else
          buffer.Append(c);
      }
      if (buffer.Length > 0)
        list.Add(buffer.ToString());
      return list.ToArray();
    }

    /// <summary>
    /// Render the colour stick diagram of a data tree topology descriptor.
    /// </summary>
    /// <param name="topology"></param>
    /// <param name="path"></param>
    /// <returns></returns>
    internal static bool PaintTreeDiagram(string topology, string path)
    {
      const int padding = 85;

      // '+' separates trees and '-' separates tokens within a tree.
      string[] split1 = SplitClean(topology, '+');
      VisualTreeNode[] nodes = new VisualTreeNode[split1.Length];
      string[] roots = new string[split1.Length];
      RectangleF[] boxes = new RectangleF[split1.Length];
      for (int i = 0; i < split1.Length; i++)
      {
        if (string.IsNullOrWhiteSpace(split1[i])) continue;

        string[] split2 = SplitClean(split1[i], '-');
        // A first token that does not start with a digit is taken as the root name and removed.
        if (!int.TryParse(split2[0].Substring(0, 1), out int _))
        {
          roots[i] = split2[0].Trim();
          split2 = split2.RemoveAt(0);
        }
        nodes[i] = VisualTreeNode.Root;

        Grasshopper2.Data.Path branch = Grasshopper2.Data.Path.Zero;
        // A path token sets the branch for the items after it until the next path. Items before
        // any path go to Path.Zero.
        foreach (string str in split2)
        {
          var path1 = Grasshopper2.Data.Path.TryParse("{" + str.Trim() + "}");
          if (path1.Success)
            branch = path1.Value;
          else if (str.Trim().ToLowerInvariant() == "null")
            nodes[i].Append(branch, Colors.White);
          else
          {
            var parse = Interpret.Colour(Fragments.Create(str, Fragmentation.Default), false);
            if (parse.Success)
              nodes[i].Append(branch, parse.Value.ToEto());
            else
            {
              // "N*colour" appends the colour N times. Any other unparsed token appends black.
              if (str.Contains('*') && int.TryParse(str.Split('*')[0], out int reps))
              {
                parse = Interpret.Colour(Fragments.Create(str.Split('*')[1], Fragmentation.Default), false);
                if (parse.Success)
                {
                  Color item = parse.Value.ToEto();
                  for (int j = 0; j < reps; j++)
                    nodes[i].Append(branch, item);
                  continue;
                }
              }
              nodes[i].Append(branch, Colors.Black);
            }
          }
        }

        // This first layout only measures width. Each tree is laid out again, centred, when drawn.
        boxes[i] = nodes[i].Layout(new PointF(0, 765), new PointF(0, 550), 150, 450);
      }

      // Width is the sum of the tree widths plus a padding before, between and after them. For
      // example, trees 200 and 300 wide give 500+3*85 = 755 pixels.
      using (var bmp = new Bitmap((int)boxes.SumTotal(r => r.Width) + (boxes.Length + 1) * padding, 850, PixelFormat.Format32bppRgba))
      {
        using (var gfx = new Graphics(bmp))
        {
          gfx.Clear(Colors.Transparent);
          var styling = new VisualTreeStyling
          {
            Background = OpenColor.Gray1,
            TextColour = OpenColor.Gray1,
            LabelColour = OpenColor.Gray9,
            BranchColour = Colors.Black.WithA(0.3f),
            TextSize = 16,
            TwigWidth = 4,
            BranchWidth = 6,
            LayerWidth = 1,
            DrawFruits = true,
            DrawLabels = true,
            DrawLayers = false,
          };

          int left = padding;
          for (int i = 0; i < nodes.Length; i++)
          {
            if (nodes[i] is null) continue;
            int right = left + (int)boxes[i].Width;
            int centre = (left + right) / 2;
            nodes[i].Layout(new PointF(centre, 765), new PointF(centre, 550), 150, 450);
            styling.RootName = roots[i];
            nodes[i].Draw(gfx, styling);
            left = right + padding;
          }
        }
        using (var bda = bmp.Lock())
          bda.DropShadow(BitmapExtensionMethods.ShadowStyle.Medium, 0.25f, 0.9f, true);
        bmp.Save(path);
      }
      return true;
    }

    /// <summary>
    /// Parse a short sketch-figure file and render it to a preview image.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="path"></param>
    /// <returns></returns>
    internal static bool PaintSketchFigure(string name, string path)
    {
      name = name.Trim();
      if (name.Length == 0) return false;
      // Names without an extension default to .txt.
      if (!System.IO.Path.HasExtension(name))
        name = $"{name}.txt";

      string file = Docs.Database.FindFile(name);
      if (string.IsNullOrWhiteSpace(file)) return false;

      string text = System.IO.File.ReadAllText(file);
      Sketch sketch = Sketch.Parse(text, out ImmutableArray<ParseProblem> problems);
      foreach (ParseProblem problem in problems)
        Logger.Add(Level.Warning, $"Sketch figure {name}: {SketchConventions.Describe(problem)}");
      SketchFigureScript script = SketchFigureScript.Parse(SketchFigures.ScriptOf(text));
      foreach (string problem in script.Problems)
        Logger.Add(Level.Warning, $"Sketch figure {name} script: {problem}");
      int scaling = ExampleScaling;
      // Both paths render the same frames; only the thread differs.
      Action<string> write = work => WriteSketchFigure(SketchFigureFrames.Solve(sketch, script), script, scaling, work);

      // A figure with nothing to animate is a single graphic, so it renders inline.
      // An animated one is rendered in the background.
      if (script.Motions.Length == 0)
      {
        write(path);
        return true;
      }
      return PaintInBackground(path, write);
    }

    /// <summary>
    /// Render a figure's frames to a preview: one frame as a bitmap, any more, as a
    /// looping animated png.
    /// </summary>
    internal static void WriteSketchFigure(SketchFigureFrames frames, SketchFigureScript script, int scaling, string path)
    {
      SketchView[] views = frames.Views(script.Size, SketchFigurePadding, SketchFigureFont,
        Colors.White, Colors.Black);

      // A single view is saved as a plain bitmap, not as a one-frame animation.
      if (views.Length == 1)
      {
        using Bitmap still = DrawSketchView(views[0], script.Size, scaling);
        still.Save(path);
        return;
      }

      using var encoder = new ApngEncoder(path);
      // Each timeline entry names a view index and its display time in hundredths of a second. A
      // view may appear more than once.
      foreach ((int frame, int hundredths) in frames.Timeline)
      {
        using Bitmap shown = DrawSketchView(views[frame], script.Size, scaling);
        encoder.AddFrame(shown, hundredths);
      }
      // Called before the encoder is disposed.
      encoder.Finish();
    }

    /// <summary>
    /// The label font of a sketch-figure preview.
    /// </summary>
    internal static Font SketchFigureFont =>
      OsFonts.Label(9f / StandardFonts.PixelsPerPoint);

    /// <summary>
    /// Draw one frame of a figure onto a transparent bitmap at the preview scale.
    /// </summary>
    internal static Bitmap DrawSketchView(SketchView view, Size size, int scaling)
    {
      int width = scaling * size.Width;
      int height = scaling * size.Height;
      Bitmap bmp = PreviewRasterizer?.Invoke(width, height, scaling, gfx =>
      {
        SketchPainter.Draw(Context.CreateFromGraphics(gfx, Colors.White), view, out _, out _);
      });
      // A rasterizer result is returned as is. Otherwise the view is drawn into a scaled fallback
      // bitmap.
      if (bmp is not null) return bmp;
      bmp = new Bitmap(width, height, PixelFormat.Format32bppRgba);
      using (var gfx = new Graphics(bmp))
      {
        gfx.ScaleTransform(scaling);
        SketchPainter.Draw(Context.CreateFromGraphics(gfx, Colors.White), view, out _, out _);
      }
      return bmp;
    }

    #region User tests

    #region Topology diagram

    [Painter("TopologicalDiagramValid")]
    private static void TopologicalDiagramValid(string path)
    {
      var td = new TopologyDiagram(100);

      td.DrawFaces();
      td.DrawLoops();
      td.DrawEdges();
      td.DrawVertices();
      // The graphics are disposed before saving so that all drawing is committed to the bitmap.
      td.Graphics.Dispose();

      td.Bitmap.Save(path);
      td.Bitmap.Dispose();
    }

    [Painter("TopologicalDiagramIndexingFault")]
    private static void TopologicalDiagramIndexingFault(string path)
    {
      var td = new TopologyDiagram(100);

      // Existing issues
      td.VertexFill[6] = Colors.Transparent;
      td.VertexText[6] = Colors.Transparent;
      td.VertexId[6] = string.Empty;

      // Indexing issues
      td.FaceFill[2] = Colors.Pink;
      td.FaceText[2] = Colors.Crimson;
      td.EdgeFill[7] = Colors.Crimson;
      td.EdgeFill[8] = Colors.Crimson;
      td.EdgeText[7] = Colors.Crimson;
      td.EdgeText[8] = Colors.Crimson;

      td.DrawFaces();
      td.DrawEdges();
      td.DrawVertices();

      // There is no valid vertex 6, since one edge is mis-indexed.
      var thickness = td.Thickness * 3;
      // Two crossed strokes centred on vertex 6, each reaching three thicknesses from it along
      // both axes.
      td.Graphics.DrawLine(Colors.Crimson, td.Thickness * 2, new LineF(td.Vertex(6) + new SizeF(-thickness, -thickness), td.Vertex(6) + new SizeF(thickness, thickness)));
      td.Graphics.DrawLine(Colors.Crimson, td.Thickness * 2, new LineF(td.Vertex(6) + new SizeF(thickness, -thickness), td.Vertex(6) + new SizeF(-thickness, thickness)));

      td.Graphics.Dispose();

      td.Bitmap.Save(path);
      td.Bitmap.Dispose();
    }

    [Painter("TopologicalDiagramNakedEdges")]
    private static void TopologicalDiagramNakedEdges(string path)
    {
      var td = new TopologyDiagram(100);

      for (int i = 0; i < td.EdgeFill.Length; i++)
      {
        // Edges 2 and 5 keep their default colours; every other edge is marked.
        switch (i)
        {
          case 2:
          case 5:
            continue;
        }
        td.EdgeFill[i] = Colors.Crimson;
        td.EdgeText[i] = Colors.Crimson;
      }

      td.VertexFill.SetAll(Colors.Crimson);
      td.VertexText.SetAll(Colors.Pink);

      td.DrawFaces();
      td.DrawEdges();
      td.DrawVertices();
      td.Graphics.Dispose();

      td.Bitmap.Save(path);
      td.Bitmap.Dispose();
    }

    #endregion

    #endregion
  }
}
