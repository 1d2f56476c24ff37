using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
#if WINFORMS
using System.Windows.Forms;
#endif

using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Context;
using RhinoCodePlatform.GH1;
using RhinoCodePlatform.PriviZa.Languages.GH1;
using RhinoCodePlatform.PriviZa.Languages.GH1.Converters;
using RhinoCodePlatform.PriviZa.Languages.GH1.Params;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

using GH_IO.Serialization;

using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.HTML;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Undo;

using RhinoCodePluginGH.Controls;

namespace RhinoCodePluginGH.Parameters
{
    /// <summary>
    /// Script component parameter that maps a script variable onto a Grasshopper parameter.
    /// VariableName is stored in NickName and the optional human-readable name in Name. A value
    /// converter (type hint) decides how data is typed for the script.
    /// </summary>
    public sealed class ScriptVariableParam : Param_GenericObject, IScriptParameter
    {
        /// <summary>
        /// Archive key for the converter id. Write always sets it, and Read treats it as optional.
        /// </summary>
        const string CONVERTER_ID = "TypeHintID";

        #region archive

        /// <summary>
        /// The stored integer is cast straight back to this enum on read, so existing members must
        /// keep their values and new ones go at the end.
        /// </summary>
        enum ArchiveVersion : int
        {
            ReleaseEight = 0,
            ReleaseEightPointSeven = 1,
            ReleaseEightPointTen = 2,
            ReleaseNine = 3,
        }

        static ArchiveVersion ScriptParameterVersion => ArchiveVersion.ReleaseNine;

        /// <summary>
        /// Restores base state first, then the script-specific settings. Every key is optional, so
        /// archives that lack a key keep the constructor defaults.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            bool rc = base.Read(reader);

            if (reader.ItemExists(CONVERTER_ID)) {
                var converterId = reader.GetGuid(CONVERTER_ID);
                // An unknown id is expected to come back as a different converter, or null, which
                // becomes Goo. The id comparison below detects that case.
                SetConverterOrGoo(Grasshopper1.GetConverter(converterId));

                // fallback for converter that was not found
                if (_converter.Id.Id != converterId) {
                    // Keeps the unresolved id inside a MissingConverter so Write can save the same
                    // id again and the hint survives a round trip. The message is raised as a
                    // runtime error when data is collected.
                    SetConverterOrGoo(new MissingConverter(converterId, $"Parameter \"{GetParamRepr()}\" failed to find Type Hint. (Missing Hint: {converterId})"));
                }
                else if (converterId == CastConverter.Identity.Id) {
                    // Cast converters carry extra data that Write stores next to the id. They are
                    // rebuilt from the reader, and the registered instance stays in place if that
                    // read fails.
                    var hint = new CastConverter();
                    if (hint.Read(reader)) {
                        SetConverterOrGoo(hint);
                    }
                }
            }

            bool show = false;
            if (reader.TryGetBoolean("ShowTypeHints", ref show)) {
                ShowHints = show;
            }

            bool tree = false;
            if (reader.TryGetBoolean("AllowTreeAccess", ref tree)) {
                AllowTreeAccess = tree;
            }

            // Defaults to true because Write only stores this key when it is false.
            bool expands = true;
            if (reader.TryGetBoolean("ExpandsItems", ref expands)) {
                ExpandsItems = expands;
            }

            string tooltip = string.Empty;
            if (reader.TryGetString("ToolTip", ref tooltip)) {
                ToolTip = tooltip;
            }

            if (reader.ItemExists("ScriptParamAccess")) {
                // An unreadable access value is ignored and the current Access is kept.
                try {
                    Access = (GH_ParamAccess)reader.GetInt32("ScriptParamAccess");
                }
                catch { }
            }

            // Prior to Rhino 8.7 this functionality did not exist.
            if (String.IsNullOrEmpty(NickName) && !String.IsNullOrEmpty(Name)) {
                // In older archives only Name was filled. It moves to NickName, which is the
                // variable name, and Name is cleared.
                NickName = Name;
                Name = String.Empty;
            }
            // Migrate from < 8.17, where parameters were initialized with Empty Name
            else if (String.IsNullOrEmpty(Name)) {
                // Makes Name equal NickName so HasPrettyName reads false for parameters saved
                // without a human-readable name.
                Name = NickName;
            }
    
            int versionInt = 0;
            if (reader.TryGetInt32("ScriptParameterVersion", ref versionInt)) {
                var version = (ArchiveVersion)versionInt;
                UpdateFromVersion(reader, version);
            }
            else {
                // Archives without a version number are treated as the oldest layout.
                UpdateFromVersion(reader, ArchiveVersion.ReleaseEight);
            }

            return rc;
        }

        public override bool Write(GH_IWriter writer)
        {
            bool rc = base.Write(writer);

            // A missing converter has no real Id of its own, so the id it was loaded with is
            // written back instead.
            MissingConverter missingConverter = _converter as MissingConverter;
            if (missingConverter != null) {
                writer.SetGuid(CONVERTER_ID, missingConverter.ConverterId);
            }
            else {
                writer.SetGuid(CONVERTER_ID, _converter.Id.Id);
                ScriptParamTemplate.SetConverterData(writer, _converter);
            }

            // Casting parameters have extra stuff.
            if (_converter is CastConverter cast) {
                // Must stay paired with the CastConverter read in Read, which expects this data
                // under the same writer.
                cast.Write(writer);
            }

            writer.SetBoolean("ShowTypeHints", ShowHints);
            writer.SetBoolean("AllowTreeAccess", AllowTreeAccess);

            writer.SetString("ToolTip", ToolTip);
            writer.SetInt32("ScriptParamAccess", (int)Access);

            // Only the non-default value is stored. Read assumes true when the key is absent.
            if (!ExpandsItems) {
                // Write the Unwrap if the value is false.
                writer.SetBoolean("ExpandsItems", ExpandsItems);
            }
            // Always written with the newest version so Read can choose a migration path.
            writer.SetInt32("ScriptParameterVersion", (int)ScriptParameterVersion);

            return rc;
        }

