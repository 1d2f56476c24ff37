/*
 * Builds the main editor options under the "main" and "shared" keys, sorting option groups with
 * the same language comparer that LanguagesVM uses.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Aspects;

namespace RhinoCodePlatform.PriviZa.Editor;

/// <summary>
/// View model for main editor options.
/// </summary>
public class OptionsVM : MainOptionsVM
{
    public OptionsVM() : base("main", "shared",
        new MainGeneralOptionsVM("main", "shared"),
        new OptionsAspect<IOptionsGroupAspect, IMainGeneralOptions, EditorLanguageOptionsVM, EditorKeyboardBindingsVM>.GroupComparer(new LanguagesVM.Comparer()))
    { }
}
