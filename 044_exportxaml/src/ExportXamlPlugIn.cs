/*
 * Exports a Rhino document as a WPF XAML Page whose Viewport3D holds a camera, the lights and the
 * document's meshes, with optional scrollbar-driven or animated rotation. Export options live in
 * the plug-in's persisted Settings. They are edited through command-line options or an Eto dialog
 * in UI, or taken from a scripted options dictionary. WriteFile switches the thread culture to
 * en-us around WriteMyFile, which creates the XmlDocument, builds the Page from the top down by
 * calling the Write* helpers, and saves it only if every step succeeds. The helpers share
 * m_xmldoc, m_rhino_doc, m_options, the rotation center and the name and written-definition lists,
 * so they only make sense after WriteMyFile has set that state. With render meshes on, instance
 * definitions become keyed Model3DGroup resources that placed instances reference through
 * StaticResource.
 */
using System;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.Display;
using Rhino.Collections;
using Rhino.Render.CustomRenderMeshes;

using Eto.Forms;
using Eto.Drawing;
using Rhino.UI;

namespace export_xaml
{
  /// <summary>
  /// Offers one file type, .xaml, written through WriteFile. The option properties below read and
  /// write the plug-in's Settings, so choices made in one export carry over to the next.
  /// </summary>
  [CLSCompliant(false)]
  public class ExportXamlPlugIn : Rhino.PlugIns.FileExportPlugIn
  {
    /// <summary>
    /// Each constructor call stores the new instance here, which gives other code static access to
    /// it.
    /// </summary>
    static public ExportXamlPlugIn ThePlugIn { get; private set; }

    public ExportXamlPlugIn()
    {
      ThePlugIn = this;
    }

    /// <summary>
    /// Runs from the export dialog's Options button, as the notice text in UI says. Passing
    /// bInCommand as true makes UI show the Eto dialog even when DontShowDialog is set, so the
    /// options stay reachable after the user turns the dialog off.
    /// </summary>
    protected override void DisplayOptionsDialog(IntPtr parent, string description, string extension)
    {
      UI(parent, true, true);
    }

    /// <summary>
    /// Clears the persisted DontShowDialog flag, so the next interactive export shows the options
    /// dialog again.
    /// </summary>
    protected override void ResetMessageBoxes()
    {
      this.Settings.SetBool("DontShowDialog", false);
    }

    /// <summary>
    /// When true, exports that do not explicitly request the options skip the Eto dialog and reuse
    /// the stored settings. Defaults to false.
    /// </summary>
    bool DontShowDialog
    {
      get => this.Settings.GetBool("DontShowDialog", false);
      set => this.Settings.SetBool("DontShowDialog", value);
    }

    /// <summary>
    /// Chooses between two paths in WriteObjects. True, the default, keeps instance definitions as
    /// shared resources and writes existing render meshes. False writes every object's render
    /// meshes flattened into world positions.
    /// </summary>
    bool UseRenderMeshes
    {
      get => this.Settings.GetBool("UseRenderMeshes", true);
      set => this.Settings.SetBool("UseRenderMeshes", value);
    }

    MeshingParameters MeshParameters { get; set; }

    /// <summary>
    /// When true, rotations turn about the world origin. When false, they turn about the center of
    /// the exported objects' bounding box, computed in WriteMyFile.
    /// </summary>
    bool UseOrigin
    {
      get => this.Settings.GetBool("UseOrigin", true);
      set => this.Settings.SetBool("UseOrigin", value);
    }

    /// <summary>
    /// Rotation mode: 0 none, 1 three scrollbars bound to the rotation angles, 2 a looping
    /// animation about one axis. UI and GetDictionaryOptions only ever store these three values.
    /// </summary>
    int AddRotation
    {
      get => this.Settings.GetInteger("AddRotation", 0);
      set => this.Settings.SetInteger("AddRotation", value);
    }

    /// <summary>
    /// Animation axis index: 0 X, 1 Y, 2 Z. WriteAnimation fails the export for any other value.
    /// The value comes from the radio list's SelectedIndex, the command-line list or the
    /// dictionary's AnimationAxis entry.
    /// </summary>
    int RotationAxis
    {
      get => this.Settings.GetInteger("RotationAxis", 0);
      set => this.Settings.SetInteger("RotationAxis", value);
    }

    /// <summary>
    /// Options panel shown inside the command dialog. UI fills the controls from Settings before
    /// showing it and reads them back afterward. The panel itself only keeps the two rotation modes
    /// exclusive and enables each mode's sub-option together with it.
    /// </summary>
    class ExportXamlPanel : Eto.Forms.Panel
    {
      public CheckBox UseRenderMeshes;
      public CheckBox AddRotationScrollbars;
      public CheckBox UseOriginForRotationCenter;
      public CheckBox AddRotationAnimation;
      public RadioButtonList Rotation;
      public CheckBox DontShowDialog;

      /// <summary>
      /// GroupGap separates the groups; RowSpacing separates the rows inside a group and the radio
      /// items.
      /// </summary>
      const int GroupGap = 12;
      const int RowSpacing = 5;

      /// <summary>
      /// Re-entry guards: each handler sets its own flag while it changes other controls, so a
      /// CheckedChanged raised from inside does not run the same handler again.
      /// </summary>
      bool bInOnAddRotationScrollbars;
      bool bInOnAddRotationAnimation;

      public ExportXamlPanel()
      {
        UseRenderMeshes = new CheckBox { Text = Localization.LocalizeString("Use existing render meshes", 20) };
        AddRotationScrollbars = new CheckBox { Text = Localization.LocalizeString("Add rotation scrollbars", 21) };
        // Checking one rotation mode unchecks the other; see OnAddRotationScrollbars and
        // OnAddRotationAnimation.
        AddRotationScrollbars.CheckedChanged += (sender, e) => OnAddRotationScrollbars();
        UseOriginForRotationCenter = new CheckBox { Text = Localization.LocalizeString("Use origin for rotation center", 22) };

        AddRotationAnimation = new CheckBox { Text = Localization.LocalizeString("Add rotation animation", 23) };
        AddRotationAnimation.CheckedChanged += (sender, e) => OnAddRotationAnimation();
        // Item order gives SelectedIndex 0 for X, 1 for Y and 2 for Z, matching RotationAxis.
        Rotation = new RadioButtonList
        {
          Items =
						{
							Localization.LocalizeString("X-axis", 24),
							Localization.LocalizeString("Y-axis", 25),
							Localization.LocalizeString("Z-axis", 26),
						},
          Orientation = Orientation.Vertical,
          Spacing = new Size(0, RowSpacing)
        };
        DontShowDialog = new CheckBox { Text = Localization.LocalizeString("Always use these settings and don't show this dialog again", 19) };

        // Four groups are stacked vertically: render meshes, scrollbars with their center option,
        // animation with its axis list, and the don't-show flag.
        var layout = new TableLayout { Padding = new Padding(0, 0, 0, 2) };
        layout.Rows.Add(Group(true, UseRenderMeshes));
        layout.Rows.Add(Group(false, AddRotationScrollbars, UseOriginForRotationCenter));
        layout.Rows.Add(Group(false, AddRotationAnimation, Rotation));
        layout.Rows.Add(Group(false, DontShowDialog));

        Content = layout;

        // UI assigns the Checked values after construction. On load, each sub-option's enabled
        // state is synced to its mode's check box, and an unset (null) state counts as unchecked.
        LoadComplete += (sender, e) =>
        {
          UseOriginForRotationCenter.Enabled = AddRotationScrollbars.Checked.GetValueOrDefault(false);
          Rotation.Enabled = AddRotationAnimation.Checked.GetValueOrDefault(false);
        };
      }

      /// <summary>
      /// Enables the rotation-center option only while scrollbars are on. Turning scrollbars on
      /// clears the animation box, which raises OnAddRotationAnimation. That handler disables the
      /// axis list, and because the animation box is now unchecked it leaves the scrollbars box
      /// alone.
      /// </summary>
      void OnAddRotationScrollbars()
      {
        if (!bInOnAddRotationScrollbars)
        {
          bInOnAddRotationScrollbars = true;
          if (AddRotationScrollbars.Checked.GetValueOrDefault(false))
          {
            UseOriginForRotationCenter.Enabled = true;
            AddRotationAnimation.Checked = false;
          }
          else
          {
            UseOriginForRotationCenter.Enabled = false;
          }
        }

        bInOnAddRotationScrollbars = false;
      }

      /// <summary>
      /// Mirror of OnAddRotationScrollbars. The axis list is enabled only with the animation.
      /// Turning the animation on clears the scrollbars box, which in turn disables the
      /// rotation-center option.
      /// </summary>
      void OnAddRotationAnimation()
      {
        if (!bInOnAddRotationAnimation)
        {
          bInOnAddRotationAnimation = true;
          if (AddRotationAnimation.Checked.GetValueOrDefault(false))
          {
            Rotation.Enabled = true;
            AddRotationScrollbars.Checked = false;
          }
          else
          {
            Rotation.Enabled = false;
          }
        }

        bInOnAddRotationAnimation = false;
      }

      /// <summary>
      /// Wraps the rows in a sub-table. The first group gets no top padding so the panel starts
      /// flush; later groups get GroupGap above them. Controls arrive as TableRow through Eto's
      /// implicit conversion.
      /// </summary>
      static TableLayout Group(bool first, params TableRow[] rows)
      {
        var layout = new TableLayout
        {
          Spacing = new Size(0, RowSpacing),
          Padding = new Padding(0, first ? 0 : GroupGap, 0, 0)
        };
        foreach (var row in rows)
        {
          layout.Rows.Add(row);
        }
        return layout;
      }
    }

