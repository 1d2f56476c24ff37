#if !NET7_0_OR_GREATER
#nullable enable
#endif

using System;
using System.Collections.Generic;
using Grasshopper.Extensions;
using Grasshopper.Properties;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.TabbedPanel;
using Eto.Drawing;
using Eto.Forms;
using System.Threading.Tasks;
using Grasshopper.Localisation;
using Grasshopper.Analytics;
using static Grasshopper.Maths;
using static System.Math;

namespace Grasshopper.UI.TabbedPanel
{
  internal sealed class DropDownContent : FlexControl
  {
    sealed class DropdownItem
    {
      public DropdownItem(DropDownContent host, CompositionItem item)
      {
        Host = host;
        Name = item.Nomen.Name;
        TranslateName();
        Item = item;

        RequiredWidth = (int)SystemFonts.Label().MeasureString(Name).Width;
        RequiredWidth += 4;        // Text margin
        RequiredWidth += 24;       // Icon
        RequiredWidth += 4;        // Text margin
        RequiredWidth += 4;        // Show an extra 4 pixels, because that's just how this thing looks better.
      }

      async Task<bool> TranslateName()
      {
        var language = Settings.PrimaryUiLanguage;
        if (language == Language.None)
          return false;

        if (Settings.TranslateObjects.Value is false)
          return false;

        var nameTask = Translation.Translate(Name, language);
        if (nameTask.IsCompleted)
          return ApplyTranslation();

        await nameTask;
        ApplyTranslation();
        Host.InvalidateSafe();
        return true;

        bool ApplyTranslation()
        {
          var result = nameTask.Result;
          if (string.IsNullOrWhiteSpace(result))
            return false;

          Name = result;
          return true;
        }
      }

      public bool MouseOver { get; set; }
      public Font Font { get; }
      public string Name { get; private set; }
      public int RequiredWidth { get; }
      public DropDownContent Host { get; }
      public CompositionItem Item { get; }
      public RectangleF Bounds { get; set; }

      public RectangleF IconBounds
      {
        get
        {
          RectangleF r = Bounds.AdjustSides(-2, -1);
          r.Width = 24;
          return r;
        }
      }

      public RectangleF NameBounds
      {
        get
        {
          RectangleF r = Bounds.AdjustSides(-2);
          r = r.AdjustSides(left: -26);
          return r;
        }
      }

      public void Draw(Graphics graphics, Color back, Color fore)
      {
        if (MouseOver)
          graphics.FillRectangle(back, Bounds);

        var context = new IconContext(Context.CreateFromGraphics(graphics), IconBounds, back);
        Item.Icon?.Draw(context);

        using (var text_brush = new SolidBrush(fore))
        {
          graphics.DrawTextInFrame(StandardFonts.Sans(), fore, Name, NameBounds, TextAlignment.Left);
        }
      }
    }

    DropdownItem? _downItem;
    readonly List<List<DropdownItem>> _layout = new List<List<DropdownItem>>();

    public DropDownContent(TabControl control, TabPanel panel)
    {
      Control = control;
      Panel = panel;

      CanFocus = false;
      AllowPan = false;
      AllowZoom = false;

      Draw += DrawHandler;
      MouseDown += MouseDownHandler;
      MouseMove += MouseMoveHandler;
      MouseUp += MouseUpHandler;
      MouseLeave += MouseLeaveHandler;
      MouseHover += HoverHandler;

      CreateItems();
      LayoutItems();
    }

    public TabPanel Panel { get; }
    public TabControl Control { get; }

    private DropdownItem? ItemUnderPoint(PointF point)
    {
      foreach (List<DropdownItem> column in _layout)
      {
        foreach (DropdownItem item in column)
        {
          if (item.Bounds.Contains(point))
            return item;
        }
      }
      return null;
    }

    void MouseDownHandler(object? sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
        _downItem = ItemUnderPoint(e.Location);
    }

    void MouseUpHandler(object? sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        if (!(_downItem is null))
          Control.RespondToItemClick?.Invoke(_downItem.Item.Id);
      }
      _downItem = null;

      ParentWindow.Close();
    }

    void MouseMoveHandler(object? sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.None)
      {
        // Highlight items under mouse.
        foreach (List<DropdownItem> column in _layout)
        {
          foreach (DropdownItem item in column)
          {
            bool hit = item.Bounds.Contains(e.Location);
            if (item.MouseOver != hit)
            {
              item.MouseOver = hit;
              Invalidate();
            }
          }
        }
      }

