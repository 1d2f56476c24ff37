namespace RhinoSplash
{
  partial class ThumbnailView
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ThumbnailView));
      tabelLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
      SuspendLayout();
			// 
			// tabelLayoutPanel
			// 
      tabelLayoutPanel.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(tabelLayoutPanel, "tabelLayoutPanel");
      tabelLayoutPanel.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.AddColumns;
      tabelLayoutPanel.Name = "tabelLayoutPanel";
			// 
			// $this
			// 
      resources.ApplyResources(this, "$this");
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      BackColor = System.Drawing.Color.Transparent;
      Controls.Add(tabelLayoutPanel);
      Name = "ThumbnailView";
      Load += ThumbnailView_Load;
      Paint += ThumbnailPanel_Paint;
      ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.TableLayoutPanel tabelLayoutPanel;

  }
}
