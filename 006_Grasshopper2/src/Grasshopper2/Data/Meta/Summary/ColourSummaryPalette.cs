/*
 * Turns a colour summary entry into parallel arrays of colours, names and swatch rectangles, with
 * colours and names reordered by the index map that sorting their luminances produces. Layout must
 * run before Draw. Layout fills Boxes with a flowing grid of squares that starts after a first-row
 * offset. Draw fills and outlines each box after shifting it into the frame, and stops once boxes
 * leave the frame vertically or become too flat.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Types.Colour;
using MathNet.Numerics;
using System;

namespace Grasshopper2.Data.Meta.Summary {
  internal sealed class ColourSummaryPalette {

    public ColourSummaryPalette(ColourSummaryEntry entry) {

      int count = entry._colours.Count;
      var l = new float[count];
      this.Colours = new Color[count];
      this.Names = new string[count];
      this.Boxes = new Rectangle[count];

      int index = -1;
      foreach (var pair in entry._colours) {
        index++;
        this.Colours[index] = pair.Value;
        this.Names[index] = pair.Key;
        this.Boxes[index] = Rectangle.Empty;
        l[index] = pair.Value.GetLuminance();
      }

      // Boxes is not remapped because every entry is still Rectangle.Empty at this point.
      l.SortMap(out IndexMap map);
      this.Colours = map.Apply(this.Colours);
      this.Names = map.Apply(this.Names);
    }
    public Color[] Colours;
    public string[] Names;
    public Rectangle[] Boxes;

    public void Layout(Size frame, int size, float firstRowOffset) {

      firstRowOffset = (firstRowOffset + 0.5f * size).RoundToMultiple(size);
      int x = (int)firstRowOffset;
      int y = 0;
      // Each new row is one pixel shorter than the one before. With size 16, rows start at y 0, 17
      // and 33 and are 17, 16 and 15 high, so later rows taper towards nothing.
      int h = size + 1;

      for (int i = 0; i < this.Colours.Length; i++) {
        if (x > frame.Width - size) {
          x = 0;
          y += h;
          h = Math.Max(0, h - 1);
        }
        this.Boxes[i] = new Rectangle(x, y, size, h);
        x += size;
      }
    }

    public void Draw(Graphics graphics, Rectangle frame, Color edge) {

      using var penEdge = new Pen(edge, 1);
      using var penAccent = new Pen(edge.Contrast(0.8f), 1);

      for (int i = 0; i < this.Colours.Length; i++) {
        var box = this.Boxes[i].Move(frame.X, frame.Y);
        // Rows only move down, so the first box below the frame ends drawing, while a box past the
        // right edge is just skipped.
        if (box.Right > frame.Right) {
          continue;
        }
        if (box.Bottom > frame.Bottom) {
          return;
        }
        // Heights shrink row by row, so once a box is under two pixels high, no later box can be
        // taller.
        if (box.Height < 2) {
          return;
        }
        graphics.FillRectangle(this.Colours[i], box);
        graphics.DrawRectangle(penEdge, box);
      }
    }
  }
}