        static void UpdateFromVersion(GH_IReader reader, ArchiveVersion version) 
        { 
        
        }

        #endregion

        #region properties

        public override System.Guid ComponentGuid { get; } = new Guid("08908DF5-FA14-4982-9AB2-1AA0927566AA");
        public override GH_Exposure Exposure => GH_Exposure.hidden | GH_Exposure.obscure;

        /// <summary>
        /// Built fresh on every access from the current language of the owning script object.
        /// </summary>
        public ScriptVariableTypeHintSet TypeHints => new ScriptVariableTypeHintSet(GetScriptLanguageSpec(), this);

        /// <summary>
        /// Default variable name is "var".
        /// </summary>
        public ScriptVariableParam()
          : this("var") { }

        #endregion

        #region constructor

        public ScriptVariableParam(string name)
        {
            VariableName = name;
            PrettyName = name;
            this.Category = "Maths";
            this.SubCategory = "Script";

            // Sets the icon and the default description from the initial Goo converter.
            UpdateFromConverter();
        }

        #endregion

        #region menu override
#if WINFORMS // context menus are Windows Forms menus: only in the build on the older SDK's Windows Forms build
        /// <summary>
        /// Places the variable name box, the human-readable name, the tooltip and a separator above
        /// the base menu items. Outputs also get Preview before the separator.
        /// </summary>
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            bool rc = base.AppendMenuItems(menu);

            menu.MinimumSize = new Size(200, 0);

            // "Pretty Name"
            // >>> Variable Name
            var entry_name = new ToolStripTextBox() { BorderStyle = BorderStyle.FixedSingle };

            entry_name.TextBox.Width = 200;
            entry_name.Text = VariableName;
            // Tag holds the name from when the menu opened, so Escape can restore it after live
            // edits.
            entry_name.Tag = VariableName;
            entry_name.KeyDown += OnVariableNameKeyDown;
            // The name is applied on every keystroke through OnVariableNameChange, not only on
            // Return.
            entry_name.TextChanged += OnVariableNameChange;

            // >>> Name (for humans, optional)

            string prettyName = HasPrettyName ? PrettyName : string.Empty;
            var h_nick_pretty = Menu_AppendItem(menu, "Name (for humans, optional):");
            var input1 = Menu_AppendTextItem(h_nick_pretty.DropDown, prettyName, OnPrettyNameKeyDown, null, true, 200, true);
            input1.ToolTipText = "This is .Name property of input parameter";

            // The header items are removed here and re-inserted at the top further down.
            menu.Items.Remove(h_nick_pretty);

            // >>> Tooltip (optional)

            // CONTAINER 2
            var h_desc = GH_DocumentObject.Menu_AppendItem(menu, "Tooltip (optional):");

            // -> [UNDER CONTAINER 2]
            // TEXT INPUT 2
            var input2 = GH_DocumentObject.Menu_AppendTextItem(h_desc.DropDown, ToolTip, OnToolTipKeyDown, null, true, 200, true);
            input2.ToolTipText = "This is .Description property of input parameter";
            input2.TextBox.AcceptsReturn = true;
            input2.TextBox.Multiline = true;
            input2.AutoSize = false;
            input2.Height = 100;

            menu.Items.Remove(h_desc);

            // Drops whatever item sits first in the base menu.
            menu.Items.RemoveAt(0);
            
            if (Kind == GH_ParamKind.output)
            {
                var visible = GH_DocumentObject.Menu_AppendItem(menu, "Preview", Menu_PreviewToggled, AssemblyResources.GetImage("Object_Preview_On_20x20"), true, !Hidden);
                visible.ToolTipText = Hidden ? "Enable Preview" : "Disable Preview";

                // Moves Preview to the top. The inserts below then push it under the separator.
                menu.Items.Remove(visible);
                menu.Items.Insert(0, visible);
            }

            // Each insert goes to index 0, so these run in reverse. Final order: variable name,
            // Name, Tooltip, separator, and then Preview for outputs.
            menu.Items.Insert(0, new ToolStripSeparator());
            menu.Items.Insert(0, h_desc);   // Tooltip
            menu.Items.Insert(0, h_nick_pretty);  // Name (for humans, optional)
            menu.Items.Insert(0, entry_name);   // Name (variable)

            return rc;
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            // Required and access options apply to inputs only.
            if (Kind == GH_ParamKind.input) {
                GH_DocumentObject.Menu_AppendSeparator(menu);
                var required = GH_DocumentObject.Menu_AppendItem(menu, "Required", OnRequiredClicked, AssemblyResources.GetImage("Modifier_InputIsRequired"), true, !Optional);
                required.ToolTipText = "When checked, input is required for script to run";

                // Without tree access, a single List toggle switches between item and list.
                if (AllowTreeAccess) {

                    GH_DocumentObject.Menu_AppendItem(menu, "Item Access", Menu_ItemAccessClicked, AssemblyResources.GetImage("Access_Item_16x16"), true, Access == GH_ParamAccess.item);
                    GH_DocumentObject.Menu_AppendItem(menu, "List Access", Menu_ListAccessClicked, AssemblyResources.GetImage("Access_List_16x16"), true, Access == GH_ParamAccess.list);
                    GH_DocumentObject.Menu_AppendItem(menu, "Tree Access", Menu_TreeAccessClicked, AssemblyResources.GetImage("Access_Tree_16x16"), true, Access == GH_ParamAccess.tree);

                } else {
                    GH_DocumentObject.Menu_AppendItem(menu, "List", Menu_ListToggled, true, Access == GH_ParamAccess.list);
                }
            }

            Menu_AppendHintItems(menu);

