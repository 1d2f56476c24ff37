/*
 * Declares the editor-side interfaces that extend the runtime's aspect interfaces with Eto UI
 * members. They add display text for labels, buttons, placeholders and tips, tip and expression
 * cards, tree item collections for grid views, context menus and tip-dot toggles. The file holds
 * no logic: each interface only fixes the members an implementation must supply. Several
 * interfaces repeat the same member shapes (TipCard, SearchPlaceholder, Tree, ShowPanelTipDots),
 * so UI code can treat those aspects alike.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Aspects
{
  /// <summary>
  /// The type parameter must implement IEditorCommands, so a menu bar binds to one typed command
  /// set, and Commands is settable so that set can be assigned after the menu bar exists.
  /// </summary>
  public interface IEditorMenuBar<TCommands>
    : IEditorMenuBar where TCommands : IEditorCommands
  {
    TCommands Commands { get; set; }
    void BuildMenus();
  }

  public interface IEditorOptions
    : IOptionsAspect
  {
    IEditorLanguages Languages { get; set; }
    IEditorTipCard TipCard { get; }
    string OkButtonText { get; }
    string CancelButtonText { get; }
    string ApplyButtonText { get; }
    string ResetButtonText { get; }
    IEditorGeneralOptions GeneralOptionsAspect { get; }
    IEditorKeyOptions KeyOptionsAspect { get; }
    /// <summary>
    /// Adopt takes a LanguageSpec and returns an IEditorLanguageOptions for it.
    /// </summary>
    IEditorLanguageOptions Adopt(LanguageSpec spec);
    /// <summary>
    /// Unlike IMainCodes.TryReadLegacy, this variant returns void, so callers get no success flag
    /// from it.
    /// </summary>
    void TryReadLegacy(IReader reader);
    string ShowTipDotsButtonTip { get; }
    bool ShowTipDots { get; set; }
    /// <summary>
    /// Uses the same fully qualified Theme type as IEditorPrompts.Theme.
    /// </summary>
    RhinoCodeEditor.UI.Theme Theme { get; set; }
  }

  public interface IEditorPackageSpec
    : IPackageSpecAspect
  {
    IEditorTipCard TipCard { get; }
    string SearchLabelText { get; }
    string SearchPlaceholder { get; }
    string PackageInstalledText { get; }
    string PackageUpgradeAvailableText { get; }
    string PackageSourceLabelText { get; }
    string LibraryBrowseText { get; }
  }

  public interface IEditorProblems
    : IProblemsAspect
  {
    /// <summary>
    /// GetMenu takes the problem item, as IEditorVariables does for its items; IEditorTerminal's
    /// GetMenu takes no argument.
    /// </summary>
    IGroupMenu GetMenu(IProblemItem item);
    /// <summary>
    /// TreeGridItemCollection is the Eto item collection that a TreeGridView binds to.
    /// </summary>
    TreeGridItemCollection Tree { get; }
  }

  public interface IEditorPrompts
    : IPromptsAspect
  {
    Window Window { get; set; }
    RhinoCodeEditor.UI.Theme Theme { get; set; }
  }

  public interface IEditorScriptCompare
    : IScriptCompareAspect
  {
    string LanguageName { get; }
    string FollowChangesTip { get; }
    string PrevChangeTip { get; }
    string NextChangeTip { get; }
  }

  public interface IEditorScriptCreate
    : IScriptCreateAspect
  {
    IEditorTipCard TipCard { get; }
    string NameLabelText { get; }
    string TemplatesText { get; }
    string AutoExtendText { get; }
    string ButtonText { get; }
    bool ShowPanelTipDots { get; set; }
  }

  public interface IEditorScriptRename
    : IScriptRenameAspect
  {
    IEditorTipCard TipCard { get; }
    string NameLabelText { get; }
    string AutoExtendText { get; }
    string ButtonText { get; }
    bool ShowPanelTipDots { get; set; }
  }

  public interface IEditorScriptRender
    : IAspect
  {
    string Title { get; }
    string ScriptTitle { get; }
    string Text { get; }
    string LanguageName { get; }
    string FollowChangesTip { get; }
    bool FollowChanges { get; set; }
    MessageStack Messages { get; }
  }

  public interface IEditorSearch
    : ISearchAspect
  {
    string SearchPlaceholder { get; }
    string ReplacePlaceholder { get; }
    TreeGridItemCollection Tree { get; }
  }

  public interface IEditorTemplates
    : ITemplatesAspect
  {
    IEditorAspectCard Card { get; }
    IEnumerable<ICommand> CardCommands { get; }
    string CardMessage { get; }
    Uri CardUri { get; }
    string SearchPlaceholder { get; }
    bool ShowPanelTipDots { get; set; }
    /// <summary>
    /// Follows the Try pattern: the bool result says whether data was produced for the given
    /// template item.
    /// </summary>
    bool TryGetDrag(ITemplateItem item, out DataObject data);
    TreeGridItemCollection Tree { get; }
  }

  public interface IEditorTerminal
    : ITerminalAspect
  {
    /// <summary>
    /// Qualified because the Eto.Drawing import also brings a Font type into scope, and the
    /// unqualified name would be ambiguous.
    /// </summary>
    Rhino.Runtime.Code.Display.Font Font { get; set; }
    IGroupMenu GetMenu();
    string TraceBackTip { get; }
  }

  public interface IEditorTipCard
    : IEditorCard
  {
    ITipAspect Tip { get; }
    /// <summary>
    /// Task-returning counterparts of Show and Hide, so callers can await them, while Show and Hide
    /// themselves return nothing.
    /// </summary>
    Task ShowLater(Point location, ITipAspect tip);
    Task HideLater();
    void Show(Point location, ITipAspect tip);
    void Hide();
  }

  public interface IEditorVariables
    : IVariablesAspect
  {
    IEditorExprCard ExprCard { get; }
    string SearchPlaceholder { get; }
    string PinVariableTooltip { get; }
    IGroupMenu GetMenu(IExecExprItem item);
    TreeGridItemCollection Tree { get; }
  }

  public interface IEditorWatch
    : IWatchAspect
  {
    bool ShowSlotValueTypes { get; set; }
    TreeGridItemCollection Tree { get; }
  }

  public interface IMainAuthorsEditor
    : IBuildAuthorsEditorAspect
  {
    IEditorTipCard TipCard { get; }
    string AuthorsSelectorTitle { get; }
    string AuthorsSelectorEmptyMessage { get; }
    string AuthorEmailLabelText { get; }
    string AuthorNameLabelText { get; }
    string AuthorCompanyLabelText { get; }
    string AuthorPhoneLabelText { get; }
    string AuthorAddressLabelText { get; }
    string AuthorCountryLabelText { get; }
    string AuthorUrlLabelText { get; }
    string ApplyButtonText { get; }
    string CancelButtonText { get; }
    string ShowTipDotsButtonTip { get; }
    bool ShowTipDots { get; set; }
  }

  public interface IMainCodes
    : IEditorCodes
  {
    /// <summary>
    /// Takes a LegacyEditorWorkspace and returns a bool, following the Try pattern so callers can
    /// check whether the read succeeded.
    /// </summary>
    bool TryReadLegacy(Models.LegacyEditorWorkspace workspace);
  }
}
