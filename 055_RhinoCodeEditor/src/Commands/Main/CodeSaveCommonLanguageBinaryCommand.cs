/*
 * Adapts the shared runtime command for saving a script as a .NET assembly to this editor's Eto
 * Window, supplying only its localized text and storage theme while the base class does the work.
 */
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main {

  /// <summary>
  /// Compile the script to a dotnet assembly and save the binary data.
  /// </summary>
  [CommandIdentity("editor.saveCodeBinary.dotnet")]
  public class CodeSaveCommonLanguageBinaryCommand<TEditor> :
    Rhino.Runtime.Code.Editor.Commands.CodeSaveCommonLanguageBinaryCommand<TEditor, Window>,
    IWindowCommand where TEditor : IMainEditor {

    /// <summary>
    /// Title and Description are set once here, so the menu text follows the current Rhino
    /// language.
    /// </summary>
    public CodeSaveCommonLanguageBinaryCommand(): base()
    {
      Title = Localization.LocalizeString("Save Script Binary (.NET Assembly)", 1103);
      Description = Localization.LocalizeString("Compile script to dotnet assembly and save the binary data", 1104);
    }

    /// <summary>
    /// The theme comes from the shared ThemeRegistry service, not from this class.
    /// </summary>
    protected override StorageSiteTheme GetStorageSiteTheme()
    {
      return ThemeRegistry.Service.GetStorageSiteTheme();
    }

    protected override string GetStoreAssemblyPrompt()
    {
      return Localization.LocalizeString("Save Dynamic Assembly", 1105);
    }

    /// <summary>
    /// Kept separate from GetErrorMessage, so a failed build and a failed save show different text.
    /// </summary>
    protected override string GetBuildErrorMessage()
    {
      return Localization.LocalizeString("Error building dotnet assembly from script", 1106);
    }

    protected override string GetErrorMessage()
    {
      return Localization.LocalizeString("Error Saving DLL", 1107);
    }

  }

}