            // Unwrapping applies to outputs only.
            if (Kind == GH_ParamKind.output)
            {
                var unwrap = GH_DocumentObject.Menu_AppendItem(menu, "Unwrap Data", OnUnwrapDataClicked, AssemblyResources.GetImage("Modifier_UnwrapData"), true, ExpandsItems);
                unwrap.ToolTipText = "When checked, collections (lists, dictionaries) assigned to this output are unwrapped into Grasshopper lists";
            }
        }

        protected override void Menu_AppendExtractParameter(ToolStripDropDown menu)
        {
            // Missing and cast converters offer no Extract entry at all.
            if (_converter is MissingConverter || _converter is CastConverter) {
                return;
            }

            // The Goo converter uses the standard Grasshopper extract behaviour.
            if (_converter is GooConverter) {
                base.Menu_AppendExtractParameter(menu);
                return;
            }

            // Enabled only while the parameter has no sources, because the extracted parameter
            // becomes its source.
            GH_DocumentObject.Menu_AppendItem(menu, "Extract parameter", Menu_ExtractClicked, SourceCount == 0);
        }
#endif

        protected override string HtmlHelp_Source()
        {
            var html = new GH_HtmlFormatter(this)
            {
                Title = "Script parameter",
                Description = "Represents a collection of Script variables. This parameter type is used in Script components in order to convert and simplify input data. All data in Grasshopper is stored in special classes that make it harder to use the data directly. This parameter type converts a number of Grasshopper types into the corresponding primitive type: (integers, floating point numbers, strings, On3dPoints, OnCircles etc.). <BR><BR> Esoteric types are not converted and will be exposed without translation. Use the utility methods of the scripting language to gain more information regarding input data.",
                ContactURI = "https://forum.example/"
            };
            html.AddRemark("By default, all data that flows through a Script parameter is stored as a Variant (System.Object in .NET), however you can specify a type hint which will cause data to be stored as, or converter to a non-generic type. Only override the type hint when you are certain the hint is valid. For example, it is not allowed to add a [Color] hint when the input data is of type Brep.", GH_HtmlFormatterPalette.Default, GH_HtmlFormatterPalette.Grey);
            return html.HtmlFormat();
        }

        #endregion

        #region events
#if WINFORMS // context menus are Windows Forms menus: only in the build on the older SDK's Windows Forms build
        /// <summary>
        /// Return confirms the live-edited name and forces a new solution. Escape restores the name
        /// saved in Tag. Either key then closes the menu and refreshes the layout.
        /// </summary>
        void OnVariableNameKeyDown(object sender, KeyEventArgs e)
        {
            try {
                if (sender is ToolStripTextBox textBox) {
                    switch (e.KeyCode) {
                        case Keys.Return:
                            // Ping the object and force a new solution.
                            OnObjectChanged(GH_ObjectEventType.NickNameAccepted);
                            break;
                        case Keys.Escape:
                            // Assigns the property directly, so no undo record or validation
                            // happens here.
                            VariableName = $"{textBox.Tag}";
                            break;
                        default:
                            return;
                    }
                    // Disposing the owning drop-down closes the menu.
                    textBox.Owner.Dispose();
                    Attributes.GetTopLevel.ExpireLayout();
                    Instances.RedrawCanvas();
                }
            }
            catch { }
        }

        /// <summary>
        /// Blank text and unchanged names are ignored. Each accepted keystroke records its own undo
        /// step.
        /// </summary>
        void OnVariableNameChange(object sender, EventArgs e)
        {
            try {
                if (sender is ToolStripTextBox textBox) {
                    string text = textBox.Text;
                    if (String.IsNullOrWhiteSpace(text)) {
                        return;
                    }
                    else if (VariableName == text) {
                        return;
                    }

                    // The comparison above uses the untrimmed text, so text with a trailing space
                    // is still trimmed and set.
                    text = text.Trim();

                    RecordVariableNameUndoEvent("Variable Name Change");
                    SetVariableName(text);
                }
            }
            catch { }
        }

        void OnPrettyNameKeyDown(GH_MenuTextBox sender, KeyEventArgs e)
        {
            try {
                if (Keys.Return == e.KeyCode) {
                    // A blank entry resets Name to the variable name, which makes HasPrettyName
                    // false again.
                    string prettyName = sender.Text?.Trim() ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(prettyName)) {
                        prettyName = VariableName;
                    }

                    RecordPrettyNameUndoEvent("Variable Name (Human-readable) Change");
                    SetPrettyName(prettyName);
                }
            }
            catch { }
        }

        void OnToolTipKeyDown(GH_MenuTextBox sender, KeyEventArgs e)
        {
            try {
                if (Keys.Return == e.KeyCode) {
                    // A blank tooltip puts the converter description back (see ToolTip).
                    string prettyName = sender.Text?.Trim() ?? string.Empty;

                    RecordTooltipUndoEvent("Variable Tooltip Change");
                    SetTooltip(prettyName);
                }
            }
            catch { }
        }
