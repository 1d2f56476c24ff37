/*
 * Shows a borderless window that never takes focus, displaying a macro's large image and text
 * while the macro is being dragged. Setting Macro fills the picture and caption. Setting
 * MouseOverButton changes the drop message, shows or hides the left/right hint labels and changes
 * the window's height. GetFormBorderPath builds one shape for two uses: it clips the window in
 * SetFormClippingRegion and draws its outline in OnPaint. Both are recomputed on load, on resize
 * and when the hover style changes while the window is visible.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Toolbars
{
  /// <summary>
  /// Summary description for MacroBrowserDragForm.
  /// </summary>
  internal class MacroBrowserDragForm : Form
  {
    #region members

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private PictureBox pictureBox;
    private Label labelMacro;
    private Label labelDropMessage;
    private Label labelLeftMessage;
    private Label labelRightMessage;
    private ToolTip toolTip1;
    /// <summary>
    /// Attached to this form in the constructor, after InitializeComponent has created the child
    /// controls.
    /// </summary>
    private readonly Rhino.UI.InitializeFormOrUserControlComponent m_InitializeFormOrUserControlComponent = new Rhino.UI.InitializeFormOrUserControlComponent();

    private Macro m_Macro;

    #endregion

    #region construction

    public MacroBrowserDragForm()
    {
      // The window is fully user-painted and double-buffered so the outline drawn in OnPaint is
      // redrawn on every resize without flicker.
      SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, value: true);
      InitializeComponent();
      m_InitializeFormOrUserControlComponent.AttachToForm(this, Rhino.Toolbars.ToolBarsPlugin.ThePlugIn);
    }

    #endregion

    public Macro Macro
    {
      get { return m_Macro; }
      set
      {
        // Clears the old image and text first, so assigning null leaves the window blank rather
        // than still showing the previous macro.
        pictureBox.BackgroundImage = null;
        labelMacro.Text = "";

        m_Macro = value;
        if (m_Macro != null)
        {
          labelMacro.Text = m_Macro.TextString;
          pictureBox.BackgroundImage = m_Macro.File.Bitmaps.CachedExtractedBitmap(BitmapCollections.CollectionImageSize.Large, m_Macro.BitmapId);
        }
      }
    }

    public Bitmap Bitmap
    {
      get { return pictureBox.BackgroundImage as Bitmap; }
    }

    internal enum MouseOverButtonStyle
    {
      not_over_button,
      over_button,
      assign_left,
      assign_right
    }
    
    public MouseOverButtonStyle MouseOverButton
    {
      get { return m_MouseOverButtonStyle; }
      set
      {
        MouseOverButtonStyle old_button_style = m_MouseOverButtonStyle;
        m_MouseOverButtonStyle = value;
        // The left and right hint labels are shown only in the over_button state and hidden in the
        // other three.
        labelRightMessage.Visible = labelLeftMessage.Visible = value == MouseOverButtonStyle.over_button;
        switch(value)
        {
          case MouseOverButtonStyle.assign_left:
            labelDropMessage.ForeColor = Color.DarkRed;
            labelDropMessage.Text = Rhino.UI.Localization.LocalizeString("Assign macro to left button", 147);
            break;
          case MouseOverButtonStyle.assign_right:
            labelDropMessage.ForeColor = Color.DarkRed;
            labelDropMessage.Text = Rhino.UI.Localization.LocalizeString("Assign macro to right button", 171);
            break;
          // Covers both not_over_button and over_button, which share the neutral colour and the
          // generic drop text.
          default:
            labelDropMessage.ForeColor = labelMacro.ForeColor;
            labelDropMessage.Text = Rhino.UI.Localization.LocalizeString("Drop macro on to toolbar or menu to add", 172);
            break;
        }

        // Reshapes only on a real change while visible; a hidden form picks up its shape later
        // through OnLoad or OnSizeChanged.
        if (old_button_style != m_MouseOverButtonStyle && Visible)
        {
          SetFormClippingRegion();
          Refresh();
        }
      }
    }

    MouseOverButtonStyle m_MouseOverButtonStyle;

    protected override bool ShowWithoutActivation
    {
      get { return true; }
    }

    protected override CreateParams CreateParams
    {
      get
      {
        var result = base.CreateParams;
        // Together with ShowWithoutActivation, this keeps the drag window from taking focus away
        // from the window being dragged over.
        result.ExStyle |= 0x08000000; // WS_EX_NOACTIVATE
        return result;
      }
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      SetFormClippingRegion();
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      SetFormClippingRegion();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
      // The outline path is one pixel smaller than the clipping path, so a one-pixel pen line
      // stays inside the clipped region.
      using (var border_path = GetFormBorderPath(border_path: true))
      {
        using (var pen = new Pen(ForeColor))
          e.Graphics.DrawPath(pen, border_path);
      }

      base.OnPaint(e);
    }

    void SetFormClippingRegion()
    {
      using (var form_path = GetFormBorderPath(false))
        Region = new Region(form_path);
    }

    GraphicsPath GetFormBorderPath(bool border_path)
    {
      var rect = ClientRectangle;
      // Cuts the height just below the drop message, leaving the hint labels outside the shape;
      // e.g. message bottom 100, picture top 8, client top 0 gives height 108.
      if (MouseOverButton != MouseOverButtonStyle.over_button)
        rect.Height = labelDropMessage.Bounds.Bottom + pictureBox.Bounds.Top - rect.Top;

      rect.Width -= (border_path ? 2 : 1);
      rect.Height -= (border_path ? 2 : 1);
      return ButtonRenderer.ButtonEdgePath(rect, false, 4);
    }

    #region From designer

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Disposing components also disposes toolTip1, which was created inside that container.
      if (disposing)
      {
        if (components != null) 
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MacroBrowserDragForm));
      this.pictureBox = new System.Windows.Forms.PictureBox();
      this.labelMacro = new System.Windows.Forms.Label();
      this.labelDropMessage = new System.Windows.Forms.Label();
      this.labelLeftMessage = new System.Windows.Forms.Label();
      this.labelRightMessage = new System.Windows.Forms.Label();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
      this.SuspendLayout();
      // 
      // pictureBox
      // 
      this.pictureBox.BackColor = System.Drawing.Color.DarkGray;
      resources.ApplyResources(this.pictureBox, "pictureBox");
      this.pictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.pictureBox.Name = "pictureBox";
      this.pictureBox.TabStop = false;
      // 
      // labelMacro
      // 
      resources.ApplyResources(this.labelMacro, "labelMacro");
      this.labelMacro.AutoEllipsis = true;
      this.labelMacro.Name = "labelMacro";
      // 
      // labelDropMessage
      // 
      resources.ApplyResources(this.labelDropMessage, "labelDropMessage");
      this.labelDropMessage.Name = "labelDropMessage";
      // 
      // labelLeftMessage
      // 
      resources.ApplyResources(this.labelLeftMessage, "labelLeftMessage");
      this.labelLeftMessage.Name = "labelLeftMessage";
      // 
      // labelRightMessage
      // 
      resources.ApplyResources(this.labelRightMessage, "labelRightMessage");
      this.labelRightMessage.Name = "labelRightMessage";
      // 
      // $this
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.WhiteSmoke;
      this.ControlBox = false;
      this.Controls.Add(this.labelRightMessage);
      this.Controls.Add(this.labelLeftMessage);
      this.Controls.Add(this.labelDropMessage);
      this.Controls.Add(this.labelMacro);
      this.Controls.Add(this.pictureBox);
      this.DoubleBuffered = true;
      this.ForeColor = System.Drawing.SystemColors.ControlText;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "MacroBrowserDragForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
  }
}