    /// <summary>
    /// Edits the export settings and returns Success, or Cancel when the user cancels. Settings are
    /// written back only on Success. With bShowDialog false it runs a command-line option loop.
    /// Otherwise it shows the Eto dialog, unless the dialog was turned off and bInCommand is false;
    /// then it changes nothing and returns Success.
    /// </summary>
    public Result UI(IntPtr parentHwnd, bool bShowDialog, bool bInCommand)
    {
      if (!bShowDialog)
      {
        // Works on local copies so that cancelling the prompt leaves the stored settings
        // untouched.
        bool bUseRenderMeshes = UseRenderMeshes;
        bool bUseOriginForRotationCenter = UseOrigin;
        int rotate_result = AddRotation;
        int rotation_axis_result = RotationAxis;
        var go = new GetOption();
        go.SetCommandPrompt(Localization.LocalizeString("Set Export Options", 2));
        // Pressing Enter ends the loop with GetResult.Nothing, which falls through to saving the
        // choices.
        go.AcceptNothing(true);
        GetResult res = GetResult.Option;
        // Index 0 to 2 equals the RotationAxis value.
        var rotation_axis_strings = new string[3] {
         Localization.LocalizeString("X", 6),
         Localization.LocalizeString("Y", 7),
         Localization.LocalizeString("Z", 8) };
        // List index equals the AddRotation value: 0 None, 1 Scrollbars, 2 Animation.
        var rotate_type_strings = new string[] {
         Localization.LocalizeString("None", 3),
         Localization.LocalizeString("Scrollbars", 4),
         Localization.LocalizeString("Animation", 5) };

        // Each option click returns GetResult.Option and goes round again. The options are rebuilt
        // on every pass so the prompt reflects the current rotation mode.
        while (res == GetResult.Option)
        {
          go.ClearCommandOptions();
          var render_mesh_toggle = new OptionToggle(bUseRenderMeshes, Localization.LocalizeString("No", 9), Localization.LocalizeString("Yes", 10));
          var center_option_toggle = new OptionToggle(bUseOriginForRotationCenter, Localization.LocalizeString("No", 11), Localization.LocalizeString("Yes", 12));

          int render_mesh_option_index = go.AddOptionToggle(Localization.LocalizeString("UseRenderMeshes", 13), ref render_mesh_toggle);
          int rotation_option_index = go.AddOptionList(Localization.LocalizeString("Rotation", 14), rotate_type_strings, rotate_result);
          // Options not added on this pass keep index -1, so the branches below only react to
          // options that were offered.
          int rotation_axis_option_index = -1;
          int center_option_index = -1;

          // The axis list appears only for Animation (2), and the center toggle for either
          // rotation mode. For example, with Scrollbars chosen the prompt shows UseRenderMeshes,
          // Rotation and UseOriginForRotationCenter.
          if (0 < rotate_result)
          {
            if (2 == rotate_result)
            {
              rotation_axis_option_index = go.AddOptionList(Localization.LocalizeString("RotationAxis", 15), rotation_axis_strings, rotation_axis_result);
            }
            center_option_index = go.AddOptionToggle(Localization.LocalizeString("UseOriginForRotationCenter", 16), ref center_option_toggle);
          }

          // get options
          res = go.Get();
          // Only the clicked option's value is copied back into the locals. The toggles were
          // created from those locals, so CurrentValue holds the new state.
          if (res == GetResult.Option)
          {
            int go_index = go.OptionIndex();
            if (render_mesh_option_index == go_index)
            {
              bUseRenderMeshes = render_mesh_toggle.CurrentValue;
            }
            else if (rotation_option_index == go_index)
            {
              rotate_result = go.Option().CurrentListOptionIndex;
            }
            else if (center_option_index == go_index)
            {
              bUseOriginForRotationCenter = center_option_toggle.CurrentValue;
            }
            else if (rotation_axis_option_index == go_index)
            {
              rotation_axis_result = go.Option().CurrentListOptionIndex;
            }
          }
        }
        // Any result other than Option ends the loop. Only Cancel discards the edits; every other
        // ending result commits them.
        if (res == GetResult.Cancel)
        {
          return Rhino.Commands.Result.Cancel;
        }

        UseRenderMeshes = bUseRenderMeshes;
        UseOrigin = bUseOriginForRotationCenter;
        AddRotation = rotate_result;
        RotationAxis = rotation_axis_result;
      }
      else if (bInCommand || !DontShowDialog)
      {
        // Panel controls start from the stored settings. AddRotation 1 or 2 checks the matching
        // mode box, and 0 leaves both boxes clear.
        var panel = new ExportXamlPanel();

        panel.UseRenderMeshes.Checked = UseRenderMeshes;
        panel.AddRotationScrollbars.Checked = (1 == AddRotation);
        panel.AddRotationAnimation.Checked = (2 == AddRotation);
        panel.DontShowDialog.Checked = DontShowDialog;
        panel.UseOriginForRotationCenter.Checked = UseOrigin;
        panel.Rotation.SelectedIndex = RotationAxis;

        var dlg = new Rhino.UI.Forms.CommandDialog
        {
          Title = Localization.LocalizeString("XAML Export Options", 1),
          Content = panel
        };
        // The dialog's Help button opens the XAML export help topic.
        dlg.HelpButtonClick += (sender, e) => CallForHelp();

        // Any result other than Success cancels the export without saving the panel's values.
        if (dlg.ShowModal(RhinoEtoApp.MainWindow) != Rhino.Commands.Result.Success)
        {
          return Rhino.Commands.Result.Cancel;
        }

        // The notice appears only when the user turns DontShowDialog on in this dialog, not when
        // it was already on. It tells the user where the options remain reachable.
        if (!DontShowDialog)
        {
          if (panel.DontShowDialog.Checked.GetValueOrDefault(false))
          {
            Dialogs.ShowMessage(
              Localization.LocalizeString("The Export XAML options dialog has been turned off. " +
                                          "To edit Export XAML options use the Options button on the Export dialog.", 17),
              Localization.LocalizeString("Export XAML", 18), ShowMessageButton.OK, ShowMessageIcon.Exclamation);
          }
        }

        // Null check states are read as false. Scrollbars win if both boxes are checked, though
        // the panel's handlers keep the two exclusive.
        UseRenderMeshes = panel.UseRenderMeshes.Checked.GetValueOrDefault(false);
        DontShowDialog = panel.DontShowDialog.Checked.GetValueOrDefault(false);
        UseOrigin = panel.UseOriginForRotationCenter.Checked.GetValueOrDefault(false);
        AddRotation = 0;
        if (panel.AddRotationScrollbars.Checked.GetValueOrDefault(false))
        {
          AddRotation = 1;
        }
        else if (panel.AddRotationAnimation.Checked.GetValueOrDefault(false))
        {
          AddRotation = 2;
        }
        RotationAxis = panel.Rotation.SelectedIndex;
      }

      return Rhino.Commands.Result.Success;
    }

    private void CallForHelp()
    {
      RhinoHelp.Show("fileio/xaml_xaml_export.htm");
    }

    /// <summary>
    /// Center used for the rotation transforms. WriteMyFile sets it on each export to the origin or
    /// to the bounding-box center.
    /// </summary>
    Point3d m_pt_model_center = new(0, 0, 0);
    /// <summary>
    /// Names already used as x:Name in this export, kept sorted for BinarySearch. Cleared in
    /// WriteFile.
    /// </summary>
    readonly List<string> m_unique_name_list = new(256);
    /// <summary>
    /// Per-definition flag indexed by InstanceDefinition.Index: 1 once the definition is written
    /// into Page.Resources, 0 otherwise. WriteMyFile fills it with one 0 per document definition,
    /// and WriteFile clears it.
    /// </summary>
    readonly List<int> m_written_idef_list = new();
    /// <summary>
    /// Ordinal comparer shared by the sort and the search in GetUniqueName; both must use the same
    /// ordering.
    /// </summary>
    readonly StrComparer m_cmp = new();

    /// <summary>
    /// Orders null before any string and otherwise compares ordinally. For example, "B" sorts
    /// before "a" because uppercase letters have lower code points.
    /// </summary>
    public class StrComparer : IComparer<string>
    {
      public int Compare(string x, string y)
      {
        if (x == null)
        {
          if (y == null) { return 0; }
          return -1;
        }
        if (y == null) { return 1; }
        return string.Compare(x, y, StringComparison.Ordinal);
      }
    }

    protected override FileTypeList AddFileTypes(FileWriteOptions options)
    {
      var types = new FileTypeList();
      types.AddFileType("XAML (*.xaml)", "xaml", true);
      return types;
    }

    /// <summary>
    /// Rhino calls this for each export. Both lists are cleared first, so names and
    /// written-definition flags do not carry over from a previous export.
    /// </summary>
    protected override WriteFileResult WriteFile(string sFileName, int index, RhinoDoc doc, FileWriteOptions options)
    {
      m_unique_name_list.Clear();
      m_written_idef_list.Clear();
      var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
      // Under en-us, string.Format and StringBuilder.Append write doubles with a '.' decimal
      // separator. For example, 0.5 stays "0.5" rather than "0,5" under a German culture. The
      // caller's culture is restored afterwards.
      var new_culture = new CultureInfo("en-us");
      System.Threading.Thread.CurrentThread.CurrentCulture = new_culture;
      var rc = WriteMyFile(sFileName, index, doc, options);
      System.Threading.Thread.CurrentThread.CurrentCulture = culture;
      GC.Collect();
      return rc;
    }

    // replace <, >, & and &nbsp; in CData, Comments and Strings
    public string CleanUpString(string input)
    {
      // The replacements run in this order: spaces are removed, '>' and '<' become entity
      // references, and then every '&' is removed, including the ones just added. For example,
      // "a<b" becomes "a&lt;b" and then "alt;b". The result is used as resource keys, x:Name
      // values and StaticResource names, so any change here changes every emitted reference.
      return input.Replace(" ", "").Replace(">", "&gt;").Replace("<", "&lt;").Replace("&", "");
    }

