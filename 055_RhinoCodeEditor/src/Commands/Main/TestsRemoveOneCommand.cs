/*
 * Specializes the generic single-item remove command for the tests aspect. It routes the library
 * lookup to editor.Tests and its Library, and provides the confirmation question and caption for
 * both a library path (a test group) and a code item (a test). Both constructors set the same
 * localized strings; the second passes an editor and item to the base.
 */
using Eto.Forms;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
///   Provide a command to remove a file in the tests library.
/// </summary>
/// <typeparam name="TEditor">The type of editor to manage.</typeparam>
[CommandIdentity("editor.testsRemoveOne", CommandExposure.Public)]
public class TestsRemoveOneCommand<TEditor> : SiteRemoveOneCommand<TEditor, Window, IMainTests>, IWindowCommand
  where TEditor : IMainEditor
{
  /// <summary>
  /// Question template with one placeholder, filled with an item's name or title by the
  /// GetRemovePromptQuestion overloads.
  /// </summary>
  protected string m_areYouSureAboutThis;
  protected string m_areYouSureAbout;

  #region Constructors

  /// <summary>
  /// The editor's shared instance, which removes the selected test item.
  /// </summary>
  public TestsRemoveOneCommand() : base()
  {
    m_areYouSureAboutThis = Rhino.UI.Localization.LocalizeString("Are you sure you want to delete \"{0}\"?", 1329);
    m_areYouSureAbout = Rhino.UI.Localization.LocalizeString("Are you sure you want to delete?", 1330);
    Title = Rhino.UI.Localization.LocalizeString("Delete", 1331);
    Description = Rhino.UI.Localization.LocalizeString("Delete this item", 1332);
  }

  /// <summary>
  /// Bound to a specific editor and test item through the base constructor; the strings are set
  /// again here because this constructor does not chain to the parameterless one.
  /// </summary>
  public TestsRemoveOneCommand(TEditor editor, ITestItem item)
    : base(editor, item)
  {
    m_areYouSureAboutThis = Rhino.UI.Localization.LocalizeString("Are you sure you want to delete \"{0}\"?", 1329);
    m_areYouSureAbout = Rhino.UI.Localization.LocalizeString("Are you sure you want to delete?", 1330);
    Title = Rhino.UI.Localization.LocalizeString("Delete", 1331);
    Description = Rhino.UI.Localization.LocalizeString("Delete this item", 1332);
  }

  #endregion


  protected override IMainTests GetLibraryAspect(TEditor editor)
  {
    // Uses the passed editor, so it does not depend on m_editor.
    return editor.Tests;
  }

  protected override Rhino.Runtime.Code.ILibrary GetLibrary(IMainTests aspect)
  {
    return aspect.Library;
  }

  protected override string GetRemovePromptQuestion(Rhino.Runtime.Code.ILibraryPath path)
  {
    // For a path, the name taken from its Uri fills the placeholder: a folder named Geometry gives
    // Are you sure you want to delete "Geometry"?
    return string.Format(m_areYouSureAboutThis, path.Uri.GetName());
  }

  /// <summary>
  /// Paths are confirmed as test groups and code items as tests; the caption and the name are all
  /// that differ between the two prompts.
  /// </summary>
  protected override string GetRemovePromptCaption(Rhino.Runtime.Code.ILibraryPath path)
  {
    return Rhino.UI.Localization.LocalizeString("Delete Test Group?", 1333);
  }

  protected override string GetRemovePromptQuestion(Rhino.Runtime.Code.ICode code)
  {
    // For code, its Title is used instead of a name taken from a Uri.
    return string.Format(m_areYouSureAboutThis, code.Title);
  }

  protected override string GetRemovePromptCaption(Rhino.Runtime.Code.ICode code)
  {
    return Rhino.UI.Localization.LocalizeString("Delete Test?", 1334);
  }

  protected override string GetErrorMessage()
  {
    return Rhino.UI.Localization.LocalizeString("Error Deleting Test Script", 1335);
  }
}
