using System.Linq;


#if WINDOWS
#endif

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;

using Eto.Drawing;
using Eto.Forms;


using Text = Rhino.Runtime.Code.Text;

namespace RhinoCodeEditor.Editor.Dialogs;

internal sealed class EditScriptDialog : BaseRCEDialog
{
    private static readonly string _pathTooltip = Rhino.UI.Localization.LocalizeString("Enter script name", 554);
    private static readonly string _pathTooltipWithPath = Rhino.UI.Localization.LocalizeString("Enter script name (can include relative path e.g. utils/math.py)", 555);
    private static readonly Rhino.Runtime.Code.Template _emptyTemplate = new TemplateScript(LanguageSpec.Any, Rhino.UI.Localization.LocalizeString( "Empty", 556), string.Empty);

    private readonly Label _fileLabel;
    private readonly DropDown _fileExtSelector;
    private readonly TextBox _filePathBox;
    private readonly DropDown _templatesSelector;
    private readonly Label _templatesLabel;
    private readonly Button _okButton;

    private readonly string? _defaultFileExt;

    private readonly IEnumerable<Rhino.Runtime.Code.Template> _templates;
    private readonly Uri _baseUri;

    private bool _allowRelativePath;
    public bool AllowRelativePath
    {
        get
        {
            return _allowRelativePath;
        }
        set
        {
            _allowRelativePath = value;

            _filePathBox.ToolTip = value ? _pathTooltipWithPath : _pathTooltip;
        }
    }

    public ScriptData Script { get; }

    private EditScriptDialog(RCE rce, LanguageIdentity identity, IEnumerable<Rhino.Runtime.Code.Template>? templates)
        : base(rce)
    {
        _fileLabel = new Label()
        {
            Text = Rhino.UI.Localization.LocalizeString("File Name:", 557),
            Style = "dialogs.leftLabel",
        };

        _fileExtSelector = new DropDown();
        _filePathBox = new TextBox()
        {
            Text = Code.DefaultTitle,
            ToolTip = _pathTooltipWithPath,
        };

        _templatesSelector = new DropDown();
        _templatesLabel = new Label()
        {
            Text = Rhino.UI.Localization.LocalizeString("Select Template:", 558),
            Style = "dialogs.leftLabel",
        };

        _okButton = new Button()
        {
            Text = Rhino.UI.Localization.LocalizeString("Ok", 559),
            Height = UI.Theme.ButtonHeight,
        };

        _allowRelativePath = true;

        MinimumSize = new Size(350, 100);
        Size = new Size(350, -1);

        IEnumerable<Rhino.Runtime.Code.Storage.IStorageExtensionFilter> filters =
            RhinoCode.Languages.QueryRegistered()
                .WherePasses(identity)
                .QueryLatest()
                .Specifiers.OfType<Rhino.Runtime.Code.Storage.IStorageExtensionFilter>();

        IStorageExtensionFilter first = filters.FirstOrDefault();
        if (first is not null)
        {
            _defaultFileExt = "." + first.Extensions.First();

            HashSet<string> allExtensions = new HashSet<string>();

            foreach (IStorageExtensionFilter fil in filters)
            {
                foreach (string ext in fil.Extensions.Select(e => "." + e.ToLower()))
                {
                    _fileExtSelector.Items.Add(ext, ext);
                    allExtensions.Add(ext);
                }

                _fileExtSelector.SelectedKey = _defaultFileExt!;
            }
        }

        _templates = templates ?? Array.Empty<Rhino.Runtime.Code.Template>();

        _templatesSelector.Items.Add(_emptyTemplate.Title, _emptyTemplate.Id.ToString());
        foreach (Rhino.Runtime.Code.Template template in _templates)
        {
            _templatesSelector.Items.Add(template.Title, template.Title);
        }

        _templatesSelector.SelectedIndex = 0;

        if (_templates.Any())
        {
            this.Content = new TableLayout()
            {
                Style = "dialogs.tableContent",

                Rows =
                {
                    _fileLabel,
                    new TableLayout
                    {
                        Style = "dialogs.tableLayout",
                        Rows =
                        {
                            new TableRow(new TableCell { Control = _filePathBox, ScaleWidth = true }, _fileExtSelector),
                        }
                    },
                    _templatesLabel,
                    _templatesSelector,

                    null,
                    _okButton,
                }
            };
        }
        else
        {
            this.Content = new TableLayout()
            {
                Style = "dialogs.tableContent",

                Rows =
                {
                    _fileLabel,
                    new TableLayout
                    {
                        Style = "dialogs.tableLayout",
                        Rows =
                        {
                            new TableRow(new TableCell { Control = _filePathBox, ScaleWidth = true }, _fileExtSelector),
                        }
                    },

                    null,
                    _okButton,
                }
            };
        }

        _filePathBox.Focus();

        _okButton.Click += OnOkClicked;
        _filePathBox.TextChanged += OnTitleChanged;

        DefaultButton = _okButton;

        Script = new ScriptData(identity);
    }

