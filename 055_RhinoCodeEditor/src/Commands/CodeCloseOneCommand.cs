/*
 * Provides the editor-window version of the close-script command. The generic base, bound here to
 * an Eto Window, runs the close flow and calls these overrides for each piece of localized text it
 * shows and for the storage-site theme. The prompts fall into three groups: one for a file changed
 * outside the editor, one for a file deleted outside it, and one for ordinary unsaved changes.
 * Each group is split into a question and a caption. The constructor sets only the title and
 * description, and no state is kept between calls.
 */
namespace RhinoCodeEditor.Commands
{
  using Eto.Forms;
  using Rhino.Runtime.Code;
  using Rhino.Runtime.Code.Editor.Commands;
  using Rhino.Runtime.Code.Storage;
  using RhinoCodeEditor.Aspects;
  using RhinoCodeEditor.UI;

  [CommandIdentity("editor.closeCode", CommandExposure.Public)]
  public class CodeCloseOneCommand<TEditor> : CodeCloseOneCommand<TEditor, Window>, IWindowCommand where TEditor : IEditor
  {
    public CodeCloseOneCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Close Script", 1081);
      Description = Rhino.UI.Localization.LocalizeString("Close script", 1082);
    }

    /// <summary>
    /// The theme is fetched from the shared ThemeRegistry service on every call, so the prompts use
    /// the current theme rather than one captured at construction.
    /// </summary>
    protected override StorageSiteTheme GetStorageSiteTheme()
    {
      return ThemeRegistry.Service.GetStorageSiteTheme();
    }

    protected override string GetSaveExpiredPromptQuestion(Code code)
    {
      return Rhino.UI.Localization.LocalizeString("Script file (\"{}\") has changed outside of editor. Do you want to overwrite file contents?", 1083);
    }

    /// <summary>
    /// The script's title is inserted through string.Format, so only the localized template's {0}
    /// acts as a placeholder and any braces inside the title are copied as they are.
    /// </summary>
    protected override string GetSaveExpiredPromptCaption(Code code)
    {
      return string.Format(Rhino.UI.Localization.LocalizeString("Overwrite \"{0}\"?", 1084), code.Title);
    }

    protected override string GetSaveDeletedPromptQuestion(Code code)
    {
      return Rhino.UI.Localization.LocalizeString("Script file has been deleted outside of editor. Do you want to recreate the file?", 1085);
    }

    protected override string GetSaveDeletedPromptCaption(Code code)
    {
      return string.Format(Rhino.UI.Localization.LocalizeString("Recreate \"{0}\"?", 1086), code.Title);
    }

    protected override string GetSavePromptQuestion(Code code)
    {
      return string.Format(Rhino.UI.Localization.LocalizeString("Save Changes To {0}?", 1087), code.Title);
    }

    protected override string GetSavePromptCaption(Code code)
    {
      return Rhino.UI.Localization.LocalizeString("Save Script Changes?", 1088);
    }

    /// <summary>
    /// The two GetSavePrompt overloads differ in one way: this one appends the given script's
    /// title, and the parameterless one below returns the same label without a title.
    /// </summary>
    protected override string GetSavePrompt(Code code)
    {
      return string.Format(Rhino.UI.Localization.LocalizeString("Save Script ({0})", 1089), code.Title);
    }

    protected override string GetSavePrompt()
    {
      return Rhino.UI.Localization.LocalizeString("Save Script", 1090);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Closing Script", 1091);
    }
  }
}