    /// <summary>
    /// Writes an instance definition into Page.Resources as a Model3DGroup keyed by its cleaned
    /// name. Returns 1 on success or when already written, and 0 on failure. Nested definitions are
    /// written first, so every StaticResource inside this group names a resource that appears
    /// earlier in the markup, as StaticResource lookup requires.
    /// </summary>
    public int WriteInstanceDef(InstanceDefinition idef)
    {
      // Each definition is written at most once, however many instances refer to it.
      // m_written_idef_list must already hold an entry for idef.Index.
      if (1 == m_written_idef_list[idef.Index])
      {
        return 1;
      }

      // Page.Resources is looked up under the root Page element and created there if WriteMyFile
      // did not add it.
      var page = m_xmldoc.SelectSingleNode("Page");
      if (page == null)
      {
        return 0;
      }
      XmlNode resources = page.SelectSingleNode("Page.Resources");
      if (resources == null)
      {
        var elem = m_xmldoc.CreateElement("Page.Resources");
        resources = page.AppendChild(elem);
        if (resources == null)
        {
          return 0;
        }
      }

      int i;

      // first check if document contains an instance definition
      int count = idef.ObjectCount;
      // First pass: recurse into nested definitions before this group is appended, so their
      // resources come before it. A failure in any nested definition fails this one too.
      for (i = 0; i < count; i++)
      {
        RhinoObject ro = idef.Object(i);
        if (ObjectType.InstanceReference == ro.ObjectType)
        {
          if (ro is InstanceObject instance)
          {
            if (WriteInstanceDef(instance.InstanceDefinition) == 0)
            {
              return 0;
            }
          }
        }
      }

      // add a object block definition
      var named_model3dgroup = m_xmldoc.CreateElement("Model3DGroup");
      var model3dgroup = resources.AppendChild(named_model3dgroup);
      if (model3dgroup == null)
      {
        return 0;
      }
      // x:Key is created in the XAML namespace so it serializes with the x prefix declared on the
      // Page. The same cleaned name is what the StaticResource references below and in
      // WriteObjects use.
      var attribute = m_xmldoc.CreateAttribute("x:Key", "http://schemas.microsoft.com/winfx/2006/xaml");
      attribute.InnerXml = CleanUpString(idef.Name);
      if (model3dgroup.Attributes != null)
      {
        model3dgroup.Attributes.Append(attribute);

        // add it's objects
        for (i = 0; i < count; i++)
        {
          RhinoObject ro = idef.Object(i);
          // Second pass. A nested instance becomes an inner Model3DGroup holding a StaticResource
          // element plus the instance transform. Every other object becomes a GeometryModel3D
          // child built from its render meshes.
          if (ObjectType.InstanceReference == ro.ObjectType)
          {
            if (ro is InstanceObject instance)
            {
              ////////////////////////////////////////////////////////////////////
              // instance def

              // add another Model3DGroup
              named_model3dgroup = m_xmldoc.CreateElement("Model3DGroup");
              var named_model3dgroup_instanced = model3dgroup.AppendChild(named_model3dgroup);
              if (named_model3dgroup_instanced == null)
              {
                return 0;
              }
              // and the attribute for the name of the ModelVisual3D
              // this time just a StaticResource instead of a Model3DGroup
              named_model3dgroup = m_xmldoc.CreateElement("StaticResource");
              var named_model3dvis_content = named_model3dgroup_instanced.AppendChild(named_model3dgroup);
              if (named_model3dvis_content == null)
              {
                return 0;
              }

              // A StaticResource element with ResourceKey pulls the nested definition's
              // Model3DGroup in as a child of this inner group.
              attribute = m_xmldoc.CreateAttribute("ResourceKey");
              attribute.InnerXml = CleanUpString(instance.InstanceDefinition.Name);
              if (named_model3dvis_content.Attributes != null)
              {
                named_model3dvis_content.Attributes.Append(attribute);

                // add the transformation of the instance
                named_model3dgroup = m_xmldoc.CreateElement("Model3DGroup.Transform");
                var transform = named_model3dgroup_instanced.AppendChild(named_model3dgroup);
                if (transform == null)
                {
                  return 0;
                }
                named_model3dgroup = m_xmldoc.CreateElement("MatrixTransform3D");
                var matrix = transform.AppendChild(named_model3dgroup);
                if (matrix == null)
                {
                  return 0;
                }
                // The transform goes on the inner group only, so each nesting level adds its own
                // placement on top of its parent's.
                var xform = instance.InstanceXform;
                if (!WriteTransform(ref matrix, xform))
                {
                  return 0;
                }
              }
              ////////////////////////////////////////////////////////////////////
            }
          }
          else
          {
            ////////////////////////////////////////////////////////////////////
            // no instance def

            // fetch render meshes from RhinoObject
            var meshes = ro.GetMeshes(MeshType.Render);
            // Objects without render meshes get them created with the document's current meshing
            // settings, and then they are fetched a second time.
            if (meshes.Length == 0)
            {
              ro.CreateMeshes(MeshType.Render, MeshingParameters.DocumentCurrentSetting(m_rhino_doc), false);
              meshes = ro.GetMeshes(MeshType.Render);
            }
            // All render meshes are appended onto the first. For example, three meshes yield one
            // GeometryModel3D holding all of their vertices and faces.
            int cnt = meshes.GetLength(0);
            if (cnt != 0)
            {
              named_model3dgroup = m_xmldoc.CreateElement("GeometryModel3D");
              var nm3d = model3dgroup.AppendChild(named_model3dgroup);
              var mesh = meshes[0];
              int j;
              for (j = 1; j < cnt; j++)
              {
                mesh.Append(meshes[j]);
              }
              var attributes = ro.Attributes;
              // bIsDef true keeps x:Name off geometry written inside a resource.
              if (!WriteMesh(ref nm3d, mesh, attributes, true))
              {
                return 0;
              }
            }
            ////////////////////////////////////////////////////////////////////
          }
        }
      }

      // mark idef as handled in list
      m_written_idef_list[idef.Index] = 1;
      return 1;
    }

    /// <summary>
    /// Unions the accurate bounding boxes of the objects being exported, only the selection when
    /// WriteSelectedObjectsOnly is set. The result stays BoundingBox.Empty when there are no
    /// objects.
    /// </summary>
    private BoundingBox GetDocBoundingBox()
    {
      var bbox = BoundingBox.Empty;
      var oes = new ObjectEnumeratorSettings { SelectedObjectsFilter = m_options.WriteSelectedObjectsOnly };
      var rhino_objects = new List<RhinoObject>(m_rhino_doc.Objects.GetObjectList(oes));
      int i, cnt = rhino_objects.Count;
      for (i = 0; cnt > i; i++)
      {
        bbox.Union(rhino_objects[i].Geometry.GetBoundingBox(true));
      }
      return bbox;
    }

    /// <summary>
    /// Maps scripted-export dictionary entries onto the stored settings. A missing key leaves its
    /// setting unchanged, except AddRotation, which is reset to 0 first. AddRotationAnimation is
    /// read after AddRotationScrollbars, so if both are true the result is 2. RotationAxis is read
    /// from the AnimationAxis key.
    /// </summary>
    private void GetDictionaryOptions(ArchivableDictionary dict)
    {
      if (dict.TryGetBool("UseExistingRenderMeshes", out var boolVal))
      {
        UseRenderMeshes = boolVal;
      }

      this.AddRotation = 0;
      if (dict.TryGetBool("AddRotationScrollbars", out boolVal))
      {
        if (boolVal)
        {
          this.AddRotation = 1;
        }
      }
      if (dict.TryGetBool("AddRotationAnimation", out boolVal))
      {
        if (boolVal)
        {
          this.AddRotation = 2;
        }
      }

      if (dict.TryGetBool("UseOriginForRotationCenter", out boolVal))
      {
        UseOrigin = boolVal;
      }

      if (dict.TryGetInteger("AnimationAxis", out var intVal))
      {
        RotationAxis = intVal;
      }
    }

    /// <summary>
    /// Per-export context set at the start of WriteMyFile and read by the Write* helpers.
    /// </summary>
    FileWriteOptions m_options;
    RhinoDoc m_rhino_doc;
    XmlDocument m_xmldoc;

