/*
 * Evaluates a user-written expression once per solution iteration, with one input per variable and
 * a single generic Result output. BeforeSolveInstance turns each input nickname into a variable
 * name, reports invalid names as errors, rewrites the expression and caches its symbols in a fresh
 * parser. SolveInstance then binds each input value to its variable by index and evaluates.
 * m_variables and m_parser are the state shared between those two steps, so the order of
 * m_variables must match Params.Input. The expression text is saved through Write/Read, edited in
 * a dialog, and can be set together with the inputs from init code of the form f(a,b)=expr.
 */
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MathComponents.ExpressionComponents
{
  public class Component_Expression : GH_Component, IGH_VariableParameterComponent, IGH_InitCodeAware
  {
    /// <summary>
    /// Cleared in BeforeSolveInstance when a variable name or the rewritten expression is unusable;
    /// SolveInstance then returns at once and sets no output.
    /// </summary>
    private bool m_valid;
    /// <summary>
    /// Rebuilt before every solution and left null whenever m_valid is false.
    /// </summary>
    private GH_ExpressionParser m_parser;
    /// <summary>
    /// Variable names in input order; SolveInstance looks a name up with the same index as its
    /// input parameter.
    /// </summary>
    private List<string> m_variables;
    private string m_expression;

    public Component_Expression()
      : base("Expression", "Expression", "Evaluate an expression", "Maths", "Script")
    {
      this.m_valid = true;
      this.m_variables = new List<string>();
      // Refers to x and y, the two default inputs registered in RegisterInputParams.
      this.m_expression = "Format(\"{0}, {1}\", x, y)";
      // Both events go to ParamNameChanged, which keeps each input's Name and Description in step
      // with its NickName.
      this.Params.ParameterNickNameChanged += new GH_ComponentParamServer.ParameterNickNameChangedEventHandler(this.ParamNameChanged);
      this.Params.ParameterChanged += new GH_ComponentParamServer.ParameterChangedEventHandler(this.ParamNameChanged);
    }

    /// <summary>
    /// Accepts text such as "f(a, b) = a + b". The names between the first parentheses replace all
    /// existing inputs, and the text after the first '=' following the closing parenthesis becomes
    /// the expression. Null, blank or text not starting with "f(" changes nothing.
    /// </summary>
    public void SetInitCode(string code)
    {
      if (string.IsNullOrWhiteSpace(code) || code.StartsWith("f(", StringComparison.Ordinal) == false)
      {
        return;
      }

      int openIndex = code.IndexOf('(');
      // With no ')' IndexOf returns -1, so the name list runs to the end of the string: "f(a,b"
      // has close index 5 and gives names a and b with an empty expression.
      int closeIndex = code.IndexOf(')', openIndex);
      if (closeIndex < openIndex)
        closeIndex = code.Length;

      int equalsIndex = code.IndexOf('=', closeIndex);
      string[] names = code.Substring(openIndex + 1, closeIndex - openIndex - 1).Split(',');
      // Cleared first so that code without '=' leaves an empty expression instead of keeping the
      // previous one.
      this.Expression = string.Empty;

      // For "f(x,y)=x*y" the open index is 1, close is 5 and equals is 6, so the expression
      // becomes "x*y".
      if (equalsIndex > closeIndex)
        this.Expression = code.Substring(equalsIndex + 1).Trim();
      while (this.Params.Input.Count > 0)
        this.Params.UnregisterInputParameter(this.Params.Input[0]);
      for (int index = 0; index < names.Length; ++index)
      {
        string Name = names[index];
        // Blank entries, as in "f(a,,b)" or "f()", create no input.
        if (!string.IsNullOrWhiteSpace(Name))
        {
          // CreateParameter invents a unique nickname, which is then overwritten by the trimmed
          // name from the init code.
          Grasshopper.Kernel.IGH_Param param = this.CreateParameter(GH_ParameterSide.Input, this.Params.Input.Count);
          param.NickName = Name.Trim();
          this.Params.RegisterInputParam(param);
        }
      }
      // Gives the new inputs optional item access, a Name and a Description.
      this.VariableParameterMaintenance();
    }

    public override void CreateAttributes()
    {
      this.m_attributes = new Component_Expression_Attributes(this);
    }

    protected override System.Drawing.Bitmap Icon
    {
      get
      {
        return MathComponents.My.Resources.Resources.Expression_24x24;
      }
    }

    public override GH_Exposure Exposure
    {
      get
      {
        return GH_Exposure.primary;
      }
    }

    public override Guid ComponentGuid
    {
      get
      {
        return new Guid("{9DF5E896-552D-4c8c-B9CA-4FC147FFA022}");
      }
    }

    /// <summary>
    /// Prepares the shared state for SolveInstance: one variable name per input, plus a parser with
    /// the expression's symbols already cached.
    /// </summary>
    protected override void BeforeSolveInstance()
    {
      this.m_variables = new List<string>();
      this.m_parser = null;
      this.m_valid = true;
      checked
      {
        int lastIndex = this.Params.Input.Count - 1;
        for (int Index = 0; Index <= lastIndex; ++Index)
        {
          // A name that fails validation is still added to m_variables so the indices stay aligned
          // with the inputs.
          string variableName = GH_Convert.ToVariableName(this.Params.Input[Index].NickName);
          if (!GH_ExpressionParser.IsValidVariableName(variableName))
          {
            string message = string.Format("Parameter \"{0}\" has an invalid name. Only use alphanumeric characters and don't start with a number.", variableName);
            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, message);
            this.m_valid = false;
          }
          this.m_variables.Add(variableName);
        }
        // A null or empty rewrite marks the component invalid without adding a runtime message.
        string text = GH_ExpressionSyntaxWriter.RewriteForEvaluator(this.Expression);
        if (text == null)
          this.m_valid = false;
        else if (text.Length == 0)
          this.m_valid = false;
        if (!this.m_valid)
          return;
        // Symbols are cached once here, so each SolveInstance call only binds variables and
        // evaluates.
        this.m_parser = this.OnPingDocument().CreateExpressionParser();
        this.m_parser.CacheSymbols(text);
      }
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      if (!this.m_valid)
        return;
      try
      {
        checked
        {
          int lastIndex = this.Params.Input.Count - 1;
          for (int Index = 0; Index <= lastIndex; ++Index)
          {
            GH_Variant v = null;
            DA.GetData<GH_Variant>(Index, ref v);
            // A missing or unconnected input becomes an empty GH_Variant, so every variable is
            // still defined for the evaluation.
            if (v == null)
              v = new GH_Variant();
            this.m_parser.AddVariableEx(this.m_variables[Index], v);
          }
          GH_Variant v1 = this.m_parser.Evaluate();
          // A null result sets a null output and a warning that names the variables, not their
          // values.
          if (v1.Type == GH_VariantType.Null)
          {
            DA.SetData(0, null);
            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Expression failed to return a value for: " + string.Join(", ", (IEnumerable<string>)this.m_variables));
          }
          else
            DA.SetData(0, v1.ToGoo());
        }
      }
      catch (Exception ex)
      {
        Exception e = ex;
        // With no inputs, any evaluation error outputs the expression text itself as a string,
        // with no runtime message.
        if (this.Params.Input.Count == 0)
          DA.SetData(0, new GH_String(this.Expression));
        else
        {
          DA.SetData(0, null);
          this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Expression generated an error for (" + string.Join(", ", (IEnumerable<string>)this.m_variables) + "): " + e.Message);
        }
      }
    }

    /// <summary>
    /// Never returns null: assigning null stores an empty string.
    /// </summary>
    public string Expression
    {
      get
      {
        return this.m_expression;
      }
      set
      {
        if (value == null)
          value = string.Empty;
        this.m_expression = value;
      }
    }

    /// <summary>
    /// Opens a modal editor that receives each input's first volatile item as that variable's
    /// value, so its preview can evaluate with current data.
    /// </summary>
    public void ShowExpressionEditor()
    {
      this.TriggerAutoSave();
      using (GH_ExpressionEditor ghExpressionEditor = new GH_ExpressionEditor())
      {
        ghExpressionEditor.PreviewDelegate = new GH_ExpressionEditor.GH_PreviewExpression(this.EditorPreview);
        using (List<Grasshopper.Kernel.IGH_Param>.Enumerator enumerator = this.Params.Input.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            // The cast requires each input to be a VariantParameter, which is what CreateParameter
            // and RegisterInputParams create.
            var variantParameter = (VariantParameter)enumerator.Current;
            VariantType variantValue = ((GH_Structure<VariantType>)(object)variantParameter.VolatileData).get_FirstItem(true);
            ghExpressionEditor.Variables.Add(GH_Convert.ToVariableName(variantParameter.NickName), variantValue == null ? new GH_Variant() : variantValue.Value);
          }
        }
        ghExpressionEditor.Expression = this.Expression;
        GH_WindowsFormUtil.CenterFormOnCursor(ghExpressionEditor, true);
        // Only OK commits the new text, and an undo record is made before the change.
        if (ghExpressionEditor.ShowDialog((IWin32Window)Grasshopper.Instances.DocumentEditor) == DialogResult.OK)
        {
          this.RecordUndoEvent("Change Expression");
          this.Expression = ghExpressionEditor.Expression;
          if (this.Expression == null)
            this.Expression = string.Empty;
        }
      }
      // Runs whether or not the dialog was accepted, so the solution is recomputed from the stored
      // expression after any previews.
      this.ExpireSolution(true);
    }

    /// <summary>
    /// Swaps in the candidate, recomputes the solution at once with it, then restores the stored
    /// expression, so a preview makes no lasting change.
    /// </summary>
    protected void EditorPreview(string newExpression)
    {
      this.TriggerAutoSave();
      string expression = this.Expression;
      this.Expression = newExpression;
      if (this.Expression.Length == 0)
        this.Expression = null;
      this.ExpireSolution(true);
      this.Expression = expression;
    }

    public override bool Write(GH_IWriter writer)
    {
      // Saved under the key "Expression".
      writer.SetString("Expression", this.Expression);
      return base.Write(writer);
    }

    public override bool Read(GH_IReader reader)
    {
      // Set through the property, so a null read becomes an empty string.
      this.Expression = reader.GetString("Expression");
      return base.Read(reader);
    }

    /// <summary>
    /// Two default inputs, x and y, matching the default expression.
    /// </summary>
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      var variantParameter1 = new VariantParameter();
      var variantParameter2 = new VariantParameter();
      pManager.AddParameter(variantParameter1, "x", "x", "", GH_ParamAccess.item);
      pManager.AddParameter(variantParameter2, "y", "y", "", GH_ParamAccess.item);
      this.VariableParameterMaintenance();
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGenericParameter("Result", "R", "Result of expression", GH_ParamAccess.item);
    }

    /// <summary>
    /// Inputs can be added and removed freely; the single Result output is fixed.
    /// </summary>
    public bool CanInsertParameter(GH_ParameterSide side, int index)
    {
      return side != GH_ParameterSide.Output;
    }

    public bool CanRemoveParameter(GH_ParameterSide side, int index)
    {
      return side != GH_ParameterSide.Output;
    }

    public Grasshopper.Kernel.IGH_Param CreateParameter(GH_ParameterSide side, int index)
    {
      // The new input's nickname comes from InventUniqueNickname, given this letter string and the
      // variable names of the current inputs, and is used for both Name and NickName.
      string UnavailableNames = "xyzuvwabcdefghklmnopqrst";
      string nickName = GH_ComponentParamServer.InventUniqueNickname(UnavailableNames, this.Params.Input.Select<Grasshopper.Kernel.IGH_Param, string>((Func<Grasshopper.Kernel.IGH_Param, string>) (x => GH_Convert.ToVariableName(x.NickName))).ToArray<string>());
      return (Grasshopper.Kernel.IGH_Param) new VariantParameter()
      {
        Name = nickName,
        NickName = nickName
      };
    }

    public bool DestroyParameter(GH_ParameterSide side, int index)
    {
      return true;
    }

    /// <summary>
    /// Makes every input optional with item access, sets its Name to the variable form of its
    /// NickName, and writes a description quoting the current expression.
    /// </summary>
    public void VariableParameterMaintenance()
    {
      using (List<Grasshopper.Kernel.IGH_Param>.Enumerator enumerator = this.Params.Input.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          Grasshopper.Kernel.IGH_Param current = enumerator.Current;
          current.Optional = true;
          current.Access = GH_ParamAccess.item;
          current.Name = GH_Convert.ToVariableName(current.NickName);
          current.Description = string.Format("'{0}' value used to evaluate '{1}'", current.Name, this.m_expression);
        }
      }
    }

    /// <summary>
    /// Only input Name or NickName events are handled. A Name change schedules an expiry on the
    /// document after a 1000 ms delay; a NickName change expires and recomputes at once.
    /// </summary>
    private void ParamNameChanged(object sender, GH_ParamServerEventArgs e)
    {
      if (e.ParameterSide == GH_ParameterSide.Output)
        return;
      if (e.OriginalArguments.Type != GH_ObjectEventType.NickName)
      {
        if (e.OriginalArguments.Type != GH_ObjectEventType.Name)
          return;
      }
      Grasshopper.Kernel.IGH_Param param = this.Params.Input[e.ParameterIndex];
      param.Name = GH_Convert.ToVariableName(param.NickName);
      param.Description = string.Format("'{0}' value used to evaluate '{1}'", param.Name, this.m_expression);
      if (e.OriginalArguments.Type == GH_ObjectEventType.Name)
      {
        this.OnPingDocument()?.ScheduleSolution(1000, (GH_Document.GH_ScheduleDelegate) (a0 =>
        {
          this.ExpireSolution(false);
        }));
      }
      else
      {
        this.ExpireSolution(true);
      }
    }
  }
}
