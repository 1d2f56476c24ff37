/*
 * A top-most form whose text box lists an exception's message, target site and stack trace, then
 * the same for each inner exception under an "Inner Exception:" header.
 */
using System;
using System.Text;
using System.Windows.Forms;
using RhinoWindows.Forms;
using RhinoWindows.WindowsLocalization;

namespace RhinoSplash
{
  internal partial class ExceptionForm : Form
  {
    public ExceptionForm (Exception ex)
    {
      FormUtilities.Initialize(this);
      InitializeComponent();
      Exception e = ex;
      StringBuilder sb = new StringBuilder();
      while (e != null)
      {
        sb.Append(e.Message).Append("\r\n");
        sb.Append(e.TargetSite).Append("\r\n\r\n");
        sb.Append(e.StackTrace).Append("\r\n");
        e = e.InnerException;
        if (e != null)
          sb.Append("\r\n\r\n").Append("Inner Exception:\r\n");
      }
      textBox1.Text = sb.ToString();
      // Places the caret at the start with nothing selected.
      textBox1.Select(0, 0);
    }

    void ExceptionForm_Load (object sender, EventArgs e)
    {
      this.LocalizeForm();
    }
  }
}
