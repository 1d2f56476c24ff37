/*
 * Builds a dialog section where the user picks a package source and types package specifiers, then
 * turns that text into PackageSpec values. The source drop-down drives everything: changing it
 * clears the text, shows the Browse button only for DLL references, repoints the text box's
 * environs used for validation, and raises PackageSourceChanged. QueryPackageSpecs reads the same
 * selection to choose between assembly paths, NuGet specs or the language's own environs. Text
 * edits copy the text box result into this box and call OnEdited, and Escape in the text box is
 * passed on through Escaped.
 */
using System.Linq;
using RhinoCodeEditor.Controls;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using Eto.Forms;

namespace RhinoCodeEditor.Editor.Controls;

internal sealed class PackageSpecBox : ValidatedTableLayout
{
    readonly Label _packageSpecsLabel;
    readonly DropDown _sourceSelector;
    readonly TableLayout _packageSpecLayout;
    readonly SpecTextBox _packageSpecsText;
    readonly Button _dllBrowseButton;

    readonly ILanguage _language;
    /// <summary>
    /// C# and Visual Basic count as Roslyn; for them the "nuget" entry does not count as an
    /// override.
    /// </summary>
    readonly bool _isRoslyn;

    readonly IStorageFilter[] _dllSelectFilters = [new StorageExtensionFilter("Assembly File (*.dll)", "dll")];

    public event EventHandler<KeyEventArgs> Escaped;

    #region Specifier Properties

    public event EventHandler PackageSourceChanged;

    /// <summary>
    /// Example: for a Roslyn language with "nuget" selected this is false, so queries go through
    /// the language's own environs.
    /// </summary>
    public bool IsNuGetSourceOverride =>
        _isRoslyn is false && _sourceSelector.SelectedKey is "nuget";

    public bool IsAssemblySource =>
        _sourceSelector.SelectedKey is "assembly";

    #endregion

