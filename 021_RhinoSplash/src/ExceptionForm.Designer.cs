namespace RhinoSplash
{
  partial class ExceptionForm
  {
    System.ComponentModel.IContainer components = null;
    System.Windows.Forms.Label label1;
    System.Windows.Forms.TextBox textBox1;

    protected override void Dispose (bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    void InitializeComponent ()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExceptionForm));
      label1 = new System.Windows.Forms.Label();
      textBox1 = new System.Windows.Forms.TextBox();
      SuspendLayout();
      // 
      // label1
      // 
      resources.ApplyResources(label1, "label1");
      label1.Name = "label1";
      // 
      // textBox1
      // 
      resources.ApplyResources(textBox1, "textBox1");
      textBox1.Name = "textBox1";
      // 
      // ExceptionForm
      // 
      resources.ApplyResources(this, "$this");
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      Controls.Add(textBox1);
      Controls.Add(label1);
      Name = "ExceptionForm";
      TopMost = true;
      Load += new System.EventHandler(ExceptionForm_Load);
      ResumeLayout(false);
      PerformLayout();
    }
  }
}