      if (e.Buttons == MouseButtons.Primary)
      {
        if (!(_downItem is null))
        {
          var data = Control.DragDropDataHandler?.Invoke(_downItem.Item.Id);
          if (!(data is null))
          {
            ParentWindow.Close();
            if (data.Image is null)
              Control.DoDragDrop(data, DragEffects.Link);
            else
            {
              var image = data.Image;
              var mouse = new PointF(image.Width / 2, image.Height / 2);
              Control.DoDragDrop(data, DragEffects.Link, image, mouse);
            }
          }
        }
      }      
    }

    void MouseLeaveHandler(object? sender, MouseEventArgs e)
    {
      foreach (List<DropdownItem> column in _layout)
      {
        foreach (DropdownItem item in column)
          item.MouseOver = false;
      }
      Invalidate();
    }

    void DrawHandler(object? sender, ControlDrawEventArgs e)
    {
      PaintLayout(e.Graphics.Control);
      PaintFraming(e.Graphics.Control);
    }

    void PaintLayout(Graphics graphics)
    {
      bool first_column = true;
      foreach (List<DropdownItem> column in _layout)
      {
        if (column.Count == 0)
          continue;

        if (first_column)
          first_column = false;
        else
        {
          float vrule = column[0].Bounds.Y - 3;
          using (var rule = new Pen(SystemColors.ControlText.WithA(0.3f), 1))
          {
            rule.SetDash(2, 2);
            graphics.DrawLine(rule, 0, vrule, ClientSize.Width, vrule);
          }
        }

        foreach (DropdownItem item in column)
        {
          Color back = (item.MouseOver) ? OpenColor.Blue2 : SystemColors.Control;
          Color fore = (item.MouseOver) ? OpenColor.Blue9 : SystemColors.ControlText;
          item.Draw(graphics, back, fore);
        }
      }
    }

    void PaintFraming(Graphics graphics)
    {
      var tone = SystemColors.ControlText;

      var back = new RectangleF(0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
      var head = new RectangleF(0, 0, back.Width, Layout.PanelBar);
      var corners = new CornerRadii(Layout.TabRadius, 0, Layout.TabRadius, 0);

      var path_border = back.ToRoundedRectangle(corners);
      var path_header = head.ToRoundedRectangle(corners);
      graphics.FillPath(tone, path_header);

      var text = Panel.BarBounds;
      text = Control.RectangleToScreen(text);
      text = RectangleFromScreen(text);
      text = text.Move(0, 2);

      using (graphics.SaveTransformState())
      {
        graphics.ScaleTransform(1, 1);
        using (var text_brush = new SolidBrush(SystemColors.Control))
        {
          graphics.DrawText(TabPanel.PanelFont, text_brush, text.AdjustSides(-2, 0), Panel.DisplayName, FormattedTextWrapMode.None, FormattedTextAlignment.Center, FormattedTextTrimming.CharacterEllipsis);
        }
      }

      using (var shadow = new LinearGradientBrush(tone.WithA(0.5f), tone.WithA(0.9f), head.TopLeft, head.BottomLeft))
      {
        graphics.FillPath(shadow, path_header);
      }

      graphics.DrawPath(tone, path_border);

      path_border.Dispose();
      path_header.Dispose();
    }

    void HoverHandler(object? sender, MouseHoverEventArgs e)
    {
      var item = ItemUnderPoint(e.ControlPoint)?.Item;
      if (item is null)
        return;

      TabControl.ShowItemTooltip(item);
    }

    private void CreateItems()
    {
      foreach (CompositionSlot slot in Panel.Section.Slots)
      {
        CompositionItem[] items = slot.Items;
        if (items.IsNullOrEmpty())
          continue;

        var column = new List<DropdownItem>();

        foreach (CompositionItem item in items)
        {
          if (!item.Visible)
            continue;

          column.Add(new DropdownItem(this, item));
        }

        if (column.Count > 0)
          _layout.Add(column);
      }
    }

    private void LayoutItems()
    {
      // Measure required width for the dropdown.
      int minW = (int)Panel.Bounds.Width + 1;

      var A = new MaximumSearch<int>();
      var B = new MaximumSearch<int>();

      var num_icons = 0;

      foreach (List<DropdownItem> column in _layout)
      {
        for (int i = 0; i < column.Count; i++)
        {
          num_icons++;
          if (i % 2 == 0)
            A.Consider(column[i].RequiredWidth, column[i].RequiredWidth);
          else
            B.Consider(column[i].RequiredWidth, column[i].RequiredWidth);
        }
      }

      if (!A.HasInstance)
        return;


      int reqA = A.Instance;
      int reqB = (B.HasInstance) ? B.Instance : 0;

      int reqU = Max(reqA, reqB);
      if (reqB == 0 || num_icons <= 8)
      {
        reqU = Max(minW, reqU);
        LayoutSingleColumn(reqU);
        return;
      }

      int unused = minW - (reqA + reqB);
      if (unused > 0)
      {
        int extraA = unused / 2;
        int extraB = unused - extraA;
        reqA += extraA;
        reqB += extraB;
      }
      LayoutDoubleColumn(reqA, reqB);
    }

    private void LayoutSingleColumn(int columnU)
    {
      int y = Layout.PanelBar;

      bool first = false;
      foreach (List<DropdownItem> column in _layout)
      {
        if (first)
          y += 5;
        else
          first = true;

        foreach (DropdownItem item in column)
        {
          item.Bounds = new RectangleF(0, y, columnU, 26);
          y += 26;
        }
      }

      ClientSize = new Size(columnU, y + 1);
    }

    private void LayoutDoubleColumn(int columnA, int columnB)
    {
      int y = Layout.PanelBar;

      bool first = false;
      foreach (List<DropdownItem> column in _layout)
      {
        if (first)
          y += 5;
        else
          first = true;

        for (int i = 0; i < column.Count; i++)
        {
          if (i % 2 == 0)
          {
            column[i].Bounds = new RectangleF(0, y, columnA, 26);
            y += 26;
          }
          else
          {
            y -= 26;
            column[i].Bounds = new RectangleF(columnA, y, columnB, 26);
            y += 26;
          }
        }
      }

      ClientSize = new Size(columnA + columnB, y + 1);
    }

  }
}
