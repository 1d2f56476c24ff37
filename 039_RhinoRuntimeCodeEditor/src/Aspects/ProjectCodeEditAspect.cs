/*
 * Base for aspects that edit existing project code. The language is always LanguageSpec.Any, and
 * the title starts from the code's own title. The title and CanEdit notify only on real changes;
 * subclasses set CanEdit and implement GetScript.
 */
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public abstract class ProjectCodeEditAspect
    : ProjectItemEditAspect, IProjectCodeEditAspect
  {
    protected bool m_canEdit;

    public LanguageSpec LanguageSpec { get; }

    public bool HasCodeTitle => !string.IsNullOrEmpty(m_codeTitle);

    public string CodeTitle
    {
      get => m_codeTitle;
      set
      {
        var v = value ?? string.Empty;
        if (m_codeTitle != v)
        {
          m_codeTitle = v;
          OnPropertyChanged();
          OnCodeTitleChanged();
        }
      }
    }

    public bool CanEdit
    {
      get => m_canEdit;
      protected set
      {
        if (m_canEdit != value)
        {
          m_canEdit = value;
          OnPropertyChanged();
        }
      }
    }

    public abstract ProjectCode GetScript();

    protected string m_codeTitle = string.Empty;

    protected ProjectCodeEditAspect(IMessageTipAspect tip, ProjectCode code)
      : base(tip)
    {
      LanguageSpec = LanguageSpec.Any;
      // Going through the setter raises the change events and calls the virtual
      // OnCodeTitleChanged, so a derived override runs before the derived constructor body.
      CodeTitle = code.Title;
    }

    protected virtual void OnCodeTitleChanged()
    {
      OnPropertyChanged(nameof(HasCodeTitle));
    }
  }
}
