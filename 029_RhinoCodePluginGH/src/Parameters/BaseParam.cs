using System.Collections.Generic;
using System.Drawing;
using System.Linq;
#if WINFORMS
using System.Windows.Forms;
#endif

using Eto.Forms;

using GH_IO.Serialization;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;

using RhinoCodeEditor.UI;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH1.IO;
using RhinoCodePlatform.PriviZa.Editor;
using RhinoCodePlatform.PriviZa.Languages.GH1;

using RhinoCodePluginGH.Controls;
using RhinoCodePluginGH.Types;

namespace RhinoCodePluginGH.Parameters
{
  /// <summary>
  /// Base implementation of a <see cref="GH_PersistentParam{T}"/> where T is a <see cref="BaseType{T}"/>
  /// </summary>
  public abstract class BaseParam<TGoo, TGooValue> : GH_PersistentParam<TGoo>
    where TGoo : BaseType<TGooValue>
    where TGooValue : IScriptType
  {
    #region watch

    /// <summary>
    /// Starts watching the storage or library behind one item so a change on disk can expire the
    /// solution; called once per item while ExpireOnDiskEvent is on.
    /// </summary>
    protected abstract void BeginWatch(TGoo data);
    
    /// <summary>
    /// Stops every watch begun by BeginWatch and forgets them; must be safe to call when nothing is
    /// being watched.
    /// </summary>
    protected abstract void EndWatch();

    #endregion

    #region version properties

    /// <summary>
    /// For internal use only. Not to be exposed to user
    /// </summary>
    public LanguageSpec SourceLanguageSpec { get; protected set; } = LanguageSpec.Any;

    #endregion

    #region constructor

    /// <summary>
    /// The guid string must parse as a Guid or the constructor throws; it becomes ComponentGuid,
    /// which identifies this parameter type in saved documents.
    /// </summary>
    public BaseParam(string guid,
      string icon,
      string name,
      string nickname,
      string description,
      string category,
      string subCategory)
     : base(name, nickname, description, category, subCategory)
    {
      ComponentGuid = new System.Guid(guid);
      Icon = AssemblyResources.GetBitmap(GetType().Assembly, icon);
      // Base is built from InstanceGuid here, and is rebuilt in Read because reading a document
      // can assign a different InstanceGuid.
      Base = CreateBaseUri(InstanceGuid);

      var languages = RhinoCode.Languages.ToList();
      if (!languages.Any())
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "There are no registered languages.");
    }

    #endregion

    #region document

    public override void AddedToDocument(GH_Document document)
    {
      // Subscribed so watches stop when the owning document closes, since RemovedFromDocument does
      // not run in that case.
      Instances.DocumentServer.DocumentRemoved += DocumentServer_DocumentRemoved;

      base.AddedToDocument(document);
    }

    public override void RemovedFromDocument(GH_Document document)
    {
      EndWatch();

      base.RemovedFromDocument(document);
    }

    private static System.Uri CreateBaseUri(System.Guid id)
    {
      // The guid is lowercased so the same instance always yields the same Uri text.
      return new System.Uri(string.Format("{0}grasshopper/1/{1}/", RhinoCode.Base, id.ToString().ToLower()));
    }

    private void DocumentServer_DocumentRemoved(GH_DocumentServer sender, GH_Document doc)
    {
      // Unsubscribes only when this parameter's own document is removed.
      if (!ReferenceEquals(doc, OnPingDocument()))
        return;
      Instances.DocumentServer.DocumentRemoved -= DocumentServer_DocumentRemoved;
      EndWatch();
    }

    #endregion

    #region properties

    public System.Uri Base { get; protected set; }

    public override System.Guid ComponentGuid { get; }

    protected override Bitmap Icon { get; }

    public bool TreatInputAsPath { get; protected set; }

    public bool ExpireOnDiskEvent { get; protected set; }

    #endregion

    #region IO

    public override bool Write(GH_IWriter writer)
    {
      bool result = base.Write(writer);

      writer.SetBoolean("TreatInputAsPath", TreatInputAsPath);
      writer.SetBoolean("ExpireOnDiskEvent", ExpireOnDiskEvent);
      writer.SetLanguageSpec("SourceLanguageSpec", SourceLanguageSpec);
      return result;
    }

