namespace RhinoSplash
{
  partial class Thumbnail
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Thumbnail));
      Table = new System.Windows.Forms.TableLayoutPanel();
      m_label = new System.Windows.Forms.Label();
      panelPadding = new System.Windows.Forms.Panel();
      m_image_panel = new System.Windows.Forms.Panel();
      Table.SuspendLayout();
      panelPadding.SuspendLayout();
      SuspendLayout();
			// 
			// Table
			// 
      resources.ApplyResources(Table, "Table");
      Table.Controls.Add(m_label, 0, 1);
      Table.Controls.Add(panelPadding, 0, 0);
      Table.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.FixedSize;
      Table.Name = "Table";
      Table.Click += m_image_panel_Click;
      Table.MouseEnter += Thumbnail_MouseEnter;
      Table.MouseLeave += Thumbnail_MouseLeave;
			// 
			// m_label
			// 
      m_label.AutoEllipsis = true;
      m_label.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(m_label, "m_label");
      m_label.Name = "m_label";
      m_label.Click += m_image_panel_Click;
      m_label.MouseEnter += Thumbnail_MouseEnter;
      m_label.MouseLeave += Thumbnail_MouseLeave;
			// 
			// panelPadding
			// 
      panelPadding.Controls.Add(m_image_panel);
      resources.ApplyResources(panelPadding, "panelPadding");
      panelPadding.Name = "panelPadding";
      panelPadding.Click += m_image_panel_Click;
      panelPadding.MouseEnter += Thumbnail_MouseEnter;
      panelPadding.MouseLeave += Thumbnail_MouseLeave;
			// 
			// m_image_panel
			// 
      resources.ApplyResources(m_image_panel, "m_image_panel");
      m_image_panel.BackColor = System.Drawing.Color.WhiteSmoke;
      m_image_panel.Name = "m_image_panel";
      m_image_panel.Click += m_image_panel_Click;
      m_image_panel.Paint += m_image_panel_Paint;
      m_image_panel.MouseEnter += Thumbnail_MouseEnter;
      m_image_panel.MouseLeave += Thumbnail_MouseLeave;
			// 
			// $this
			// 
      resources.ApplyResources(this, "$this");
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      BackColor = System.Drawing.Color.White;
      Controls.Add(Table);
      Name = "Thumbnail";
      Load += Thumbnail_Load;
      Click += m_image_panel_Click;
      MouseEnter += Thumbnail_MouseEnter;
      MouseLeave += Thumbnail_MouseLeave;
      Table.ResumeLayout(false);
      panelPadding.ResumeLayout(false);
      ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.TableLayoutPanel Table;
    private System.Windows.Forms.Panel m_image_panel;
    private System.Windows.Forms.Label m_label;
    private System.Windows.Forms.Panel panelPadding;


  }
}
