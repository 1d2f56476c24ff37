/*
 * Fills the panel with bulleted RSS links, top to bottom, as many as fit its height, or with a
 * placeholder label when the data is null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Rhino.UI;

namespace RhinoSplash
{
  internal class RssView : Panel
  {
    public void DisplayRssData (List<LinkData> data)
    {
      Color color = Color.FromArgb(60, 60, 60);
      Font font = Rhino.UI.Fonts.NormalFont;
      if (data == null)
      {
        Label label = new Label
        {
          Dock = DockStyle.Fill,
          Padding = new Padding(10, 0, 0, 0),
          ForeColor = color,
          Font = font,
          Text = "No RSS data"
        };
        Controls.Add(label);
        return;
      }

      int totalHeight = 0;
      int count = 0;
      List<Control> controls = new List<Control>();

      int height;
      using (Graphics g = CreateGraphics())
        height = (int)g.MeasureString("I", font).Height;

      while (this.Height > 0 && totalHeight < Height && count < data.Count && count >= 0)
      {
        LinkData ld = data[count];
        LinkLabel newlink = new RhLinkLabel
        {
          Text = "• " + ld.Label.Trim(),
          LinkBehavior = LinkBehavior.HoverUnderline,
          ForeColor = color,
          LinkColor = color,
          Dock = DockStyle.Top,
          Font = font
        };
        newlink.Width = Width;
        newlink.Height = height;
        // Starts after the bullet and space, so only the item label is clickable.
        newlink.LinkArea = new LinkArea(2, newlink.Text.Length - 2);
        newlink.Links[0].LinkData = new Uri(ld.Url);
        newlink.LinkClicked += (s, e) => SplashController.Data.OpenLink(e.Link.LinkData.ToString());
        totalHeight += newlink.Height;
        // A row that would reach the panel height is dropped and ends the loop: 15-pixel rows in a
        // 100-pixel panel keep six rows (90) and drop the seventh (105).
        if (totalHeight < Height)
        {
          controls.Add(newlink);
          count++;
        }
      }

      // Added last to first because top-docked controls stack with the last one added at the top,
      // which leaves the first item uppermost.
      for (int i = controls.Count - 1; i > -1; i--)
        Controls.Add(controls[i]);
    }
  }
}
