using System.Collections.Generic;
using System.Drawing;
using System.Linq;
#if WINFORMS
using System.Windows.Forms;
#endif

using Eto.Forms;

using Grasshopper.Kernel;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

using RhinoCodeEditor.UI;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.PriviZa.Editor;
using RhinoCodePlatform.PriviZa.Languages.GH1;

using RhinoCodePluginGH.Controls;
using RhinoCodePluginGH.Types;

namespace RhinoCodePluginGH.Parameters
{
  /// <summary>
  /// For usage on a C# component
  /// </summary>
  public abstract class BaseScriptParam : BaseParam<ScriptType, Grasshopper1Script>
  {
    #region constructor

    public BaseScriptParam(string guid,
      string icon,
      string name,
      string nickname,
      string description,
      string category,
      string subCategory)
     : base(guid, icon, name, nickname, description, category, subCategory)
    {
      // Scripts are text by default; "Input Is Path" switches wired strings to paths.
      TreatInputAsPath = false;
    }

    #endregion

    #region menu
#if WINFORMS // context menus are Windows Forms menus: only in the build on the older SDK's Windows Forms build
    public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
    {
      base.AppendAdditionalMenuItems(menu);

      var input_is_path = Menu_AppendItem(menu, "Input Is Path", OnTreatInputAsPathClicked, AssemblyResources.GetImage("Modifier_InputIsPath"), DataType == GH_ParamData.remote, TreatInputAsPath);
      input_is_path.ToolTipText = "When checked, input string is treated as script path";
      Menu_MoveItem(input_is_path, "Synchronise");

      // we always hide the original "Set One", it is to tedious to browse and set files from the disk. 
      int setOnClickIndex = HideDefaultSetMenuItems(menu);

      if (DataType == GH_ParamData.remote)
        AppendScriptLanguageMenuItems(menu);
      else
        AppendSetScriptMenuItems(menu, setOnClickIndex + 1);
    }

    private void AppendScriptLanguageMenuItems(ToolStripDropDown menu)
    {
      Menu_AppendSeparator(menu);
      menu.Items.Add(new MenuLabel
      {
        Text = "Script Language (Override)",
      });

      Menu_AppendItem(menu,
                      "Automatic",
                      OnAutomaticLanguageClicked,
                      true,
                      SourceLanguageSpec == LanguageSpec.Any);

      var languages = GetLanguages();
      foreach (var language in languages)
      {
        var item = new MenuLanguageItem(
          language,
          LanguagesVM.GetLanguageNameWithMaybeMajor((LanguageSpec)language.Id),
          AssemblyResources.GetEditorLanguageBitmap(language.Id, IconSize.Compact),
          OnSetLanguageClicked,
          enabled: true,
          @checked: SourceLanguageSpec != LanguageSpec.Any && SourceLanguageSpec.Matches(language.Id)
        );
        menu.Items.Add(item);
      }
    }

    private void AppendSetScriptMenuItems(ToolStripDropDown menu, int startIndex)
    {
      // add a "Set on" menu item
      var cm = new ToolStripMenuItem("Set one " + Name)
      { 
        Enabled = SourceCount == 0,
        Image = AssemblyResources.GetEditorLanguageBitmap(LanguageSpec.Any, IconSize.Compact),
      };

      foreach (var storage in RhinoCode.StorageSites.WhereCanOpen<Eto.Forms.Form>())
      {
        // enumerate list of known file types and create menu items for them
        foreach (var language in GetLanguages())
        {
          // single file with a language
          var file = new MenuLanguageStorageItem(
            language,
            storage,
            "Set \"" + LanguagesVM.GetLanguageNameWithMaybeMajor((LanguageSpec)language.Id) + "\" from \"" + storage.Id.Name + "\"",
            AssemblyResources.GetEditorLanguageBitmap(language.Id, IconSize.Compact),
            OnSetScriptClicked,
            true,
            false);
          cm.DropDownItems.Add(file);
        }
      }

      menu.Items.Insert(startIndex, cm);
    }
#endif

    #endregion

    #region state tags

    /// <summary>
    /// Adds a tag while inputs are treated as paths, alongside the base synchronise tag.
    /// </summary>
    public override GH_StateTagList StateTags
    {
      get
      {
        var tags = base.StateTags;
        if (TreatInputAsPath)
          tags.Add(new RhinoCodePluginGH.Tags.StateTag_InputIsPath());

        return tags;
      }
    }

    #endregion

#if WINFORMS // context menus are Windows Forms menus: only in the build on the older SDK's Windows Forms build
    private void OnSetScriptClicked(object sender, System.EventArgs e)
    {
      if (sender is MenuLanguageStorageItem menuStorage)
      {
        try
        {
          using (var menuStore = menuStorage.StorageSite.Open(RhinoEtoApp.MainWindow, StorageSiteTheme.Empty))
          {
            var script_source = menuStore.Load(menuStorage.Language.Specifiers, $"Set one {menuStorage.Language.Id}");

            if (script_source is not null)
            {
              // check if this script has not been set already
              var persistenData = PersistentData.AllData(true).OfType<ScriptType>();
              // A source whose Uri matches existing persistent data is ignored, so the same file
              // is never added twice.
              foreach (var data in persistenData)
              {
                var grasshopperScript = data.Value;
                if (grasshopperScript != null && grasshopperScript.Uri == script_source.Uri)
                  return;
              }
              
              RecordUndoEvent("Set " + Name);
              SetPersistentData(new ScriptType(new Grasshopper1Script(script_source)));
              ExpireSolution(true);
            }
          }
        }
        catch (StorageSiteException ex)
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Error reading script from {ex.Uri}");
        }
      }
    }
#endif

    #region Watch

    private readonly List<IStorage> _storages = new List<IStorage>();

    protected override void BeginWatch(ScriptType script)
    {
      var storage = script.Value.CreateStorage();
      if (storage != null)
      {
        // Marshalled onto the Eto UI thread because storage events may come from a file-watcher
        // thread.
        storage.Changed += async (IStorage s, StorageChangedEventArgs e) =>
        {
          await Eto.Forms.Application.Instance.InvokeAsync(() => ExpireSolution(true));
        };

        storage.Events = true;
        _storages.Add(storage);
      }
    }

    protected override void EndWatch()
    {
      foreach (var storage in _storages)
        storage.Events = false;

      _storages.Clear();
    }

    #endregion
  }
}
