// Stand-in for the older node editor's SDK: the dialog for typing an expression, with the variables
// it may use and a preview callback for the text being typed.
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper.Kernel.Expressions;

namespace Grasshopper.GUI
{
  public class GH_ExpressionEditor : Form
  {
    public delegate void GH_PreviewExpression(string expression);

    private readonly TextBox m_text = new TextBox { Dock = DockStyle.Fill };

    public GH_ExpressionEditor()
    {
      Controls.Add(m_text);
      m_text.TextChanged += (s, e) => PreviewDelegate?.Invoke(m_text.Text);
    }

    public Dictionary<string, GH_Variant> Variables { get; } = new Dictionary<string, GH_Variant>();
    public GH_PreviewExpression PreviewDelegate { get; set; }

    public string Expression
    {
      get => m_text.Text;
      set => m_text.Text = value;
    }
  }
}