    public override bool Read(GH_IReader reader)
    {
      bool result = base.Read(reader);

      // InstanceGuid may have changed by base.Read, so Base is rebuilt from the value that was
      // read.
      Base = CreateBaseUri(InstanceGuid);

      bool value = false;
      if (reader.TryGetBoolean("TreatInputAsPath", ref value))
        TreatInputAsPath = value;
      bool diskEvents = false;
      if (reader.TryGetBoolean("ExpireOnDiskEvent", ref diskEvents))
        ExpireOnDiskEvent = diskEvents;

      // Keys are tried newest first and the first one found wins; older files may carry only one
      // of the older key names.
      LanguageSpec spec = null;
      if (reader.TryGetLanguageSpec("SourceLanguageSpec", ref spec))
      {
        SourceLanguageSpec = spec;
        return result;
      }

      LanguageSpec oldspec = null;
      if (reader.TryGetLanguageSpec("SourceLanguageFamilySpec", ref oldspec))
      {
        SourceLanguageSpec = oldspec;
        return result;
      }

      LanguageSpec _onspec = null;
      if (reader.TryGetLanguageSpec("SourceLanguageIdentity", ref _onspec))
      {
        SourceLanguageSpec = _onspec;
        return result;
      }

      // Reads the same key as the first attempt, so this runs only once that key has already been
      // found missing.
      LanguageSpec lang = null;
      if (reader.TryGetLanguageSpec("SourceLanguageSpec", ref lang))
        SourceLanguageSpec = lang;

      return result;
    }

    #endregion

    #region menu
#if WINFORMS // context menus are Windows Forms menus: only in the build on the older SDK's Windows Forms build
    public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
    {
      base.AppendAdditionalMenuItems(menu);

      // Enabled only for wired input, and shown checked only when the input is wired and syncing
      // is on.
      var sync = Menu_AppendItem(menu, "Synchronise", OnSynchronizeClicked, AssemblyResources.GetImage("Modifier_Synchronize"), DataType == GH_ParamData.remote, DataType == GH_ParamData.remote && ExpireOnDiskEvent);
      sync.ToolTipText = "When checked, this parameter triggers an update when the file(s) on the disk change.";
      Menu_MoveItem(sync, "Simplify");
    }
#endif
    
    public override GH_StateTagList StateTags
    {
      get
      {
        var tags = base.StateTags;
        if (ExpireOnDiskEvent)
          tags.Add(new RhinoCodePluginGH.Tags.StateTag_Synchronize());

        return tags;
      }
    }

    #endregion

    #region prompt

    /// <summary>
    /// Overridden because is abstract in base and has to be overridden.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    protected override GH_GetterResult Prompt_Singular(ref TGoo value)
    {
      // Cancel means the default prompts never set data; values come from the storage menu items
      // instead.
      return GH_GetterResult.cancel;
    }

    /// <summary>
    /// Overridden because is abstract in base and has to be overridden.
    /// </summary>
    /// <param name="values"></param>
    /// <returns></returns>
    protected override GH_GetterResult Prompt_Plural(ref List<TGoo> values)
    {
      return GH_GetterResult.cancel;
    }

    /// <summary>
    /// Hiding default "Set one/multiple" menu items that are tedious and useless with these types of parameters.
    /// </summary>
    /// <param name="menu"></param>
    /// <returns></returns>
#if WINFORMS // context menus are Windows Forms menus: only in the build on the older SDK's Windows Forms build
    protected int HideDefaultSetMenuItems(ToolStripDropDown menu)
    {
      // Returns the index of the last hidden item so new items can be inserted in its place, or -1
      // when none was found.
      int index = -1;
      string[] menuItemsStartWithText = { "Set one", "Set Multiple" };
      foreach (ToolStripItem item in menu.Items)
      {
        // StartsWith is case sensitive, so "Set Multiple" does not match text spelled "Set
        // multiple".
        if (menuItemsStartWithText.Any(n => item.Text.StartsWith(n)))
        {
          item.Visible = false;
          index = menu.Items.IndexOf(item);
        }
      }
      return index;
    }
#endif

    #endregion

    protected IEnumerable<ILanguage> GetLanguages() => RhinoCode.Languages.WhereExecuteCapable();

    #region callbacks