#endif

        /// <summary>
        /// The undo record captures the current state before it is flipped.
        /// </summary>
        void OnRequiredClicked(object sender, EventArgs e)
        {
            RecordOptionalUndoEvent("Input Is Required/Optional Changed");
            SetOptional(!Optional);
        }

        void OnUnwrapDataClicked(object sender, EventArgs e)
        {
            RecordExpandsItemsUndoEvent("Unwrap Data Changed");
            SetExpandsItems(!ExpandsItems);
        }

        void Menu_ItemAccessClicked(object sender, EventArgs e)
        {
            // These handlers skip the undo record when the access mode is already selected.
            if (Access == GH_ParamAccess.item) {
                return;
            }

            RecordAccessUndoEvent("Variable Access Change (Item)");
            SetAccess(GH_ParamAccess.item);
        }

        void Menu_ListAccessClicked(object sender, EventArgs e)
        {
            if (Access == GH_ParamAccess.list) {
                return;
            }

            RecordAccessUndoEvent("Variable Access Change (List)");
            SetAccess(GH_ParamAccess.list);
        }

        void Menu_TreeAccessClicked(object sender, EventArgs e)
        {
            if (Access == GH_ParamAccess.tree) {
                return;
            }

            RecordAccessUndoEvent("Variable Access Change (Tree)");
            SetAccess(GH_ParamAccess.tree);
        }

        /// <summary>
        /// Switches between item and list access. Any other mode, such as tree, is reported and
        /// reset to item.
        /// </summary>
        void Menu_ListToggled(object sender, EventArgs e)
        {
            RecordAccessUndoEvent("Variable Access Toggle");
            switch (Access) {

                case GH_ParamAccess.item:
                    SetAccess(GH_ParamAccess.list);
                    break;

                case GH_ParamAccess.list:
                    SetAccess(GH_ParamAccess.item);
                    break;

                default:
                    Tracing.Assert(new Guid("{CD55F9F7-73D8-4707-9286-9BD475931A00}"), $"Script Variable Parameter has an invalid Access flag: {Access}");
                    SetAccess(GH_ParamAccess.item);
                    break;
            }
        }

#if WINFORMS // context menus are Windows Forms menus: only in the build on the older SDK's Windows Forms build
        void Menu_AppendHintItems(ToolStripDropDown menu)
        {
            var converters = Grasshopper1.GetConverters(GetScriptLanguageSpec());
            // Shows an empty placeholder when hints are hidden or the current language offers no
            // converters.
            if (!ShowHints || _converter == null || !converters.Any()) {
                menu.Items.Add(ConverterSelectorMenuItem.CreateEmpty());
                return;
            }

            var converterItem = new ConverterSelectorMenuItem(_converter, converters)
            {
                Image = AssemblyResources.GetImage("TypeHints_16x16")
            };
            converterItem.ConverterSelected += Menu_HintConverterSelected;

            menu.Items.Add(converterItem);
        }

        void Menu_HintConverterSelected(object sender, EventArgs e)
        {
            if (sender is ConverterSelectorMenuItem menu) {
                // Reselecting the same instance records no undo step.
                if (ReferenceEquals(_converter, menu.Converter)) {
                    return;
                }
                RecordConverterUndoEvent("Variable Hint Change");
                SetConverter(menu.Converter);
            }
        }