    public PackageSpecBox(ILanguage language)
    {
        _packageSpecsLabel = new Label
        {
            Style = "dialogs.leftLabel",
            Text = Localization.LocalizeString("Specify Package(s)", 510)
        };

        _sourceSelector = new DropDown();
        _sourceSelector.Items.Add(new ListItem { Text = NuGetEnvirons.User.Id, Key = "nuget" });
        _sourceSelector.Items.Add(new ListItem { Text = Localization.LocalizeString("DLL Reference", 520), Key = "assembly" });
        _sourceSelector.SelectedIndex = 0;

        _dllBrowseButton = new Button
        {
            Text = Localization.LocalizeString("Browse", 642),
            Style = "dialogs.button",
            Height = 25,
            Visible = false
        };

        _language = language;
        _isRoslyn = LanguageSpec.CSharp.Matches(language.Id) ||
            LanguageSpec.VisualBasic.Matches(language.Id);

        // The exact type is compared, so any other environs type, including a subclass, adds its
        // own entry first and selects it.
        if (_language.Environs.GetType() != typeof(NuGetEnvirons))
        {
            // Its key is the language family, which matches neither "nuget" nor "assembly", so
            // both source flags are false and the language environs are used.
            _sourceSelector.Items.Insert(0, new ListItem
            {
                Text = _language.Environs.Id,
                Key = ((RegistrySpec)language.Id).Taxon.Family
            });

            _sourceSelector.SelectedIndex = 0;
        }

        _packageSpecsText = new SpecTextBox(language.Environs);

        Style = "dialogs.tableLayout";
        Rows.Add(new TableLayout
        {
            Style = "dialogs.tableLayout",
            Rows =
            {
                new TableRow
                {
                    Cells =
                    {
                        _packageSpecsLabel,
                        new Label
                        {
                            Text = Localization.LocalizeString("Package Source", 532),
                            Style = "dialogs.rightLabel",
                            Font = Eto.Drawing.SystemFonts.Default()
                        },
                        _sourceSelector
                    }
                }
            }
        });

        _packageSpecLayout = new TableLayout
        {
            Rows =
            {
                new TableRow
                {
                    Cells =
                    {
                        new TableCell
                        {
                            ScaleWidth = true,
                            Control = _packageSpecsText
                        },
                        _dllBrowseButton
                    }
                }
            }
        };

        Rows.Add(_packageSpecLayout);

        _sourceSelector.SelectedKeyChanged += (_, _) =>
        {
            // A 5-pixel horizontal gap separates the text box from the visible Browse button;
            // other sources need no gap.
            _packageSpecLayout.Spacing = IsAssemblySource ? new Eto.Drawing.Size(5, 0) : Eto.Drawing.Size.Empty;
            _packageSpecsText.Text = string.Empty;
            _dllBrowseButton.Visible = this.IsAssemblySource;
            // Assembly paths get no environs, so SpecTextBox skips validation for them.
            if (IsAssemblySource)
                _packageSpecsText.Environs = null;
            else
                _packageSpecsText.Environs = IsNuGetSourceOverride ? NuGetEnvirons.User : _language.Environs;

            PackageSourceChanged?.Invoke(this, new EventArgs());
        };

        _packageSpecsText.Edited += (e) =>
        {
            // The text box's validation result becomes this box's result before listeners are
            // notified.
            Result = e.Result;
            OnEdited();
        };

        _packageSpecsText.KeyDown += (_, e) =>
        {
            if (e.Key == Keys.Escape)
                Escaped?.Invoke(this, e);
        };

        _dllBrowseButton.Click += (_, _) =>
        {
            // With no local storage site the click does nothing.
            if (RhinoCode.StorageSites.LocalSite<Form>() is { } localSite)
            {
                try
                {
                    // The DLL filter is offered first, then platform filters, then a match-any
                    // filter.
                    IEnumerable<IStorageFilter> filters =
                        _dllSelectFilters.Concat(RhinoCode.Platforms.StorageFilters).Append(StorageExtensionFilter.Any);

                    using IStorageSiteContext siteContext =
                        localSite.Open((RhinoEtoApp.MainWindow as Form)!, StorageSiteTheme.Empty);

                    IStorage storage = siteContext.Load(
                        filters,
                        Localization.LocalizeString("Select Assembly File", 643));

                    // A null storage leaves the text unchanged.
                    if (storage != null)
                        _packageSpecsText.Text = storage.Uri.ToPath();
                }
                catch (Exception ex)
                {
                    // Failures are logged and reported as a failed result through OnEdited instead
                    // of propagating out of the click handler.
                    RhinoCode.Logger.Error(string.Format(
                        Localization.LocalizeString("Error opening assembly file | {0}", 644), ex));

                    Result = Result.Fail(string.Format(
                        Localization.LocalizeString("Error opening file", 645)));
                    OnEdited();
                }
            }
        };
    }

    public IEnumerable<PackageSpec> QueryPackageSpecs()
    {
        string text = _packageSpecsText.Text;
        // Same source rules as the flags: assembly paths first, then the NuGet override, else the
        // language environs.
        if (IsAssemblySource)
            return PackageSpecifierByText.QueryAssemblyPathSpecs(text);

        return IsNuGetSourceOverride
            ? PackageSpecifierByText.QueryNuGetSpecs(text)
            : _language.Environs.QueryPackageSpecs(text);
    }

    /// <summary>
    /// Checking happens in SpecTextBox instead; this level adds none.
    /// </summary>
    public override void Validate() { }

    public override void Focus()
    {
        base.Focus();
        _packageSpecsText.Focus();
    }

    sealed class SpecTextBox : ValidatedTextBox
    {
        public IEnvirons Environs { get; set; }

        public SpecTextBox(IEnvirons environs)
        {
            Environs = environs;
            Height = 25;
        }

        public override void Validate()
        {
            if (string.IsNullOrEmpty(Text))
                return;

            // ToArray forces the query to run in full so the text is parsed here; the specs
            // themselves are discarded. Empty text and null environs skip the check.
            Environs?.QueryPackageSpecs(Text).ToArray();
        }
    }
}
