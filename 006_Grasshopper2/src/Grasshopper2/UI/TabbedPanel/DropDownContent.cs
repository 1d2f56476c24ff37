/*
 * Builds and paints the pop-up list for a ribbon panel's items, and turns clicks and drags on it
 * into calls on the owning TabControl. The constructor copies each visible item of the panel's
 * section slots into DropdownItem rows. It then picks a one, two or three column layout that sets
 * every row's Bounds and the control's ClientSize. Drawing, hit-testing and hover all read those
 * Bounds, so CreateItems must run before LayoutItems. A primary press remembers the row under the
 * pointer; releasing reports that row's id and closes the parent window, while moving with the
 * button held may start a drag instead.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Localisation;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
namespace Grasshopper2.UI.TabbedPanel;

  internal sealed class DropDownContent : FlexControl
  {
    /// <summary>
    /// Id of the item whose icon gets a marker in PaintMarker; Guid.Empty means no marker is drawn.
    /// </summary>
    private Guid _marker;
    /// <summary>
    /// Visible items grouped by section slot, in slot order; a slot is only added when it has at
    /// least one visible item, so no inner list is empty.
    /// </summary>
    private readonly List<List<DropdownItem>> _slots = [];
    /// <summary>
    /// Row pressed with the primary button, kept until the button is released so the release or a
    /// drag knows which item it concerns; null when the press hit no row.
    /// </summary>
    private DropdownItem _downItem;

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
      MouseDwell += MouseDwellHandler;
      // Items must exist before layout, because the layout sizes the control from each item's
      // RequiredWidth.
      CreateItems();
      LayoutItems();
    }

    public TabPanel Panel { get; }

    public TabControl Control { get; }

    /// <summary>
    /// Requests a repaint only when the id differs from the current one; pass Guid.Empty to clear
    /// the marker.
    /// </summary>
    public void SetMarker(Guid id)
    {
      if (id != _marker)
      {
        _marker = id;
        this.InvalidateSafe();
      }
    }

    #region private members
    /// <summary>
    /// Linear hit test over every row in slot order, returning the first row whose Bounds contain
    /// the point, or null over the title bar, a gap between slots or empty space.
    /// </summary>
    private DropdownItem ItemUnderPoint(PointF point)
    {
      foreach (List<DropdownItem> slot in _slots)
      {
        foreach (DropdownItem item in slot)
        {
          if (item.Bounds.Contains(point, 0))
          {
            return item;
          }
        }
      }

      return null;
    }

    private void MouseDownHandler(object sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        _downItem = ItemUnderPoint(e.Location);
      }
    }

    /// <summary>
    /// Any button release ends the interaction: only a primary release with a pressed row reports
    /// its id, but the pressed row is cleared and the parent window closes in every case.
    /// </summary>
    private void MouseUpHandler(object sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        if (_downItem != null)
        {
          Control.RespondToItemClick?.Invoke(_downItem.Item.Id);
        }
      }

      _downItem = null;
      ParentWindow.Close();
    }

    /// <summary>
    /// With no button held this updates hover flags and repaints when a flag flips; with the
    /// primary button held over a pressed row it asks the control for drag data, and a non-null
    /// result closes the pop-up and starts the drag from the TabControl.
    /// </summary>
    private void MouseMoveHandler(object sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.None)
      {
        foreach (var slot in _slots)
        {
          foreach (var item in slot)
          {
            var hover = item.Bounds.Contains(e.Location, 0);
            if (item.MouseOver != hover)
            {
              item.MouseOver = hover;
              Invalidate();
            }
          }
        }
      }

      if (e.Buttons == MouseButtons.Primary && _downItem != null)
      {
        var dataObject = Control.DragDropDataHandler?.Invoke(_downItem.Item.Id);
        if (dataObject != null)
        {
          ParentWindow.Close();
          if (dataObject.Image == null)
          {
            Control.DoDragDrop(dataObject, DragEffects.All);
          }
          else
          {
            var image = dataObject.Image;
            // Centres the drag image on the pointer; a 24 by 24 image gets an offset of (12, 12),
            // and odd sizes round down through integer division.
            var offset = new PointF(image.Width / 2, image.Height / 2);
            Control.DoDragDrop(dataObject, DragEffects.All, image, offset);
          }
        }
      }
    }

    /// <summary>
    /// Clears every hover flag so no row stays highlighted once the pointer has left.
    /// </summary>
    private void MouseLeaveHandler(object sender, MouseEventArgs e)
    {
      foreach (var slot in _slots)
      {
        foreach (var item in slot)
        {
          item.MouseOver = false;
        }
      }

      Invalidate();
    }

    /// <summary>
    /// Order matters: clear, then rows and separators, then the title bar and outline over them,
    /// then the marker last so nothing covers it.
    /// </summary>
    private void DrawHandler(object sender, ControlDrawEventArgs e)
    {
      e.Graphics.Control.Clear(OsColours.WindowBackground);
      PaintLayout(e.Graphics.Control);
      PaintFraming(e.Graphics.Control);
      PaintMarker(e.Graphics.Control);
    }

    private void PaintLayout(Graphics graphics)
    {
      var first = true;
      foreach (var slot in _slots)
      {
        if (slot.Count > 0)
        {
          if (first)
          {
            first = false;
          }
          else
          {
            var y = slot[0].Bounds.Y - 3;
            using (var pen = new Pen(SystemColors.ControlText.WithA(0.3F), 1))
            {
              pen.SetDash(2, 2);
              graphics.DrawLine(pen, 0, y, ClientSize.Width, y);
            }
          }

          foreach (var item in slot)
          {
            var back = item.MouseOver ? OpenColor.Blue2 : OsColours.WindowBackground;
            var fore = item.MouseOver ? OpenColor.Blue9 : SystemColors.ControlText;
            item.Draw(graphics, back, fore);
          }
        }
      }
    }

    /// <summary>
    /// Fills the top bar of height Layout.PanelBar with the panel's slab colour, writes the panel's
    /// display name centred in it, overlays a translucent vertical gradient of the same colour, and
    /// outlines the whole control; both paths round two corners by Layout.TabRadius and leave the
    /// other two square.
    /// </summary>
    private void PaintFraming(Graphics graphics)
    {
      var colour = TabPanel.SlabColour;
      var textColour = TabPanel.SlabTextColour;
      // One pixel less than the client size so the right and bottom edges of the outline stay
      // inside the control.
      var bounds = new RectangleF(0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
      var barBounds = new RectangleF(0, 0, bounds.Width, Layout.PanelBar);
      var radii = new CornerRadii(Layout.TabRadius, 0, Layout.TabRadius, 0);
      var path1 = bounds.ToRoundedRectangle(radii);
      var path2 = barBounds.ToRoundedRectangle(radii);
      graphics.FillPath(colour, path2);

      // Maps the panel's bar rectangle from tab control coordinates through screen space into this
      // control's coordinates, so the title lines up with the bar on the ribbon, then shifts it by
      // (0, 2).
      var textRect = Panel.BarBounds;
      textRect = Control.RectangleToScreen(textRect);
      textRect = RectangleFromScreen(textRect);
      textRect = textRect.Move(0, 2);

      using (graphics.SaveTransformState())
      {
        // The title text is drawn under an unflipped transform, in this control's coordinates.
        graphics.ScaleTransform(1, 1);

        using (var textBrush = new SolidBrush(textColour))
        {
          graphics.DrawText(TabPanel.PanelFont, textBrush, textRect.AdjustSides(-2, 0), Panel.DisplayName,
            FormattedTextWrapMode.None, FormattedTextAlignment.Center, FormattedTextTrimming.CharacterEllipsis);
        }
      }

      using (var innerFill = new LinearGradientBrush(colour.WithA(0.5F), colour.WithA(0.9F), barBounds.TopLeft, barBounds.BottomLeft))
      {
        graphics.FillPath(innerFill,path2);
      }
      
      graphics.DrawPath(colour, path1);
      path1.Dispose();
      path2.Dispose();
    }

    /// <summary>
    /// Marks the icon of the first row whose item id matches _marker, using the whole control as
    /// the outer area, and stops at that match; nothing is drawn when no row matches.
    /// </summary>
    private void PaintMarker(Graphics graphics)
    {
      if (_marker != Guid.Empty)
      {
        foreach (var slot in _slots)
        {
          foreach (var item in slot)
          {
            if (item.Item.Id == _marker)
            {
              graphics.DrawMarker(OpenColor.Family.Pink, item.IconBounds, new RectangleF(0, 0, Width, Height));
              return;
            }
          }
        }
      }
    }

    /// <summary>
    /// Dwelling over the title bar, a gap or empty space finds no item and shows no tooltip.
    /// </summary>
    private void MouseDwellHandler(object sender, MouseDwellEventArgs e)
    {
      var item = ItemUnderPoint(e.ControlPoint)?.Item;
      if (item == null)
      {
        return;
      }

      TabControl.ShowItemTooltip(item);
    }

    /// <summary>
    /// Keeps section slot order; a slot whose items are null, empty or all hidden contributes no
    /// list, so it leaves no gap or separator.
    /// </summary>
    private void CreateItems()
    {
      foreach (var slot in Panel.Section.Slots)
      {
        var items = slot.Items;
        if (!ArrayEx.IsNullOrEmpty(items))
        {
          var list = new List<DropdownItem>();
          foreach (var item in items)
          {
            if (item.Visible)
            {
              list.Add(new DropdownItem(this, item));
            }
          }

          if (list.Count > 0)
          {
            _slots.Add(list);
          }
        }
      }
    }

    /// <summary>
    /// Up to 12 items use one column; otherwise, if the slots, each rounded up to whole pairs, need
    /// at most 18 rows, two columns are used, else three. For example, slots of 7 and 8 items give
    /// 15, which is over 12, then 4 + 4 = 8 rows, so two columns.
    /// </summary>
    private void LayoutItems()
    {
      if (_slots.Count == 0)
      {
        // With nothing to show the pop-up still gets a small fixed client size of 100 by 10.
        ClientSize = new Size(100, 10);
        return;
      }

      var count = 0;
      foreach (var slot in _slots)
      {
        count += slot.Count;
      }

      if (count <= 12)
      {
        LayoutSingleColumn();
        return;
      }

      var rows = 0;
      foreach (var slot in _slots)
      {
        rows += (int)Math.Ceiling(slot.Count / 2d);
      }

      if (rows <= 18)
      {
        LayoutDoubleColumn();
        return;
      }

      LayoutTripleColumn();
    }

    /// <summary>
    /// Every row shares one width, the largest required width but never less than the panel width
    /// plus one, and is 26 pixels high, starting below the title bar with 5 extra pixels between
    /// slots. With PanelBar 16 and slots of 2 and 1 items, rows sit at y 16, 42 and 73, giving a
    /// client height of 100.
    /// </summary>
    private void LayoutSingleColumn()
    {
      var width = (int)Panel.Bounds.Width + 1;
      foreach (var slot in _slots)
      {
        foreach (var item in slot)
        {
          width = Math.Max(width, item.RequiredWidth);
        }
      }

      var y = Layout.PanelBar;
      var separate = false;
      foreach (var slot in _slots)
      {
        if (separate)
        {
          y += 5;
        }
        else
        {
          separate = true;
        }

        foreach (var item in slot)
        {
          item.Bounds = new RectangleF(0, y, width, 26);
          y += 26;
        }
      }

      ClientSize = new Size(width, y + 1);
    }

    /// <summary>
    /// Within each slot even indices go left and odd ones right; each column is as wide as its
    /// widest item across all slots, and the control is at least the panel width plus one. Indexing
    /// restarts per slot, so every slot begins on a fresh left-hand row.
    /// </summary>
    private void LayoutDoubleColumn()
    {
      var minimum = (int)Panel.Bounds.Width + 1;
      var width0 = 0;
      var width1 = 0;
      foreach (var slot in _slots)
      {
        for (var i = 0; i < slot.Count; i++)
        {
          if (i % 2 == 0)
          {
            width0 = Math.Max(width0, slot[i].RequiredWidth);
          }
          else
          {
            width1 = Math.Max(width1, slot[i].RequiredWidth);
          }
        }
      }

      var width = Maths.Max(minimum, width0 + width1);
      var y = Layout.PanelBar;
      var separate = false;
      foreach (var slot in _slots)
      {
        if (separate)
        {
          y += 5;
        }
        else
        {
          separate = true;
        }

        // An odd item first steps y back one row so it shares the row of the even item before it;
        // a slot of 3 items therefore takes 2 rows.
        for (var i = 0; i < slot.Count; i++)
        {
          if (i % 2 == 0)
          {
            slot[i].Bounds = new RectangleF(0, y, width0, 26);
            y += 26;
          }
          else
          {
            y -= 26;
            slot[i].Bounds = new RectangleF(width0, y, width1, 26);
            y += 26;
          }
        }
      }

      ClientSize = new Size(width, y + 1);
    }

    /// <summary>
    /// Same scheme as the two-column layout, keyed on index modulo 3: a slot of 7 items fills rows
    /// of 3, 3 and 1, and each column's width is its widest item over all slots.
    /// </summary>
    private void LayoutTripleColumn()
    {
      var minimum = (int)Panel.Bounds.Width + 1;
      var width0 = 0;
      var width1 = 0;
      var width2 = 0;
      foreach (var slot in _slots)
      {
        for (var i = 0; i < slot.Count; i++)
        {
          if (i % 3 == 0)
          {
            width0 = Math.Max(width0, slot[i].RequiredWidth);
          }
          else if (i % 3 == 1)
          {
            width1 = Math.Max(width1, slot[i].RequiredWidth);
          }
          else
          {
            width2 = Math.Max(width2, slot[i].RequiredWidth);
          }
        }
      }

      var width = Maths.Max(minimum, width0 + width1 + width2);
      var y = Layout.PanelBar;
      var separate = false;
      foreach (var slot in _slots)
      {
        if (separate)
        {
          y += 5;
        }
        else
        {
          separate = true;
        }

        for (var i = 0; i < slot.Count; i++)
        {
          if (i % 3 == 0)
          {
            slot[i].Bounds = new RectangleF(0, y, width0, 26);
            y += 26;
          }
          else if (i % 3 == 1)
          {
            y -= 26;
            slot[i].Bounds = new RectangleF(width0, y, width1, 26);
            y += 26;
          }
          else
          {
            y -= 26;
            slot[i].Bounds = new RectangleF(width0 + width1, y, width2, 26);
            y += 26;
          }
        }
      }

      ClientSize = new Size(width, y + 1);
    }

    /// <summary>
    /// One row of the pop-up, holding the item, its possibly translated name, its measured width,
    /// its hover state and the Bounds set by the layout methods; IconBounds and NameBounds are
    /// worked out from Bounds on each read.
    /// </summary>
    private sealed class DropdownItem
    {
      public DropdownItem(DropDownContent host, CompositionItem item)
      {
        Host = host;
        Name = item.Nomen.Name;
        TranslateName();
        Item = item;
        // Total width is the label text width plus 36: 4 padding, 24 icon, 4 icon padding and 4
        // text padding.
        RequiredWidth = (int)OsFonts.Label().MeasureString(Name).Width;
        RequiredWidth += 4; //padding
        RequiredWidth += 24; //icon
        RequiredWidth += 4; //icon padding
        RequiredWidth += 4; //text padding

        // If the item's drop shadow is still being produced, the host is repainted when it
        // finishes so the shadow appears.
        var dropShadowTask = item.IconDropShadowTask;
        if (dropShadowTask != null && !dropShadowTask.IsCompleted)
        {
          dropShadowTask.ContinueWith(_ => host.InvalidateSafe());
        }
      }

      /// <summary>
      /// Returns early unless the primary UI language is not English and object translation is
      /// enabled. A translation that is already complete is applied at once, before the constructor
      /// measures RequiredWidth. Otherwise it is awaited, applied and the host repainted. A null or
      /// whitespace result keeps the current name.
      /// </summary>
      private async Task<bool> TranslateName()
      {
        var culture = Settings.PrimaryUiLanguage;
        if (culture == Language.English)
        {
          return false;
        }

        if (!Settings.TranslateObjects.Value)
        {
          return false;
        }

        var nameTask = Translation.Translate(Name, culture);
        if (nameTask.IsCompleted)
        {
          return Proceed();
        }

        await nameTask;
        Proceed();
        Host.InvalidateSafe();
        return true;

        bool Proceed()
        {
          var temp = nameTask.Result;
          if (string.IsNullOrWhiteSpace(temp))
          {
            return false;
          }

          Name = temp;
          return true;
        }
      }

      public bool MouseOver { get; set; }

      public Font Font { get; }

      public string Name { get; private set; }

      public int RequiredWidth { get; }

      public DropDownContent Host { get; }

      public CompositionItem Item { get; }

      //note: set from DropdownContent.LayoutItems()
      public RectangleF Bounds { get; set; }

      /// <summary>
      /// A 24-pixel-wide strip at the left of the padded row; NameBounds starts a further 26 pixels
      /// in, so text does not overlap the icon.
      /// </summary>
      public RectangleF IconBounds
      {
        get
        {
          var rect = Bounds.AdjustSides(-2, -1); //padding
          rect.Width = 24;
          return rect;
        }
      }

      public RectangleF NameBounds
      {
        get
        {
          var rect = Bounds.AdjustSides(-2); //padding
          return rect.AdjustSides(-24 - 2, 0, 0, 0); //icon + padding
        }
      }

      /// <summary>
      /// Only the hovered row fills its background, since other rows already show the cleared
      /// window colour; the drop shadow, when present, is drawn before the icon so it sits beneath
      /// it.
      /// </summary>
      public void Draw(Graphics graphics, Color back, Color fore)
      {
        if (MouseOver)
        {
          graphics.FillRectangle(back, Bounds);
        }

        var icon = Item.Icon;
        if (icon != null)
        {
          var dropShadow = Item.IconDropShadow;
          if (dropShadow != null)
          {
            graphics.DrawImage(dropShadow, IconBounds.AdjustSides(3).Move(0, 1));
          }

          var ctx = new IconContext(Context.CreateFromGraphics(graphics, back), IconBounds, back);
          icon.Draw(ctx);
        }

        using (var textBrush = new SolidBrush(fore))
        {
          graphics.DrawTextInFrame(StandardFonts.Sans(), fore, Name, NameBounds,
            TextAlignment.Left);
        }
      }
    }

    #endregion

  }
