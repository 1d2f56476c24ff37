/*
 * Shows one recent-file tile: a file name label and a cached preview, highlighted on hover,
 * opening the file on click. SetFile stores the path, sets the label and tooltips, then Refresh
 * pulls the image from the shared ThumbnailCache, and Clear empties it all. The image panel paints
 * that image or a blank placeholder. Every child control shares the click and hover handlers, so
 * the whole tile acts as one target.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using RhinoWindows.WindowsLocalization;
using Rhino.UI;

namespace RhinoSplash
{
  internal partial class Thumbnail : UserControl
  {
    public int Index { get; set; } = -1;
    public Thumbnail()
    {
      RhinoWindows.Forms.FormUtilities.InitializeUserControl(this);
      InitializeComponent();
    }

    /// <summary>
    /// Only swaps in the cache's image for the current path and does not call the base method, so
    /// the new image appears on the panel's next paint.
    /// </summary>
    public override void Refresh()
    {
      m_image = ThumbnailCache.Instance.GetThumbnail(m_filename);
    }

    public void Clear()
    {
      m_image = null;
      m_label.Text = "";
      m_label.Image = null;
      m_filename = "";
      m_image_panel.Invalidate();
      BackColor = Color.White;

    }

    public bool HasData
    {
      get
      {
        // A tile counts as filled if either a path or an image is present.
        return (!string.IsNullOrEmpty(m_filename) || m_image != null);
      }
    }

    Image m_image;

    string m_filename = "";
    public string Filename
    {
      get
      {
        return m_filename;
      }
      set
      {
        SetFile(value);
      }
    }

    public void SetFile(string filename)
    {
      if( string.IsNullOrEmpty(filename) )
      {
        Clear();
        return;
      }

      // An unchanged path skips rebuilding the tooltips and refetching the image.
      if (m_filename == filename) return;  // no need to refresh, not a new file.

      m_label.Text = Path.GetFileName(filename);
      m_filename = filename;

      ToolTip toolTip = new ToolTip
      {
        AutoPopDelay = 5000,
        InitialDelay = 1000,
        ReshowDelay = 500,
        ShowAlways = true
      };
      toolTip.SetToolTip(m_image_panel, m_label.Text);
      toolTip.SetToolTip(m_label, m_label.Text);
      Refresh();
    }

    public Size GetImageSize()
    {
      return m_image_panel.Size;
    }

    private void m_image_panel_Paint(object sender, PaintEventArgs e)
    {
      e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
      var rect = m_image_panel.ClientRectangle;
      // Shrinking by one scaled pixel keeps the right and bottom border strokes inside the panel;
      // a 100 by 80 panel at 100% scaling gives 99 by 79.
      rect.Width = rect.Width - RhinoWindows.Forms.Dpi.ScaleInt(1);
      rect.Height = rect.Height - RhinoWindows.Forms.Dpi.ScaleInt(1);
      if (m_image == null)
      {
        e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(250, 250, 250)), rect);
        var pen = new Pen(new SolidBrush(Color.FromArgb(240, 240, 240)), RhinoWindows.Forms.Dpi.ScaleInt(1));
        e.Graphics.DrawRectangle(pen, rect);
        return;
      }

      // The cache helper takes the bitmap by ref, so it may replace it, before the result is
      // copied to the rectangle's corner.
      Image bmp = new Bitmap(rect.Width, rect.Height);
      ThumbnailCache.DrawImageToImage(m_image, ref bmp);
      e.Graphics.DrawImage(bmp, rect.Location);


      e.Graphics.DrawRectangle(new Pen(new SolidBrush(Color.FromArgb(120, 120, 120)), RhinoWindows.Forms.Dpi.ScaleInt(2)), rect);
    }

     void Thumbnail_Load(object sender, EventArgs e)
    {
      if( DesignMode )
        m_label.Font = SystemFonts.MessageBoxFont;
      else
        m_label.Font = Fonts.NormalFont;
      m_label.BackColor = Color.White;

      this.LocalizeControl();
    }

    private void Thumbnail_MouseEnter(object sender, EventArgs e)
    {
      if (string.IsNullOrEmpty(Filename))
        return;

      // Hover fires on each child the pointer crosses, and this check skips recoloring a tile that
      // is already highlighted.
      if (BackColor == UiColors.ThumbnailHoverBackground)
        return;
      
      BackColor = UiColors.ThumbnailHoverBackground;
      m_label.BackColor = UiColors.ThumbnailHoverBackground;
      Table.BackColor = UiColors.ThumbnailHoverBackground;
    }

    private void Thumbnail_MouseLeave(object sender, EventArgs e)
    {
      if (BackColor == Color.White)
        return;

      BackColor = Color.White;
      m_label.BackColor = Color.White;
      Table.BackColor = Color.White;
    }

    private void m_image_panel_Click(object sender, EventArgs e)
    {
      if (string.IsNullOrEmpty(Filename))
        return;

      // A modified active document with no path goes through SaveModifiedDoc first; one that
      // already has a path goes straight to OpenFile.
      if (Rhino.RhinoDoc.ActiveDoc != null)
      {
        if (Rhino.RhinoDoc.ActiveDoc.Modified)
        {
          if ( string.IsNullOrEmpty(Rhino.RhinoDoc.ActiveDoc.Path) )
            SplashController.Commands.SaveModifiedDoc();
        }
      }

      SplashController.Commands.OpenFile(Filename);
    }
  }
}
