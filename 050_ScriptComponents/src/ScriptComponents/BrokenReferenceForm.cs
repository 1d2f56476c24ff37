/*
 * Shows a modal dialog, returning true or false, that asks the user for a new location of a
 * referenced assembly that is missing from its old path. The caller builds the form, then calls
 * SetupReferenceBrowser with the old path to fill in the message, the read-only old path, the
 * browser's start path and its extension filter. OK is switched off when the form loads and is
 * turned back on only while the browser's path names an existing file. OK closes the dialog with
 * true and Cancel closes it with false.
 */
using System;
using Eto.Forms;
using Grasshopper;
using Grasshopper.GUI;
using System.IO;

namespace ScriptComponents
{
    public class BrokenReferenceForm : Dialog<bool>
    {
        public BrokenReferenceForm()
        {
            // Load fires when the dialog is shown, which comes after SetupReferenceBrowser, so OK
            // starts out disabled even though the browser already holds the old path.
            Load += BrokenReferenceForm_Load;

            //This call is required by the Windows Form Designer.
            InitializeComponent();
        }

        private void BrokenReferenceForm_Load(object sender, EventArgs e)
        {
            ButtonOK.Enabled = false;
        }

        public void SetupReferenceBrowser(string oldPath)
        {
            InfoLabel.Text = string.Format("It seems a referenced assembly used by a Script component is no longer available" +
                                           " from the expected place. Please locate the file \"{0}\" on your machine. " +
                                           "If you do not (or cannot) specify a new path then the script will ignore the " +
                                           "reference which could result in compiler errors and a non-functioning script.",
                                           Path.GetFileName(oldPath));
            OldPathBox.Text = oldPath;
            NewPathBox.Path = oldPath;
            NewPathBox.BrowseText = string.Format("Locate the {0} on your machine", Path.GetFileName(oldPath));
            // For an old path ending in Foo.dll this gives ".NET Assembly (*.dll)|*.dll", so the
            // browser lists only files with the same extension.
            NewPathBox.Filter = string.Format(".NET Assembly (*{0})|*{0}", Path.GetExtension(oldPath));
        }

        private void NewPathBox_PathChanged(GH_FolderPathBrowser sender, string nPath)
        {
            try
            {
                // If the path throws, the catch below leaves OK disabled, so OK can only be on
                // when the file exists.
                ButtonOK.Enabled = File.Exists(nPath);
            }
            catch (Exception)
            {
                ButtonOK.Enabled = false;
            }
        }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            Close(true);
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            Close(false);
        }

#pragma warning disable 109
        internal Button ButtonOK;
        internal Button ButtonCancel;
        internal Label InfoLabel;
        internal Label OldPathLabel;
        internal GH_HorizontalSeparator Separator;
        internal Label NewPathLabel;
        private GH_FolderPathBrowser withEventsField_NewPathBox;
        internal TextBox OldPathBox;
        internal GH_FolderPathBrowser NewPathBox
        {
            get { return withEventsField_NewPathBox; }
            // Moving the PathChanged handler from the old browser to the new one keeps only the
            // current instance wired to NewPathBox_PathChanged; the assignment in
            // InitializeComponent is what hooks it up.
            set
            {
                if (withEventsField_NewPathBox != null)
                {
                    withEventsField_NewPathBox.PathChanged -= NewPathBox_PathChanged;
                }
                withEventsField_NewPathBox = value;
                if (withEventsField_NewPathBox != null)
                {
                    withEventsField_NewPathBox.PathChanged += NewPathBox_PathChanged;
                }
            }
        }
        /// <summary>
        /// The null cell in the bottom row takes the spare width and pushes OK and Cancel to the
        /// right, and InfoLabel's item grows with the window.
        /// </summary>
        private void InitializeComponent()
        {
            ButtonOK = new Button();
            ButtonOK.Click += (sender, e) => Close(true);
            ButtonOK.Text = "OK";
            ButtonCancel = new Button();
            ButtonCancel.Click += (sender, e) => Close(false);
            ButtonCancel.Text = "Cancel";
            NewPathBox = new GH_FolderPathBrowser();
            NewPathBox.BrowseText = "";
            NewPathBox.Filter = "";
            NewPathBox.Path = "";
            NewPathBox.RequireExisting = true;
            NewPathBox.Width = 500;
            NewPathLabel = new Label();
            NewPathLabel.Text = "New Reference:";
            NewPathLabel.TextAlignment = TextAlignment.Right;
            NewPathLabel.VerticalAlignment = VerticalAlignment.Top;
            InfoLabel = new Label();
            InfoLabel.Size = new Eto.Drawing.Size(500, 100);
            InfoLabel.VerticalAlignment = VerticalAlignment.Top;
            OldPathLabel = new Label();
            OldPathLabel.Text = "Old Reference:";
            OldPathLabel.TextAlignment = TextAlignment.Right;
            OldPathLabel.VerticalAlignment = VerticalAlignment.Top;
            Separator = new GH_HorizontalSeparator();
            Separator.DisplayMode = GH_SeparatorDisplay.Double;
            Separator.Dock = System.Windows.Forms.DockStyle.Fill;
            Separator.Location = new System.Drawing.Point(0, 87);
            Separator.Margin = new System.Windows.Forms.Padding(0);
            Separator.Name = "Separator";
            Separator.Size = new System.Drawing.Size(603, 10);
            OldPathBox = new TextBox();
            OldPathBox.ReadOnly = true;
            OldPathBox.Width = 500;

            Title = "Assembly Reference could not be resolved";
            Content = new StackLayout
            {
                Padding = 5,
                Spacing = 5,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Items =
        {
          new StackLayoutItem(InfoLabel, true),
          Separator.ToEto(),
          new TableLayout
          {
            Spacing = new Eto.Drawing.Size(5, 5),
            Rows =
                        {
              new TableRow(OldPathLabel, OldPathBox),
              new TableRow(NewPathLabel, NewPathBox.ToEto())
            } },
          TableLayout.Horizontal(5, null, ButtonOK, ButtonCancel)
        }
            };
            DefaultButton = ButtonOK;
            AbortButton = ButtonCancel;

            Resizable = true;
        }
#pragma warning restore 109
    }
}
