/*
 * Provides the property editor for a Grasshopper script component in a project: exclude flag,
 * icon, name, nickname, description, subcategory and exposure level. The constructor fills the
 * controls from the component and offers subcategories gathered from the scripts in the project's
 * libraries. Validation results from the name and nickname boxes feed OnCommandEdited, which sets
 * the context Result. ApplyEdits copies every value back, maps the exposure dropdown key to a
 * ScriptExposure, forces Hidden when the enabled exclude box is checked, and then calls OnEdited.
 * It does nothing when the extension is not among the Grasshopper script registry extensions.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Controls;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH1;
using RhinoCodePlatform.Projects;
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Runtime.Code;
using Rhino.UI;
using EtoCommand = Eto.Forms.Command;
using GH_IO.Serialization;
using RhinoCodePlatform.Projects.UI;

#pragma warning disable EH3007

namespace RhinoCodePlatform.PriviZa.Projects.Editors;

internal sealed class ComponentEditContext : BaseEditContext<PriviZaComponentEditable>
{
    private readonly TableLayout _layout;
    private readonly CheckBox _exclude;
    private readonly SVGSelector _svgSelector;
    private readonly NameBox _nameBox;
    private readonly NickNameBox _nickNameBox;
    private readonly DescriptionBox _descriptionBox;
    private readonly SubCategoryBox _subcategoryBox;
    private readonly DropDown _exposureSelector;
    /// <summary>
    /// True when the extension is not among the Grasshopper script registry extensions. It is set
    /// once in the constructor and makes ApplyEdits return early.
    /// </summary>
    private readonly bool _unsupported;

    public override Control GetWidget() => _layout;

    public override void ApplyEdits()
    {
        // Only the extension check stops the write; the text is copied whatever the validation
        // Result of the boxes is.
        if(_unsupported) return;
        m_code.Title = _nameBox.Text;
        m_code.Nickname = _nickNameBox.Text;
        m_code.Description = _descriptionBox.Text;
        m_code.SubCategory = _subcategoryBox.Text;
            
        // "Level1", or no selection, maps to One, because no case below matches it.
        ScriptExposure exposure = ScriptExposure.One;
        switch (_exposureSelector.SelectedKey)
        {
            case "Level2":
                exposure = ScriptExposure.Two;
                break;
            case "Level3":
                exposure = ScriptExposure.Three;
                break;
            case "Level4":
                exposure = ScriptExposure.Four;
                break;
            case "Legacy":
                exposure = ScriptExposure.Legacy;
                break;
        }
        // An enabled, checked exclude box replaces the chosen level with Hidden. Here exclusion is
        // stored through the exposure; IsExcluded is not assigned.
        if (_exclude.Enabled)
        {
            if (_exclude.Checked == true)
            {
                exposure = ScriptExposure.Hidden;
            }
        }
        m_code.ScriptExposure = exposure;
        m_code.Image = _svgSelector.Svgs;
        m_code.OnEdited();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _layout.Dispose();
        }
        base.Dispose(disposing);
    }

    private void OnExcludeChanged(object sender, EventArgs e) => SetExcludeState();
    private void SetExcludeState()
    {
        // An indeterminate (null) Checked state counts as not excluded.
        bool excluded = _exclude.Checked == true;
        _svgSelector.Enabled = !excluded;
        _nameBox.Enabled = !excluded;
        _nickNameBox.Enabled = !excluded;
        _descriptionBox.Enabled = !excluded;
        _subcategoryBox.Enabled = !excluded;
        _exposureSelector.Enabled = !excluded;
        // Excluding resets the disabled dropdown to Level1. The second check also picks Level1
        // when the dropdown is enabled but has nothing selected, for example after a Hidden
        // exposure.
        if (excluded)
        {
            _exposureSelector.SelectedKey = "Level1";
        }
        if (_exposureSelector.Enabled && _exposureSelector.SelectedIndex < 0)
        {
            _exposureSelector.SelectedKey = "Level1";
        }
    }

    public ComponentEditContext(EditorIdentity id, PriviZaProject project, PriviZaProjectCode code, EditorTheme theme)
        : base(id, project, (PriviZaComponentEditable)code, theme)
    {
        _nameBox = new NameBox(m_code) { Dock = DockStyle.Fill };
        _nickNameBox = new NickNameBox(m_code) { Dock = DockStyle.Fill };
        _descriptionBox = new DescriptionBox(m_code) { Dock = DockStyle.Fill };
        // The subcategory choices come from every script in every library of the project.
        _subcategoryBox = new SubCategoryBox(m_code, project.Libraries.SelectMany(libs => libs.GetScripts())) { Dock = DockStyle.Fill };
        _exposureSelector = new DropDown {Dock = DockStyle.Fill};
        // The keys Level1 to Level4 and Legacy must match the strings in ApplyEdits and in the
        // constructor's switch below.
        _exposureSelector.Items.Add(Localization.LocalizeString("Level 1", 102), "Level1");
        _exposureSelector.Items.Add(Localization.LocalizeString("Level 2", 103), "Level2");
        _exposureSelector.Items.Add(Localization.LocalizeString("Level 3", 104), "Level3");
        _exposureSelector.Items.Add(Localization.LocalizeString("Level 4", 105), "Level4");
        _exposureSelector.Items.Add(Localization.LocalizeString("Legacy", 106), "Legacy");
        _layout = new TableLayout
        {
            Padding = Padding.Empty,
            Spacing = new Size(2, 2),
            Rows =
            {
                new TableRow( new ExcludePanel(m_code, out _exclude), new TableCell(null, true) ),
                new TableRow(new BoldLabel { Text = Localization.LocalizeString("Icon", 109) }, new TableCell(null, true)),
                new TableRow( new SVGSelector(out _svgSelector) { Height = 200, ForegroundColor = Theme.Theme.ForegroundColor }),
                new TableRow(new BoldLabel { Text = Localization.LocalizeString("Name", 108) }, new TableCell(null, true)),
                _nameBox,
                new TableRow(new BoldLabel{Text = Localization.LocalizeString("Nickname", 112) }, new TableCell(null, true)),
                _nickNameBox,
                new TableRow(new BoldLabel {Text = Localization.LocalizeString("Description", 82) }, new TableCell(null, true)),
                _descriptionBox,
                new TableRow(new BoldLabel {Text = Localization.LocalizeString("Subcategory", 113)}, new TableCell(null, true)),
                _subcategoryBox,
                new TableRow( new BoldLabel {Text = Localization.LocalizeString("Exposure", 114)}, new TableCell(null, true)),
                _exposureSelector,
                null
            }
        };
        // Unsupported extensions disable every input and fill them with the current values for
        // display only.
        _unsupported = !CodeFileExtensions.GrasshopperScriptRegistryExtensions.Contains(code.Extension);
        if (_unsupported)
        {
            _nameBox.Enabled = _nickNameBox.Enabled = _descriptionBox.Enabled = _subcategoryBox.Enabled = _exposureSelector.Enabled = _svgSelector.Enabled = false;
            _nameBox.Text = code.Title;
            _nickNameBox.Text = m_code.Nickname;
            _descriptionBox.Text = m_code.Description;
            _subcategoryBox.Text = m_code.SubCategory;
            // Sets the dropdown's text to the enum name instead of selecting a key, for read-only
            // display.
            _exposureSelector.Text = m_code.ScriptExposure.ToString();
        }
        // Only the name and nickname report validation; the description and subcategory boxes
        // validate nothing.
        _nameBox.ResultChanged += OnCommandEdited;
        _nickNameBox.ResultChanged += OnCommandEdited;
        _svgSelector.Svgs = m_code.Image;
        // An excluded component keeps no exposure selection. Otherwise the current exposure is
        // preselected, and an exposure with no matching key, such as Hidden, leaves no selection.
        if (m_code.IsExcluded)
        {
            _exclude.Checked = true;
        }
        else
        {
            switch (m_code.ScriptExposure)
            {
                case ScriptExposure.One:
                    _exposureSelector.SelectedKey = "Level1";
                    break;
                case ScriptExposure.Two:
                    _exposureSelector.SelectedKey = "Level2";
                    break;
                case ScriptExposure.Three:
                    _exposureSelector.SelectedKey = "Level3";
                    break;
                case ScriptExposure.Four:
                    _exposureSelector.SelectedKey = "Level4";
                    break;
                case ScriptExposure.Legacy:
                    _exposureSelector.SelectedKey = "Legacy";
                    break;
            }
            _exclude.Checked = false;
        }
    }

    private void OnCommandEdited(object sender, EventArgs args)
    {
        // A name error takes precedence over a nickname error, and that message becomes the
        // context Result; if both pass, Result is Ok.
        if (_nameBox.Result.Success)
        {
            if (_nickNameBox.Result.Success)
            {
                Result = Result.Ok;
            }
            else
            {
                Result = Result.Fail(_nickNameBox.Result.Message);
            }
        }
        else
        {
            Result = Result.Fail(_nameBox.Result.Message);
        }
        OnEdited();
    }

    private sealed class NameBox : ValidatedTextBox
    {
        public NameBox(PriviZaComponentEditable component )
        {
            Text = component.Title;
            ToolTip = Localization.LocalizeString("Enter script component name", 24);
        }

        /// <summary>
        /// Failure is reported by throwing; null or empty text is the only rejected case.
        /// </summary>
        public override void Validate()
        {
            if (string.IsNullOrEmpty(Text))
                throw new Exception(Localization.LocalizeString("Component name is required", 25));
        }
    }
    private sealed class NickNameBox : ValidatedTextBox
    {
        public NickNameBox(PriviZaComponentEditable component)
        {
            Text = component.Nickname;
            ToolTip = Localization.LocalizeString("Enter script component nickname", 26);
        }

        /// <summary>
        /// Rejects only null or empty nicknames; it does not check length or uniqueness.
        /// </summary>
        public override void Validate()
        {
            if (string.IsNullOrEmpty(Text))
                throw new Exception(Localization.LocalizeString("Component nickname is required", 27));
        }
    }
    private sealed class DescriptionBox : ValidatedTextBox
    {
        public DescriptionBox(PriviZaComponentEditable component)
        {
            Text = component.Description;
            ToolTip = Localization.LocalizeString("Enter script component description", 28);
            Height = 50;
        }
        public override void Validate()
        {
        }
    }
    private sealed class SubCategoryBox : ValidatedComboBox
    {
        public SubCategoryBox(PriviZaComponentEditable component, IEnumerable<IScriptArchive> scripts)
        {
            // Combine current subcategory with the ones from the project.
            var subcategories = new HashSet<string>
            {
                component.SubCategory
            };

            // If reading the scripts throws, the error is logged and the subcategories gathered so
            // far are still offered.
            try
            {
                foreach (IScriptArchive script in scripts)
                {
                    subcategories.Add(script.SubCategory);
                }
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error reading available sub-categories | {e}");
            }

            Items.AddRange(subcategories.Select(sc => new ListItem { Text = sc }));
            // Selects the first item the set yields when it is listed.
            SelectedIndex = 0;
            ToolTip = Localization.LocalizeString("Enter script component sub-category", 29);
        }

        protected override void Validate()
        {
        }
    }
}
