namespace Toolbars.MenuEditor
{
  sealed partial class MenuItemUpdateCodeForm
  {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.TextBox textBoxCode;
    private System.Windows.Forms.Button buttonHelp;
    private System.Windows.Forms.Button buttonClose;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.Label labelCodeType;
    private System.Windows.Forms.Button buttonClipboard;
    private System.Windows.Forms.ToolTip toolTip1;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MenuItemUpdateCodeForm));
      this.textBoxCode = new System.Windows.Forms.TextBox();
      this.buttonHelp = new System.Windows.Forms.Button();
      this.buttonClose = new System.Windows.Forms.Button();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.labelCodeType = new System.Windows.Forms.Label();
      this.buttonClipboard = new System.Windows.Forms.Button();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.SuspendLayout();
      // 
      // textBoxCode
      // 
      resources.ApplyResources(this.textBoxCode, "textBoxCode");
      this.textBoxCode.HideSelection = false;
      this.textBoxCode.Name = "textBoxCode";
      // 
      // buttonHelp
      // 
      resources.ApplyResources(this.buttonHelp, "buttonHelp");
      this.buttonHelp.Image = Toolbars.Properties.Resources.help24x24;
      this.buttonHelp.Name = "buttonHelp";
      this.buttonHelp.UseVisualStyleBackColor = true;
      this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
      // 
      // buttonClose
      // 
      resources.ApplyResources(this.buttonClose, "buttonClose");
      this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.buttonClose.Name = "buttonClose";
      this.buttonClose.UseVisualStyleBackColor = true;
      // 
      // pictureBox1
      // 
      this.pictureBox1.Image = Toolbars.Properties.Resources.CSharp;
      resources.ApplyResources(this.pictureBox1, "pictureBox1");
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.TabStop = false;
      // 
      // labelCodeType
      // 
      resources.ApplyResources(this.labelCodeType, "labelCodeType");
      this.labelCodeType.Name = "labelCodeType";
      // 
      // buttonClipboard
      // 
      resources.ApplyResources(this.buttonClipboard, "buttonClipboard");
      this.buttonClipboard.Image = Toolbars.Properties.Resources.copy24x24;
      this.buttonClipboard.Name = "buttonClipboard";
      this.toolTip1.SetToolTip(this.buttonClipboard, resources.GetString("buttonClipboard.ToolTip"));
      this.buttonClipboard.UseVisualStyleBackColor = true;
      this.buttonClipboard.Click += new System.EventHandler(this.buttonClipboard_Click);
      // 
      // toolTip1
      // 
      this.toolTip1.IsBalloon = true;
      // 
      // MenuItemUpdateCodeForm
      // 
      this.AcceptButton = this.buttonClose;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.buttonClipboard);
      this.Controls.Add(this.pictureBox1);
      this.Controls.Add(this.buttonHelp);
      this.Controls.Add(this.buttonClose);
      this.Controls.Add(this.labelCodeType);
      this.Controls.Add(this.textBoxCode);
      this.HelpButton = true;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "MenuItemUpdateCodeForm";
      this.ShowInTaskbar = false;
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