    /// <summary>
    /// Builds the XAML tree in document order and saves it to sFileName. A helper returning false
    /// ends with Failure, and a cancelled options prompt ends with Cancel. The file is saved only
    /// after every step has succeeded.
    /// </summary>
    public WriteFileResult WriteMyFile(string sFileName, int index, RhinoDoc doc, FileWriteOptions options)
    {
      m_xmldoc = new XmlDocument();
      if (m_xmldoc == null)
      {
        return WriteFileResult.Failure;
      }

      m_rhino_doc = doc;
      m_options = options;

      // A non-empty options dictionary, as in scripted export, replaces the prompts. Otherwise the
      // user is asked unless Rhino is headless or input is suppressed; in that case the stored
      // settings are used unchanged.
      bool bHasOptionsDictionary = m_options.OptionsDictionary.Count > 0;
      if (!doc.IsHeadless && !options.SuppressAllInput && !bHasOptionsDictionary)
      {
        // bShowDialog follows SuppressDialogBoxes, so suppressed dialogs fall back to command-line
        // options. bInCommand false lets DontShowDialog skip the dialog.
        if (UI(IntPtr.Zero, !options.SuppressDialogBoxes, false) != Rhino.Commands.Result.Success)
        {
          return WriteFileResult.Cancel;
        }
      }
      else if (bHasOptionsDictionary)
      {
        GetDictionaryOptions(m_options.OptionsDictionary);
      }

      // The bounding-box center is the default rotation center; UseOrigin replaces it with
      // (0,0,0).
      var bbox = GetDocBoundingBox();
      m_pt_model_center = bbox.Center;
      if (UseOrigin)
      {
        m_pt_model_center.X = 0;
        m_pt_model_center.Y = 0;
        m_pt_model_center.Z = 0;
      }

      var elem = m_xmldoc.CreateElement("Page");
      var page = m_xmldoc.AppendChild(elem);
      if (page == null)
      {
        return WriteFileResult.Failure;
      }

      var attribute = m_xmldoc.CreateAttribute("Background");
      // Writes the top background color in scRGB form, sc#A R G B, with each channel divided by
      // 255. Alpha is written as 1 - A/255, so A = 0 gives 1 and A = 255 gives 0.
      attribute.InnerText = string.Format("sc#{0} {1} {2} {3}", 1.0 - (m_rhino_doc.RenderSettings.BackgroundColorTop.A / 255f), (m_rhino_doc.RenderSettings.BackgroundColorTop.R / 255f), (m_rhino_doc.RenderSettings.BackgroundColorTop.G / 255f), (m_rhino_doc.RenderSettings.BackgroundColorTop.B / 255f));
      if (page.Attributes != null)
      {
        page.Attributes.Append(attribute);
        // The default namespace is the WPF presentation namespace, and x maps to the XAML
        // namespace used for the x:Name and x:Key attributes.
        attribute = m_xmldoc.CreateAttribute("xmlns");
        attribute.InnerXml = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        page.Attributes.Append(attribute);
        attribute = m_xmldoc.CreateAttribute("xmlns", "x", "http://www.w3.org/2000/xmlns/");
        attribute.InnerXml = "http://schemas.microsoft.com/winfx/2006/xaml";
        page.Attributes.Append(attribute);
      }

      // we first need to export/create the instance definitions
      if (UseRenderMeshes)
      {
        // Only the render-mesh path writes definitions as resources. So only that path needs one
        // written-flag per definition, indexed like InstanceDefinitions, and an empty
        // Page.Resources placed ahead of the Page's content.
        int i, count = m_rhino_doc.InstanceDefinitions.Count;

        if (0 < count)
        {
          m_written_idef_list.Capacity = count;
          for (i = 0; i < count; i++)
          {
            m_written_idef_list.Add(0);
          }

          // +++ add resource holder
          elem = m_xmldoc.CreateElement("Page.Resources");
          var pag_r = page.AppendChild(elem);
          if (pag_r == null)
          {
            return WriteFileResult.Failure;
          }
        }
      }

      // Scrollbar mode puts a DockPanel under the Page and redirects page to it. The three
      // top-docked scrollbars, and after them the Viewport3D, therefore all land inside the panel.
      if (1 == AddRotation)
      {
        elem = m_xmldoc.CreateElement("DockPanel");
        page = page.AppendChild(elem);
        if (page == null)
        {
          return WriteFileResult.Failure;
        }

        if (!WriteScrollbar(ref page, 0) ||
          !WriteScrollbar(ref page, 1) ||
          !WriteScrollbar(ref page, 2))
        {
          return WriteFileResult.Failure;
        }
      }
      else if (2 == AddRotation)
      {
        // Animation mode adds a Page.Loaded trigger whose storyboard targets the rotateX, rotateY
        // or rotateZ names that WriteScrollbarTransforms creates later.
        elem = m_xmldoc.CreateElement("Page.Triggers");
        XmlNode trigger = page.AppendChild(elem);
        if (trigger == null)
        {
          return WriteFileResult.Failure;
        }
        if (!WriteAnimation(ref trigger))
        {
          return WriteFileResult.Failure;
        }
      }

      // Captured before the viewport is built; only the render-mesh path of WriteObjects uses this
      // list.
      var oes = new ObjectEnumeratorSettings { SelectedObjectsFilter = m_options.WriteSelectedObjectsOnly };
      var rhino_objects = new List<RhinoObject>(m_rhino_doc.Objects.GetObjectList(oes));

      // The tree built below is Viewport3D, then Camera and Children. Children holds one
      // ModelVisual3D for the lights and one for the objects. The objects visual carries the
      // rotation transform and contains a nested ModelVisual3D whose Model3DGroup holds the plain
      // meshes.
      elem = m_xmldoc.CreateElement("Viewport3D");
      var viewport3d = page.AppendChild(elem);
      if (viewport3d == null)
      {
        return WriteFileResult.Failure;
      }

      // The camera comes from the active view's viewport; without an active view the export fails.
      var view = doc.Views.ActiveView;
      if (view == null)
      {
        return WriteFileResult.Failure;
      }
      var vp = view.ActiveViewport;
      if (!WriteCamera(ref viewport3d, vp))
      {
        return WriteFileResult.Failure;
      }

      elem = m_xmldoc.CreateElement("Viewport3D.Children");
      var viewport3dchildren = viewport3d.AppendChild(elem);
      if (viewport3dchildren == null)
      {
        return WriteFileResult.Failure;
      }

      elem = m_xmldoc.CreateElement("ModelVisual3D");
      // The first child visual holds only the lights, so the rotation transform on the objects
      // visual does not move them.
      var lights = viewport3dchildren.AppendChild(elem);
      if (lights == null)
      {
        return WriteFileResult.Failure;
      }

      elem = m_xmldoc.CreateElement("ModelVisual3D.Content");
      var content = lights.AppendChild(elem);
      if (content == null)
      {
        return WriteFileResult.Failure;
      }

      // add Content for the lights at first
      elem = m_xmldoc.CreateElement("Model3DGroup");
      var lmc = content.AppendChild(elem);
      if (lmc == null)
      {
        return WriteFileResult.Failure;
      }

      elem = m_xmldoc.CreateElement("ModelVisual3D");
      var objects = viewport3dchildren.AppendChild(elem);
      if (objects == null)
      {
        return WriteFileResult.Failure;
      }

      // Both rotation modes need the named AxisAngleRotation3D transforms. They sit on the outer
      // objects visual, so they rotate the meshes and any instance visuals added to it alike.
      if (AddRotation != 0)
      {
        // create the transformation(s) for the scrollbars
        if (!WriteScrollbarTransforms(ref objects))
        {
          return WriteFileResult.Failure;
        }
      }

      elem = m_xmldoc.CreateElement("ModelVisual3D");
      var models = objects.AppendChild(elem);
      if (models == null)
      {
        return WriteFileResult.Failure;
      }

      elem = m_xmldoc.CreateElement("ModelVisual3D.Content");
      var content2 = models.AppendChild(elem);
      if (content2 == null)
      {
        return WriteFileResult.Failure;
      }

      elem = m_xmldoc.CreateElement("Model3DGroup");
      var model3dgroup = content2.AppendChild(elem);
      if (model3dgroup == null)
      {
        return WriteFileResult.Failure;
      }


      // Deleted entries in the light table are skipped. WriteLight handles point, spot and
      // directional lights and returns false for other kinds, which ends the export with Failure.
      int num_written_lights = 0;
      // convert lights - if there are any
      int cnt = m_rhino_doc.Lights.Count;
      for (int i = 0; i < cnt; i++)
      {
        if (!m_rhino_doc.Lights[i].IsDeleted)
        {
          var rh_light = m_rhino_doc.Lights[i].LightGeometry;
          if (!WriteLight(ref lmc, rh_light)) // write the light to the 3DModelGroup
          {
            return WriteFileResult.Failure;
          }
          num_written_lights++;
        }
      }

      // When no light was written, a camera-directional light along the current view direction is
      // added so the scene is still lit.
      if ((cnt == 0) || (num_written_lights == 0))
      {
        var light = new Light();
        light.LightStyle = LightStyle.CameraDirectional;
        light.Direction = vp.CameraDirection;
        light.ShadowIntensity = 1.0;
        if (!WriteLight(ref lmc, light)) // write the camera directional light to the 3DModelGroup
        {
          return WriteFileResult.Failure;
        }
      }

      // convert Rhino objects an insert them in the Model3DGroup
      if (!WriteObjects(ref objects, ref model3dgroup, rhino_objects, UseRenderMeshes))
      {
        return WriteFileResult.Failure;
      }

      // save the result
      m_xmldoc.Save(sFileName);

      return WriteFileResult.Success;
    }

    /// <summary>
    /// Appends one horizontal, top-docked ScrollBar named xMod, yMod or zMod for direction 0, 1 or
    /// 2; other directions return false. Its -180 to 180 range is used directly as the bound
    /// rotation angle in degrees. The names must match the Binding ElementName values in
    /// WriteScrollbarTransforms.
    /// </summary>
    public bool WriteScrollbar(ref XmlNode dockPanel, int direction)
    {
      string name, tooltip;
      switch (direction)
      {
        case 0: name = "xMod"; tooltip = "X Direction"; break;
        case 1: name = "yMod"; tooltip = "Y Direction"; break;
        case 2: name = "zMod"; tooltip = "Z Direction"; break;
        default: return false;
      }

      var elem = m_xmldoc.CreateElement("ScrollBar");
      var scrollbar = dockPanel.AppendChild(elem);
      if (scrollbar == null)
      {
        return false;
      }

      var attribute = m_xmldoc.CreateAttribute("Name");
      attribute.InnerXml = name;
      if (scrollbar.Attributes != null)
      {
        scrollbar.Attributes.Append(attribute);

        attribute = m_xmldoc.CreateAttribute("ToolTip");
        attribute.InnerXml = tooltip;
        scrollbar.Attributes.Append(attribute);

        attribute = m_xmldoc.CreateAttribute("DockPanel.Dock");
        attribute.InnerXml = "Top";
        scrollbar.Attributes.Append(attribute);

        attribute = m_xmldoc.CreateAttribute("Orientation");
        attribute.InnerXml = "Horizontal";
        scrollbar.Attributes.Append(attribute);

        attribute = m_xmldoc.CreateAttribute("Minimum");
        attribute.InnerXml = "-180";
        scrollbar.Attributes.Append(attribute);

        attribute = m_xmldoc.CreateAttribute("Maximum");
        attribute.InnerXml = "180";
        scrollbar.Attributes.Append(attribute);

        attribute = m_xmldoc.CreateAttribute("LargeChange");
        attribute.InnerXml = "10";
        scrollbar.Attributes.Append(attribute);

        // The initial value of 1 starts each bound rotation at one degree.
        attribute = m_xmldoc.CreateAttribute("Value");
        attribute.InnerXml = "1";
        scrollbar.Attributes.Append(attribute);
      }
      return true;
    }

