/*
 * Base for aspects that create project code. The target project and language are fixed at
 * construction. The title and CanCreate raise property-change notifications only when their value
 * actually changes. Subclasses set CanCreate and implement GetScript to build the code.
 */
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public abstract class ProjectCodeCreateAspect
    : ProjectItemEditAspect, IProjectCodeCreateAspect
  {
    protected bool m_canCreate;

    public LanguageSpec LanguageSpec { get; }

    public bool HasCodeTitle => !string.IsNullOrEmpty(m_codeTitle);

    public string CodeTitle
    {
      get => m_codeTitle;
      set
      {
        // Null is stored as empty, so HasCodeTitle is false for both, and assigning null over an
        // empty title raises no notification.
        var v = value ?? string.Empty;
        if (m_codeTitle != v)
        {
          m_codeTitle = v;
          OnPropertyChanged();
          OnCodeTitleChanged();
        }
      }
    }

    public bool CanCreate
    {
      get => m_canCreate;
      protected set
      {
        if (m_canCreate != value)
        {
          m_canCreate = value;
          OnPropertyChanged();
        }
      }
    }

    public IProject Project { get; }

    public abstract ProjectCode GetScript();

    protected string m_codeTitle = string.Empty;

    protected ProjectCodeCreateAspect(
      IMessageTipAspect tip,
      LanguageSpec spec,
      IProject project)
      : base(tip)
    {
      LanguageSpec = spec;
      Project = project;
    }

    protected virtual void OnCodeTitleChanged()
    {
      OnPropertyChanged(nameof(HasCodeTitle));
    }
  }
}
