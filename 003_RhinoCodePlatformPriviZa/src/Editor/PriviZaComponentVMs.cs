/*
 * Choice and input models for component settings: ComponentExposureChoice wraps a ScriptExposure
 * for a picker, and ComponentSubCategoryVM pairs a list of known subcategories with free text.
 * Every change to that text reruns the required check, which updates the tip's messages and raises
 * a CanApply change.
 */
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH1;
using RhinoCodePlatform.Projects;

namespace RhinoCodePlatform.PriviZa.Editor
{
  public class ComponentExposureChoice
  {
    public ComponentExposureChoice(ScriptExposure exposure) { Exposure = exposure; Title = exposure.ToString(); Key = exposure.ToString(); }
    public ScriptExposure Exposure { get; }
    public string Title { get; }
    public string Key { get; }
  }

  public class ComponentSubCategoryVM : ListAspect<string>
  {
    protected readonly Guid m_msgId = Guid.NewGuid();
    protected string m_subcatText;
    protected string m_subcatTip;
    protected string m_subcatRequired;

    protected string m_text;
    protected bool m_canApplyText;

    public ComponentSubCategoryVM(IEnumerable<string> subcats, string text) : base(subcats)
    {
      // Tip is created before Text is set so that the first check can push its message. Because
      // m_text starts null, assigning even empty text counts as a change and runs the check.
      m_subcatText = LabelText = "Subcategory";
      m_subcatTip = "Subcategory of the component's tab";
      m_subcatRequired = "Component subcategory is required";
      Tip = new MessageTipVM(MessageKind.Information, m_subcatText, m_subcatTip).AddMessageStack();
      Text = text;
      OnSubCategoryChanged();
    }

    public virtual bool CanApply => m_canApplyText;

    public IMessageTipAspect Tip { get; protected set; }
    public string Text
    {
      get => m_text;
      set
      {
        var strVal = value ?? string.Empty;
        if (m_text != strVal)
        {
          m_text = strVal;
          OnPropertyChanged();
          OnSubCategoryChanged();
        }
      }
    }

    public string LabelText { get; protected set; }

    /// <summary>
    /// Blank or whitespace text fails with an error; valid text pops only this model's message id.
    /// </summary>
    protected virtual bool CheckSubCategory(string text)
    {
      if (string.IsNullOrWhiteSpace(text))
      {
        Tip?.Messages?.Push(new Message(m_msgId, m_subcatRequired, MessageKind.Error));
        return false;
      }
      Tip?.Messages?.Pop(m_msgId);
      return true;
    }

    protected virtual void OnSubCategoryChanged()
    {
      m_canApplyText = CheckSubCategory(m_text);
      OnPropertyChanged("CanApply");
    }
  }
}
