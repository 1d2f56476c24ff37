/*
 * Supplies the labels, button texts, tip card and tip-dot toggle for a dialog that adds or edits
 * code in a project, on top of ProjectCodeAspect. The constructor chosen sets the submit label:
 * the identity-and-URI and existing Code forms say Add, while an existing ProjectCode says Apply.
 * The language label comes from the caller in every case.
 */
using System;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodeEditor.Aspects
{
  public abstract class ProjectCodeVM : ProjectCodeAspect, IMainProjectCode
  {
    public IEditorTipCard TipCard
    {
      get; protected set;
    } = new TipCardVM();

    public string NameLabelText
    {
      get; protected set;
    } = Localization.LocalizeString("Name",398);

    public string ShowTipDotsButtonTip
    {
      get; protected set;
    } = Localization.LocalizeString("Show or hide tip dots that provide help on command options.", 397);

    /// <summary>
    /// Tip dots start shown; the setter raises a notification only when the value changes.
    /// </summary>
    protected bool m_showTips = true;
    public bool ShowTipDots
    {
      get => m_showTips;
      set
      {
        if (m_showTips != value)
        {
          m_showTips = value;
          OnPropertyChanged(nameof(ShowTipDots));
        }
      }
    }

    public string LanguageLabelText
    {
      get; protected set;
    }

    public string SubmitButtonText
    {
      get; protected set;
    }

    public string CancelButtonText
    {
      get; protected set;
    } = Localization.LocalizeString("Cancel", 400);

    /// <summary>
    /// Starts an entry from a language identity and a URI.
    /// </summary>
    protected ProjectCodeVM(IProject project, LanguageIdentity id, Uri uri, string langLabel)
    : base(project, id, uri)
    {
      LanguageLabelText = langLabel;
      SubmitButtonText = Localization.LocalizeString("Add", 1071);
    }

    /// <summary>
    /// Starts an entry from an existing Code that is being added to the project.
    /// </summary>
    protected ProjectCodeVM(IProject project, Code code, string langLabel)
    : base(project, code)
    {
      LanguageLabelText = langLabel;
      SubmitButtonText = Localization.LocalizeString("Add", 1128);
    }

    /// <summary>
    /// Edits a code that already belongs to the project, so the submit button reads Apply.
    /// </summary>
    protected ProjectCodeVM(IProject project, ProjectCode code, string langLabel)
    : base(project, code)
    {
      LanguageLabelText = langLabel;
      SubmitButtonText = Localization.LocalizeString("Apply", 1129);
    }
  }
}