    /// <summary>
    /// Adds an EventTrigger on Page.Loaded that animates the Angle of the AxisAngleRotation3D
    /// chosen by RotationAxis up to 360, repeating forever. Duration 0:0:30 reads as
    /// hours:minutes:seconds, so each turn takes 30 seconds. A RotationAxis outside 0 to 2 returns
    /// false.
    /// </summary>
    public bool WriteAnimation(ref XmlNode pageTriggers)
    {
      var elem = m_xmldoc.CreateElement("EventTrigger");
      var eventTrigger = pageTriggers.AppendChild(elem);
      if (eventTrigger == null)
      {
        return false;
      }

      var attribute = m_xmldoc.CreateAttribute("RoutedEvent");
      attribute.InnerXml = "Page.Loaded";
      if (eventTrigger.Attributes != null)
      {
        eventTrigger.Attributes.Append(attribute);

        elem = m_xmldoc.CreateElement("BeginStoryboard");
        var storyboard_begin = eventTrigger.AppendChild(elem);
        if (storyboard_begin == null)
        {
          return false;
        }

        elem = m_xmldoc.CreateElement("Storyboard");
        var storyboard = storyboard_begin.AppendChild(elem);
        if (storyboard == null)
        {
          return false;
        }
        attribute = m_xmldoc.CreateAttribute("TargetName");

        if (RotationAxis == 0)
        {
          attribute.InnerXml = "rotateX";
        }
        else if (1 == RotationAxis)
        {
          attribute.InnerXml = "rotateY";
        }
        else if (2 == RotationAxis)
        {
          attribute.InnerXml = "rotateZ";
        }
        else
        {
          return false;
        }

        if (storyboard.Attributes != null)
        {
          storyboard.Attributes.Append(attribute);

          attribute = m_xmldoc.CreateAttribute("TargetProperty");
          attribute.InnerXml = "Angle";
          storyboard.Attributes.Append(attribute);

          elem = m_xmldoc.CreateElement("DoubleAnimation");
          var doubleAnimation = storyboard.AppendChild(elem);
          if (doubleAnimation == null)
          {
            return false;
          }

          attribute = m_xmldoc.CreateAttribute("To");
          attribute.InnerXml = "360";
          if (doubleAnimation.Attributes != null)
          {
            doubleAnimation.Attributes.Append(attribute);

            attribute = m_xmldoc.CreateAttribute("Duration");
            attribute.InnerXml = "0:0:30";
            doubleAnimation.Attributes.Append(attribute);

            attribute = m_xmldoc.CreateAttribute("RepeatBehavior");
            attribute.InnerXml = "Forever";
            doubleAnimation.Attributes.Append(attribute);
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Appends a Transform3DGroup of three RotateTransform3D entries about X, Y and Z, in that
    /// order, each centered on m_pt_model_center. Each AxisAngleRotation3D gets an x:Name (rotateX,
    /// rotateY, rotateZ) for the storyboard. In scrollbar mode each also gets an Angle bound to the
    /// matching scrollbar's Value.
    /// </summary>
    public bool WriteScrollbarTransforms(ref XmlNode transformModelVisual3D)
    {
      var elem = m_xmldoc.CreateElement("ModelVisual3D.Transform");
      var objectTransforms = transformModelVisual3D.AppendChild(elem);
      if (objectTransforms == null)
      {
        return false;
      }

      elem = m_xmldoc.CreateElement("Transform3DGroup");
      var transformsGroup = objectTransforms.AppendChild(elem);
      if (transformsGroup == null)
      {
        return false;
      }
      // RotateX
      elem = m_xmldoc.CreateElement("RotateTransform3D");
      var rotateRootNode = transformsGroup.AppendChild(elem);
      if (rotateRootNode == null)
      {
        return false;
      }
      var attribute = m_xmldoc.CreateAttribute("CenterX");
      // The invariant culture is set explicitly, so the center is written with '.' decimals
      // regardless of the thread culture.
      attribute.InnerXml = m_pt_model_center.X.ToString(CultureInfo.InvariantCulture);
      if (rotateRootNode.Attributes != null)
      {
        rotateRootNode.Attributes.Append(attribute);

        attribute = m_xmldoc.CreateAttribute("CenterY");
        attribute.InnerXml = m_pt_model_center.Y.ToString(CultureInfo.InvariantCulture);
        rotateRootNode.Attributes.Append(attribute);

        attribute = m_xmldoc.CreateAttribute("CenterZ");
        attribute.InnerXml = m_pt_model_center.Z.ToString(CultureInfo.InvariantCulture);
        rotateRootNode.Attributes.Append(attribute);

        elem = m_xmldoc.CreateElement("RotateTransform3D.Rotation");
        var rotation = rotateRootNode.AppendChild(elem);
        if (rotation == null)
        {
          return false;
        }

        elem = m_xmldoc.CreateElement("AxisAngleRotation3D");
        var axisRotation = rotation.AppendChild(elem);
        if (axisRotation == null)
        {
          return false;
        }
        attribute = m_xmldoc.CreateAttribute("x:Name", "http://schemas.microsoft.com/winfx/2006/xaml");
        attribute.InnerXml = "rotateX";

        if (axisRotation.Attributes != null)
        {
          axisRotation.Attributes.Append(attribute);

          attribute = m_xmldoc.CreateAttribute("Axis");
          attribute.InnerXml = "1 0 0";
          axisRotation.Attributes.Append(attribute);
          // Without the binding the angle keeps its default, so in animation mode only the axis
          // targeted by the storyboard turns.
          if (1 == AddRotation)
          {
            attribute = m_xmldoc.CreateAttribute("Angle");
            attribute.InnerXml = "{Binding ElementName=xMod, Path=Value}";
            axisRotation.Attributes.Append(attribute);
          }

          elem = m_xmldoc.CreateElement("RotateTransform3D");
          var rotateChild = transformsGroup.AppendChild(elem);
          if (rotateChild == null)
          {
            return false;
          }

          attribute = m_xmldoc.CreateAttribute("CenterX");
          attribute.InnerXml = m_pt_model_center.X.ToString(CultureInfo.InvariantCulture);
          if (rotateChild.Attributes != null)
          {
            rotateChild.Attributes.Append(attribute);

            attribute = m_xmldoc.CreateAttribute("CenterY");
            attribute.InnerXml = m_pt_model_center.Y.ToString(CultureInfo.InvariantCulture);
            rotateChild.Attributes.Append(attribute);

            attribute = m_xmldoc.CreateAttribute("CenterZ");
            attribute.InnerXml = m_pt_model_center.Z.ToString(CultureInfo.InvariantCulture);
            rotateChild.Attributes.Append(attribute);

            elem = m_xmldoc.CreateElement("RotateTransform3D.Rotation");
            var rotationY = rotateChild.AppendChild(elem);
            if (rotationY == null)
            {
              return false;
            }

            elem = m_xmldoc.CreateElement("AxisAngleRotation3D");
            var axisRotationY = rotationY.AppendChild(elem);
            if (axisRotationY == null)
            {
              return false;
            }
            attribute = m_xmldoc.CreateAttribute("x:Name", "http://schemas.microsoft.com/winfx/2006/xaml");
            attribute.InnerXml = "rotateY";
            if (axisRotationY.Attributes != null)
            {
              axisRotationY.Attributes.Append(attribute);

              attribute = m_xmldoc.CreateAttribute("Axis");
              attribute.InnerXml = "0 1 0";
              axisRotationY.Attributes.Append(attribute);
              if (1 == AddRotation)
              {
                attribute = m_xmldoc.CreateAttribute("Angle");
                attribute.InnerXml = "{Binding ElementName=yMod, Path=Value}";
                axisRotationY.Attributes.Append(attribute);
              }

              elem = m_xmldoc.CreateElement("RotateTransform3D");
              var rotateChild2 = transformsGroup.AppendChild(elem);
              if (rotateChild2 == null)
              {
                return false;
              }

              attribute = m_xmldoc.CreateAttribute("CenterX");
              attribute.InnerXml = m_pt_model_center.X.ToString(CultureInfo.InvariantCulture);
              if (rotateChild2.Attributes != null)
              {
                rotateChild2.Attributes.Append(attribute);

                attribute = m_xmldoc.CreateAttribute("CenterY");
                attribute.InnerXml = m_pt_model_center.Y.ToString(CultureInfo.InvariantCulture);
                rotateChild2.Attributes.Append(attribute);

                attribute = m_xmldoc.CreateAttribute("CenterZ");
                attribute.InnerXml = m_pt_model_center.Z.ToString(CultureInfo.InvariantCulture);
                rotateChild2.Attributes.Append(attribute);

                elem = m_xmldoc.CreateElement("RotateTransform3D.Rotation");
                var rotationZ = rotateChild2.AppendChild(elem);
                if (rotationZ == null)
                {
                  return false;
                }

                elem = m_xmldoc.CreateElement("AxisAngleRotation3D");
                var axisRotationZ = rotationZ.AppendChild(elem);
                if (axisRotationZ == null)
                {
                  return false;
                }
                attribute = m_xmldoc.CreateAttribute("x:Name", "http://schemas.microsoft.com/winfx/2006/xaml");
                attribute.InnerXml = "rotateZ";
                if (axisRotationZ.Attributes != null)
                {
                  axisRotationZ.Attributes.Append(attribute);

                  attribute = m_xmldoc.CreateAttribute("Axis");
                  attribute.InnerXml = "0 0 1";
                  axisRotationZ.Attributes.Append(attribute);
                  if (1 == AddRotation)
                  {
                    attribute = m_xmldoc.CreateAttribute("Angle");
                    attribute.InnerXml = "{Binding ElementName=zMod, Path=Value}";
                    axisRotationZ.Attributes.Append(attribute);
                  }
                }
              }
            }
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Writes xform into a Matrix3D in transposed order: xform[i, j] becomes M(j+1)(i+1), and the
    /// translation column xform[0..2, 3] becomes OffsetX, OffsetY and OffsetZ. For example,
    /// xform[1, 0] is written as M12. This matches WPF's row-vector Matrix3D, where the translation
    /// sits in the fourth row.
    /// </summary>
    public bool WriteTransform(ref XmlNode matrixTransform3D, Transform xform)
    {
      var elem = m_xmldoc.CreateElement("MatrixTransform3D.Matrix");
      var matrix = matrixTransform3D.AppendChild(elem);
      if (matrix == null)
      {
        return false;
      }

      elem = m_xmldoc.CreateElement("Matrix3D");
      var matrix3d = matrix.AppendChild(elem);
      if (matrix3d == null)
      {
        return false;
      }

      for (int i = 0; i < 4; i++)
      {
        for (int j = 0; j < 4; j++)
        {
          string name;
          if ((3 == j))
          {
            if (i == 0)
            {
              name = "OffsetX";
            }
            else if (1 == i)
            {
              name = "OffsetY";
            }
            else if (2 == i)
            {
              name = "OffsetZ";
            }
            else
            {
              // The bottom-right cell, i = 3 and j = 3, falls here and is written as M44.
              name = string.Format("M{1}{0}", (i + 1), (j + 1));
            }
          }
          else
          {
            // Format order {1}{0} swaps the indices; for example, i = 0 and j = 2 give M31.
            name = string.Format("M{1}{0}", (i + 1), (j + 1));
          }

          var attribute = m_xmldoc.CreateAttribute(name);
          // The invariant culture keeps '.' as the decimal separator.
          attribute.InnerXml = xform[i, j].ToString(CultureInfo.InvariantCulture);
          if (matrix3d.Attributes != null)
          {
            matrix3d.Attributes.Append(attribute);
          }
        }
      }
      return true;
    }

    /// <summary>
    /// With bUseRenderMeshes, walks the given objects. Each instance reference becomes a
    /// ModelVisual3D in viewPort3DChildren whose Content is the definition resource and whose
    /// transform is the instance placement. Other objects become GeometryModel3D children of
    /// model3DGroup. Without it, every object's render meshes, including those inside instances,
    /// are written flattened into model3DGroup.
    /// </summary>
    public bool WriteObjects(ref XmlNode viewPort3DChildren, ref XmlNode model3DGroup, List<RhinoObject> rhinoObjects, bool bUseRenderMeshes)
    {
      if (bUseRenderMeshes)
      {
        // this will only contain InstanceReferences and only the outermost ones
        int i, count = rhinoObjects.Count;
        for (i = 0; i < count; i++)
        {
          var ro = rhinoObjects[i];
          if (ObjectType.InstanceReference == ro.ObjectType)
          {
            if (ro is InstanceObject instance)
            {
              // If the definition cannot be written, this instance is left out and the loop
              // continues; the export does not fail.
              if (WriteInstanceDef(instance.InstanceDefinition) != 0)
              {
                ////////////////////////////////////////////////////////////////////
                // instance def

                // add another ModelVisual3D
                var elem = m_xmldoc.CreateElement("ModelVisual3D");
                var model3dvis = viewPort3DChildren.AppendChild(elem);
                if (model3dvis == null)
                {
                  return false;
                }
                // and the attribute for the name of the instance
                var attribute = m_xmldoc.CreateAttribute("Content");
                // Double braces escape string.Format, giving for example {StaticResource Chair}
                // for a definition named "Chair".
                attribute.InnerXml = string.Format("{{StaticResource {0}}}", CleanUpString(instance.InstanceDefinition.Name));
                if (model3dvis.Attributes != null)
                {
                  model3dvis.Attributes.Append(attribute);

                  // add the transformation of the instance
                  elem = m_xmldoc.CreateElement("ModelVisual3D.Transform");
                  // The placement goes on this ModelVisual3D, outside the shared resource, so one
                  // definition can be placed many times with different transforms.
                  var transform = model3dvis.AppendChild(elem);
                  if (transform == null)
                  {
                    return false;
                  }
                  elem = m_xmldoc.CreateElement("MatrixTransform3D");
                  var matrix = transform.AppendChild(elem);
                  if (matrix == null)
                  {
                    return false;
                  }
                  var xform = instance.InstanceXform;
                  if (!WriteTransform(ref matrix, xform))
                  {
                    return false;
                  }
                }
                ////////////////////////////////////////////////////////////////////
              }
            }
          }
          else
          {
            ////////////////////////////////////////////////////////////////////
            // no instance def
            // fetch render meshes from RhinoObject
            var meshes = ro.GetMeshes(MeshType.Render);
            if (meshes.Length == 0)
            {
              // When CreateMeshes reports 0, the object is skipped rather than failing the export.
              if (0 == ro.CreateMeshes(MeshType.Render, MeshingParameters.DocumentCurrentSetting(m_rhino_doc), false))
              {
                continue;
              }
              meshes = ro.GetMeshes(MeshType.Render);
            }
            int cnt = meshes.Length;
            if (cnt != 0)
            {
              var mesh = meshes[0];
              int j;
              for (j = 1; j < cnt; j++)
              {
                mesh.Append(meshes[j]);
              }

              // write to xml
              var elem = m_xmldoc.CreateElement("GeometryModel3D");
              var named_model3dgroup = model3DGroup.AppendChild(elem);
              var attributes = ro.Attributes;
              // bIsDef false lets a non-empty object name become a unique x:Name.
              if (!WriteMesh(ref named_model3dgroup, mesh, attributes, false))
              {
                return false;
              }
            }
            ////////////////////////////////////////////////////////////////////
          }
        }
      }
      else
      {
        // this always contains underlying geometry even from instances
        var oes = new ObjectEnumeratorSettings { SelectedObjectsFilter = m_options.WriteSelectedObjectsOnly };
        var rhino_objects = new List<RhinoObject>(m_rhino_doc.Objects.GetObjectList(oes));
        var flags = (RenderMeshProvider.Flags)4;
        foreach (var ro in rhino_objects)
        {
          if (ro != null)
          {
            // Each returned render-mesh instance carries its own transform. The mesh is duplicated
            // before it is transformed, so the object's mesh stays as it was and block contents
            // land in world positions.
            var ros = ro.RenderMeshes(MeshType.Render, null, null, ref flags, null, null);
            foreach (var instance in ros)
            {
              var elem = m_xmldoc.CreateElement("GeometryModel3D");
              var nm3d = model3DGroup.AppendChild(elem);
              var mesh = instance.Mesh.DuplicateMesh();
              mesh.Transform(instance.Transform);
              if (!WriteMesh(ref nm3d, mesh, ro.Attributes, false))
              {
                return false;
              }
            }
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Adds a Viewport3D.Camera holding a camera named Cam. Perspective views get a
    /// PerspectiveCamera with FieldOfView, and parallel views an OrthographicCamera with Width.
    /// Position, LookDirection and UpDirection come from the viewport's camera. Returns false on
    /// null input.
    /// </summary>
    public bool WriteCamera(ref XmlNode viewPort3D, RhinoViewport vp)
    {
      if (viewPort3D == null || vp == null)
      {
        return false;
      }

      var elem = m_xmldoc.CreateElement("Viewport3D.Camera");
      var camera = viewPort3D.AppendChild(elem);
      if (camera == null)
      {
        return false;
      }

      if (vp.IsPerspectiveProjection)
      {
        elem = m_xmldoc.CreateElement("PerspectiveCamera");
      }
      else if (vp.IsParallelProjection)
      {
        elem = m_xmldoc.CreateElement("OrthographicCamera");
      }
      else
      {
        // default - this should never happen in Rhino
        elem = m_xmldoc.CreateElement("PerspectiveCamera");
      }

      XmlNode view = camera.AppendChild(elem);
      if (view == null)
      {
        return false;
      }

      var attribute = m_xmldoc.CreateAttribute("x:Name", "http://schemas.microsoft.com/winfx/2006/xaml");
      attribute.InnerXml = "Cam";
      if (view.Attributes != null)
      {
        view.Attributes.Append(attribute);

        if (vp.IsParallelProjection) // orthographic - trimetric, top view etc.
        {
          attribute = m_xmldoc.CreateAttribute("Width");
          vp.GetFrustum(out var x1, out var x2, out _, out _, out _, out _);
          // Width is the frustum's right minus left extent; for example, -10 and 10 give 20.
          attribute.InnerText = string.Format("{0}", x2 - x1);
          view.Attributes.Append(attribute);
        }
        else if (vp.IsPerspectiveProjection)
        {
          vp.GetCameraAngle(out _, out _, out var vertAngle);
          attribute = m_xmldoc.CreateAttribute("FieldOfView");
          // The third half-angle from GetCameraAngle is doubled and converted to degrees, so 0.5
          // rad gives 180/π, about 57.3.
          attribute.InnerText = string.Format("{0}", vertAngle * 2 * 180 / Math.PI); // deg.
          view.Attributes.Append(attribute);
        }
        var location = vp.CameraLocation;
        var posAttr = m_xmldoc.CreateAttribute("Position");
        posAttr.InnerText = location.ToString();
        view.Attributes.Append(posAttr);

        Vector3d direction = vp.CameraDirection;
        attribute = m_xmldoc.CreateAttribute("LookDirection");
        attribute.InnerText = direction.ToString();
        view.Attributes.Append(attribute);

        Vector3d up = vp.CameraUp;
        var upAttr = m_xmldoc.CreateAttribute("UpDirection");
        upAttr.InnerText = up.ToString();
        view.Attributes.Append(upAttr);
      }
      return true;
    }

    /// <summary>
    /// Appends one WPF light to lmc from a Rhino light. A point light becomes a PointLight with
    /// position and attenuation. A spot light becomes a SpotLight with position, direction and cone
    /// angles. A directional light becomes a DirectionalLight with direction. Colors use sc# with
    /// alpha first. Any other kind returns false, and a null light adds an AmbientLight element.
    /// </summary>
    public bool WriteLight(ref XmlNode lmc, Light light)
    {
      if (lmc == null)
      {
        return false;
      }

      if (light == null) // if no light is given add a default ambient light - this creates an empty scene
      {
        var elem = m_xmldoc.CreateElement("AmbientLight");
        var xmllight = lmc.AppendChild(elem);
        if (xmllight == null)
        {
          return false;
        }
        XmlAttribute lightAttr = m_xmldoc.CreateAttribute("Color");
        lightAttr.InnerText = "White";
        return true;
      }

      // Channels become 0 to 1 fractions; for example, R = 51 gives 0.2.
      double alpha = light.Diffuse.A / 255f;
      alpha = Math.Abs(alpha) < RhinoMath.ZeroTolerance ? 1.0 : alpha; // setting 0 opacity to full opacity because we WriteTransparency =0
      double red = light.Diffuse.R / 255f;
      double green = light.Diffuse.G / 255f;
      double blue = light.Diffuse.B / 255f;

      if (light.IsPointLight)
      {
        var elem = m_xmldoc.CreateElement("PointLight");
        var xmllight = lmc.AppendChild(elem);
        if (xmllight == null)
        {
          return false;
        }
        var attribute = m_xmldoc.CreateAttribute("Color");
        attribute.InnerText = string.Format("sc#{0} {1} {2} {3}", alpha, red, green, blue);
        if (xmllight.Attributes != null)
        {
          xmllight.Attributes.Append(attribute);

          attribute = m_xmldoc.CreateAttribute("Position");
          attribute.InnerText = string.Format("{0},{1},{2}", light.Location.X, light.Location.Y, light.Location.Z);
          xmllight.Attributes.Append(attribute);

          attribute = m_xmldoc.CreateAttribute("ConstantAttenuation");
          // AttenuationVector's X, Y and Z feed the constant, linear and quadratic terms, in that
          // order.
          attribute.InnerText = string.Format("{0}", light.AttenuationVector.X);
          xmllight.Attributes.Append(attribute);

          attribute = m_xmldoc.CreateAttribute("LinearAttenuation");
          attribute.InnerText = string.Format("{0}", light.AttenuationVector.Y);
          xmllight.Attributes.Append(attribute);

          attribute = m_xmldoc.CreateAttribute("QuadraticAttenuation");
          attribute.InnerText = string.Format("{0}", light.AttenuationVector.Z);
          xmllight.Attributes.Append(attribute);
        }
        return true;
      }
      if (light.IsSpotLight)
      {
        var elem = m_xmldoc.CreateElement("SpotLight");
        var xmllight = lmc.AppendChild(elem);
        if (xmllight == null)
        {
          return false;
        }
        var attribute = m_xmldoc.CreateAttribute("Color");
        attribute.InnerText = string.Format("sc#{0} {1} {2} {3}", alpha, red, green, blue);
        if (xmllight.Attributes != null)
        {
          xmllight.Attributes.Append(attribute);

          attribute = m_xmldoc.CreateAttribute("Position");
          attribute.InnerText = string.Format("{0},{1},{2}", light.Location.X, light.Location.Y, light.Location.Z);
          xmllight.Attributes.Append(attribute);

          attribute = m_xmldoc.CreateAttribute("Direction");
          attribute.InnerText = string.Format("{0},{1},{2}", light.Direction.X, light.Direction.Y, light.Direction.Z);
          xmllight.Attributes.Append(attribute);

          attribute = m_xmldoc.CreateAttribute("OuterConeAngle");
          var angle = light.SpotAngleRadians;
          // The spot angle is converted from radians to degrees here. The outer cone is
          // written as twice the angle, and the inner cone as that value scaled by HotSpot.
          angle = RhinoMath.ToDegrees(angle); // change to deg
          attribute.InnerText = string.Format("{0}", 2.0 * angle); // angle is only output of inner cone - outer cone angle is double of it
          xmllight.Attributes.Append(attribute);

          attribute = m_xmldoc.CreateAttribute("InnerConeAngle");
          // For example, a 30-degree spot angle with HotSpot 0.5 gives OuterConeAngle 60 and
          // InnerConeAngle 30.
          attribute.InnerText = string.Format("{0}", 2.0 * angle * light.HotSpot);
          xmllight.Attributes.Append(attribute);
        }

        return true;
      }
      if (light.IsDirectionalLight)
      {
        var elem = m_xmldoc.CreateElement("DirectionalLight");
        var xmllight = lmc.AppendChild(elem);
        if (xmllight == null)
        {
          return false;
        }
        var attribute = m_xmldoc.CreateAttribute("Color");
        attribute.InnerText = string.Format("sc#{0} {1} {2} {3}", alpha, red, green, blue);
        if (xmllight.Attributes != null)
        {
          xmllight.Attributes.Append(attribute);

          attribute = m_xmldoc.CreateAttribute("Direction");
          attribute.InnerText = string.Format("{0},{1},{2}", light.Direction.X, light.Direction.Y, light.Direction.Z);
          xmllight.Attributes.Append(attribute);
        }

        return true;
      }
      return false;
    }

    /// <summary>
    /// Names are kept unique across the whole export because x:Name values must not repeat on one
    /// page. m_unique_name_list is kept sorted with ordinal comparison so that BinarySearch works.
    /// Suffixes start at _2, for example "Box", then "Box_2", then "Box_3". The suffix is appended
    /// to the cleaned-up name, not to the raw nameIn.
    /// </summary>
    public string GetUniqueName(ref string nameIn)
    {
      // get unique name
      int cnt = 2;
      string sUniqueName = CleanUpString(nameIn);
      while (0 <= m_unique_name_list.BinarySearch(sUniqueName, m_cmp))
      {
        sUniqueName = string.Format("{0}_{1}", CleanUpString(nameIn), cnt++);
      }
      m_unique_name_list.Add(sUniqueName);
      m_unique_name_list.Sort(m_cmp);
      return sUniqueName;
    }

    /// <summary>
    /// Drops the integer part. For example, 2.75 gives 0.75, while -0.25 stays -0.25 because
    /// Math.Truncate rounds toward zero.
    /// </summary>
    private static double FractionalTexCoord(double v)
    {
      // 1.0 is kept so coordinates on the upper edge of the normalized range stay there.
      return 1.0 == v ? v : v - Math.Truncate(v);
    }

    /// <summary>
    /// Fills a GeometryModel3D with a material and a MeshGeometry3D made of Positions, optional
    /// Normals and TextureCoordinates, and TriangleIndices. The mesh passed in is changed: quads
    /// are split into triangles and texture coordinates are normalized. bIsDef suppresses x:Name
    /// for meshes inside definitions. Returns false on null input or when the material cannot be
    /// written.
    /// </summary>
    public bool WriteMesh(ref XmlNode geometryModel3D, Mesh mesh, ObjectAttributes attribs, bool bIsDef)
    {
      if (geometryModel3D == null || mesh == null || attribs == null)
      {
        return false;
      }

      // Triangulating first means every face below uses only A, B and C, so TriangleIndices lists
      // three indices per face.
      if (0 < mesh.Faces.QuadCount)
      {
        mesh.Faces.ConvertQuadsToTriangles();
      }

      // TextCoord are calculated depending on the actual value
      // so just bring them in the 0.0-1.0 Range
      mesh.TextureCoordinates.NormalizeTextureCoordinates();

      // set unique name
      // put it in only if name is not empty
      if (!string.IsNullOrEmpty(attribs.Name) && !bIsDef)
      {
        var name = attribs.Name;
        string sUniqueName = GetUniqueName(ref name);

        var namattr = m_xmldoc.CreateAttribute("x:Name", "http://schemas.microsoft.com/winfx/2006/xaml");
        namattr.InnerXml = sUniqueName;
        if (geometryModel3D.Attributes != null)
        {
          geometryModel3D.Attributes.Append(namattr);
        }
      }

      var elem2 = m_xmldoc.CreateElement("GeometryModel3D.Material");
      var geometryModel3DMaterial = geometryModel3D.AppendChild(elem2);
      if (geometryModel3DMaterial == null)
      {
        return false;
      }

      // The material comes from the object's own index, unless the object takes it from its layer;
      // then the layer's render material is used.
      var mat = m_rhino_doc.Materials[attribs.MaterialIndex];
      if (ObjectMaterialSource.MaterialFromLayer == attribs.MaterialSource)
      {
        mat = m_rhino_doc.Materials[m_rhino_doc.Layers[attribs.LayerIndex].RenderMaterialIndex];
      }

      if (!WriteMaterial(ref geometryModel3DMaterial, mat))
      {
        return false;
      }

      var elem3 = m_xmldoc.CreateElement("GeometryModel3D.Geometry");
      var model3d = geometryModel3D.AppendChild(elem3);
      if (model3d == null)
      {
        return false;
      }

      var elem4 = m_xmldoc.CreateElement("MeshGeometry3D");
      var geometryModel3D_2 = model3d.AppendChild(elem4);
      if (geometryModel3D_2 == null)
      {
        return false;
      }
      int cnt = mesh.Vertices.Count;
      // The initial capacity assumes about 30 characters per vertex. The builder is reused for
      // each attribute by resetting Length.
      StringBuilder sbMesh = new StringBuilder(cnt * 30);

      var pos_attribute = m_xmldoc.CreateAttribute("Positions");
      if (geometryModel3D_2.Attributes != null)
      {
        geometryModel3D_2.Attributes.Append(pos_attribute);

        int i;
        for (i = 0; i < cnt; i++)
        {
          // Produces "x,y,z" triples separated by single spaces with none after the last, for
          // example "0,0,0 1,2,3". The en-us culture set in WriteFile keeps '.' decimals.
          sbMesh.Append(mesh.Vertices[i].X);
          sbMesh.Append(',');
          sbMesh.Append(mesh.Vertices[i].Y);
          sbMesh.Append(',');
          sbMesh.Append(mesh.Vertices[i].Z);
          if (i < cnt - 1)
          {
            sbMesh.Append(' ');
          }
        }

        string strMesh = sbMesh.ToString();
        pos_attribute.InnerText = strMesh;

        // output Normals
        if (mesh.Normals.Count != 0)
        {
          XmlAttribute normal_attribute = m_xmldoc.CreateAttribute("Normals");
          geometryModel3D_2.Attributes.Append(normal_attribute);
          sbMesh.Length = 0;

          // Normals are read up to the vertex count, so the mesh is expected to have one normal
          // per vertex.
          for (i = 0; i < cnt; i++)
          {
            sbMesh.Append(mesh.Normals[i].X);
            sbMesh.Append(',');
            sbMesh.Append(mesh.Normals[i].Y);
            sbMesh.Append(',');
            sbMesh.Append(mesh.Normals[i].Z);
            if (i < cnt - 1)
            {
              sbMesh.Append(' ');
            }
          }

          strMesh = sbMesh.ToString();
          normal_attribute.InnerText = strMesh;
        }

        // output TextureCoordinates
        if (mesh.TextureCoordinates.Count != 0)
        {
          XmlAttribute texture_attribute = m_xmldoc.CreateAttribute("TextureCoordinates");
          geometryModel3D_2.Attributes.Append(texture_attribute);
          sbMesh.Length = 0;

          for (i = 0; i < cnt; i++)
          {
            // Only the fractional part of each texture coordinate is kept (1.0 stays 1.0), and V is
            // flipped so that it runs from the top. For example, (1.25, 0.3) becomes (0.25, 0.7).
            sbMesh.Append(FractionalTexCoord(mesh.TextureCoordinates[i].X));
            sbMesh.Append(',');
            sbMesh.Append(1.0 - FractionalTexCoord(mesh.TextureCoordinates[i].Y));
            if (i < cnt - 1)
            {
              sbMesh.Append(' ');
            }
          }

          strMesh = sbMesh.ToString();
          texture_attribute.InnerText = strMesh;
        }

        XmlAttribute index_attribute = m_xmldoc.CreateAttribute("TriangleIndices");
        geometryModel3D_2.Attributes.Append(index_attribute);

        cnt = mesh.Faces.Count;
        sbMesh.Length = 0;
        // Each triangle contributes three vertex indices; for example, faces (0,1,2) and (0,2,3)
        // give "0,1,2 0,2,3".
        for (i = 0; i < cnt; i++)
        {
          var face = mesh.Faces[i];
          sbMesh.Append(face.A);
          sbMesh.Append(',');
          sbMesh.Append(face.B);
          sbMesh.Append(',');
          sbMesh.Append(face.C);
          if (i < cnt - 1)
          {
            sbMesh.Append(' ');
          }
        }

        strMesh = sbMesh.ToString();
        index_attribute.InnerText = strMesh;
      }
      return true;
    }

    /// <summary>
    /// Builds a MaterialGroup of a DiffuseMaterial, an optional SpecularMaterial and an
    /// EmissiveMaterial. Without a bitmap texture, the diffuse brush is a solid #RRGGBB color. With
    /// a texture, the DiffuseMaterial gets an sc# Color and an ImageBrush that uses the texture's
    /// file name. Returns false on null input or a failed append.
    /// </summary>
    public bool WriteMaterial(ref XmlNode geometryModel3DMaterial, Material mat)
    {
      if (geometryModel3DMaterial == null || mat == null)
      {
        return false;
      }

      var elem = m_xmldoc.CreateElement("MaterialGroup");
      var materialGroup = geometryModel3DMaterial.AppendChild(elem);

      elem = m_xmldoc.CreateElement("DiffuseMaterial");
      XmlAttribute attribute;
      var materialGroupDiffuse = materialGroup.AppendChild(elem);
      if (materialGroupDiffuse == null)
      {
        return false;
      }

      var texture = mat.GetBitmapTexture();
      if (texture == null)
      {
        elem = m_xmldoc.CreateElement("DiffuseMaterial.Brush");
        var materialgroup_diffused_brush = materialGroupDiffuse.AppendChild(elem);
        if (materialgroup_diffused_brush == null)
        {
          return false;
        }
        elem = m_xmldoc.CreateElement("SolidColorBrush");
        var materialgroup_diffused_brush_solid = materialgroup_diffused_brush.AppendChild(elem);
        if (materialgroup_diffused_brush_solid == null)
        {
          return false;
        }
        attribute = m_xmldoc.CreateAttribute("Color");
        // ToString("X2") gives two uppercase hex digits per channel, so (255, 128, 0) becomes
        // #FF8000. Alpha is not written.
        attribute.InnerText = string.Format("#{0}{1}{2}", mat.DiffuseColor.R.ToString("X2"), mat.DiffuseColor.G.ToString("X2"), mat.DiffuseColor.B.ToString("X2"));
        if (materialgroup_diffused_brush_solid.Attributes != null)
        {
          materialgroup_diffused_brush_solid.Attributes.Append(attribute);

          // output also opacity if not 0
          if (Math.Abs(mat.Transparency) > RhinoMath.ZeroTolerance)
          {
            // Opacity is 1 - Transparency, so Transparency 0.25 gives Opacity 0.75.
            attribute = m_xmldoc.CreateAttribute("Opacity");
            attribute.InnerText = string.Format("{0}", 1 - mat.Transparency);
            materialgroup_diffused_brush_solid.Attributes.Append(attribute);
          }
        }
      }
      else
      {
        attribute = m_xmldoc.CreateAttribute("Color");
        double alpha = mat.DiffuseColor.A / 255f;
        alpha = Math.Abs(alpha) < RhinoMath.ZeroTolerance ? 1.0 : alpha; // setting 0 opacity to full opacity because we WriteTransparency =0
        double red = mat.DiffuseColor.R / 255f;
        double green = mat.DiffuseColor.G / 255f;
        double blue = mat.DiffuseColor.B / 255f;
        attribute.InnerText = string.Format("sc#{0} {1} {2} {3}", alpha, red, green, blue); // input opacity is dependent of color
        if (materialGroupDiffuse.Attributes != null)
        {
          materialGroupDiffuse.Attributes.Append(attribute);

          // input texture
          elem = m_xmldoc.CreateElement("DiffuseMaterial.Brush");
          var materialgroup_diffused_brush = materialGroupDiffuse.AppendChild(elem);
          elem = m_xmldoc.CreateElement("ImageBrush");
          var materialgroup_diffused_brush_image = materialgroup_diffused_brush.AppendChild(elem);
          if (materialgroup_diffused_brush_image == null)
          {
            return false;
          }
          attribute = m_xmldoc.CreateAttribute("ImageSource");
          // ImageSource is the texture path exactly as stored in the material.
          attribute.InnerText = texture.FileName;
          if (materialgroup_diffused_brush_image.Attributes != null)
          {
            materialgroup_diffused_brush_image.Attributes.Append(attribute);
          }
        }
      }

      // A specular layer is written only for a positive Shine, and that value is also used
      // directly as SpecularPower.
      if (0.0 < mat.Shine) // specular
      {
        elem = m_xmldoc.CreateElement("SpecularMaterial");
        var materialgroup_specular = materialGroup.AppendChild(elem);
        if (materialgroup_specular == null)
        {
          return false;
        }
        elem = m_xmldoc.CreateElement("SpecularMaterial.Brush");
        var materialgroup_specular_brush = materialgroup_specular.AppendChild(elem);
        if (materialgroup_specular_brush == null)
        {
          return false;
        }
        elem = m_xmldoc.CreateElement("SolidColorBrush");
        var materialgroup_specular_brush_solid = materialgroup_specular_brush.AppendChild(elem);
        if (materialgroup_specular_brush_solid == null)
        {
          return false;
        }
        attribute = m_xmldoc.CreateAttribute("Color");
        attribute.InnerText = string.Format("#{0}{1}{2}", mat.SpecularColor.R.ToString("X2"), mat.SpecularColor.G.ToString("X2"), mat.SpecularColor.B.ToString("X2"));
        if (materialgroup_specular_brush_solid.Attributes != null)
        {
          materialgroup_specular_brush_solid.Attributes.Append(attribute);

          attribute = m_xmldoc.CreateAttribute("SpecularPower");
          attribute.InnerText = mat.Shine.ToString(CultureInfo.InvariantCulture);
          if (materialgroup_specular.Attributes != null)
          {
            materialgroup_specular.Attributes.Append(attribute);
          }
        }
      }

      // The emissive layer is always added, written as #000000 when the emission color is black.
      elem = m_xmldoc.CreateElement("EmissiveMaterial");
      var materialGroupEmissive = materialGroup.AppendChild(elem);
      if (materialGroupEmissive == null)
      {
        return false;
      }
      elem = m_xmldoc.CreateElement("EmissiveMaterial.Brush");
      var materialgroup_emissive_brush = materialGroupEmissive.AppendChild(elem);
      if (materialgroup_emissive_brush == null)
      {
        return false;
      }
      elem = m_xmldoc.CreateElement("SolidColorBrush");
      var materialgroup_emissive_brush_solid = materialgroup_emissive_brush.AppendChild(elem);
      if (materialgroup_emissive_brush_solid == null)
      {
        return false;
      }
      attribute = m_xmldoc.CreateAttribute("Color");
      attribute.InnerText = string.Format("#{0}{1}{2}", mat.EmissionColor.R.ToString("X2"), mat.EmissionColor.G.ToString("X2"), mat.EmissionColor.B.ToString("X2"));
      if (materialgroup_emissive_brush_solid.Attributes != null)
      {
        materialgroup_emissive_brush_solid.Attributes.Append(attribute);
      }
      return true;
    }
  }
}
