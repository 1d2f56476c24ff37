/*
 * Shows an editable list of custom documentation folders as stacked 28-pixel rows, followed by a
 * plus button and a hint line. Each row has an enable toggle, the folder text, a browse button and
 * a delete button. Mouse moves set a (row, element) hover pair that drawing uses to highlight one
 * button, mouse down acts on the add button or the row part under the cursor, and dwell shows
 * tooltips. Layout runs at the start of every paint and assigns each entry's Bounds and AddRegion,
 * so hit-testing uses the rectangles from the last paint. Edits stay in List until UpdateSettings
 * writes them to Folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Point = Eto.Drawing.Point;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Documentation
{
  internal sealed class CustomFolderList : FlexControl
  {
    public CustomFolderList(IEnumerable<(string folder, bool enabled)> list)
    {
      // A null list yields an empty control rather than an exception.
      List = new();
      if (list is not null)
      {
        foreach (var f in list)
        {
          var (folder, enabled) = f;
          List.Add(new FolderEntry
          { Folder = folder, Enabled = enabled });
        }
      }
      Height = IdealHeight;
      AllowScrollGesture = false;

      Draw += DrawHandler;
      MouseDown += MouseDownHandler;
      MouseDwell += MouseDwellHandler;
      MouseMove += (_, e) =>
        {
          // The hit area is AddRegion adjusted by 5 pixels, the same area the dwell tooltip uses,
          // and 1 means hovered.
          float x = AddRegion.AdjustSides(5).Contains(e.Location) ? 1 : 0;
          // Only a changed target is pushed into the animation and triggers a repaint, so ordinary
          // mouse moves don't repaint.
          if (_uxAdd.Value1 != x)
          {
            _uxAdd += x;
            Invalidate();
          }

          // Element codes are 0 toggle, 1 text, 2 browse, 3 delete and -1 elsewhere in the row;
          // with any button held, hover falls through to (-1, -1).
          if (e.Buttons == 0)
          {
            for (int i = 0; i < List.Count; i++)
            {
              if (List[i].Bounds.Contains(e.Location))
              {
                if (List[i].CheckBox.Contains(e.Location))
                  Hover = (i, 0);
                else if (List[i].TextBox.Contains(e.Location))
                  Hover = (i, 1);
                else if (List[i].BrowseBox.Contains(e.Location))
                  Hover = (i, 2);
                else if (List[i].DeleteBox.Contains(e.Location))
                  Hover = (i, 3);
                else
                  Hover = (i, -1);

                return;
              }
            }
          }

          Hover = (-1, -1);
        };
      MouseLeave += (_, _) => Hover = (-1, -1);
      Hover = (-1, -1);
    }

    public List<FolderEntry> List { get; }
    /// <summary>
    /// Removes every folder currently in the documentation folder set, then adds each List entry in
    /// order with its enabled flag.
    /// </summary>
    public void UpdateSettings()
    {
      foreach (var (folder, _) in Folders.DocumentationCustomFolderSet)
        Folders.RemoveCustomDocumentationFolder(folder);

      foreach (var entry in List)
        Folders.AddCustomDocumentationFolder(entry.Folder, entry.Enabled);
    }

    private Rectangle AddRegion { get; set; }

    /// <summary>
    /// A Scrollable parent taller than the ideal height stretches the control so the grid lines
    /// fill the visible area.
    /// </summary>
    private void Layout()
    {
      int h = IdealHeight;
      if (Parent is Scrollable scrollable)
      {
        if (h < scrollable.ClientSize.Height)
          h = scrollable.ClientSize.Height;
      }
      if (Height != h)
        Height = h;

      int top = 0;
      foreach (var entry in List)
      {
        entry.Bounds = new Rectangle(0, top, Width, 28);
        top = entry.Bounds.Bottom;
      }

      // The add button is 17x17, centred horizontally and one row height below the last entry's
      // bottom.
      AddRegion = Rectangle.FromCenter(new Point((Width) / 2, top + 28), new Size(17, 17));
    }

    /// <summary>
    /// With n entries, (n+3)*28 ends exactly at the hint row's bottom: the add centre sits at
    /// 28n+28 and the hint spans 28n+56 to 28n+84.
    /// </summary>
    private int IdealHeight => (List.Count + 3) * 28;

    private (int item, int element) Hover
    {
      get => (_hoverItem, _hoverElement);
      // Repaints only when the pair changes.
      set
      {
        if (value.item != _hoverItem || value.element != _hoverElement)
        {
          _hoverItem = value.item;
          _hoverElement = value.element;
          Invalidate();
        }
      }
    }

    private void MouseDownHandler(object? sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        // Hover is cleared first so no highlight lingers behind a modal dialog.
        Hover = (-1, -1);
        if (AddRegion.Contains(e.Location))
        {
          var dialog = new SelectFolderDialog
          {
            Title = "Folder with Documentation Content"
          };

          if (dialog.ShowDialog(this) == DialogResult.Ok)
          {
            foreach (var entry in List)
            {
              // An exact, case-sensitive path match means the folder is already listed, and the
              // click is ignored.
              if (string.Equals(dialog.Directory, entry.Folder, StringComparison.InvariantCulture))
                return;
            }

            var fentry = new FolderEntry { Folder = dialog.Directory, Enabled = true };
            List.Add(fentry);
            // The add click then falls through to the row loop, but AddRegion lies below all rows,
            // so no row matches.
            Height = IdealHeight;
            Invalidate();
          }
        }

        foreach (var entry in List)
        {
          if (entry.Bounds.Contains(e.Location))
          {
            if (entry.CheckBox.Contains(e.Location))
            {
              // Clicks on the text area match the row but do nothing.
              entry.Enabled = !entry.Enabled;
              Invalidate();
            }
            else if (entry.BrowseBox.Contains(e.Location))
            {
              var dialog = new SelectFolderDialog
              {
                Title = "Pick a different folder",
                Directory = entry.Folder
              };
              if (dialog.ShowDialog(this) == DialogResult.Ok)
                entry.Folder = dialog.Directory;

              Invalidate();
            }
            else if (entry.DeleteBox.Contains(e.Location))
            {
              // Returning right after Remove keeps the foreach from continuing over the modified
              // list; the next paint's Layout shrinks Height.
              List.Remove(entry);
              Invalidate();
            }

            return;
          }
        }
      }
    }

    private void MouseDwellHandler(object? sender, MouseDwellEventArgs e)
    {
      if (AddRegion.AdjustSides(5).Contains(e.ControlPoint))
      {
        UI.Tooltip.Frame.Show(null, "Add Folder", "Click to add another folder containing custom documentation content.");
        return;
      }

      // Rows are checked in order and the first matching button's tooltip wins; points outside
      // every button show nothing.
      foreach (var entry in List)
      {
        if (entry.CheckBox.Contains(e.ControlPoint))
        {
          UI.Tooltip.Frame.Show(null, "Toggle Folder", "Toggle the inclusion of this folder.");
          return;
        }
        else if (entry.BrowseBox.Contains(e.ControlPoint))
        {
          UI.Tooltip.Frame.Show(_folderIcon, "Change Folder", "Select a different location.");
          return;
        }
        else if (entry.DeleteBox.Contains(e.ControlPoint))
        {
          UI.Tooltip.Frame.Show(null, "Delete Folder", "Remove this folder from the custom documentation content list.");
          return;
        }
      }
    }

    private void DrawHandler(object? sender, ControlDrawEventArgs e)
    {
      // Layout comes first so Bounds reflect the current Width and entry count before anything is
      // drawn or hit-tested.
      Layout();
      var g = e.Graphics.Control;
      g.Clear(OsColours.WindowBackground);
      DrawGrid(g);
      for (int i = 0; i < List.Count; i++)
        DrawEntry(g, List[i], Hover.item == i ? Hover.element : -1);

      DrawAdd(e.Graphics.ControlContext);
      DrawInstruction(e.Graphics.Control);

    }

    private void DrawGrid(Graphics graphics)
    {
      Color c = SystemColors.ControlText.WithA(.3f);
      // Draws a separator every 28 pixels down the full height, covering the add and hint rows
      // too.
      for (int x = 28; x < Height; x += 28)
        graphics.DrawLine(c, 0, x, Width, x);
    }

    /// <summary>
    /// hoverElement is -1 for rows that are not hovered, so they draw with plain colours.
    /// </summary>
    private void DrawEntry(Graphics graphics, FolderEntry entry, int hoverElement)
    {
      Color background = OsColours.WindowBackground;
      Color text = SystemColors.ControlText;

      Color box_fill = background;
      Color box_line = text;
      if (hoverElement == 0)
      {
        box_fill = OpenColor.Blue2;
        box_line = OpenColor.Blue9;
        using (var path = entry.CheckBox.AdjustSides(-2).ToRoundedRectangle(2))
        {
          graphics.FillPath(box_fill, path);
          graphics.DrawPath(box_line, path);
        }
      }
      // The solid 6-pixel dot means enabled; when disabled, a 4-pixel dot in the fill colour
      // punches a hole, leaving a ring on either plain or highlighted background.
      graphics.FillCircle(box_line, new CircleF(entry.CheckBox.Center, 6));
      if (!entry.Enabled)
        graphics.FillCircle(box_fill, new CircleF(entry.CheckBox.Center, 4));

      box_fill = background;
      box_line = text;
      if (hoverElement == 2)
      {
        box_fill = OpenColor.Blue2;
        box_line = OpenColor.Blue9;
        using (var path = entry.BrowseBox.AdjustSides(-2).ToRoundedRectangle(2))
        {
          graphics.FillPath(box_fill, path);
          graphics.DrawPath(box_line, path);
        }
      }
      // The icon is drawn 2 pixels inside the browse box, on the same fill used for the hover
      // highlight.
      var context = new IconContext(Eto.Drawing.Context.CreateFromGraphics(graphics, box_fill), entry.BrowseBox.AdjustSides(-2), box_fill);
      _folderIcon.Draw(context);

      box_fill = background;
      box_line = text;
      if (hoverElement == 3)
      {
        box_fill = OpenColor.Red2;
        box_line = OpenColor.Red9;
        using (var path = entry.DeleteBox.AdjustSides(-2).ToRoundedRectangle(2))
        {
          graphics.FillPath(box_fill, path);
          graphics.DrawPath(box_line, path);
        }
      }
      using (var pen = new Pen(box_line, 3))
      {
        // Two 3-pixel strokes from -4 to +4 around the centre form an 8x8 cross.
        graphics.DrawLine(pen, entry.DeleteBox.Center.Move(-4, -4), entry.DeleteBox.Center.Move(4, 4));
        graphics.DrawLine(pen, entry.DeleteBox.Center.Move(-4, 4), entry.DeleteBox.Center.Move(4, -4));
      }

      // Disabled folders draw their text at half alpha.
      var folder_color = entry.Enabled
        ? text
        : text.WithA(.5f);
      graphics.DrawTextInFrame(OsFonts.Label(), folder_color, entry.Folder, entry.TextBox.AdjustSides(-5, -4), TextAlignment.Left);
    }

    private void DrawAdd(Context context)
    {
      // ani eases between 0 and 1 as the hover target changes.
      float ani = context.Animate(_uxAdd);

      // At ani 1 each side grows by 4, turning the 17-pixel square into 25; the plus arms grow
      // from 4 to 6 and the pen from 3 to 4.
      var r = ((RectangleF)AddRegion).AdjustSides(ani * 4);
      using (var path = r.ToRoundedRectangle(2))
      {
        context.Graphics.FillPath(SystemColors.ControlText, path);
      }

      using (var pen = new Pen(OsColours.WindowBackground, 3 + ani))
      {
        float level = 4 + 2 * ani;
        context.Graphics.DrawLine(pen, r.Center.Move(-level, 0), r.Center.Move(level, 0));
        context.Graphics.DrawLine(pen, r.Center.Move(0, -level), r.Center.Move(0, level));
      }
    }

    private void DrawInstruction(Graphics graphics)
    {
      int y = AddRegion.Center.Y;
      // One row below the add centre; for two entries that is y 112 to 140, the control's ideal
      // height.
      var r = new Rectangle(0, y + 28, Width, 28)
        .AdjustSides(-2);
      graphics.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal, FontStyle.Italic), SystemColors.ControlText.WithA(.4f), "Enter to accept, Esc to cancel", r, TextAlignment.Center);
    }

    /// <summary>
    /// Starts finished at 0, the not-hovered state.
    /// </summary>
    private Animated<float> _uxAdd = Animators.Finished(0F, Duration.Normal, Motion.Bounce);
    private int _hoverItem;
    private int _hoverElement;
    private readonly IIcon _folderIcon = AbstractIcon.FromName(@"ReferenceCluster");

    /// <summary>
    /// Sub-rectangles are recomputed from Bounds on each access, so they follow Layout
    /// automatically; each button is a square one row high.
    /// </summary>
    public sealed class FolderEntry
    {
      public bool Enabled { get; set; }
      public string? Folder { get; set; }
      public Rectangle Bounds { get; set; }

      public Rectangle CheckBox
      {
        get
        {
          var r = Bounds;
          r.Width = r.Height;
          return r;
        }
      }

      public Rectangle BrowseBox
      {
        get
        {
          var r = Bounds;
          // For a 300-wide, 28-high row, browse spans x 244 to 272, delete 272 to 300 and the
          // toggle 0 to 28.
          r.X = r.Right - 2 * r.Height;
          r.Width = r.Height;
          return r;
        }
      }

      public Rectangle DeleteBox
      {
        get
        {
          var r = Bounds;
          r.X = r.Right - 1 * r.Height;
          r.Width = r.Height;
          return r;
        }
      }

      public Rectangle TextBox
      {
        get
        {
          var r = Bounds;
          // Trims one row height from the left and two from the right, leaving x 28 to 244 in the
          // example row.
          r = r.AdjustSides(-r.Height, 0, -2 * r.Height, 0);
          return r;
        }
      }
    }
  }
}
