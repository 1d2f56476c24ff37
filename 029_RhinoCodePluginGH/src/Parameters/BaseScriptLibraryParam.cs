using System.Collections.Generic;
using System.Drawing;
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
  public abstract class BaseScriptLibraryParam : BaseParam<ScriptLibraryType, Grasshopper1ScriptLibrary>
  {
    #region constructor

    public BaseScriptLibraryParam(string guid,
      string icon,
      string name,
      string nickname,
      string description,
      string category,
      string subCategory)
      : base(guid, icon, name, nickname, description, category, subCategory)
    { 
      // Libraries are always given as paths, so text input is read as a path by default.
      TreatInputAsPath = true;
    }

    #endregion

    #region menu
#if WINFORMS // context menus are Windows Forms menus: only in the build on the older SDK's Windows Forms build
    public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
    {
      base.AppendAdditionalMenuItems(menu);

      // we always hide the original "Set One", it is to tedious to browse and set files from the disk. 
      var setOnClickIndex = HideDefaultSetMenuItems(menu);

      // Wired input gets the language choices; unwired input gets the load-from-storage items
      // instead.
      if (DataType == GH_ParamData.remote)
        AppendScriptLanguageMenuItems(menu);
      else
        AppendSetScriptMenuItems(menu, setOnClickIndex);
    }

    private void AppendScriptLanguageMenuItems(ToolStripDropDown menu)
    {
      Menu_AppendSeparator(menu);
      menu.Items.Add(new MenuLabel
      {
        Text = "Library Language",
      });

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
          var item = new MenuLanguageStorageItem(
            language,
            storage,
            "Set \"" + LanguagesVM.GetLanguageNameWithMaybeMajor((LanguageSpec)language.Id) + "\" from \"" + storage.Id.Name + "\"",
            AssemblyResources.GetEditorLanguageBitmap(language.Id, IconSize.Compact),
            OnSetLibraryClicked,
            true,
            false);
          cm.DropDownItems.Add(item);
        }
      }

      // startIndex is -1 when no default set item was found, and Insert then throws
      // ArgumentOutOfRangeException.
      menu.Items.Insert(startIndex, cm);
    }
    
    private void OnSetLibraryClicked(object sender, System.EventArgs e)
    {
      if (sender is MenuLanguageStorageItem menuStorage)
      {
        using (var menuStore = menuStorage.StorageSite.Open(RhinoEtoApp.MainWindow, StorageSiteTheme.Empty))
        {
          var path = menuStore.GetPath($"Set one {menuStorage.Language.Id}");
          if (path != null)
          {
            try
            {
              // Built before the undo record; if the constructor throws, no undo event is recorded
              // and no solution runs.
              var libraryData = new ScriptLibraryType(new Grasshopper1ScriptLibrary(path, menuStorage.Language));
              RecordUndoEvent("Set " + Name);
              SetPersistentData(libraryData);
              ExpireSolution(true);
            }
            catch
            {
              AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Error creating library from {path}");
            }

            return;
          }
        }
      }
    }
#endif

    #endregion

    private readonly List<ILibrary> _libraries = new List<ILibrary>();

    protected override void BeginWatch(ScriptLibraryType script)
    {
      var library = script.Value.CreateLibrary();
      if (library != null)
      {
        // Changed may fire off the UI thread, so the expire is marshalled onto the Eto UI thread.
        library.Changed += async (ILibrary l) =>
        {
          await Eto.Forms.Application.Instance.InvokeAsync(() => ExpireSolution(true));
        };

        library.Events = true;
        _libraries.Add(library);
      }
    }

    protected override void EndWatch()
    {
      // Events are switched off before clearing so old libraries stop raising expires once they
      // are dropped.
      foreach (var library in _libraries)
        library.Events = false;

      _libraries.Clear();
    }
  }
}
