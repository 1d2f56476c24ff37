/*
 * Draws one choice of the overwrite dialog as a custom-painted, hover-highlighted panel. ItemType
 * decides which title and message labels apply and whether the source/destination path labels and
 * the preview box take part. The designer-created child labels serve only as holders of text,
 * colour and bounds: once the handle exists they are hidden, and OnPaint draws their text and the
 * preview bitmap at their positions. Hover feedback comes from the mouse enter/leave handlers
 * changing BackColor, which forces a repaint, and OnPaintBackground, which draws a hot button
 * while the cursor is inside. The Preview setter keeps its own scaled copy of the image it is
 * given and disposes that copy when replaced.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Rhino.Runtime;

namespace Toolbars
{
  internal sealed class ExportBlockOverwriteWarningItem : UserControl
  {
    internal enum ItemTypeID 
    {
      copy_and_replace, 
      dont_copy, 
      copy_keep_both
    }
    private ItemTypeID m_ItemType;
    private string m_sSource;
    private string m_sDestination;
    /// <summary>
    /// Owned by this control: built by the Preview setter and disposed on the next assignment.
    /// </summary>
    private Bitmap m_Preview;

    public ExportBlockOverwriteWarningItem() : base()
    {
      // The control paints all of itself into a double buffer, and ResizeRedraw repaints the whole
      // surface on resize rather than only the exposed part.
      this.SetStyle(ControlStyles.UserPaint, true);
      this.SetStyle(ControlStyles.ResizeRedraw, true);
      this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

      InitializeComponent();

      // Make sure both titles and messages occupy the same position.
      this.labelDontCopy.Location = this.labelCopyKeepBoth.Location = this.labelCopyAndReplace.Location;
      this.labelDontCopyMsg.Location = this.labelCopyAndReplaceMsg.Location = this.labelCopyKeepBothMsg.Location;
      // Applies the visibility for the default ItemType (copy_and_replace, value 0), because the
      // setter has not run yet.
      IntitItemType();
    }

    /// <summary>
    /// The parent must exist by now, since its colour is read here. Outside design mode every
    /// visible child is hidden so that only OnPaint draws; hidden labels keep their Text and Bounds
    /// for that drawing, and because they no longer receive the mouse, clicks reach this control's
    /// Click event.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e)
    {
      base.OnHandleCreated(e);
      this.BackColor = this.Parent.BackColor;
      if (!this.DesignMode)
      {
        foreach (Control control in this.Controls)
        {
          if( control.Visible )
            control.Visible = false;
        }
      }
    }

    protected override void OnMouseEnter(EventArgs e)
    {
      base.OnMouseEnter(e);
      // Setting BackColor invalidates the control; that repaint is what shows the hot button.
      // OnPaintBackground clears with the parent colour at runtime, so the Highlight colour itself
      // is not painted.
      this.BackColor = System.Drawing.SystemColors.Highlight;
    }

    protected override void OnMouseLeave(EventArgs e)
    {
      base.OnMouseLeave(e);
      this.BackColor = this.Parent.BackColor;
    }

    /// <summary>
    /// In the designer an outline is drawn one pixel in from the right and bottom so those edges
    /// fall inside the client area.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs e)
    {
      if (this.DesignMode)
      {
        base.OnPaintBackground(e);
        Rectangle rect = this.ClientRectangle;
        rect.Width -= 1;
        rect.Height -= 1;
        e.Graphics.DrawRectangle(SystemPens.ControlText, rect);
        return;
      }

      bool bHot = this.MouseOverThisItem;
      e.Graphics.Clear( this.Parent.BackColor );
      if (bHot)
        ButtonRenderer.DrawButton(e.Graphics, this.ClientRectangle, false, bHot ? System.Windows.Forms.VisualStyles.PushButtonState.Hot : System.Windows.Forms.VisualStyles.PushButtonState.Normal );
    }

    /// <summary>
    /// Draws a label's text on one line, vertically centred in the label's bounds, in its ForeColor
    /// and Rhino's normal font. Paths are shortened with an ellipsis in the middle so the file name
    /// at the end stays visible; other text is cut at the end. A null label, as for parts
    /// copy_keep_both lacks, draws nothing.
    /// </summary>
    private void DrawLabel(Graphics g, Label l, bool bIsPath)
    {
      if (null != l)
      {
        using (Brush b = new SolidBrush(l.ForeColor))
        {
          using (StringFormat sf = new StringFormat())
          {
            sf.Alignment = StringAlignment.Near;
            sf.LineAlignment = StringAlignment.Center;
            sf.FormatFlags |= StringFormatFlags.NoWrap;
            sf.Trimming = bIsPath ? StringTrimming.EllipsisPath : StringTrimming.EllipsisCharacter;
            g.DrawString(l.Text, Rhino.UI.Fonts.NormalFont, b, l.Bounds, sf);
          }
        }
      }
    }

    /// <summary>
    /// Draws the bitmap at its own size, centred in the box, with a dark frame; if there is no
    /// bitmap, only the box outline is drawn. A null box draws nothing.
    /// </summary>
    private void DrawPreviewBitmap(Graphics g, PictureBox box, Bitmap bitmap)
    {
      if (null != box) // does preview picture box exist?
      {
        if (null != bitmap) // do we have a bitmap to draw?
        {
          RectangleF rectBox = new RectangleF(box.Location, box.Size);
          RectangleF rectBitmap = new RectangleF(rectBox.Location, bitmap.Size);
          RectangleF rectBitmapSource = new RectangleF(0, 0, bitmap.Width, bitmap.Height);

          // Center bitmap int he preview box.
          rectBitmap.Offset((rectBox.Width - rectBitmap.Width)/2, (rectBox.Height - rectBitmap.Height)/2);

          g.DrawImage(bitmap, rectBitmap, rectBitmapSource, GraphicsUnit.Pixel);
          g.DrawRectangle(SystemPens.ControlDarkDark, rectBitmap.Left, rectBitmap.Top, rectBitmap.Width, rectBitmap.Height);
        }
        else // we don't have any bitmap to draw we draw tiny box
        {
          g.DrawRectangle(SystemPens.ControlDarkDark, box.Bounds);
        }
      }
    }

    /// <summary>
    /// Painting order is title, message, source path, destination path, then preview; the getters
    /// below return null for parts the current ItemType lacks.
    /// </summary>
    protected override void  OnPaint(PaintEventArgs e)
    {
      if (this.DesignMode)
      {
        base.OnPaint(e);
        return;
      }

      // main label
      DrawLabel(e.Graphics, TitleLabel, false);

      // sub label
      DrawLabel(e.Graphics, SubTitleLabel, false);

      DrawLabel(e.Graphics, SourceLabel, true);

      DrawLabel(e.Graphics, DestinationLabel, true);

      // preview
      DrawPreviewBitmap(e.Graphics, PreviewPictureControl, this.Preview);
    }

    /// <summary>
    /// MousePosition is in screen coordinates, so it is converted to client coordinates before the
    /// hit test.
    /// </summary>
    private bool MouseOverThisItem
    { get{ return this.ClientRectangle.Contains(this.PointToClient(Control.MousePosition)); } }

    /// <summary>
    /// Gives null for a value outside the enum, which DrawLabel then skips.
    /// </summary>
    private Label TitleLabel
    {
      get
      {
        switch( ItemType )
        {
          case ItemTypeID.copy_and_replace: return labelCopyAndReplace;
          case ItemTypeID.copy_keep_both: return labelCopyKeepBoth;
          case ItemTypeID.dont_copy: return labelDontCopy;
        }
        return null;
      }
    }

    private Label SubTitleLabel
    {
      get
      {
        switch (ItemType)
        {
          case ItemTypeID.copy_and_replace: return labelCopyAndReplaceMsg;
          case ItemTypeID.copy_keep_both: return labelCopyKeepBothMsg;
          case ItemTypeID.dont_copy: return labelDontCopyMsg;
        }
        return null;
      }
    }

    /// <summary>
    /// Only copy_and_replace and dont_copy show paths, both through the same shared label;
    /// copy_keep_both gets null, so only its title and message are painted. The two getters below
    /// follow the same rule.
    /// </summary>
    private Label SourceLabel
    {
      get
      {
        switch (ItemType)
        {
          case ItemTypeID.copy_and_replace: return this.labelSource;
          case ItemTypeID.dont_copy: return this.labelSource;
        }
        return null;
      }
    }

    private Label DestinationLabel
    {
      get
      {
        switch (ItemType)
        {
          case ItemTypeID.copy_and_replace: return this.labelDestination;
          case ItemTypeID.dont_copy: return this.labelDestination;
        }
        return null;
      }
    }

    private PictureBox PreviewPictureControl
    {
      get
      {
        switch (ItemType)
        {
          case ItemTypeID.copy_and_replace: return this.pictureBoxPreview;
          case ItemTypeID.dont_copy: return this.pictureBoxPreview;
        }
        return null;
      }
    }

    /// <summary>
    /// Sets the Visible flags of the title, message and preview controls for the current type;
    /// labelSource and labelDestination are not changed here. These flags decide what the designer
    /// shows and which children OnHandleCreated finds visible and hides.
    /// </summary>
    private void IntitItemType()
    {
      switch (ItemType)
      {
      case ItemTypeID.copy_and_replace:
        this.pictureBoxPreview.Visible = this.labelCopyAndReplaceMsg.Visible = this.labelCopyAndReplace.Visible = true;
        this.labelCopyKeepBoth.Visible = this.labelCopyKeepBothMsg.Visible = this.labelDontCopy.Visible = this.labelDontCopyMsg.Visible = false;
        break;

      case ItemTypeID.copy_keep_both:
        this.labelCopyKeepBoth.Visible = this.labelCopyKeepBothMsg.Visible = true;
        this.labelCopyAndReplace.Visible = this.labelDontCopy.Visible = this.pictureBoxPreview.Visible = this.labelCopyAndReplaceMsg.Visible = this.labelDontCopyMsg.Visible = false;
        break;

      case ItemTypeID.dont_copy:
        this.pictureBoxPreview.Visible = this.labelDontCopy.Visible = this.labelDontCopyMsg.Visible = true;
        this.labelCopyKeepBoth.Visible = this.labelCopyAndReplace.Visible = this.labelCopyAndReplaceMsg.Visible = this.labelCopyKeepBothMsg.Visible = false;
        break;
      }
    }

    /// <summary>
    /// The setter reapplies visibility at once; the dialog's InitializeComponent sets this on each
    /// panel.
    /// </summary>
    public ItemTypeID ItemType
    {
      get{ return m_ItemType; }
      set 
      { 
        m_ItemType = value;
        IntitItemType();
      }
    }

    /// <summary>
    /// The value goes into labelSource.Text, which DrawLabel reads at paint time.
    /// </summary>
    public string Source
    {
      get { return m_sSource; }
      set
      {
        m_sSource = value;
        this.labelSource.Text = m_sSource;
      }
    }

    public string Destination
    {
      get { return m_sDestination; }
      set
      {
        m_sDestination = value;
        this.labelDestination.Text = m_sDestination;

      }
    }

    /// <summary>
    /// The caller keeps ownership of the bitmap it passes in; the control stores a copy scaled
    /// uniformly to fit the picture box. Null just clears the preview.
    /// </summary>
    public Bitmap Preview
    {
      get{return m_Preview;}
      set
      {
        // The picture box is detached before the old bitmap is disposed, so it never refers to a
        // disposed image.
        this.pictureBoxPreview.Image = null;
        if( null != m_Preview )
        {
          m_Preview.Dispose();
        }
        m_Preview = null;
        try
        {
          if( null != value )
          {
            SizeF imageSize = new SizeF(value.Width, value.Height);
            SizeF previewSize = new System.Drawing.SizeF(this.pictureBoxPreview.Width, this.pictureBoxPreview.Height);

            // The smaller ratio fits both sides. Example: a 400x300 image in a 78x55 box gives
            // min(0.195, 0.1833) = 0.1833, so the copy is 73x55 after truncation to int. A very
            // thin image can truncate to a zero side; the Bitmap constructor then throws, the
            // error is reported, and the preview stays empty.
            float scale = Math.Min(previewSize.Width / imageSize.Width, previewSize.Height / imageSize.Height);

            m_Preview = new System.Drawing.Bitmap((int)(imageSize.Width * scale), (int)(imageSize.Height * scale), System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            using (Graphics g = Graphics.FromImage(m_Preview))
            {
              g.SmoothingMode = SmoothingMode.AntiAlias;
              g.InterpolationMode = InterpolationMode.HighQualityBicubic;
              g.DrawImage(value, RectangleF.FromLTRB(0, 0, m_Preview.Width, m_Preview.Height),RectangleF.FromLTRB(0, 0, value.Width, value.Height), GraphicsUnit.Pixel);
            }
          }
        }
        catch (Exception ex)
        {
          HostUtils.ExceptionReport(ex);
        }

        // The picture box gets the copy as well, though at runtime it is hidden and OnPaint draws
        // the copy through Preview.
        this.pictureBoxPreview.Image = m_Preview;
      }
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label labelCopyAndReplace;
    private System.Windows.Forms.Label labelCopyAndReplaceMsg;
    private System.Windows.Forms.Label labelDestination;
    private System.Windows.Forms.PictureBox pictureBoxPreview;
    private System.Windows.Forms.Label labelSource;
    private System.Windows.Forms.Label labelDontCopy;
    private System.Windows.Forms.Label labelCopyKeepBoth;
    private System.Windows.Forms.Label labelDontCopyMsg;
    private System.Windows.Forms.Label labelCopyKeepBothMsg;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportBlockOverwriteWarningItem));
      this.labelCopyAndReplace = new System.Windows.Forms.Label();
      this.labelCopyAndReplaceMsg = new System.Windows.Forms.Label();
      this.labelDestination = new System.Windows.Forms.Label();
      this.pictureBoxPreview = new System.Windows.Forms.PictureBox();
      this.labelSource = new System.Windows.Forms.Label();
      this.labelDontCopy = new System.Windows.Forms.Label();
      this.labelCopyKeepBoth = new System.Windows.Forms.Label();
      this.labelDontCopyMsg = new System.Windows.Forms.Label();
      this.labelCopyKeepBothMsg = new System.Windows.Forms.Label();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPreview)).BeginInit();
      this.SuspendLayout();
      // 
      // labelCopyAndReplace
      // 
      resources.ApplyResources(this.labelCopyAndReplace, "labelCopyAndReplace");
      this.labelCopyAndReplace.ForeColor = System.Drawing.Color.Blue;
      this.labelCopyAndReplace.Name = "labelCopyAndReplace";
      // 
      // labelCopyAndReplaceMsg
      // 
      resources.ApplyResources(this.labelCopyAndReplaceMsg, "labelCopyAndReplaceMsg");
      this.labelCopyAndReplaceMsg.ForeColor = System.Drawing.Color.Blue;
      this.labelCopyAndReplaceMsg.Name = "labelCopyAndReplaceMsg";
      // 
      // labelDestination
      // 
      resources.ApplyResources(this.labelDestination, "labelDestination");
      this.labelDestination.AutoEllipsis = true;
      this.labelDestination.Name = "labelDestination";
      // 
      // pictureBoxPreview
      // 
      resources.ApplyResources(this.pictureBoxPreview, "pictureBoxPreview");
      this.pictureBoxPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.pictureBoxPreview.Name = "pictureBoxPreview";
      this.pictureBoxPreview.TabStop = false;
      // 
      // labelSource
      // 
      resources.ApplyResources(this.labelSource, "labelSource");
      this.labelSource.AutoEllipsis = true;
      this.labelSource.ForeColor = System.Drawing.Color.Blue;
      this.labelSource.Name = "labelSource";
      // 
      // labelDontCopy
      // 
      resources.ApplyResources(this.labelDontCopy, "labelDontCopy");
      this.labelDontCopy.ForeColor = System.Drawing.Color.Blue;
      this.labelDontCopy.Name = "labelDontCopy";
      // 
      // labelCopyKeepBoth
      // 
      resources.ApplyResources(this.labelCopyKeepBoth, "labelCopyKeepBoth");
      this.labelCopyKeepBoth.ForeColor = System.Drawing.Color.Blue;
      this.labelCopyKeepBoth.Name = "labelCopyKeepBoth";
      // 
      // labelDontCopyMsg
      // 
      resources.ApplyResources(this.labelDontCopyMsg, "labelDontCopyMsg");
      this.labelDontCopyMsg.ForeColor = System.Drawing.Color.Blue;
      this.labelDontCopyMsg.Name = "labelDontCopyMsg";
      // 
      // labelCopyKeepBothMsg
      // 
      resources.ApplyResources(this.labelCopyKeepBothMsg, "labelCopyKeepBothMsg");
      this.labelCopyKeepBothMsg.AutoEllipsis = true;
      this.labelCopyKeepBothMsg.ForeColor = System.Drawing.Color.Blue;
      this.labelCopyKeepBothMsg.Name = "labelCopyKeepBothMsg";
      // 
      // ExportBlockOverwriteWarningItem
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.SystemColors.Control;
      this.Controls.Add(this.labelCopyKeepBothMsg);
      this.Controls.Add(this.labelDontCopyMsg);
      this.Controls.Add(this.labelCopyKeepBoth);
      this.Controls.Add(this.labelDontCopy);
      this.Controls.Add(this.labelSource);
      this.Controls.Add(this.pictureBoxPreview);
      this.Controls.Add(this.labelDestination);
      this.Controls.Add(this.labelCopyAndReplaceMsg);
      this.Controls.Add(this.labelCopyAndReplace);
      this.Name = "ExportBlockOverwriteWarningItem";
      ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPreview)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    #endregion
  }

}
