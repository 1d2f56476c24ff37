/*
 * Lays out a fixed grid of nine Thumbnail tiles and paints them through one off-screen bitmap.
 * Construct must run once before use: it builds the grid, then sizes it, because SizeGrid reads
 * the first tile's size to set up the cache and bitmap. SetFiles fills tiles in order with paths
 * that exist and clears the rest. When the control is disabled, the composed image is grayed and
 * washed with white.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using RhinoWindows.WindowsLocalization;

using Rhino.UI;

namespace RhinoSplash
{
  internal partial class ThumbnailView : UserControl
  {
    public ThumbnailView()
    {
      RhinoWindows.Forms.FormUtilities.InitializeUserControl(this);
      InitializeComponent();
    }

    /// <summary>
    /// Gets if the control has been fully constructed.
    /// Often used to delay operations until the control is fully created.
    /// </summary>
    public bool Constructed { get; private set; }
    public void Construct()
    {
      // Repeat calls return here, so handlers are attached and tiles created only once.
      if (Constructed)
        return;

      Constructed = true;

      SizeChanged += ThumbnailPanel_SizeChanged;
      DoubleBuffered = true;

      // configure model fading code
      m_fade_timer.Interval = 50;
      m_fade_timer.Tick += m_fade_timer_Tick;

      CreateGrid();
      SizeGrid();
    }

    void m_fade_timer_Tick(object sender, EventArgs e)
    {
      m_fade_timer.Interval = 50;
      if (m_fade_marker > 255)
        m_fade_timer.Stop();

      m_fade_marker += 10;

      // 65025 is 255 squared, so this traces a quarter circle; a marker of 10 gives sqrt(65025 -
      // 245*245) = 70, inverted to 185, and a marker of 255 gives 0.
      m_transparency = (int)Math.Sqrt((65025 - (255 - m_fade_marker) * (255 - m_fade_marker)));

      if (m_transparency > 255)
        m_transparency = 255;
      if (m_transparency < 0)
        m_transparency = 0;

      m_transparency = 255 - m_transparency;
      Invalidate();
    }

    List<Thumbnail> Thumbnails { get; } = new List<Thumbnail>();

    void ThumbnailPanel_SizeChanged(object sender, EventArgs e)
    {
      SizeGrid();
      Invalidate();
    }

    /// <summary>
    /// All tiles share the first tile's size, and clearing the cache makes each preview regenerate
    /// at that size on Refresh.
    /// </summary>
    void SizeGrid()
    {
      int image_width = Thumbnails[0].GetImageSize().Width;
      int image_height = Thumbnails[0].GetImageSize().Height;
      m_bmp = new Bitmap(image_width, image_height);
      ThumbnailCache.Instance.ThumbnailSize = Thumbnails[0].GetImageSize();
      ThumbnailCache.Instance.ClearCache();
      foreach (Thumbnail tn in Thumbnails)
      {
        tn.Refresh();
      }
    }

    void CreateGrid()
    {
      int row = 0;
      int column = 0;
      // Indices 0 to 3 fill row 0, columns 0 to 3; index 4 restarts at row 1, column 0, so 5 to 8
      // take row 1, columns 1 to 4.
      for (int i = 0; i <= 8; i++)
      {
        Thumbnail th = new Thumbnail();
        th.Dock = DockStyle.Fill;
        Thumbnails.Add(th);
        if (i > 3)
          row = 1;
        if (i == 4)
          column = 0;
        tabelLayoutPanel.Controls.Add(th, column, row);
        column++;
      }

      ThumbnailCache.Instance.ThumbnailSize = Thumbnails[0].GetImageSize();
    }

    static void ConvertToGrayscale(ref Bitmap source)
    {
      for (int y = 0; y < source.Height; y++)
      {
        for (int x = 0; x < source.Width; x++)
        {
          Color pixel = source.GetPixel(x, y);
          // The weights sum to 1.0, keeping intensity within 0 to 255; pure red becomes 76, and
          // every pixel comes out opaque.
          int intensity = (int) (pixel.R*0.3 + pixel.G*0.59 + pixel.B*0.11);
          source.SetPixel(x, y, Color.FromArgb(intensity, intensity, intensity));
        }
      }
    }

    void ThumbnailPanel_Paint(object sender, PaintEventArgs e)
    {
      if (DesignMode)
        return;

      Graphics g = Graphics.FromImage(m_bmp);

      Rectangle r = new Rectangle(0, 0, m_bmp.Width, m_bmp.Height);
      g.FillRectangle(Brushes.White, r);

      foreach (Thumbnail tn in Thumbnails)
        tn.DrawToBitmap(m_bmp, new Rectangle(tn.Location.X+1000, tn.Location.Y+1000, 300, 300));

      if (!Enabled)
      {
        ConvertToGrayscale(ref m_bmp);
        g.FillRectangle(new SolidBrush(Color.FromArgb(128, 255, 255, 255)), r);
      }

      e.Graphics.DrawImage(m_bmp, 0, 0);
    }

    public void SetFiles(IEnumerable<string> fileList)
    {
      // Missing files are skipped without using a slot; three valid paths fill tiles 0 to 2, and
      // tiles 3 to 8 are then cleared.
      if (fileList == null) return;

      using (var validFiles = fileList.GetEnumerator())
      {
        int ii = 0;
        while (ii <= 8 && validFiles.MoveNext())
        {
          if (File.Exists(validFiles.Current))
          {
            Thumbnails[ii].SetFile(validFiles.Current);
            ii++;
          }
        }

        while (ii < Thumbnails.Count)
        {
          Thumbnails[ii].Clear();
          ii++;
        }
      }
    }

    Bitmap m_bmp;
    int m_fade_marker;
    readonly Timer m_fade_timer = new Timer();
    int m_transparency = 255;

    void ThumbnailView_Load(object sender, EventArgs e)
    {
      this.LocalizeControl();
    }
  }
}
