/*
 * Registers an OBJ importer with Rhino and gathers its read options before each import. ReadFile,
 * when neither the app nor the document is headless, calls RunUi, which prompts on the command
 * line in batch mode, shows the Eto options dialog, or passes straight through when that dialog is
 * turned off; any non-Success result there stops the read. Options are kept as properties on the
 * singleton Instance, most of them persisted in the plug-in Settings, and the command line, view
 * model and dialog all read and write them. GetOptions then copies those properties into
 * FileObjReadOptions for FileObj.Read. The command line and view model keep the groups-as and
 * objects-as choices from sharing the same mapping.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Eto.Forms;
using Eto.Drawing;
using Rhino.FileIO;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;


namespace Import_OBJ
{
  public class ImportObjPlugIn : FileImportPlugIn
  {
    public static ImportObjPlugIn Instance { get; private set; }

    /// <summary>
    /// The most recently created dialog, replaced on each RunDialog call; the view model reaches
    /// through it to refresh the other radio list after clearing a clashing choice, so it must
    /// point at the dialog being shown.
    /// </summary>
    private ImportObjDialog dlg;
    /// <summary>
    /// ReadFile passes BatchMode as bScripted, which selects the command-line prompt. Otherwise the
    /// dialog appears when called from a command or when ShowOptionsDialog is true; if not, Success
    /// is returned at once and the saved settings are used unchanged.
    /// </summary>
    public Result RunUi(bool bScripted = false, bool bInCommand = false)
    {

      if (bScripted) 
        return RunCommandLine();

      if (bInCommand || Instance.ShowOptionsDialog) 
        return RunDialog(IntPtr.Zero, bInCommand);

      return Result.Success;
    }

    /// <summary>
    /// A fresh view model and dialog are built on every call. A zero parent handle falls back to
    /// the main window handle, and if no Eto window can be obtained for it, Rhino's main Eto window
    /// is used as owner.
    /// </summary>
    Result RunDialog(IntPtr parentHwnd, bool bInCommand = false)
    {
      var vm = new ImportObjViewModel(this);
      dlg = new ImportObjDialog(vm);
      if (IntPtr.Zero == parentHwnd)
        parentHwnd = Rhino.RhinoApp.MainWindowHandle();

      var parent = Rhino.UI.Runtime.PlatformServiceProvider.Service?.GetEtoWindow(parentHwnd);

      // Restores the position that OnOk saved the last time the dialog was accepted.
      dlg.RestorePosition();

      var rc = dlg.ShowDlg(parent??Rhino.UI.RhinoEtoApp.MainWindow);

      // ShowOptionsDialog is read after the dialog closes because SaveSettings writes it on OK. So
      // if the user has just ticked "do not show again" outside a command, this warns how to bring
      // the options back.
      if (Result.Success == rc && !bInCommand && !Instance.ShowOptionsDialog)
      {
        Dialogs.ShowMessage(
          Localization.LocalizeString(
            "The Import OBJ options dialog has been turned off.\nTo edit Import OBJ options use the Options button on the Import dialog.", 1),
          Localization.LocalizeString("Import OBJ", 2), 
          ShowMessageButton.OK, 
          ShowMessageIcon.Warning);
      }

      return rc;
    }

    /// <summary>
    /// Loops for as long as Get reports an option click, applying each change to Instance at once.
    /// Enter, accepted through AcceptNothing, or any other non-option result ends the loop, and the
    /// method returns Success in every case.
    /// </summary>
    static Result RunCommandLine()
    {
      // The command-line lists order the choices Nothing, Layers, Groups, ObjectNames. The chosen
      // list index is cast straight to the enum, so the order here decides which value gets
      // stored.
      var use_obj_props_list = new[]
      {
        Localization.LocalizeCommandOptionValue("Nothing", 29),
        Localization.LocalizeCommandOptionValue("Layers", 30),
        Localization.LocalizeCommandOptionValue("Groups", 31),
        Localization.LocalizeCommandOptionValue("ObjectNames", 32),
      };
      // Same labels and order as the objects list; it feeds the groups option, whose index is cast
      // to UseObjGsAs.
      var use_obj_groups_as_list = new[]
      {
        Localization.LocalizeCommandOptionValue("Nothing", 29),
        Localization.LocalizeCommandOptionValue("Layers", 30),
        Localization.LocalizeCommandOptionValue("Groups", 31),
        Localization.LocalizeCommandOptionValue("ObjectNames", 32),
      }; 
      // Each toggle starts from the current setting and is passed by ref, so GetOption flips its
      // CurrentValue when clicked and the handlers below just copy it back.
      var ignore_textures_bool = new OptionToggle(Instance.IgnoreTextures, Localization.LocalizeCommandOptionValue("No", 35), Localization.LocalizeCommandOptionValue("Yes", 36));
      var display_color_from_obj_material_bool = new OptionToggle(Instance.DisplayColorFromObjMaterial, Localization.LocalizeString("No", 47), Localization.LocalizeString("Yes", 48));
      var map_y_to_z_bool = new OptionToggle(Instance.MapYtoZ, Localization.LocalizeCommandOptionValue("No", 37), Localization.LocalizeCommandOptionValue("Yes", 38));
      var morph_target_only_bool = new OptionToggle(Instance.MorphTargetOnly, Localization.LocalizeCommandOptionValue("No", 39), Localization.LocalizeCommandOptionValue("Yes", 40));
      var reverse_group_order_bool = new OptionToggle(Instance.ReverseGroupOrder, Localization.LocalizeCommandOptionValue("No", 41), Localization.LocalizeCommandOptionValue("Yes", 42));
      var split_32_textures_bool = new OptionToggle(Instance.Split32BitTextures, Localization.LocalizeCommandOptionValue("No", 43), Localization.LocalizeCommandOptionValue("Yes", 44));

      var go = new GetOption();
      go.SetCommandPrompt(Localization.LocalizeString("Choose OBJ option", 21));
      go.AcceptNothing(true);

      var rc = GetResult.Option;
      while (GetResult.Option == rc)
      {
        // Options are cleared and re-added on every pass so none is registered twice and the list
        // options open at the values just stored; the returned indices are refreshed with them.
        go.ClearCommandOptions();
        var use_obj_groups_as_index = go.AddOptionList(Localization.LocalizeCommandOptionName("ImportObjGroupsAs", 22), use_obj_groups_as_list, (int)Instance.UseObjGroupsAs);
        var use_obj_objects_as_index = go.AddOptionList(Localization.LocalizeCommandOptionName("ImportObjObjectsAs", 8), use_obj_props_list, (int)Instance.UseObjObjectsAs);
        var ignore_textures_index = go.AddOptionToggle(Localization.LocalizeCommandOptionName("IgnoreTextures", 24), ref ignore_textures_bool);
        var display_color_from_obj_material_index = go.AddOptionToggle(Localization.LocalizeString("SetDisplayColorFromObjMaterial", 49), ref display_color_from_obj_material_bool);
        var map_y_to_z_index = go.AddOptionToggle(Localization.LocalizeCommandOptionName("MapYtoZ", 25), ref map_y_to_z_bool);
        var morph_target_only_index = go.AddOptionToggle(Localization.LocalizeCommandOptionName("MorphTargetOnly", 26), ref morph_target_only_bool);
        var reverse_group_order_index = go.AddOptionToggle(Localization.LocalizeCommandOptionName("ReverseGroupOrder", 27), ref reverse_group_order_bool);
        var split_32_textures_index = go.AddOptionToggle(Localization.LocalizeCommandOptionName("Split32BitTextures", 28), ref split_32_textures_bool);

        rc = go.Get();
        if (rc == GetResult.Option)
        {
          var option = go.Option();
          if (use_obj_groups_as_index == option.Index)
          {
            Instance.UseObjGroupsAs = (FileObjReadOptions.UseObjGsAs)option.CurrentListOptionIndex;
            // Example: objects is Layers (1) and the user picks Layers for groups, so objects is
            // reset to 0, Nothing. When both end up at 0 the reset changes nothing.
            if ((int)Instance.UseObjGroupsAs == (int)Instance.UseObjObjectsAs)
              Instance.UseObjObjectsAs = 0;
          }
          else if (use_obj_objects_as_index == option.Index)
          {
            // Mirror of the groups case: a clash with the new objects choice resets groups to 0.
            Instance.UseObjObjectsAs = (FileObjReadOptions.UseObjOsAs)option.CurrentListOptionIndex;
            if ((int)Instance.UseObjGroupsAs == (int)Instance.UseObjObjectsAs)
              Instance.UseObjGroupsAs = 0;
          }
          else if (ignore_textures_index == option.Index)
          {
            Instance.IgnoreTextures = ignore_textures_bool.CurrentValue;
          }
          else if (display_color_from_obj_material_index == option.Index)
          {
            Instance.DisplayColorFromObjMaterial = display_color_from_obj_material_bool.CurrentValue;
          }
          else if (map_y_to_z_index == option.Index)
          {
            Instance.MapYtoZ = map_y_to_z_bool.CurrentValue;
          }
          else if (morph_target_only_index == option.Index)
          {
            Instance.MorphTargetOnly = morph_target_only_bool.CurrentValue;
          }
          else if (reverse_group_order_index == option.Index)
          {
            Instance.ReverseGroupOrder = reverse_group_order_bool.CurrentValue;
          }
          else if (split_32_textures_index == option.Index)
          {
            Instance.Split32BitTextures = split_32_textures_bool.CurrentValue;
          }
        }
      }
      return Result.Success;
    }

    /// <summary>
    /// Rhino creates the plug-in; publishing it as Instance here is what the static command-line
    /// code and the nested dialog rely on.
    /// </summary>
    public ImportObjPlugIn()
    {
      Instance = this;
    }

    /// <summary>
    /// Registers a single type with extension obj; the true flag asks for an Options button in the
    /// file dialog, which leads to DisplayOptionsDialog.
    /// </summary>
    protected override FileTypeList AddFileTypes(FileReadOptions options)
    {
      var types = new FileTypeList();
      types.AddFileType("OBJ (*.obj)", "obj", true);
      return types;
    }


    /// <summary>
    /// The Options button path always shows the dialog, whatever ShowOptionsDialog says, and passes
    /// bInCommand as false, so turning the dialog off here raises the warning in RunDialog.
    /// </summary>
    protected override void DisplayOptionsDialog(IntPtr parent, string description, string extension)
    {
      RunDialog(parent);
    }

    /// <summary>
    /// Persisted under "ShowOptionsDialog" and true when never set; RunUi uses it to decide whether
    /// an import shows the dialog.
    /// </summary>
    public bool ShowOptionsDialog
    {
      get { return Settings.GetBool("ShowOptionsDialog", true); }
      set { Settings.SetBool("ShowOptionsDialog", value); }
    }

    /// <summary>
    /// Rhino's reset-message-boxes hook turns the options dialog back on by writing the same key.
    /// </summary>
    protected override void ResetMessageBoxes()
    {
      Settings.SetBool("ShowOptionsDialog", true);
    }

    /// <summary>
    /// Stored as an int; when unset, the default 3 selects the fourth list entry, while objects
    /// default to 0, the first.
    /// </summary>
    public FileObjReadOptions.UseObjGsAs UseObjGroupsAs
    {
      get { return (FileObjReadOptions.UseObjGsAs)Settings.GetInteger("UseObjGroupsAs", 3); }
      set { Settings.SetInteger("UseObjGroupsAs", (int)value); }
    }

    public FileObjReadOptions.UseObjOsAs UseObjObjectsAs
    {
      get { return (FileObjReadOptions.UseObjOsAs)Settings.GetInteger("UseObjObjectsAs", 0); }
      set { Settings.SetInteger("UseObjObjectsAs", (int)value); }
    }

    public bool MapYtoZ
    {
      get { return Settings.GetBool("MapYtoZ", false); }
      set { Settings.SetBool("MapYtoZ", value); }
    }

    /// <summary>
    /// Not backed by Settings, so it resets to false whenever the plug-in is loaded and only lives
    /// for the session.
    /// </summary>
    public bool MorphTargetOnly { get; set; }
      
    public bool ReverseGroupOrder
    {
      get { return Settings.GetBool("ReverseGroupOrder", false); }
      set { Settings.SetBool("ReverseGroupOrder", value); }
    }

    public bool IgnoreTextures
    {
      get { return Settings.GetBool("IgnoreTextures", false); }
      set { Settings.SetBool("IgnoreTextures", value); }
    }

    public bool DisplayColorFromObjMaterial
    {
      get { return Settings.GetBool("DisplayColorFromObjMaterial", true); }
      set { Settings.SetBool("DisplayColorFromObjMaterial", value); }
    }

    /// <summary>
    /// The key is spelled with a lowercase b; renaming it would orphan values users have already
    /// saved.
    /// </summary>
    public bool Split32BitTextures
    {
      get { return Settings.GetBool("Split32bitTextures", false); }
      set { Settings.SetBool("Split32bitTextures", value); }
    }

    /// <summary>
    /// Snapshots every property onto a FileObjReadOptions built from the general read options;
    /// ReadFile calls it after the UI so the choices just made are included.
    /// </summary>
    FileObjReadOptions GetOptions(FileReadOptions options)
    {
      return new FileObjReadOptions(options)
      {
        UseObjGroupsAs = this.UseObjGroupsAs,
        UseObjObjectsAs = this.UseObjObjectsAs,
        MapYtoZ = this.MapYtoZ,
        MorphTargetOnly = this.MorphTargetOnly,
        ReverseGroupOrder = this.ReverseGroupOrder,
        IgnoreTextures = this.IgnoreTextures,
        DisplayColorFromObjMaterial = this.DisplayColorFromObjMaterial,
        Split32BitTextures = this.Split32BitTextures,
      };
    }

    /// <summary>
    /// Headless runs skip all UI and read with whatever is stored. When UI runs and does not return
    /// Success, false is returned and FileObj.Read is never called.
    /// </summary>
    protected override bool ReadFile(string filename, int index, RhinoDoc doc, FileReadOptions options)
    {
      if (!RhinoApp.IsRunningHeadless && !doc.IsHeadless)
      {
        if (Result.Success != RunUi(options.BatchMode))
          return false;
      }
      return FileObj.Read(filename, doc, GetOptions(options));
    }



    /// <summary>
    /// Exposes the two enum settings as ints for the radio lists' SelectedIndex bindings; each
    /// setter writes straight through to the plug-in's Settings.
    /// </summary>
    internal class ImportObjViewModel : ViewModel
    {
      private ImportObjPlugIn PlugIn;

      public ImportObjViewModel(ImportObjPlugIn plugin)
      {
        PlugIn = plugin;
      }

      public int UseObjGroupsAs
      {
        get { return (int)PlugIn.UseObjGroupsAs; }
        set
        {
          PlugIn.UseObjGroupsAs = (FileObjReadOptions.UseObjGsAs)value;
          // Example: objects is Groups (2) and the user picks Groups for groups, so objects
          // becomes 0 and its radio list is pushed the new value. The nested setter then sees
          // groups 2 against objects 0 and stops, and when both are 0 nothing is done.
          if (UseObjGroupsAs == UseObjObjectsAs && UseObjObjectsAs != 0)
          {
            UseObjObjectsAs = 0;
            PlugIn.dlg.ObjObjectsRadio.UpdateBindings(BindingUpdateMode.Destination);
          }
        }
      }

      public int UseObjObjectsAs
      {
        get { return (int)PlugIn.UseObjObjectsAs; }
        set 
        {
          PlugIn.UseObjObjectsAs = (FileObjReadOptions.UseObjOsAs)value; 
          if (UseObjGroupsAs == UseObjObjectsAs && UseObjGroupsAs != 0)
          {
            UseObjGroupsAs = 0;
            PlugIn.dlg.ObjGroupsRadio.UpdateBindings(BindingUpdateMode.Destination);
          }
        }
      }
    }

    /// <summary>
    /// Modal dialog returning a Result. The radio lists write each change at once through the view
    /// model, while the checkboxes are read from Instance once here and written back only by
    /// SaveSettings on OK.
    /// </summary>
    internal class ImportObjDialog : Dialog<Result>, Rhino.UI.IHelp
    {
      readonly RadioButtonList m_use_obj_groups_as;
      readonly RadioButtonList m_use_obj_objects_as;
      readonly CheckBox m_morph_target_only;
      readonly CheckBox m_reverse_group_order;
      readonly CheckBox m_ignore_textures;
      readonly CheckBox m_set_dispaycolor_by_obj_material_color;
      readonly CheckBox m_map_yto_z;
      readonly CheckBox m_split32_bit_textures;
      /// <summary>
      /// Its Checked state is the inverse of ShowOptionsDialog, set in the constructor and inverted
      /// again in SaveSettings.
      /// </summary>
      readonly CheckBox m_do_not_display_this_dialog_check = new CheckBox();

      ImportObjViewModel ViewModel;

      /// <summary>
      /// Exposed so the view model can refresh a list's binding after changing the other setting
      /// behind it.
      /// </summary>
      public RadioButtonList ObjGroupsRadio { get { return m_use_obj_groups_as; } }
      public RadioButtonList ObjObjectsRadio { get { return m_use_obj_objects_as; } }

      /// <summary>
      /// Help topic path shown by both the IHelp interface and the Help button.
      /// </summary>
      public string HelpUrl { get { return "fileio/wavefront_obj_import_export.htm"; } }

      public Result ShowDlg(Control owner)
      {
        return ShowModal(owner);
      }

      public ImportObjDialog(ImportObjViewModel vm)
      {
        DataContext = ViewModel = vm;

        Title = string.Format(Localization.LocalizeString("OBJ Import Options", 3));
        Resizable = false;
        // Cancel is the result unless OK is pressed, so closing the window any other way reports
        // Cancel.
        Result = Result.Cancel;
        this.UseRhinoStyle();

        m_use_obj_groups_as = new RadioButtonList();
        m_use_obj_groups_as.Orientation = Orientation.Vertical;
        m_use_obj_groups_as.Items.Add(Localization.LocalizeString("Nothing", 4));
        m_use_obj_groups_as.Items.Add(Localization.LocalizeString("Layers", 5));
        m_use_obj_groups_as.Items.Add(Localization.LocalizeString("Groups", 6));
        m_use_obj_groups_as.Items.Add(Localization.LocalizeString("Object names", 7));
        // The selected index maps to the view-model int and then to the enum, so the item order
        // must match the enum values.
        m_use_obj_groups_as.SelectedIndexBinding.BindDataContext((ImportObjViewModel m) => m.UseObjGroupsAs);

        m_use_obj_objects_as = new RadioButtonList();
        m_use_obj_objects_as.Orientation = Orientation.Vertical;
        m_use_obj_objects_as.Items.Add(Localization.LocalizeString("Nothing", 4));
        m_use_obj_objects_as.Items.Add(Localization.LocalizeString("Layers", 5));
        m_use_obj_objects_as.Items.Add(Localization.LocalizeString("Groups", 6));
        m_use_obj_objects_as.Items.Add(Localization.LocalizeString("Object names", 7));
        m_use_obj_objects_as.SelectedIndexBinding.BindDataContext((ImportObjViewModel m) => m.UseObjObjectsAs);


        m_morph_target_only = new CheckBox
        {
          Text = Localization.LocalizeString("Import as morph target only", 10),
          Checked = ImportObjPlugIn.Instance.MorphTargetOnly
        };
        // A confirmation appears only when the box becomes checked; see MorphTargetChanged.
        m_morph_target_only.CheckedChanged += (sender, e) => MorphTargetChanged();

        m_reverse_group_order = new CheckBox
        {
          Text = Localization.LocalizeString("Reverse group order", 11),
          Checked = ImportObjPlugIn.Instance.ReverseGroupOrder
        };

        m_ignore_textures = new CheckBox
        {
          Text = Localization.LocalizeString("Ignore textures", 12),
          Checked = ImportObjPlugIn.Instance.IgnoreTextures
        };

        m_set_dispaycolor_by_obj_material_color = new CheckBox
        {
          Text = Localization.LocalizeString("Set display color from OBJ material color", 46),
          Checked = ImportObjPlugIn.Instance.DisplayColorFromObjMaterial
        };

        m_map_yto_z = new CheckBox
        {
          Text = Localization.LocalizeString("Map OBJ Y to Rhino Z", 13),
          Checked = ImportObjPlugIn.Instance.MapYtoZ
        };

        m_split32_bit_textures = new CheckBox
        {
          Text = Localization.LocalizeString("Split 32-bit textures into separate files", 14),
          Checked = ImportObjPlugIn.Instance.Split32BitTextures
        };

        var left_layout = new TableLayout
        {
          Rows =
          {
            new TableLayout
            {
              Spacing = new Size(5, 10),
              Rows =
              {
                new TableRow(new Label{ Text = Localization.LocalizeString("Import OBJ groups as:", 9), VerticalAlignment = VerticalAlignment.Top }, m_use_obj_groups_as),
                new TableRow(new Label{ Text = Localization.LocalizeString("Import OBJ objects as:", 9), VerticalAlignment = VerticalAlignment.Top }, m_use_obj_objects_as)
              }
            }
          }
        };

        var right_layout = new TableLayout
        {
          Padding = new Padding(0, 5, 0, 0),
          Rows =
          {
            m_morph_target_only,
            m_reverse_group_order,
            m_ignore_textures,
            m_set_dispaycolor_by_obj_material_color,
            m_map_yto_z,
            m_split32_bit_textures
          }
        };

        var ok_string = Localization.LocalizeString("OK", 15);
        DefaultButton = new Button { Text = ok_string };
        DefaultButton.Click += (sender, e) => OnOk(Result.Success);

        AbortButton = new Button { Text = Localization.LocalizeString("Cancel", 16) };
        AbortButton.Click += (sender, e) => Close(Result.Cancel);

        var helpButton = new Button { Text = Localization.LocalizeString("Help", 17) };
        helpButton.Click += (sender, e) => CallForHelp();
        // On macOS the help button takes the platform help style.
        if (Rhino.Runtime.HostUtils.RunningOnOSX)
        {
          helpButton.Style = "mac-help";
        }

        m_do_not_display_this_dialog_check.Text = Localization.LocalizeString("Always use these settings. Do not show this dialog again.", 18);
        m_do_not_display_this_dialog_check.Checked = !ImportObjPlugIn.Instance.ShowOptionsDialog;

        // Null cells are stretch spacers: on Windows they center the buttons, on macOS one pushes
        // Cancel and OK to the right, away from Help.
        var buttons = Rhino.Runtime.HostUtils.RunningOnOSX ?
                           new TableRow(helpButton, null, AbortButton, DefaultButton) :
                                    new TableRow(null, DefaultButton, AbortButton, helpButton, null);
        var buttons_layout = new TableLayout
        {
          Spacing = new Size(5, 5),
          Rows = { buttons }
        };

        // The null row is an empty spacer between the options and the bottom controls.
        Content = new TableLayout
        {
          Padding = new Padding(10),
          Spacing = new Size(5, 10),
          Rows =
          {
            left_layout,
            right_layout,
            null,
            m_do_not_display_this_dialog_check,
            buttons_layout
          }
        };
      }

      void CallForHelp()
      {
        Rhino.UI.RhinoHelp.Show(HelpUrl);
      }

      /// <summary>
      /// Cancel in the warning unchecks the box; that fires CheckedChanged again, but with Checked
      /// false no second warning is shown.
      /// </summary>
      void MorphTargetChanged()
      {
        if (m_morph_target_only.Checked.GetValueOrDefault())
        {
          var msg = Localization.LocalizeString("Checking the \"Import As Morph Target\" checkbox will import an entire OBJ file as a single mesh. It ignores grouping, texture coordinates and normals included in the file.\n\n", 19);
          msg += Localization.LocalizeString("It's sole purpose is to maintain the vertex and face counts and orders. If your ultimate goal is not to re-export the mesh as a morph target you'll be a lot happier unchecking that checkbox.", 45);
          const string title = "Import as Morph Target Warning";
          if (ShowMessageResult.Cancel == Dialogs.ShowMessage(msg, Localization.LocalizeString(title, 20), ShowMessageButton.OKCancel, ShowMessageIcon.Warning))
          {
            m_morph_target_only.Checked = false;
          }
        }
      }

      /// <summary>
      /// Position and settings are saved before Close, so RunDialog sees the new ShowOptionsDialog
      /// once ShowModal returns Success.
      /// </summary>
      void OnOk(Result result)
      {
        this.SavePosition();
        SaveSettings();
        Close(result);
      }

      void SaveSettings()
      {
        // Checked is a nullable bool: true gives false (dialog off), false gives true, and null
        // compares unequal to false, so it also turns the dialog off.
        ImportObjPlugIn.Instance.ShowOptionsDialog = false == m_do_not_display_this_dialog_check.Checked;

        ImportObjPlugIn.Instance.UseObjGroupsAs = (FileObjReadOptions.UseObjGsAs)m_use_obj_groups_as.SelectedIndex;
        ImportObjPlugIn.Instance.UseObjObjectsAs = (FileObjReadOptions.UseObjOsAs)m_use_obj_objects_as.SelectedIndex;
        // GetValueOrDefault maps an indeterminate checkbox to false for every option.
        ImportObjPlugIn.Instance.MorphTargetOnly = m_morph_target_only.Checked.GetValueOrDefault();
        ImportObjPlugIn.Instance.ReverseGroupOrder = m_reverse_group_order.Checked.GetValueOrDefault();
        ImportObjPlugIn.Instance.IgnoreTextures = m_ignore_textures.Checked.GetValueOrDefault();
        ImportObjPlugIn.Instance.DisplayColorFromObjMaterial = m_set_dispaycolor_by_obj_material_color.Checked.GetValueOrDefault();
        ImportObjPlugIn.Instance.MapYtoZ = m_map_yto_z.Checked.GetValueOrDefault();
        ImportObjPlugIn.Instance.Split32BitTextures = m_split32_bit_textures.Checked.GetValueOrDefault();
      }
    }
  }
}
