/*
 * Draws a coloured triangle marker for one message level on a document object, and turns that
 * object's messages into a tooltip or a context menu. The constructor fixes the triangle once, so
 * the shape that Draw paints is the same shape that Contains hit-tests. Draw, DrawSymbolToBitmap
 * and the menu all go through DrawSymbol, which picks the colour by level and adds a dot when
 * actions exist. ShowTooltip and ShowMenu each re-read the object's messages when called, keep
 * those at this symbol's level, and show nothing when none match.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;

namespace Grasshopper2.UI.Canvas
{
  internal sealed class MessageSymbol
  {
    public MessageSymbol(IDocumentObject obj, MessageLevel level, bool hasActions, PointF location, float size)
    {
      Object = obj;
      Level = level;
      HasActions = hasActions;
      // The anchor sits 2×size below location and the triangle is 14×size across, so a size of 1.5
      // gives a point moved down by 3 and a triangle 21 units across.
      Triangle = new TriangleF(location.Move(0f, size * 2f), size * 14f, 1f, 1f);
    }

    public MessageLevel Level { get; }
    public bool HasActions { get; }
    public IDocumentObject Object { get; }
    private TriangleF Triangle { get; }
    public bool Contains(PointF point) => Triangle.Contains(point);

    public void Draw(Graphics graphics, Skin skin) => DrawSymbol(graphics, Triangle, skin.Messaging);
    internal void DrawSymbol(Graphics graphics, TriangleF triangle, MessagingSkin skin)
    {
      // Error is the fallback, so any level other than Warning or Remark, Error included, uses
      // skin.Error.
      Color colour = skin.Error;
      if (Level == MessageLevel.Warning) colour = skin.Warning;
      else if (Level == MessageLevel.Remark) colour = skin.Info;
      var shade = new Shade(colour);
      graphics.DrawShape(triangle, shade);
      // The dot sits at the centroid, moved down one unit, with a radius of a tenth of the
      // triangle size; its colour is the shade's apex contrasted by 0.5.
      if (HasActions)
      {
        var location = triangle.VertexAt(TriangleVertex.Centroid);
        location.Y += 1;
        graphics.FillCircle(shade.Apex.Contrast(0.5f), new CircleF(location, triangle.Size * 0.1f));
      }
    }

    internal Bitmap DrawActionToBitmap(int size)
    {
      var background = SystemColors.ControlBackground;
      // Because of ?., this returns null when no icon named MessageAction exists, and ShowMenu
      // assigns that null as the item image.
      return AbstractIcon.FromName("MessageAction")?.DrawToBitmap(new Size(size, size), 0, background);
    }

    // Make a standalone symbol for use in menus etc.
    internal Bitmap DrawSymbolToBitmap(int size, MessagingSkin skin)
    {
      // A 32-bit RGBA bitmap cleared to transparent keeps the area around the triangle
      // see-through; at size 20 the anchor is (10, 18) and the triangle is 18 across.
      var bmp = new Bitmap(size, size, PixelFormat.Format32bppRgba);
      using (var graphics = new Graphics(bmp))
      {
        graphics.Clear(Colors.Transparent);
        var rect = new RectangleF(0f, 0f, size, size);
        var location = rect.PointAt(0.5f, 0.9f);
        var triangle = new TriangleF(location, rect.Width * 0.9f, rect.Width / 20f, rect.Width / 20f);
        DrawSymbol(graphics, triangle, skin);
      }
      return bmp;
    }

    public void ShowTooltip()
    {
      var icon = StandardIcons.Message(Level, Editor.Instance.Canvas.Skin.Messaging);
      var message = new System.Text.StringBuilder();
      var right = new System.Collections.Generic.List<Message>();
      var total = 0;

      // Only messages at this level count, and total adds up their actions to choose among the
      // three header wordings for 0, 1 or more actions.
      foreach (var msg in Object.IterateOverAllMessages())
        if (msg.Level == Level)
        {
          right.Add(msg);
          total += msg.ActionCount;
        }
      if (right.Count == 0)
        return;
      if (total == 0)
        message.AppendLine($"Click here for more details.");
      else if (total == 1)
        message.AppendLine($"Click here for more details and one suggested action.");
      else
        message.AppendLine($"Click here for more details and {total} suggested actions.");
      for (var i = 0; i < right.Count; i++)
      {
        var prefix = (i + 1).ToString() + ": ";
        // Items are numbered from 1, and a Valence of 2 or more adds a count, so a third message
        // with Valence 4 reads "3: text ×4".
        var suffix = right[i].Valence < 2 ? string.Empty : string.Format(" ×{0}", right[i].Valence);
        var final = prefix + right[i].Text + suffix;
        message.AppendLine(final);
        if (!string.IsNullOrWhiteSpace(right[i].Info))
          message.AppendLine("\u00A0\u00A0⊜ " + right[i].Info.Trim(75, TrimmingMethod.EllipsisEnd));
        foreach (var action in right[i].Actions)
          message.AppendLine("\u00A0\u00A0⊕ available action: " + action.Name);
      }

      // The count is spelled out by ToEnglishNumeral and lowercased; a level outside the three
      // cases leaves the title without a noun.
      var title = "This object contains " + right.Count.ToEnglishNumeral(" ").ToLowerInvariant();
      switch (Level)
      {
        case MessageLevel.Remark:
          title += right.Count == 1 ? " remark." : " remarks.";
          break;
        case MessageLevel.Warning:
          title += right.Count == 1  ? " warning." : " warnings.";
          break;
        case MessageLevel.Error:
          title += right.Count == 1 ? " error." : " errors.";
          break;
      }

      Frame.Show(icon, title, message.ToString().Trim(), Level == MessageLevel.Warning, Level == MessageLevel.Error);
    }

    public void ShowMenu()
    {
      var right = new System.Collections.Generic.List<Message>();

      foreach (var msg in Object.IterateOverAllMessages())
        if (msg.Level == Level)
          right.Add(msg);
      if (right.Count == 0)
        return;

      // One 20-pixel icon is drawn with the default skin and shared by every message item.
      var icon = DrawSymbolToBitmap(20, MessagingSkin.Default);
      var menu = new ContextMenu();
      // The flag is set only by actions and is consumed by the next message, so a separator goes
      // between a message that has actions and the following message, never at the top or bottom.
      var needseparator = false;

      foreach (var message in right)
      {
        if (needseparator)
        {
          menu.AddSeparator();
          needseparator = false;
        }
        var info = message.Info;
        if (string.IsNullOrWhiteSpace(info))
          info = "No further details are available for this " + message.Level.ToString().ToLowerInvariant() + ".";
        // Each foreach pass has its own message variable, so each item's lambda opens its own
        // message, and the 32-pixel dialog symbol is drawn only on click. The as cast may give
        // null, and then the image is skipped.
        var menu1 = menu.AddItem(Cmd.Create(message.Text, info, (sender, args) => MessageDialog.Show(Object, message, DrawSymbolToBitmap(32, MessagingSkin.Default)))) as ButtonMenuItem;
        if (menu1 is not null)
          menu1.Image = icon;
        foreach (var action in message.Actions)
        {
          needseparator = true;
          var menu2 = menu.AddItem(Cmd.Create(action.Name, action.Info, (sender, args) => action.Delegate(Object, message))) as ButtonMenuItem;
          if (menu2 is not null)
            menu2.Image = DrawActionToBitmap(20);
        }
      }

      menu.Show();
    }
  }
}