#endif

        /// <summary>
        /// Creates a standalone parameter from the current converter and PersistentData. It is
        /// placed 120 units to the left, then added to the document with an undo record and wired
        /// as a source.
        /// </summary>
        void Menu_ExtractClicked(object sender, EventArgs e)
        {
            var param = _converter.CreateParameter(PersistentData);

            param.CreateAttributes();
            // A new instance id, so the extracted copy does not share an id with any existing
            // object.
            param.NewInstanceGuid();
            param.Attributes.Selected = false;
            param.Attributes.Pivot = new PointF(Attributes.Pivot.X - 120, Attributes.Pivot.Y);
            param.Attributes.ExpireLayout();

            if (param.Attributes is GH_FloatingParamAttributes attr) {
                // Floating attributes need an explicit layout before first draw at the new pivot.
                attr.PerformLayout();
            }

            if (OnPingDocument() is not GH_Document ghd) {
                Tracing.Assert(new Guid("{D74F80C4-CA72-4dbd-8597-450D27098F55}"), "Document could not be located.");
                return;
            }

            // The undo record is created before AddObject, so one undo removes the extracted
            // parameter.
            ghd.UndoUtil.CreateAddObjectEvent("Script Param Extract", param);
            ghd.AddObject(param, false);
            AddSource(param);
            // Expires this parameter so it reads from the new source.
            this.ExpireSolution(true);
        }

        void Menu_PreviewToggled(object sender, EventArgs e)
        {
            RecordPreviewUndoEvent("Preview");
            SetHidden(!Hidden);
        }

        #endregion

        #region data properties exposed to script component

        /// <summary>
        /// Gets or sets the access mode of this parameter.
        /// </summary>
        ScriptParamAccess IScriptParameter.Access
        {
            get => (ScriptParamAccess)this.Access;
            set => this.Access = (GH_ParamAccess)value;
        }

        /// <summary>
        /// Gets or sets the the stored value converter.
        /// </summary>
        IParamValueConverter IScriptParameter.Converter
        {
            get => _converter;
            // Setting through the interface applies the converter but records no undo step and
            // expires no solution.
            set {
                SetConverterOrGoo(value);
                UpdateFromConverter();
                OnObjectChanged("hint_changed", value);
                UpdateScriptObject();
            }
        }

        /// <summary>
        /// Gets or sets the unique name of the script parameter.
        /// </summary>
        public string VariableName
        {
            get => NickName;
            // While Name still mirrors NickName, renaming the variable renames Name too. Example:
            // Name "x", NickName "x", set "y" gives both "y". With Name "Width" only NickName
            // changes.
            set {
                // Make the "name" magically match the VariableName, consistent with other nickname-holding Params.
                if (!HasPrettyName) {
                    Name = value;
                }
                NickName = value;
            }
        }

        /// <summary>
        /// Gets or sets an optional metadata name of the script parameter.
        /// </summary>
        public string PrettyName
        {
            get => Name;
            set => Name = value;
        }

        /// <summary>
        /// Gets or sets an optional metadata tool-tip string of the script parameter.
        /// </summary>
        public string ToolTip
        {
            get => _descriptionOverride;
            // A blank tooltip falls back to the converter description. Any other text overrides
            // Description.
            set {
                _descriptionOverride = value;
                if (string.IsNullOrWhiteSpace(_descriptionOverride)) {
                    UpdateFromConverter();
                }
                else {
                    this.Description = _descriptionOverride;
                }
            }
        }

        string _descriptionOverride = string.Empty;
        /// <summary>
        /// Never null: every assignment goes through SetConverterOrGoo, which falls back to Goo.
        /// </summary>
        IParamValueConverter _converter = Grasshopper1.GooConverter;
        Bitmap _icon;

        /// <summary>
        /// Creates a new Script parameter (output has the collector toggled off).
        /// </summary>
        RhinoCodePlatform.GH.ScriptParam IScriptParameter.CreateScriptParam()
        {
            ScriptParamAccess access = (ScriptParamAccess)Access;
            ScriptParamKind kind = _converter is FilePathConverter ? ScriptParamKind.PathString : ScriptParamKind.Default;
            bool isOutput = GH_ParamKind.output == Kind;
            var data = isOutput ? null : PersistentData;
            bool collection = !isOutput;
            return new GH_ScriptParam(VariableName, GetParamType(), PrettyName, Description, access, data, kind, false, collection, !Hidden, Optional, ExpandsItems);
        }

        #endregion

        #region additional properties

        /// <summary>
        /// True when Name differs from NickName. Null is treated as empty on both sides.
        /// </summary>
        public bool HasPrettyName => (Name ?? string.Empty) != (NickName ?? string.Empty);
        public bool HasToolTip => !string.IsNullOrWhiteSpace(_descriptionOverride);

        void SetConverterOrGoo(IParamValueConverter converter)
        {
            _converter = converter ?? Grasshopper1.GooConverter;
        }

        #endregion

        #region internals

        /// <summary>
        /// The target type follows access. Item gives the converter type, and list or tree wrap it
        /// through the list or tree converter. Any other access gives Any.
        /// </summary>
        ParamType GetParamType()
        {
            if (_converter is IParamValueConverter convert) {
                switch (Access) {
                    case GH_ParamAccess.item:
                        return convert.TargetType;
                    case GH_ParamAccess.list:
                        return ListConverter.GetTargetType(convert);
                    case GH_ParamAccess.tree:
                        return TreeConverter.GetTargetType(convert);
                }
            }
            return ParamType.Any;
        }

        /// <summary>
        /// Builds a replacement for a legacy script input. It keeps the instance id and sources so
        /// existing wires stay connected, and keeps the type hint when it resolves.
        /// </summary>
        public static ScriptVariableParam FromLegacyInput(Param_ScriptVariable legacy)
        {
            var param = new ScriptVariableParam(legacy.NickName)
            {
                Access = legacy.Access,
                AllowTreeAccess = legacy.AllowTreeAccess,
                ShowHints = legacy.ShowHints,
            };

            var hint = legacy.TypeHint;
            if (hint != null) {
                param.SetConverterOrGoo(Grasshopper1.GetConverter(hint.HintID));
            }

            param.NewInstanceGuid(legacy.InstanceGuid);
            foreach (var source in legacy.Sources) {
                param.AddSource(source);
            }
            // Applied last so the description and icon reflect the hint copied above.
            param.UpdateFromConverter();
            return param;
        }

        /// <summary>
        /// Outputs keep their id and access. No sources or hints are copied.
        /// </summary>
        public static ScriptVariableParam FromLegacyOutput(Param_GenericObject legacy) {
            var param = new ScriptVariableParam(legacy.NickName)
            {
                Access = legacy.Access,
            };

            param.NewInstanceGuid(legacy.InstanceGuid);
            return param;
        }

        /// <summary>
        /// Use for properties & data.
        /// </summary>
        void RecordVariableNameUndoEvent(string name)
        {
            var doc = OnPingDocument();
            if (doc == null) return;

            doc.UndoUtil.RecordEvent(new GH_UndoRecord(name, new VariableNameUndoAction(this)));
        }

        /// <summary>
        /// Use for properties & data.
        /// </summary>
        void RecordPrettyNameUndoEvent(string name)
        {
            var doc = OnPingDocument();
            if (doc == null) return;

            doc.UndoUtil.RecordEvent(new GH_UndoRecord(name, new PrettyNameUndoAction(this)));
        }

        /// <summary>
        /// Use for properties & data.
        /// </summary>
        void RecordTooltipUndoEvent(string name)
        {
            var doc = OnPingDocument();
            if (doc == null) return;

            doc.UndoUtil.RecordEvent(new GH_UndoRecord(name, new TooltipUndoAction(this)));
        }

        /// <summary>
        /// Use for properties & data.
        /// </summary>
        void RecordOptionalUndoEvent(string name)
        {
            var doc = OnPingDocument();
            if (doc == null) return;

            doc.UndoUtil.RecordEvent(new GH_UndoRecord(name, new OptionalUndoAction(this)));
        }

        /// <summary>
        /// Use for properties & data.
        /// </summary>
        void RecordExpandsItemsUndoEvent(string name)
        {
            var doc = OnPingDocument();
            if (doc == null) return;

            doc.UndoUtil.RecordEvent(new GH_UndoRecord(name, new ExpandsItemsUndoAction(this)));
        }

        /// <summary>
        /// Use for properties & data.
        /// </summary>
        void RecordAccessUndoEvent(string name)
        {
            var doc = OnPingDocument();
            if (doc == null) return;

            doc.UndoUtil.RecordEvent(new GH_UndoRecord(name, new AccessUndoAction(this)));
        }

        /// <summary>
        /// Use for properties & data.
        /// </summary>
        void RecordConverterUndoEvent(string name)
        {
            var doc = OnPingDocument();
            if (doc == null) return;

            doc.UndoUtil.RecordEvent(new GH_UndoRecord(name, new ConverterUndoAction(this)));
        }

        /// <summary>
        /// Use for visual-editing.
        /// </summary>
        void RecordPreviewUndoEvent(string name)
        {
            var doc = OnPingDocument();
            if (doc == null) return;

            doc.UndoUtil.RecordPreviewEvent(name, this);
        }

        /// <summary>
        /// Stores one value. Undo and redo share one body that swaps the stored value with the live
        /// one, so applying it again reverses the previous apply.
        /// </summary>
        abstract class StateUndoAction<TState> : GH_ObjectUndoAction
        {
            protected TState m_state;

            protected StateUndoAction(Guid object_id) : base(object_id) { }

            protected abstract void UpdateScriptVariableParam(ScriptVariableParam scriptParam);
            protected sealed override void Object_Redo(GH_Document doc, IGH_DocumentObject obj)
            {
                // The target object is looked up by id. Anything that is not a script variable
                // parameter is ignored.
                if (obj is not ScriptVariableParam scriptParam) {
                    return;
                }

                UpdateScriptVariableParam(scriptParam);
            }

            protected sealed override void Object_Undo(GH_Document doc, IGH_DocumentObject obj)
            {
                if (obj is not ScriptVariableParam scriptParam) {
                    return;
                }

                UpdateScriptVariableParam(scriptParam);
            }
        }

        sealed class VariableNameUndoAction : StateUndoAction<string>
        {
            public VariableNameUndoAction(ScriptVariableParam scriptParam)
                : base(scriptParam.InstanceGuid)
            {
                m_state = scriptParam.VariableName;
            }

            protected override void UpdateScriptVariableParam(ScriptVariableParam scriptParam)
            {
                var name = scriptParam.VariableName;
                scriptParam.SetVariableName(m_state);
                m_state = name;
            }
        }

        sealed class PrettyNameUndoAction : StateUndoAction<string>
        {
            public PrettyNameUndoAction(ScriptVariableParam scriptParam)
                : base(scriptParam.InstanceGuid)
            {
                m_state = scriptParam.PrettyName;
            }

            protected override void UpdateScriptVariableParam(ScriptVariableParam scriptParam)
            {
                var name = scriptParam.PrettyName;
                scriptParam.SetPrettyName(m_state);
                m_state = name;
            }
        }

        sealed class TooltipUndoAction : StateUndoAction<string>
        {
            public TooltipUndoAction(ScriptVariableParam scriptParam)
                : base(scriptParam.InstanceGuid)
            {
                m_state = scriptParam.ToolTip;
            }

            protected override void UpdateScriptVariableParam(ScriptVariableParam scriptParam)
            {
                var name = scriptParam.ToolTip;
                scriptParam.SetTooltip(m_state);
                m_state = name;
            }
        }

        sealed class OptionalUndoAction : StateUndoAction<bool>
        {
            public OptionalUndoAction(ScriptVariableParam scriptParam)
                : base(scriptParam.InstanceGuid)
            {
                m_state = scriptParam.Optional;
            }


            protected override void UpdateScriptVariableParam(ScriptVariableParam scriptParam)
            {
                var state = scriptParam.Optional;
                scriptParam.SetOptional(m_state);
                m_state = state;
            }
        }

        sealed class ExpandsItemsUndoAction : StateUndoAction<bool>
        {
            public ExpandsItemsUndoAction(ScriptVariableParam scriptParam)
                : base(scriptParam.InstanceGuid)
            {
                m_state = scriptParam.ExpandsItems;
            }


            protected override void UpdateScriptVariableParam(ScriptVariableParam scriptParam)
            {
                var state = scriptParam.ExpandsItems;
                scriptParam.SetExpandsItems(m_state);
                m_state = state;
            }
        }

        /// <summary>
        /// Same swap pattern as StateUndoAction, applied to Access.
        /// </summary>
        sealed class AccessUndoAction : GH_ObjectUndoAction
        {
            GH_ParamAccess _accessState;
            public AccessUndoAction(ScriptVariableParam scriptParam)
                : base(scriptParam.InstanceGuid)
            {
                _accessState = scriptParam.Access;
            }

            protected override void Object_Redo(GH_Document doc, IGH_DocumentObject obj)
            {
                if (obj is not ScriptVariableParam scriptParam) {
                    return;
                }

                UpdateScript(scriptParam);
            }

            protected override void Object_Undo(GH_Document doc, IGH_DocumentObject obj)
            {
                if (obj is not ScriptVariableParam scriptParam) {
                    return;
                }

                UpdateScript(scriptParam);
            }

            void UpdateScript(ScriptVariableParam scriptParam)
            {
                var access = scriptParam.Access;
                scriptParam.SetAccess(_accessState);
                _accessState = access;
            }
        }

        /// <summary>
        /// Same swap pattern, applied to the converter instance itself.
        /// </summary>
        sealed class ConverterUndoAction : GH_ObjectUndoAction
        {
            IParamValueConverter _converterState;
            public ConverterUndoAction(ScriptVariableParam scriptParam)
                : base(scriptParam.InstanceGuid)
            {
                _converterState = scriptParam._converter;
            }

            protected override void Object_Redo(GH_Document doc, IGH_DocumentObject obj)
            {
                if (obj is not ScriptVariableParam scriptParam) {
                    return;
                }

                UpdateScript(scriptParam);
            }

            protected override void Object_Undo(GH_Document doc, IGH_DocumentObject obj)
            {
                if (obj is not ScriptVariableParam scriptParam) {
                    return;
                }

                UpdateScript(scriptParam);
            }

            void UpdateScript(ScriptVariableParam scriptParam)
            {
                var converter = scriptParam._converter;
                scriptParam.SetConverter(_converterState);
                _converterState = converter;
            }
        }

        #endregion

        #region state seters

        protected override Bitmap Icon { get => _icon; }

        /// <summary>
        /// Validation runs after the rename so runtime messages match the new name.
        /// UpdateScriptObject passes the change to the owning script.
        /// </summary>
        void SetVariableName(string name)
        {
            VariableName = name;
            ValidateVariableName();

            OnObjectChanged(GH_ObjectEventType.Custom, VariableName);
            Attributes?.GetTopLevel?.ExpireLayout();
            Instances.RedrawCanvas();

            UpdateScriptObject();
        }


        void SetPrettyName(string name)
        {
            PrettyName = name;

            OnObjectChanged(GH_ObjectEventType.Custom, PrettyName);
            Attributes?.GetTopLevel?.ExpireLayout();
            Instances.RedrawCanvas();

            UpdateScriptObject();
        }

        void SetTooltip(string tooltip)
        {
            ToolTip = tooltip;

            OnObjectChanged(GH_ObjectEventType.Custom, ToolTip);
            Attributes?.GetTopLevel?.ExpireLayout();
            Instances.RedrawCanvas();

            UpdateScriptObject();
        }

        void SetOptional(bool optional)
        {
            Optional = optional;
            OnObjectChanged("optional_changed", Optional);
            Attributes?.GetTopLevel?.ExpireLayout();
            Instances.RedrawCanvas();

            UpdateScriptObject();
            ExpireSolution(true);
        }

        void SetExpandsItems(bool expands)
        {
            ExpandsItems = expands;

            OnObjectChanged("expands_changed", ExpandsItems);
            Attributes?.GetTopLevel?.ExpireLayout();
            Instances.RedrawCanvas();

            UpdateScriptObject();
            // Uses the local ExpireSolution, which expires the owning component for outputs.
            ExpireSolution();
        }

        void SetAccess(GH_ParamAccess access)
        {
            Access = access;
            OnObjectChanged(GH_ObjectEventType.Access);

            UpdateScriptObject();
            // Expires only this parameter, even for outputs.
            ExpireSolution(true);
        }

        void SetConverter(IParamValueConverter converter)
        {
            SetConverterOrGoo(converter);
            UpdateFromConverter();
            OnObjectChanged("hint_changed", converter);

            UpdateScriptObject();
            ExpireSolution();
        }

        void SetHidden(bool hidden)
        {
            // Changes the preview only, so no solution is expired.
            Hidden = hidden;
            OnObjectChanged(GH_ObjectEventType.Hidden);
            ExpirePreview(false);
            Instances.RedrawAll();
        }

        void SetIcon(Bitmap bitmap)
        {
            // Null bitmaps are ignored, so the current icon stays when a resource is not found.
            if (bitmap == null) {
                return;
            }
            _icon = bitmap;
            // Clears the cached icon so the new bitmap is drawn.
            DestroyIconCache();

            OnObjectChanged(GH_ObjectEventType.Icon);
        }

        #endregion

        #region Converter functions

        void UpdateFromConverter()
        {
            // The generic script icon is set first and replaced below when the converter has its
            // own icon.
            SetIcon(AssemblyResources.GetBitmap(GetType().Assembly, "Param_Script_24x24"));

            if (_converter == null) {
                if (!HasToolTip) Description = "Contains a collection of script-friendly data";
                return;
            }

            // A user tooltip always wins over the converter description.
            if (!HasToolTip) {
                Description = _converter.Description;
            }

            if (ConverterSelectorMenuItem.TryGetConverterIcon(_converter, out Bitmap converterIcon)) {
                SetIcon(converterIcon);
            }
        }

        /// <summary>
        /// Updates the converter to use based on the spec and attaches a description based on what the converter says.
        /// </summary>
        /// <param name="spec"></param>
        public void UpdateConverter(LanguageSpec spec)
        {
            spec = spec ?? LanguageSpec.Any;
            var newConverters = Grasshopper1.GetConverters(spec);

            var prevConverter = _converter;
            if (prevConverter is not null) {

                // Do not update if we're using FilePath specialization.
                if (prevConverter.Id != FilePathConverter.Identity) {
                    var newConverter = newConverters.FirstOrDefault(hint => hint.Id == prevConverter.Id);
                    if (newConverter != null) {
                        SetConverterOrGoo(newConverter);
                    }
                }
            }


            // These branches test the converter held before any swap above. Python gets its
            // configured dynamic converter for Goo and its own float and string converters.
            if (LanguageSpec.Python.Matches(spec)) {
                if (prevConverter is GooConverter) {
                    SetConverterOrGoo(Grasshopper1.GetConfiguredPythonConverter());
                }
                else if (prevConverter.TargetType.Type == typeof(double)) {
                    SetConverterOrGoo(Grasshopper1.PythonFloatConverter);
                }
                else if (prevConverter.TargetType.Type == typeof(string) && prevConverter.Id != FilePathConverter.Identity) {
                    SetConverterOrGoo(Grasshopper1.PythonStringConverter);
                }
            }
            else if (LanguageSpec.CSharp.Matches(spec)) {
                // Python dynamic hints have no C# meaning and fall back to Goo. Doubles and
                // strings map to the C# converters.
                if (prevConverter is PythonDynamicConverter) {
                    SetConverterOrGoo(Grasshopper1.GooConverter);
                }
                else if (prevConverter.TargetType.Type == typeof(double)) {
                    SetConverterOrGoo(Grasshopper1.DoubleConverter);
                }
                else if (prevConverter.TargetType.Type == typeof(string) && prevConverter.Id != FilePathConverter.Identity) {
                    SetConverterOrGoo(Grasshopper1.StringConverter);
                }
            }
            else {
                if (_converter == null) {
                    SetConverterOrGoo(Grasshopper1.GooConverter);
                }
            }

            UpdateFromConverter();
        }

        /// <summary>
        /// Updates the converter to use based on the spec and attaches a description based on what the converter says.
        /// <para>This function uses the <see cref="ParamType"/> to attempt to find a suitable converter.</para>
        /// </summary>
        /// <param name="spec"></param>
        /// <param name="paramType"></param>
        public void UpdateConverter(LanguageSpec spec, ParamType paramType)
        {
            var prevConverter = _converter;

            if (Grasshopper1.TryGetConverter(spec, paramType.Type, out var converter)) {
                // A file path hint is replaced only by a converter with a concrete target type
                // that differs from its own.
                if (prevConverter is not FilePathConverter || (converter.TargetType != ParamType.Any && converter.TargetType != prevConverter.TargetType)) {
                    SetConverterOrGoo(converter);
                };
            }
            else if (paramType != ParamType.Any) {
                SetConverterOrGoo(new CastConverter(paramType));
            }
            else { 
                SetConverterOrGoo(null);
            }
            UpdateFromConverter();
        }

        /// <summary>
        /// Name validation clears all runtime messages, so it must run before the missing-hint
        /// error is added. Otherwise that error would be wiped.
        /// </summary>
        protected override void OnVolatileDataCollected()
        {
            base.OnVolatileDataCollected();
            ValidateVariableName();

            // Update file converter whenever it's able to know the component's/document's location.
            if (_converter is FilePathConverter && OnPingDocument() is { } doc) {
                if(Grasshopper1.TryGetDocumentUri(doc, out var docUri)) {
                    SetConverterOrGoo(new FilePathConverter(docUri));
                };
            }

            // Add any converter errors as parameter runtime errors
            if (_converter is MissingConverter missing) {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, missing.MissingMessage);
            }
        }

        /// <summary>
        /// Sends the parameter changes to the owning script object, if the parameter belongs to
        /// one.
        /// </summary>
        void UpdateScriptObject()
        {
            if (Attributes?.GetTopLevel?.DocObject is IScriptObject scriptObj) {
                scriptObj.ParamsApply();
            }
        }

        #endregion

        #region state validation

        /// <summary>
        /// Replaces all runtime messages with naming problems for the current language. Nothing is
        /// checked while the language is Any or not installed.
        /// </summary>
        void ValidateVariableName()
        {
            ClearRuntimeMessages();

            var lspec = GetScriptLanguageSpec();
            if (lspec != LanguageSpec.Any) {
                var lang = RhinoCode.Languages.QueryLatest(lspec);
                if (lang is not null) {
                    var desc = GetParamRepr();
                    var shouldAdd = false;
                    var level = GH_RuntimeMessageLevel.Error;

                    var msg = new StringBuilder();
                    msg.Append(Kind == GH_ParamKind.input ? "Input" : "Output");

                    // Keywords are checked first. Python reports a warning, because a keyword name
                    // may still run or shadow a builtin. Other languages report an error.
                    if (lang.Support.Syntax.Keywords.Contains(VariableName)) {
                        shouldAdd = true;
                        msg.Append(" parameter \"");
                        msg.Append(desc);
                        msg.Append('"');

                        if (LanguageSpec.Python.Matches(lspec)) {
                            level = GH_RuntimeMessageLevel.Warning;
                            msg.Append(" is using reserved keyword ");
                            msg.Append('"');
                            msg.Append(VariableName);
                            msg.Append('"');
                            msg.AppendLine(" as variable name.");
                            msg.Append(" Script either fails to run or might override a builtin function.");
                        }
                        else {
                            msg.Append(" can not use reserved keyword ");
                            msg.Append('"');
                            msg.Append(VariableName);
                            msg.Append('"');
                            msg.Append(" as variable name.");
                        }
                    }
                    else if (!lang.Support.Syntax.IsValidParam(VariableName)) {
                        shouldAdd = true;
                        msg.Append(" parameter name \"");
                        msg.Append(VariableName);
                        msg.Append("\" is invalid identifier");
                    }

                    if (shouldAdd) {
                        this.AddRuntimeMessage(level, msg.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// A missing hint counts as an error even before data collection adds its runtime message.
        /// </summary>
        public bool HasErrors => this.RuntimeMessages(GH_RuntimeMessageLevel.Error).Any() || _converter is MissingConverter;

        /// <summary>
        /// Example: Name "Width" with variable name "w" gives "Width (w)". Without a human-readable
        /// name it gives just "w".
        /// </summary>
        string GetParamRepr()
        {
            string repr = VariableName;
            if (HasPrettyName) {
                repr = PrettyName + " (" + VariableName + ")";
            }

            return repr;
        }

        #endregion

        #region component functions

        public override string InstanceDescription
        {
            get
            {
                if (_converter is GooConverter) {
                    return base.InstanceDescription;
                }

                // The hint name is shown above the base description for every converter except
                // Goo.
                return $"{{Type Hint: {_converter.Id.Name}}}" + System.Environment.NewLine + base.InstanceDescription;
            }
        }

        public override string NickName { get => base.NickName; set => base.NickName = value; }
        public override string Name { get => base.Name; set => base.Name = value; }

        public bool AllowTreeAccess { get; set; }

        public bool ExpandsItems { get; set; } = true;

        #endregion

        #region component expiration

        /// <summary>
        /// An output expires its owning component. An input expires only itself.
        /// </summary>
        void ExpireSolution()
        {
            if (this.Kind == GH_ParamKind.output) {
                this.Attributes?.GetTopLevel?.DocObject?.ExpireSolution(true);
            }
            else {
                this.ExpireSolution(true);
            }
        }

        /// <summary>
        /// Returns Any when the parameter is not attached to a script object or that object has no
        /// language.
        /// </summary>
        LanguageSpec GetScriptLanguageSpec()
        {
            LanguageSpec lspec = LanguageSpec.Any;
            if (Attributes?.GetTopLevel?.DocObject is IScriptObject scriptObj) {
                if (scriptObj.LanguageSpec is LanguageSpec spec) {
                    lspec = spec;
                }
            }
            return lspec;
        }
        #endregion

        #region properties

        public bool ShowHints { get; set; } = true;

        #endregion
    }

}