    public EditScriptDialog(RCE rce, LanguageIdentity identity, ICode code, IEnumerable<Rhino.Runtime.Code.Template>? templates = null)
        : this(rce, identity, templates)
    {
        if (code.Uri is null)
        {
            throw new ArgumentException("code must have a uri");
        }

        if (!code.Uri.IsAbsoluteUri)
        {
            throw new ArgumentException("code must have an absolute uri");
        }

        _baseUri = code.Uri.GetParentUri();
        UpdateFileNameHeader(_baseUri);

        _filePathBox.Text = code.Title;

        Script.Title = code.Title;
        Script.Text = code.Text;
        Script.Uri = code.Uri;
    }

    public EditScriptDialog(RCE rce, LanguageIdentity identity, Rhino.Runtime.Code.ILibrary library, Rhino.Runtime.Code.ILibraryPath path, IEnumerable<Rhino.Runtime.Code.Template>? templates = null)
        : this(rce, identity, templates)
    {
        if (!path.IsRoot)
        {
            UpdateFileNameHeader(path.Uri);
        }

        if (path.Uri.IsAbsoluteUri)
        {
            _baseUri = path.Uri;
        }
        else
        {
            _baseUri = new Uri(library.Base, path.Uri);
        }
    }

    public EditScriptDialog(RCE rce, LanguageIdentity identity, Rhino.Runtime.Code.ILibrary library, Rhino.Runtime.Code.ICode code, IEnumerable<Rhino.Runtime.Code.Template>? templates = null)
        : this(rce, identity, templates)
    {
        if (code.HasUri())
        {
            Uri uri = code.Uri.GetParentUri();
            Uri relative = uri;
            if (relative.IsAbsoluteUri)
            {
                relative = library.Base.GetRelativeUri(uri);
            }

            if (relative != StorageExtensions.EmptyUri)
            {
                UpdateFileNameHeader(relative);
            }

            _baseUri = uri;
        }
        else
        {
            _baseUri = library.Base;
        }

        _filePathBox.Text = code.Title;

        Script.Title = code.Title;
        Script.Text = code.Text;
        Script.Uri = code.Uri;
    }

    protected override void Submit()
    {
        string path = _filePathBox.Text;

        string? scriptName = Code.DefaultTitle;
        string? scriptCode = string.Empty;
        Uri? scriptUri = _baseUri;

        if (!string.IsNullOrWhiteSpace(path))
        {
            if (AllowRelativePath)
            {
                string? relativePath = path.ToRelativePath();
                if (!string.IsNullOrWhiteSpace(relativePath))
                {
                    scriptName = EnsureExtension(System.IO.Path.GetFileName(relativePath));

                    string? directory = System.IO.Path.GetDirectoryName(relativePath);
                    if (!string.IsNullOrWhiteSpace(directory))
                    {
                        scriptUri = new Uri(_baseUri, directory.ToDirectoryPath());
                    }
                }
            }
            else
            {
                scriptName = EnsureExtension(System.IO.Path.GetFileName(path));
            }
        }

        Rhino.Runtime.Code.Template? template = _templates.FirstOrDefault(t => t.Title == _templatesSelector.SelectedKey);
        if (template is not null)
        {
            scriptCode = template.Text;
        }

        Script.Title = scriptName;
        Script.Text = scriptCode;
        Script.Uri = new Uri(scriptUri, Script.Title);

        base.Submit();
    }

    void UpdateFileNameHeader(Uri uri)
    {
        string path = Uri.UnescapeDataString(uri.ToString());
        _fileLabel.Text = _fileLabel.Text.Replace(":", " (" + path + "):");
    }

    private void OnOkClicked(object? sender, EventArgs e)
    {
        Submit();
    }

    private void OnTitleChanged(object? sender, EventArgs e)
    {
        string title = _filePathBox.Text.ToLower();

        foreach (string ext in _fileExtSelector.Items.Select(i => i.Key))
        {
            if (title.EndsWith(ext))
            {
                _fileExtSelector.SelectedKey = ext;
                _fileExtSelector.Enabled = false;
                _okButton.Enabled = true;
                return;
            }
        }

        _fileExtSelector.Enabled = true;

        _okButton.Enabled = !string.IsNullOrEmpty(_filePathBox.Text);
    }

    private string EnsureExtension(string path)
    {
        string? ext = _fileExtSelector.SelectedKey;
        if (ext is not null)
        {
            if (!path.ToLower().EndsWith(ext))
            {
                path += ext;
            }
        }

        return path;
    }

    public class ScriptData : Rhino.Runtime.Code.Template
    {
        public new string Title
        {
            get
            {
                return base.Title;
            }
            set
            {
                base.Title = value;
            }
        }
        public new string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
            }
        }
        public new Uri? Uri
        {
            get
            {
                return base.Uri;
            }
            set
            {
                base.Uri = value;
            }
        }

        public ScriptData(LanguageIdentity identity)
        {
            this.LanguageSpec = identity;
        }

        public override Code CreateCode()
        {
            Code code;

            if (this.HasUri())
            {
                IStorage storage = Uri.GetStorage();
                code = GetLanguage().CreateCode(Id, storage);
            }
            else
            {
                code = GetLanguage().CreateCode(Id);
            }

            if (this.HasTitle())
            {
                code.Title = Title;
            }

            if (this.HasText())
            {
                code.Text.Set(Text);
            }

            return code;
        }
    }
}
