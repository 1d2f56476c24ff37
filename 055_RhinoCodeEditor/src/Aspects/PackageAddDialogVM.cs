/*
 * View model for the install-package dialog, built on PackageAddAspect together with a
 * PackageSpecBoxVM that shares the same host and code. It provides localized captions for the
 * dialog and, through overrides, the localized messages the base class asks for. It also exposes a
 * replaceable command for inspecting logs.
 */
using Eto.Forms;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Commands;

namespace RhinoCodeEditor.Aspects;

public class PackageAddDialogVM : PackageAddAspect<PackageSpecBoxVM>
{
  /// <summary>
  /// Each caption is localized once, when the instance is constructed, and only derived classes can
  /// change it.
  /// </summary>
  public string Title { get; protected set; } = Localization.LocalizeString("Install Package", 406);
  /// <summary>
  /// Gets the error prompting the user to provide a a valid package specification.
  /// </summary>
  public string ErrorPkgSpecText { get; protected set; } = Localization.LocalizeString("Invalid Package Specification", 407);
  public string AddPackageOptionText { get; protected set; } = Localization.LocalizeString("Add Package Reference to Script", 408);
  public string AddButtonInstallText { get; protected set; } = Localization.LocalizeString("Install", 409);
  public string AddButtonUpgradeText { get; protected set; } = Localization.LocalizeString("Install Upgrade", 410);
  public string AddButtonAddRefText { get; protected set; } = Localization.LocalizeString("Add Reference", 411);
  public string AddButtonAddRefTip { get; protected set; } = Localization.LocalizeString("Scripts carry information about their required packages and can automatically install if packages are missing", 412);

  protected readonly Host m_host;

  /// <summary>
  /// The spec box is built from the same host and code passed to the base. The log command starts
  /// as a new InspectLogsCommand.
  /// </summary>
  public PackageAddDialogVM(Host host, Code code) : base(code, new PackageSpecBoxVM(host, code))
  {
    m_host = host;
    m_inspectLogsCmd = new InspectLogsCommand();
  }

  #region Commands

  protected ICommand m_inspectLogsCmd;

  public ICommand InspectLogsCommand
  {
    get => m_inspectLogsCmd;
    set
    {
      // Assigning the same reference returns early, so property-changed is raised only when the
      // command is actually replaced.
      if (m_inspectLogsCmd == value) return;
      m_inspectLogsCmd = value;
      OnPropertyChanged();
    }
  }

  #endregion

  #region Strings

  /// <summary>
  /// The base class calls these overrides to get its user-facing text, so each returns a localized
  /// string rather than a fixed one.
  /// </summary>
  protected override string GetPackageInstallErrorMessage()
  {
    return Localization.LocalizeString("Error installing package", 417);
  }

  protected override string GetOpenLibraryFilePrompt()
  {
    return Localization.LocalizeString("Select .NET Library File", 418);
  }

  protected override string GetOpenLibraryFileErrorMessage()
  {
    return Localization.LocalizeString("Error opening file", 419);
  }

  protected override string GetWebRequiredMessage()
  {
    return Localization.LocalizeString("Internet is required to install packages", 420);
  }

  #endregion
}
