/*
 * Holds the option view models for the main editor. MainOptionsVM wraps a general-options object
 * and also exposes it as IMainGeneralOptions. MainGeneralOptionsVM adds banner and keep-on-top
 * toggles to the base general options and saves them, along with the inherited minimize and
 * undo-recording toggles, under keys built from its own preference group. Toggle edits stay in the
 * aspects until ApplyAspectChanges applies them and copies their values into ShowBanner and
 * KeepOnTop.
 */
using System.Collections.Generic;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.Models;
using Rhino.UI;

namespace RhinoCodeEditor.Aspects
{
  public class MainOptionsVM<TGeneral> : EditorOptionsVM<TGeneral>, IMainOptions
    where TGeneral : IMainGeneralOptions
  {
    /// <summary>
    /// Stored here; only sharedPrefGroup is passed to the base constructor.
    /// </summary>
    protected readonly string m_prefGroup;

    /// <summary>
    /// The constraint on TGeneral means the general options passed in already implement
    /// IMainGeneralOptions.
    /// </summary>
    IMainGeneralOptions IMainOptions.GeneralOptionsAspect => (IMainGeneralOptions)GeneralOptionsAspect;
  
    public MainOptionsVM(string prefGroup, string sharedPrefGroup, TGeneral generalOptions, IComparer<IOptionsGroupAspect> comparer) : base(sharedPrefGroup, generalOptions, comparer)
    {
      m_prefGroup = prefGroup;
    }
  }

  /// <summary>
  /// Non-generic form that fixes TGeneral to the interface itself.
  /// </summary>
  public class MainOptionsVM : MainOptionsVM<IMainGeneralOptions>
  {
    public MainOptionsVM(string prefGroup, string sharedPrefGroup, IMainGeneralOptions options, IComparer<IOptionsGroupAspect> comparer) : base(prefGroup, sharedPrefGroup, options, comparer) { }
  }
  
  public class MainGeneralOptionsVM : EditorGeneralOptionsVM, IMainGeneralOptions
  {
    /// <summary>
    /// Suffixes appended to m_prefGroup. With a group of "editor", for example, the banner key
    /// becomes "editor.showBanner".
    /// </summary>
    protected const string
      PREFS_KEY_MIN_ON_EXEC = ".minOnExec",
      PREFS_KEY_RECORD_DOC_UNDO = ".recordDocUndo",
      PREFS_KEY_SHOW_BANNER = ".showBanner",
      PREFS_KEY_KEEP_ON_TOP = ".keepOnTop";

    protected readonly string m_prefGroup;

    protected bool m_showBanner;

    public IToggle3WayAspect ShowBannerAspect { get; protected set; }

    public IToggle3WayAspect KeepOnTopAspect { get; protected set; }

    public bool ShowBanner
    {
      get => m_showBanner;
      // Written from inside the class, here by SetOptionsFromAspects.
      protected set
      {
        if (m_showBanner == value)
          return;

        m_showBanner = value;
        OnPropertyChanged();
      }
    }

    public bool KeepOnTop
    {
      get => m_keepOnTop;
      set
      {
        if (m_keepOnTop == value)
          return;

        m_keepOnTop = value;
        OnPropertyChanged();
      }
    }

    public string MainOptionsHeader { get; protected set; } = Localization.LocalizeString("Main Script Editor", 198);

    protected string m_showBannerText = Localization.LocalizeString("Show Startup Banner", 196);

    protected string m_showBannerTip = Localization.LocalizeString("When checked, editor shows banner on startup and reports load progress. Restart Rhino for changes to take effect.", 234);

    protected string m_keepOnTopText = Localization.LocalizeString("Keep On Top", 274);

    protected string m_keepOnTopTip = Localization.LocalizeString("When checked, editor will always remain above Rhino window, otherwise it will go behind when not focused.", 276);

    /// <summary>
    /// Starts true, so the keep-on-top toggle defaults to on while the banner toggle defaults to
    /// false.
    /// </summary>
    protected bool m_keepOnTop = true;

    public MainGeneralOptionsVM(string prefGroup, string sharedPrefGroup) : base(sharedPrefGroup)
    {
      m_prefGroup = prefGroup;

      var bannerTxt   = m_showBannerText;
      var bannerTip   = m_showBannerTip;
      var bannerKind  = MessageKind.Information;
      // The default is read from m_showBanner, which is still false at this point because no
      // preference has been loaded.
      ShowBannerAspect = new EditorToggle3VM(bannerTxt, bannerTip, bannerKind) {  Default = m_showBanner };

      var topText     = m_keepOnTopText;
      var topTip      = m_keepOnTopTip;
      var topKind     = MessageKind.Information;
      KeepOnTopAspect = new EditorToggle3VM(topText, topTip, topKind) { Default = m_keepOnTop };
    }

    public override void SkipChanges()
    {
      base.SkipChanges();

      ShowBannerAspect.Skip();
      KeepOnTopAspect.Skip();
    }

    public override void StorePrefs(IAspectPrefs prefs)
    {
      base.StorePrefs(prefs);

      // The inherited minimize and undo toggles are saved under this class's group, not under the
      // shared group given to the base.
      SetPref(prefs, MinimizeOnExecuteAspect, m_prefGroup + PREFS_KEY_MIN_ON_EXEC);
      SetPref(prefs, RecordUndoOnExecuteAspect, m_prefGroup + PREFS_KEY_RECORD_DOC_UNDO);
      SetPref(prefs, ShowBannerAspect, m_prefGroup + PREFS_KEY_SHOW_BANNER);
      SetPref(prefs, KeepOnTopAspect, m_prefGroup + PREFS_KEY_KEEP_ON_TOP);
    }

    public override void LoadPrefs(IAspectPrefs prefs)
    {
      // Own keys load before base.LoadPrefs runs, the reverse of StorePrefs, where the base goes
      // first.
      LoadPref(prefs, MinimizeOnExecuteAspect, m_prefGroup + PREFS_KEY_MIN_ON_EXEC);
      LoadPref(prefs, RecordUndoOnExecuteAspect, m_prefGroup + PREFS_KEY_RECORD_DOC_UNDO);
      LoadPref(prefs, ShowBannerAspect, m_prefGroup + PREFS_KEY_SHOW_BANNER);
      LoadPref(prefs, KeepOnTopAspect, m_prefGroup + PREFS_KEY_KEEP_ON_TOP);
      base.LoadPrefs(prefs);
    }
    
    protected override void ApplyAspectChanges()
    {
      base.ApplyAspectChanges();

      // The toggles are applied before SetOptionsFromAspects reads their values.
      ShowBannerAspect.Apply();
      KeepOnTopAspect.Apply();
      
      SetOptionsFromAspects();
    }

    protected override void ResetAspectChanges()
    {
      base.ResetAspectChanges();

      ShowBannerAspect.Reset();
      KeepOnTopAspect.Reset();
    }

    protected void SetOptionsFromAspects()
    {
      var showBanner   = ShowBannerAspect.ValueOrDefault;
      // A null ValueOrDefault keeps the current field, so a toggle with neither a value nor a
      // default leaves ShowBanner unchanged.
      ShowBanner      = showBanner ?? m_showBanner;

      var setTop = KeepOnTopAspect.ValueOrDefault;
      KeepOnTop  = setTop ?? m_keepOnTop;
    }

    protected override void Dispose(bool disposing)
    {
      // The toggles are disposed only on explicit disposal, and the base runs afterward in either
      // case.
      if (disposing)
      {
        ShowBannerAspect.Dispose();
        KeepOnTopAspect.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}
