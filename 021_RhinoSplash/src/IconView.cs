/*
 * A top-down, wrapping list of link labels, each showing a file icon beside a title and carrying a
 * URL or path. SetFileList and the public AddLink overloads append links, and Clear removes them
 * all. Clicks and mouse events from the labels are re-raised as LinkClicked, LinkHovered,
 * LinkMouseEnter and LinkMouseLeave, carrying the label text and the stored URL. When nobody
 * subscribes to enter or leave, the panel highlights the hovered row itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RhinoWindows.Forms;

namespace RhinoSplash
{
  internal class IconView : FlowLayoutPanel
  {
    const int LINKVIEW_PADDING_HORIZONTAL = 20;
    const int LINKVIEW_HEIGHT = 22;

    public IconView ()
    {
      FormUtilities.InitializeUserControl(this);
      FlowDirection = FlowDirection.TopDown;
      SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
      SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      WrapContents = true;
    }

    public event EventHandler<LinkClickedEventArgs> LinkClicked;
    public event EventHandler<LinkClickedEventArgs> LinkHovered;
    public event EventHandler<LinkClickedEventArgs> LinkMouseLeave;
    public event EventHandler<LinkClickedEventArgs> LinkMouseEnter;

    public void Clear ()
    {
      Controls.Clear();
    }

    /// <summary>
    /// Appends one link per path, titled with the file name without its extension, so
    /// models/Part.3dm becomes Part. Existing links are kept, so call Clear first to replace the
    /// list; a null list adds nothing.
    /// </summary>
    public void SetFileList (List<string> files)
    {
      if (files == null)
        return;
      foreach (string filename in files)
      {
        string label = Path.GetFileNameWithoutExtension(filename);
        AddLink(label, filename);
      }
    }

    /// <summary>
    /// Builds one row: the icon from SplashController.Data sits at the left inside the left
    /// padding, and handler receives the clicks.
    /// </summary>
    LinkLabel AddLink (string title, string url, LinkLabelLinkClickedEventHandler handler, bool bold)
    {
      Image image = SplashController.Data.GetFileIcon(url);
      RhLinkLabel link = new RhLinkLabel
      {
        Image = image,
        ImageAlign = ContentAlignment.MiddleLeft,
        TextAlign = ContentAlignment.MiddleLeft
      };
      if (bold)
        link.Font = new Font(link.Font, FontStyle.Bold);

      int padding_vertical = Dpi.ScaleInt(2);
      int padding_horizontal = Dpi.ScaleInt(LINKVIEW_PADDING_HORIZONTAL);
      // Left padding is the scaled 20 or the icon width plus 2, whichever is larger; a
      // 32-pixel-wide icon against a scaled 20 gives 34.
      if (image != null && image.Width + 2 > padding_horizontal)
        padding_horizontal = image.Width + 2;
      link.Padding = new Padding(padding_horizontal, 2, 2, padding_vertical);

      // Keeps an ampersand in a file name from being taken as a mnemonic prefix.
      link.UseMnemonic = false;
      link.Text = title;
      link.Links.Add(0, link.Text.Length, url);
      link.LinkBehavior = LinkBehavior.HoverUnderline;
      link.LinkColor = Color.FromArgb(0, 0, 0);
      link.AutoSize = true;
      link.AutoEllipsis = true;
      int new_height = Dpi.ScaleInt(LINKVIEW_HEIGHT);
      // Row height likewise grows to the icon height plus 2 when the icon is taller than the
      // scaled 22.
      if (image != null && image.Height + 2 > new_height)
        new_height = image.Height + 2;
      link.Height = new_height;
      // Narrow rows are widened to the panel width less the left padding, so rows and their hover
      // background share one width.
      if (link.Width < Width - padding_horizontal)
      {
        link.AutoSize = false;
        link.Width = Width - padding_horizontal;
      }
      link.LinkClicked += handler;
      link.MouseHover += l_LinkHover;
      link.MouseEnter += l_MouseEnter;
      link.MouseLeave += l_MouseLeave;
      Controls.Add(link);
      return link;
    }

    /// <summary>
    /// Get the bounding rectangle of the links in the icon view.
    /// </summary>
    public Rectangle GetIconBounds ()
    {
      // Spans from the first link's top-left to the last link's bottom-right; an empty view gives
      // an empty rectangle.
      if (Controls.Count == 0)
        return new Rectangle(0, 0, 0, 0);
      Control first = Controls[0];
      Control last = Controls[Controls.Count - 1];
      return Rectangle.FromLTRB(first.Left, first.Top, last.Right, last.Bottom);
    }


    void l_MouseLeave (object sender, EventArgs e)
    {
      // With no LinkMouseLeave subscriber, the default highlight is undone here; otherwise the
      // subscriber decides and the background is left alone.
      if (LinkMouseLeave == null)
      {
        LinkLabel label = sender as LinkLabel;
        if (label != null)
          label.BackColor = Color.Transparent;
        return;
      }
      LinkLabel link = sender as LinkLabel;
      if (link == null)
        return;
      LinkClickedEventArgs args = new LinkClickedEventArgs(link.Text, (string)link.Links[0].LinkData);
      LinkMouseLeave(sender, args);
    }

    void l_MouseEnter (object sender, EventArgs e)
    {
      // Mirrors the leave handler: a light grey highlight is applied only when nobody subscribes
      // to LinkMouseEnter.
      if (LinkMouseEnter == null)
      {
        LinkLabel label = sender as LinkLabel;
        if (label != null)
          label.BackColor = Color.FromArgb(245, 245, 245);
        return;
      }
      LinkLabel link = sender as LinkLabel;
      if (link == null)
        return;
      LinkClickedEventArgs args = new LinkClickedEventArgs(link.Text, (string)link.Links[0].LinkData);
      LinkMouseEnter(sender, args);
    }

    void l_LinkHover (object sender, EventArgs e)
    {
      if (LinkHovered != null)
      {
        LinkLabel link = sender as LinkLabel;
        if (link == null)
          return;
        LinkClickedEventArgs args = new LinkClickedEventArgs(link.Text, (string)link.Links[0].LinkData);
        LinkHovered(sender, args);
      }
    }

    public LinkLabel AddLink (string title, string url, bool bold)
    {
      LinkLabelLinkClickedEventHandler handler = LinkLabel_LinkClicked;
      return AddLink(title, url, handler, bold);
    }

    public LinkLabel AddLink (string title, string url)
    {
      return AddLink(title, url, false);
    }
    void LinkLabel_LinkClicked (object sender, LinkLabelLinkClickedEventArgs e)
    {
      if (LinkClicked != null)
      {
        LinkLabel link = sender as LinkLabel;
        if (link == null)
          return;
        LinkClickedEventArgs args = new LinkClickedEventArgs(link.Text, (string)e.Link.LinkData);
        LinkClicked(sender, args);
      }
    }
  }

  internal class LinkClickedEventArgs : EventArgs
  {
    public LinkClickedEventArgs (string title, string url)
    {
      Url = url;
      Title = title;
    }

    public string Url { get; }

    public string Title { get; }
  }
}
