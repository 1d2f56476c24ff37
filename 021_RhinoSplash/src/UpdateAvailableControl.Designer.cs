namespace RhinoSplash
{
  partial class UpdateAvailableControl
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateAvailableControl));
      label1 = new System.Windows.Forms.Label();
      UpdateAvailableButton = new System.Windows.Forms.Button();
      SuspendLayout();
			// 
			// label1
			// 
      resources.ApplyResources(label1, "label1");
      label1.Name = "label1";
			// 
			// UpdateAvailableButton
			// 
      resources.ApplyResources(UpdateAvailableButton, "UpdateAvailableButton");
      UpdateAvailableButton.BackColor = System.Drawing.Color.FromArgb(200, 0, 0);
      UpdateAvailableButton.FlatAppearance.BorderColor = System.Drawing.Color.DarkRed;
      UpdateAvailableButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(200, 0, 0);
      UpdateAvailableButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(230, 0, 0);
      UpdateAvailableButton.ForeColor = System.Drawing.Color.White;
      UpdateAvailableButton.Name = "UpdateAvailableButton";
      UpdateAvailableButton.UseVisualStyleBackColor = false;
      UpdateAvailableButton.Click += UpdateAvailableButtonClick;
			// 
			// $this
			// 
      resources.ApplyResources(this, "$this");
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      BackColor = System.Drawing.Color.Transparent;
      Controls.Add(UpdateAvailableButton);
      Controls.Add(label1);
      Name = "UpdateAvailableControl";
      Load += UpdateAvailableControl_Load;
      Paint += UpdateAvailable_Paint;
      ResumeLayout(false);
      PerformLayout();
    }

    #endregion

    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button UpdateAvailableButton;

  }
}
