using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
#if WINFORMS
using System.Windows.Forms;
#endif
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.Commands;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Context;
using RhinoCodePluginGH.Parameters;
using RhinoCodePlatform.PriviZa.Languages.GH1;
using GH_IO.Serialization;
using DocObjects = Rhino.DocObjects;

namespace RhinoCodePluginGH.Components
{
  public abstract partial class BaseScriptComponent<
      TScriptParam, TLibraryParam> : GH_Component,
    IScriptObject, IScriptComponent, IScriptAttribute, IScriptCommand, IGH_VariableParameterComponent
    where TScriptParam : BaseScriptParam, new()
    where TLibraryParam : BaseScriptLibraryParam, new()
  {
    const string ICON_OVERRIDE = "IconOverride";
    const string SCRIPT_COMPONENT_VERSION = "ScriptComponentVersion";
    static readonly ArchiveVersion s_archiveVersion;

    const string COPY_CHUNK = "CopiedParameters";
    const string PARAMS_CHUNK = "Params";
    const string PARAM_CHUNK = "Param";
    const string COUNT_ENTRY = "Count";

    protected bool m_hasArguments;
    protected Command m_command;
    protected RhinoDoc m_doc;
    protected RunMode m_runMode;

    const string ScriptInputParamName = "script";
    const string ScriptInputParamDesc = "Script to execute";

    const string LibraryInputParamName = "library";
    const string LibraryInputParamDesc = "Library or libraries to execute script with";

    protected bool m_useScriptInputParam;
    protected bool m_useLibraryInputParam;

    const string SCRIPT_OUTPUT_PARAM_NAME = "script";
    const string SCRIPT_OUTPUT_PARAM_DESCRIPTION = "Script being executed";

    const string SCRIPT_OUTPUT_STREAM_PARAM_NAME = "out";
    const string SCRIPT_OUTPUT_STREAM_PARAM_DESCRIPTION = "Standard output and error contents collected during script run";
    const int SCRIPT_OUTPUT_STREAM_PARAM_INDEX = 0;

    protected bool m_useScriptOutputParam;
    protected bool m_useStandardOutputParam;

    static readonly Guid s_runGroupId;

    protected ScriptContext Context;
    protected Uri m_baseUri;

    protected Bitmap m_icon;
    protected Bitmap m_defaultIcon;

    protected bool m_isUserObject = false;

    public override bool Write(GH_IWriter writer)
    {
      bool rc = base.Write(writer);
      writer.SetBoolean(nameof(UsingScriptInputParam), UsingScriptInputParam);
      writer.SetBoolean(nameof(UsingLibraryInputParam), UsingLibraryInputParam);

      writer.SetBoolean(nameof(UsingScriptOutputParam), UsingScriptOutputParam);
      writer.SetBoolean(nameof(UsingStandardOutputParam), UsingStandardOutputParam);
      writer.SetBoolean(nameof(GraftStandardOutputLines), GraftStandardOutputLines);

      writer.SetBoolean(nameof(MarshInputs), MarshInputs);
      writer.SetBoolean(nameof(MarshOutputs), MarshOutputs);
      writer.SetBoolean(nameof(MarshGuids), MarshGuids);

      writer.SetString("Tooltip", Tooltip);

      // finally write script component version
      writer.SetInt32(SCRIPT_COMPONENT_VERSION, (int)s_archiveVersion);

      // The context is written last; Read also reads it after the flags, so both sides use the
      // same order.
      Context.Write(writer);

      return rc;
    }

    public override bool Read(GH_IReader reader)
    {
      bool rc = base.Read(reader);

      // The base URI depends on InstanceGuid, which base.Read has just restored, so it must be
      // built after that call.
      m_baseUri = CreateBaseUri(InstanceGuid);

      // Each flag starts from its current value and is replaced only when the archive holds the
      // key, so older files keep the constructor defaults.
      bool usingScriptInputParam = m_useScriptInputParam;
      if (reader.TryGetBoolean(nameof(UsingScriptInputParam), ref usingScriptInputParam))
        m_useScriptInputParam = usingScriptInputParam;

      bool usingLibraryInputParam = m_useLibraryInputParam;
      if (reader.TryGetBoolean(nameof(UsingLibraryInputParam), ref usingLibraryInputParam))
        m_useLibraryInputParam = usingLibraryInputParam;

      bool usingScriptOutputParam = m_useScriptOutputParam;
      if (reader.TryGetBoolean(nameof(UsingScriptOutputParam), ref usingScriptOutputParam))
        m_useScriptOutputParam = usingScriptOutputParam;

      bool usingStandardOutputParam = m_useStandardOutputParam;
      if (reader.TryGetBoolean(nameof(UsingStandardOutputParam), ref usingStandardOutputParam))
        m_useStandardOutputParam = usingStandardOutputParam;

      bool graftStandardOutputLines = m_graftStandardOutputLines;
      if (reader.TryGetBoolean(nameof(GraftStandardOutputLines), ref graftStandardOutputLines))
        m_graftStandardOutputLines = graftStandardOutputLines;

      bool marshalInputs = m_marshInputs;
      if (reader.TryGetBoolean(nameof(MarshInputs), ref marshalInputs))
        m_marshInputs = marshalInputs;
      bool marshalOutputs = m_marshOutputs;
      if (reader.TryGetBoolean(nameof(MarshOutputs), ref marshalOutputs))
        m_marshOutputs = marshalOutputs;
      bool marshalGuids = m_marshGuids;
      if (reader.TryGetBoolean(nameof(MarshGuids), ref marshalGuids))
        m_marshGuids = marshalGuids;

      // The tooltip also becomes the description, so it shows wherever the description is used.
      string tooltip = string.Empty;
      if (reader.TryGetString("Tooltip", ref tooltip))
      {
        Tooltip = tooltip;
        Description = tooltip;
      }

      // The component is marked as a user object only when the archive carries an icon override
      // entry.
      m_isUserObject = reader.ItemExists(ICON_OVERRIDE);

      // Context is read after the flags so the post-read step below can push the restored
      // marshalling flags onto the loaded script; the version upgrades that follow may then
      // overwrite them.
      Context.Read(reader);

      // post read migration actions
      if (Context.HasScript)
      {
        Context.Script.MarshInputs = m_marshInputs;
        Context.Script.MarshOutputs = m_marshOutputs;
        Context.Script.MarshGuids = m_marshGuids;
      }

      // migration from previous versions
      int archiveVersioN = 0;
      // A missing version entry means the file predates versioned archives and is treated as
      // ReleaseEight, so every upgrade step whose threshold is later than ReleaseEight still runs
      // on it.
      if (reader.TryGetInt32(SCRIPT_COMPONENT_VERSION, ref archiveVersioN))
        UpdateFromVersion(reader, (ArchiveVersion)archiveVersioN);
      else
        UpdateFromVersion(reader, ArchiveVersion.ReleaseEight);

      return rc;
    }

    /// <summary>
    /// Each upgrade runs when the archive is older than its threshold, so an old file can pass
    /// through several steps in order; anything below Initial is left untouched.
    /// </summary>
    private void UpdateFromVersion(GH_IReader reader, ArchiveVersion version)
    {
      if (version < ArchiveVersion.ReleaseEight)
        return;

      // Parameters are rebuilt before marshalling is adjusted, and both happen after Context.Read
      // so the script and its language are known.
      if (version < ArchiveVersion.ReleaseEightPointSix)
      {
        UpgradeLegacyScriptParams(reader);
        UpgradeLegacyScriptParamMarshalling(reader);
      }

      // Runs for archives older than NativeGuids, including unversioned ones; C# scripts then keep
      // output Guids as they are instead of looking them up.
      if (version < ArchiveVersion.ReleaseEightPointSeven)
        UpgradeLegacyCSharpGuidMarshalling(reader);
    }

    /// <summary>
    /// Inputs are rebuilt in their original order so wire positions stay the same; legacy script
    /// variables are swapped for ScriptVariableParam and all others are kept.
    /// </summary>
    private void UpgradeLegacyScriptParams(GH_IReader reader)
    {
      // repair all parameters to use ScriptParam
      var inputParams = Params.Input.ToArray();
      Params.Input.Clear();
      foreach (var input in inputParams)
      {
        if (input is Param_ScriptVariable legacyScript)
          Params.Input.Add(ScriptVariableParam.FromLegacyInput(legacyScript));
        else
          Params.Input.Add(input);
      }

      var outputParams = Params.Output.ToArray();
      Params.Output.Clear();
      // Outputs that are neither string, ScriptVariableParam nor legacy generic objects are
      // dropped here, so the output count can shrink.
      foreach (var output in outputParams)
      {
        if (output is Param_String)
          Params.Output.Add(output);
        else if (output is ScriptVariableParam)
          Params.Output.Add(output);
        else if (output is Param_GenericObject legacyOutput)
          Params.Output.Add(ScriptVariableParam.FromLegacyOutput(legacyOutput));
      }

      // The parameter lists were replaced wholesale, so associations and variable-parameter
      // bookkeeping must be rebuilt afterwards.
      Params.RepairParamAssociations();
      VariableParameterMaintenance();
    }

    /// <summary>
    /// Legacy keys default to true when absent, so a missing entry leaves the current flag alone
    /// rather than turning marshalling off.
    /// </summary>
    private void UpgradeLegacyScriptParamMarshalling(GH_IReader reader)
    {
      if (!Context.HasScript)
        return;

      bool oldMarshalInputs = true;
      if (reader.TryGetBoolean("MarshalPython3Inputs", ref oldMarshalInputs))
      {
        m_marshInputs = oldMarshalInputs;
        Context.Script.MarshInputs = oldMarshalInputs;
      }

      // this only is a problem for python, which always marshals inputs currently
      if (LanguageSpec.Python3.Matches(Context.Script.LanguageSpec))
      {
        // A Python 3 script that already defines an instance class always has input marshalling
        // turned off, overriding whatever the legacy key said just above.
        var instanceInfo = Context.Script.GetInstanceInfo();
        if (instanceInfo.HasInstance)
        {
          m_marshInputs = false;
          Context.Script.MarshInputs = false;
        }
      }

      bool oldMarshalOutputs = true;
      if (reader.TryGetBoolean("MarshalPython3Outputs", ref oldMarshalOutputs))
      {
        m_marshOutputs = oldMarshalOutputs;
        Context.Script.MarshOutputs = oldMarshalOutputs;
      }

      bool guids = true;
      if (reader.TryGetBoolean("MarshalGuids", ref guids))
      {
        m_marshGuids = guids;
        Context.Script.MarshGuids = guids;
      }
    }

    private void UpgradeLegacyCSharpGuidMarshalling(GH_IReader reader)
    {
      if (!Context.HasScript)
        return;

      if (LanguageSpec.CSharp.Matches(Context.Script.LanguageSpec))
      {
        m_marshGuids = false;
        Context.Script.MarshGuids = false;
      }
    }

    public override void CreateAttributes()
    {
      Attributes = new ComponentAttributes(this);
    }

    /// <summary>
    /// A null bitmap is ignored, so the current icon stays; otherwise the cached icon is dropped
    /// and listeners are told the icon changed.
    /// </summary>
    protected void SetIcon(System.Drawing.Bitmap bitmap)
    {
      if(bitmap == null)
        return;
      m_icon = bitmap;
      DestroyIconCache();
      OnObjectChanged(GH_ObjectEventType.Icon);
    }

    public bool TryGetSource(out string source)
    {
      source = null;
      if (Context.HasScript)
      {
        source = Context.Script.Text;
        return true;
      }
      return false;
    }

    public void SetSource(string script)
    {
      // A null source becomes an empty script rather than failing.
      var s = new Grasshopper1Script(script ?? string.Empty);
      // The new script may take over the language of the current context before it replaces the
      // old one.
      s.MaybeAdoptLanguageSpec(Context);
      Context.SetScript(s);
    }

    public void SetParametersToScript()
    {
      Context.OnScriptObjectChanged();
    }

    public void SetParametersFromScript()
    {
      Context.OnScriptChanged();
    }

    /// <summary>
    /// True only when a script is present and it defines an instance class.
    /// </summary>
    public bool IsSDKMode => Context.HasScript && Context.Script.GetInstanceInfo().HasInstance;

    public void ConvertToSDKMode(bool addSolve = false, bool addPreview = false)
    {
      // Does nothing when no script is loaded.
      Context.Script?.ConvertToScriptInstance(addSolve, addPreview);
    }

#if WINFORMS // context menus are Windows Forms menus: only in the build on the older SDK's Windows Forms build
    protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
    {
      base.AppendAdditionalComponentMenuItems(menu);

      var modifiers = Eto.Forms.Keyboard.Modifiers;
      var scriptPythonSpecific = Context.HasScript && LanguageSpec.Python.Matches(Context.Script.LanguageSpec);
      var scriptPython3Specific = Context.HasScript && LanguageSpec.Python3.Matches(Context.Script.LanguageSpec);

      Menu_AppendSeparator(menu);

      ToolStripMenuItem openScriptEditorMenu;

      // The tooltip item is built through the helper and then moved to the top of the menu with a
      // separator after it; inserting at 1 twice puts the tooltip above the separator.
      var tooltipMenu = Menu_AppendItem(menu, "Tooltip (optional):");
      var tooltipBox = Menu_AppendTextItem(tooltipMenu.DropDown, Tooltip, Menu_TooltipKeyDown, null, true, 200, true);
      tooltipBox.TextBox.AcceptsReturn = true;
      tooltipBox.TextBox.Multiline = true;
      tooltipBox.AutoSize = false;
      tooltipBox.Height = 100;
      menu.Items.Remove(tooltipMenu);
      menu.Items.Insert(1, new ToolStripSeparator());
      menu.Items.Insert(1, tooltipMenu);

      // Script-defined menu items are added only while the component is idle and has no error,
      // since this runs the user's instance code.
      if (Context.HasScript && !_state.IsSolving && !_state.HasError
        && TryGetInstance(out var instance, out var code))
      {
        Context.TryExecCode(() =>
          ((dynamic)instance).AppendAdditionalMenuItems(menu),
          code,
          new RunContext(false, false), out var runOutput, out var err);
      }

      if(Context.HasScript)
      {
        // Editing and exporting are disabled while the script comes from the input parameter;
        // export also needs code to exist.
        openScriptEditorMenu = Menu_AppendItem(menu, "&Open Script Editor", Menu_OpenScriptEditorClicked, !UsingScriptInputParam, false);
        openScriptEditorMenu.Font = new Font(openScriptEditorMenu.Font, FontStyle.Bold);
        openScriptEditorMenu.ToolTipText = "Open script in editor";

        openScriptEditorMenu = Menu_AppendItem(menu, "Export Script", Menu_SaveScriptClicked, !UsingScriptInputParam && ((Script)Context.Script)?.GetCode() != null);
        openScriptEditorMenu.ToolTipText = "Save component script to file";
      }

      Menu_AppendSeparator(menu);

      var menuItem = Menu_AppendItem(menu, "Standard Output/Error Parameter (\"out\")", (s, e) =>
      {
        // The undo record is taken before the toggle so undo restores the prior parameter layout.
        RecordParameterUndoEvent("Toggle Output Param", ParamUndoAction.Param.StandardOutputParam);

        UsingStandardOutputParam = !UsingStandardOutputParam;
        ExpireSolution(true);
      }, true, UsingStandardOutputParam);
      menuItem.ToolTipText = "Toggle showing output parameter containing standard output and error outputs";

      if (Context.HasScript || UsingScriptInputParam)
      {
        // The Guid option is always shown for Python or when no script is embedded; for other
        // languages only while Shift is held.
        if (modifiers.HasFlag(Eto.Forms.Keys.Shift) || !Context.HasScript || scriptPythonSpecific)
        {
          menuItem = Menu_AppendItem(menu,
          "Avoid Marshalling Output Guids", (s, e) =>
          {
            RecordParameterUndoEvent("Toggle Marshalling Guids", ParamUndoAction.Param.MarshGuid);

            MarshGuids = !MarshGuids;
            ExpireSolution(true);
          }, true, !MarshGuids);
          menuItem.ToolTipText = $"Output Guids are being {(MarshGuids ? "looked up" : "preserved")}. Click to {(MarshGuids ? "preserve them" : "look them up")}.";
        }

        menuItem = Menu_AppendItem(menu,
          "Avoid Grafting Output Lines", (s, e) =>
          {
            RecordParameterUndoEvent("Toggle Split Output Lines", ParamUndoAction.Param.GraftOutputLines);

            GraftStandardOutputLines = !GraftStandardOutputLines;
            ExpireSolution(true);
          }, true, !GraftStandardOutputLines);

        menuItem.ToolTipText = $"Output {(GraftStandardOutputLines ? "is" : "is not")} being split into single lines. Click to {(GraftStandardOutputLines ? "not split them" : "split them")}.";
      }

      if (modifiers.HasFlag(Eto.Forms.Keys.Shift))
      {
        Menu_AppendSeparator(menu);

        menuItem = Menu_AppendItem(menu, $"Script Input Parameter (\"{ScriptInputParamName}\")",
          (s, e) =>
          {
            RecordParameterUndoEvent("Toggle Script Param", ParamUndoAction.Param.ScriptParam);

            UsingScriptInputParam = !UsingScriptInputParam;
            ExpireSolution(true);
          }
          , true, UsingScriptInputParam);
        menuItem.ToolTipText = $"Toggles an input parameter to take the script text or script file/storage path";

        menuItem = Menu_AppendItem(menu, $"Library Input Parameter (\"{LibraryInputParamName}\")",
          (s, e) =>
          {
          RecordParameterUndoEvent("Toggle Library Param", ParamUndoAction.Param.LibraryParam);

          UsingLibraryInputParam = !UsingLibraryInputParam;
            ExpireSolution(true);
          }
          , true, UsingLibraryInputParam);
        menuItem.ToolTipText = $"Toggles an input parameter to take a support library to execute the script with";
      }

      if (modifiers.HasFlag(Eto.Forms.Keys.Shift))
      {
        Menu_AppendSeparator(menu);

        menuItem = Menu_AppendItem(menu, $"Script Output Parameter (\"{SCRIPT_OUTPUT_PARAM_NAME}\")",
          (s, e) =>
          {
            RecordParameterUndoEvent("Toggle Script Output Param", ParamUndoAction.Param.ScriptOutputParam);

            UsingScriptOutputParam = !UsingScriptOutputParam;
            ExpireSolution(true);
          }
          , true, UsingScriptOutputParam);
        menuItem.ToolTipText = $"Toggles an output parameter to extract script being executed in this component.\nThis is only supported in Rhino >= 8.7";
      }

      // The default converter choice is a global setting, shown only for Python with Shift held;
      // the checked item is matched by converter Id.
      if (modifiers.HasFlag(Eto.Forms.Keys.Shift) && scriptPythonSpecific)
      {
        Menu_AppendSeparator(menu);

        var converterMenu = Menu_AppendItem(menu, $"Default Python Hint");
        var converterMenuOptions = converterMenu.DropDown;
        converterMenu.ToolTipText = "Set default hint to be used on python component input and output parameters";

        var defaultPythonConverter = Grasshopper1.GetConfiguredPythonConverter();
        var gooConverter = Grasshopper1.GooConverter;
        menuItem = Menu_AppendItem(converterMenuOptions, gooConverter.Id.Name,
          Menu_SelectGooConverter, true, gooConverter.Id.Id == defaultPythonConverter.Id.Id);
        menuItem.ToolTipText = gooConverter.Description;

        var dynamicConverter = Grasshopper1.PythonDynamicConverter;
        menuItem = Menu_AppendItem(converterMenuOptions, dynamicConverter.Id.Name,
          Menu_SelectPythonDynamicConverter, true, dynamicConverter.Id.Id == defaultPythonConverter.Id.Id);
        menuItem.ToolTipText = dynamicConverter.Description;
      }

      if (modifiers.HasFlag(Eto.Forms.Keys.Shift))
      {
        Menu_AppendSeparator(menu);
        var scriptParamMenu = Menu_AppendItem(menu, $"Copy Parameters");
        var scriptParamMenuOptions = scriptParamMenu.DropDown;
        scriptParamMenu.ToolTipText = "Copy input and outputs parameters to clipboard. Copied parameters can later be pasted on other script components";

        menuItem = Menu_AppendItem(scriptParamMenuOptions, "Copy Inputs && Outputs", Menu_CopyParams);
        menuItem.ToolTipText = "Copy input and outputs parameters to clipboard. Copied parameters can later be pasted on other script components";

        menuItem = Menu_AppendItem(scriptParamMenuOptions, "Copy Inputs", Menu_CopyInputs);
        menuItem.ToolTipText = "Copy input parameters to clipboard. Copied parameters can later be pasted on either side of other script components";

        menuItem = Menu_AppendItem(scriptParamMenuOptions, "Copy Outputs", Menu_CopyOutputs);
        menuItem.ToolTipText = "Copy output parameters to clipboard. Copied parameters can later be pasted on either side of other script components";

        var pasteParamMenu = Menu_AppendItem(menu, $"Paste Parameters");
        var pasteParamMenuOptions = pasteParamMenu.DropDown;
        pasteParamMenu.ToolTipText = "Paste input and outputs parameters from clipboard and override existing";

        menuItem = Menu_AppendItem(pasteParamMenuOptions, "Paste Inputs && Outputs", Menu_PasteParams);
        menuItem.ToolTipText = "Paste input and outputs parameters from clipboard and override existing";

        menuItem = Menu_AppendItem(pasteParamMenuOptions, "Paste Inputs", Menu_PasteInputs);
        menuItem.ToolTipText = "Paste input parameters from clipboard and override existing";

        menuItem = Menu_AppendItem(pasteParamMenuOptions, "Paste Outputs", Menu_PasteOutputs);
        menuItem.ToolTipText = "Paste outputs parameters from clipboard and override existing";
      }

      var isNotMarshInputs = !MarshInputs;
      var isNotMarshOutputs = !MarshOutputs;

      // Marshalling options apply when the script comes from an input or is Python 3; without
      // Shift they appear only if a flag is already off, so users can turn it back on.
      var supportMarshalling = UsingScriptInputParam || scriptPython3Specific;
      var showMarshalling = supportMarshalling && (isNotMarshInputs || isNotMarshOutputs);
      if (modifiers.HasFlag(Eto.Forms.Keys.Shift) || showMarshalling)
      {
        Menu_AppendSeparator(menu);

        var showScriptItems = modifiers.HasFlag(Eto.Forms.Keys.Shift) && UsingScriptInputParam;
        var showPythonItems = modifiers.HasFlag(Eto.Forms.Keys.Shift) && Context.HasScript;
        if (showPythonItems)
        {
          menuItem = Menu_AppendItem(menu,
            "Discard Caches", Menu_DestroyAssemblyCaches, true);
          menuItem.ToolTipText = "Erase all cached compiler results. Ideally you should never have to do this.";
        }

        if (supportMarshalling)
        {
          // With Shift and a script input, the options go in a Python 3 submenu; otherwise they
          // are added to the main menu.
          var marshalOptionsMenu = showScriptItems ? Menu_AppendItem(menu, $"Python 3 Options").DropDown : menu;
          // Without Shift an item is listed only when its option is already enabled, and then gets
          // a Python 3 suffix because it sits in the main menu rather than the submenu.
          if (isNotMarshInputs && !modifiers.HasFlag(Eto.Forms.Keys.Shift) || showPythonItems || showScriptItems)
          {
            menuItem = Menu_AppendItem(marshalOptionsMenu, "Avoid Marshalling Inputs", Menu_MarshalInputs, true, isNotMarshInputs);
            menuItem.ToolTipText = $"When enabled, inputs will not be marshalled into native python types.\nFor example, input dotnet lists (List<>) will not be marshalled into native python lists (list).\nThis is good for performance when component is receiving data from another python 3 component,\nsince components do not need to convert data to and from dotnet types.\nThis option is automatically activated when converting to GH_ScriptInstance (GH_Component SDK Mode).";
            if (isNotMarshInputs && !modifiers.HasFlag(Eto.Forms.Keys.Shift))
              menuItem.Text += $" (Python 3)";
          }

          if (isNotMarshOutputs && !modifiers.HasFlag(Eto.Forms.Keys.Shift) || showPythonItems || showScriptItems)
          {
            menuItem = Menu_AppendItem(marshalOptionsMenu, "Avoid Marshalling Outputs", Menu_MarshalOutputs, true, isNotMarshOutputs);
            menuItem.ToolTipText = $"When enabled, native python outputs will not be marshalled into dotnet types.\nFor example, output native python lists will not be marshalled into dotnet lists.\nThis is good for performance when component is sending data to another python 3 component,\nsince components do not need to convert data to and from dotnet types.";
            if (isNotMarshOutputs && !modifiers.HasFlag(Eto.Forms.Keys.Shift))
              menuItem.Text += $" (Python 3)";
          }
        }
      }

      if (modifiers.HasFlag(Eto.Forms.Keys.Shift) && Context.HasScript)
      {
        Menu_AppendSeparator(menu);

        menuItem = Menu_AppendItem(menu, "Reset Icon", (s, e) =>
        {
          // reset icon back to default
          var language = RhinoCode.Languages.QueryLatest(Context.Script.LanguageSpec);
          if (language != null)
          {
            var icon = AssemblyResources.GetEditorLanguageBitmap(language.Id);
            if (icon != null)
            {
              // The override is cleared before the default icon is set so the override does not
              // replace it again.
              SetIconOverride(null);
              // The resource bitmap is copied so the component owns its own instance.
              SetIcon(new Bitmap(icon));
              OnDisplayExpired(true);
            }
          }
        });
        menuItem.ToolTipText = $"Reset component icon to default script language icon";
      }

      Menu_AppendSeparator(menu);
    }
#endif

    private void Menu_OpenScriptEditorClicked(object sender, EventArgs e)
    {
      Context.OpenScript();
    }
  }
}
