/*
 * View model for the install-package panel, built on PackageAddAspect with a PackageSpecVM for the
 * search field. It shares the spec's tip card and maps each add action kind to a button label and
 * to whether the add button is enabled. The base aspect gets its user-facing text from the
 * overrides, reports restore progress into Messages, and raises events through the UI thread.
 */
using System;

using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.UI;

using RhinoCodeEditor.Components;
using Rhino.Runtime.Code.Environments;

namespace RhinoCodeEditor.Aspects
{
  public class PackageAddVM : PackageAddAspect<PackageSpecVM>, IEditorAddPackage
  {

    #region Bindings

    /// <summary>
    /// Explicit interface member that hands out the base's spec aspect under the editor interface.
    /// </summary>
    IEditorPackageSpec IEditorAddPackage.PackageSpecAspect => PackageSpecAspect;
    protected IEditorTipCard m_tipCardVM;
    public IEditorTipCard TipCard
    {
      get => m_tipCardVM;
      protected set
      {
        // Returns early on the same reference, so setting the current card again raises no change
        // event.
        if (m_tipCardVM == value) return; m_tipCardVM = value;
        OnPropertyChanged(nameof(TipCard));
      }
    }

    /// <summary>
    /// The three button labels that OnActionKindChanged switches between.
    /// </summary>
    protected string m_addButtonInstallText = Localization.LocalizeString("Install", 409);
    protected string m_addButtonUpgradeText = Localization.LocalizeString("Install Upgrade", 410);
    protected string m_addButtonAddRefText = Localization.LocalizeString("Add Reference", 411);
    protected string m_addButtonText = string.Empty;
    public string AddButtonText
    {
      get => m_addButtonText;
      // Null is stored as an empty string, and the event is raised only when the text really
      // changes.
      protected set { var s = value ?? string.Empty; if (m_addButtonText != s) { m_addButtonText = s; OnPropertyChanged(nameof(AddButtonText)); } }
    }

    public string AddPackageMessage { get; protected set; } = Localization.LocalizeString("Restoring Packages", 164);

    /// <summary>
    /// Stays false from construction until an action kind other than None is reported.
    /// </summary>
    protected bool m_canAdd;
    public bool CanAdd
    {
      get => m_canAdd;
      protected set { if (m_canAdd != value) { m_canAdd = value; OnPropertyChanged(nameof(CanAdd)); } }
    }

    public string AddPackageOptionText { get; protected set; } = Localization.LocalizeString("Add Package Reference to Script", 408);

    public string ErrorPackageSpecText { get; protected set; } = Localization.LocalizeString("Invalid Package Specification", 407);


    /// <summary>
    /// Defaults to true, so tip dots are shown until the view turns them off.
    /// </summary>
    protected bool m_showTips = true;
    public bool ShowTipDots
    {
      get => m_showTips;
      set {
        if (m_showTips != value)
        {
          m_showTips = value;
          OnPropertyChanged(nameof(ShowTipDots));
        }
      }
    } 

    public string ShowTipDotsButtonTip { get; protected set; } = Localization.LocalizeString("Show or hide tip dots that provide help on package search field and options.", 165);
                             
    #endregion
                             
    /// <summary>
    /// The spec view model gets its own new TipCardVM, and the base gets a fixed information tip
    /// about in-script package references.
    /// </summary>
    public PackageAddVM(Rhino.Runtime.Code.Code code)
      : base(code, new PackageSpecVM(code, new TipCardVM()), new TipAspect(MessageKind.Information, Localization.LocalizeString("In-Script Package References", 166), Localization.LocalizeString("Scripts carry information about their required packages and can automatically install if packages are missing", 412)))
    {
      // The panel shows the spec's tip card, so search tips written by the spec appear here.
      TipCard = m_spec.TipCard;
      // The panel starts with the Install label, before any action kind is known.
      AddButtonText = m_addButtonInstallText;
      Title = Localization.LocalizeString("Install Package", 406);
    }

    #region overrides

    protected override void OnActionKindChanged()
    {
      base.OnActionKindChanged();
      // Each known action kind except None enables the add button. None keeps the Install label
      // but disables the button, and any other value leaves both the label and CanAdd as they
      // were.
      switch (AddActionKind) 
      {
        case AddActionKind.AddPackage:
          AddButtonText = m_addButtonInstallText;
          CanAdd = true;
          break;
        case AddActionKind.UpgradePackage:
          AddButtonText = m_addButtonUpgradeText;
          CanAdd = true;
          break;
        case AddActionKind.AddReference:
          AddButtonText = m_addButtonAddRefText;
          CanAdd = true;
          break;
        case AddActionKind.None:
          AddButtonText = m_addButtonInstallText;
          CanAdd = false;
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Progress is posted into this panel's Messages under the Restoring Packages message.
    /// </summary>
    protected override IProgress<ProgressReport> CreateProgressReporter() => 
    new StatusBoardRestoreProgressReporter(Messages, AddPackageMessage);

    protected override string GetAnyFileFilterDescription() => 
    Localization.LocalizeString("Any .NET Library (*.*)", 1511);

    protected override string GetPackageInstallErrorMessage() => 
    Localization.LocalizeString("Error installing package", 417);

    protected override string GetOpenLibraryFilePrompt() => 
    Localization.LocalizeString("Select .NET Library File", 418);

    protected override string GetOpenLibraryFileErrorMessage() => 
    Localization.LocalizeString("Error opening file", 419);


    protected override string GetWebRequiredMessage() => 
    Localization.LocalizeString("Internet is required to install packages", 420);


    /// <summary>
    /// Application.Invoke runs the action on the UI thread and waits for it, so property changes
    /// from background work reach bound controls safely.
    /// </summary>
    protected override void InvokeEvent(Action action) => Application.Instance.Invoke(action);

    #endregion


  }
}