    // ReSharper disable once UnusedParameter.Local
    protected void OnTreatInputAsPathClicked(object sender, System.EventArgs e)
    {
      RecordUndoEvent("Treat Input As Path");
      TreatInputAsPath = !TreatInputAsPath;
      ExpireSolution(true);
    }
    
    // ReSharper disable once UnusedParameter.Local
    // ReSharper disable once UnusedParameter.Local
    protected void OnSynchronizeClicked(object sender, System.EventArgs e)
    {
      RecordUndoEvent("Synchronise Files");
      ExpireOnDiskEvent = !ExpireOnDiskEvent;
      ExpireSolution(true);
    }

    // ReSharper disable once UnusedParameter.Local
    protected void OnAutomaticLanguageClicked(object sender, System.EventArgs e)
    {
      RecordUndoEvent("Change " + Name + " Language To Automatic");
      SourceLanguageSpec = LanguageSpec.Any;
      ExpireSolution(true);
    }
    
#if WINFORMS // context menus are Windows Forms menus: only in the build on the older SDK's Windows Forms build
    // ReSharper disable once UnusedParameter.Local
    protected void OnSetLanguageClicked(object sender, System.EventArgs e)
    {
      if (sender is MenuLanguageItem menuLang)
      {
        RecordUndoEvent("Change " + Name + " Language");
        SourceLanguageSpec = menuLang.Language.Id;
        ExpireSolution(true);
      }
    }
#endif
    
    #endregion

    #region solution

    protected override void OnVolatileDataCollected()
    {
      // Syncing is turned off whenever the input is not treated as a path, since without a path
      // there is no file to watch.
      ExpireOnDiskEvent = ExpireOnDiskEvent && TreatInputAsPath;
      base.OnVolatileDataCollected();
      // Old watches are dropped before UpdateVolatileData starts new ones, so each collection
      // leaves only watches for the current items.
      EndWatch();

      UpdateVolatileData();
    }

    /// <summary>
    /// Only wired input is resolved here; persistent data set from the menu is left as it is.
    /// </summary>
    private void UpdateVolatileData()
    {
      if (DataType == GH_ParamData.remote)
      {
        foreach (var list in m_data.Branches)
        {
          for (int i = 0; i < list.Count; i++)
          {
            var scriptGoo = list[i];
            if (scriptGoo is null)
              continue;

            // An item that fails to resolve is replaced with null rather than removed, so branch
            // lengths and item indices stay the same.
            if (UpdateData(scriptGoo, out var updated, true))
              list[i] = updated;
            else
              list[i] = null;
          }
        }
      }
    }

    private bool UpdateData(TGoo data, out TGoo outData, bool overrideLanguageSpec = true)
    {
      outData = data;

      // Items still holding raw input are cast here, as a path or as text; a failure is reported
      // and the item keeps going through the checks below.
      if (outData.AwaitingDelayedCast)
      {
        try
        {
          if (TreatInputAsPath)
          {
            var doc = OnPingDocument();
            // Without a saved document the path cast gets null, which leaves relative paths with
            // no document folder to resolve against.
            if (doc != null && Grasshopper1.TryGetDocumentUri(doc, out var docPath)) 
              outData.CastFromSourceAsPath(docPath);
            else
              outData.CastFromSourceAsPath(null);
          }
          else
          {
            outData.CastFromSourceAsText();
          }
        }
        catch (System.Exception ex)
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
        }
      }

      if (overrideLanguageSpec && SourceLanguageSpec != LanguageSpec.Any)
      {
        // The item is duplicated before the language is changed so the upstream goo is not
        // altered; note this starts from data, not from outData.
        outData = data.Duplicate() as TGoo;
        outData.Value.LanguageSpec = SourceLanguageSpec;
      }

      // With no override and no language found from the source the item cannot run, so it is
      // rejected.
      if (outData.Value.LanguageSpec == LanguageSpec.Any)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Can not determine language for " + Name + ". Set override language on parameter");
        outData = default;
        return false;
      }

      if (ExpireOnDiskEvent)
      {
        try
        {
          // A watch failure reports an error and fails the item even though the language was
          // resolved.
          BeginWatch(outData);
        }
        catch
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Error, string.Format("Failed to watch {0}", outData.Value.Uri));
          return false;
        }
      }

      return true;
    }

    #endregion
  }
}
