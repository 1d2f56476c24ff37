/*
 * View model for a dialog that creates a test script in a stored tests library from a chosen
 * template. It hands the base aspect an error tip for the file name, whose message states names
 * must be valid and start with 'test_', and overrides the name error message with the same prefix
 * rule. The other properties supply localized labels, a tip card and a tip-dot toggle that starts
 * on.
 */
using System.Collections.Generic;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Text;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Testing;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodeEditor.Aspects
{
  public class TestCreateVM : TestCreateAspect, IEditorScriptCreate
  {
    public IEditorTipCard TipCard
    {
      get; protected set;
    } = new TipCardVM();

    public string NameLabelText
    {
      get; protected set;
    } = Localization.LocalizeString("File Name", 383);

    public string TemplatesText
    {
      get; protected set;
    } = Localization.LocalizeString("Test Template", 402);

    public string AutoExtendText
    {
      get; protected set;
    } = Localization.LocalizeString("Append Selected Extension", 1493);

    public string ButtonText
    {
      get; protected set;
    } = Localization.LocalizeString("Add", 393);

    protected bool m_showTips = true;
    public bool ShowPanelTipDots
    {
      get => m_showTips;
      set
      {
        // Raises ShowPanelTipDots only when the value actually changes.
        if (m_showTips != value)
        {
          m_showTips = value;
          OnPropertyChanged(nameof(ShowPanelTipDots));
        }
      }
    }

    public TestCreateVM(string title, LanguageIdentity identity, IStoredTestsLibrary library, ILibraryPath path, IEnumerable<IScriptTemplate> templates)
    : base(
      new MessageTipVM(
        MessageKind.Error,
        Localization.LocalizeString("Test File Name", 405),
        Localization.LocalizeString("Must be valid file name and start with 'test_'", 413)
      ), identity, library, path, templates
    )
    {
      // The dialog title comes from the caller rather than a localized default.
      Title = title;
    }

    /// <summary>
    /// Replaces the base name error text with the rule specific to test scripts.
    /// </summary>
    protected override string GetNameErrorMessage()
    {
      return Localization.LocalizeString("Test script name must start with 'test_'", 415);
    }
  }
}
