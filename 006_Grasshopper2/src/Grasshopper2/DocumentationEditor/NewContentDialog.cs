using System;
using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper2.DocumentationEditor
{
  /// <summary>The small dialog that asks a writer for the name of a new term, spec or topic.</summary>
  internal sealed class NewContentDialog : Dialog<string>
  {
    private readonly TextBox _text;
    private readonly Button _ok;

    public NewContentDialog(string title,string prompt,string text)
    {
      Title=title;
      Resizable=true;
      Minimizable=false;
      Maximizable=false;
      ShowInTaskbar=false;
      //The project bar runs the full width of the dialog, so there is no padding around the outside.
      Padding=0;
      MinimumSize=new Size(420,0);

      _text=new TextBox {Text=text ?? string.Empty};
      _text.TextChanged+=(_,__)=>UpdateButton();

      ProjectBar bar=new ProjectBar();
      bar.ProjectSwitched+=(_,__)=>UpdateButton();

      //The new name is written into the documentation authoring folder, which
      //the project bar shows. With no folder set there is nowhere to put it, and
      //the control there is what fixes that.
      _ok=new Button {Text="OK"};
      // Close hands the raw text back; Ask turns a blank result into null.
      _ok.Click+=(_,__)=>Close(_text.Text);

      Button cancelButton=new Button {Text="Cancel"};
      cancelButton.Click+=(_,__)=>Close(null);

      DefaultButton=_ok;
      AbortButton=cancelButton;

      Content=ProjectBar.Layout(new StackLayout
      {
        Padding=new Padding(12,12,12,0),
        Spacing=8,
        Orientation=Orientation.Vertical,
        HorizontalContentAlignment=HorizontalAlignment.Stretch,
        Items=
        {
          new Label {Text=prompt ?? string.Empty, Wrap=WrapMode.Word},
          _text
        }
      },bar,_ok,cancelButton);

      // Runs once at construction so OK starts disabled for an empty name or a missing folder.
      UpdateButton();
    }

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      // Focus and select happen after showing, so typing replaces the suggested name straight
      // away.
      _text.Focus();
      _text.SelectAll();
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      // Subscribed on load and removed on unload so the static event does not keep a closed dialog
      // alive.
      Folders.DocumentationAuthoringFolderChanged+=FolderChangedHandler;
    }

    protected override void OnUnLoad(EventArgs e)
    {
      Folders.DocumentationAuthoringFolderChanged-=FolderChangedHandler;
      base.OnUnLoad(e);
    }

    private void FolderChangedHandler(object sender,EventArgs e)
    {
      UpdateButton();
    }

    /// <summary>The button needs a name, and somewhere for it to go - the documentation authoring folder.</summary>
    private void UpdateButton()
    {
      _ok.Enabled=!string.IsNullOrWhiteSpace(_text.Text)
        && !string.IsNullOrWhiteSpace(Folders.DocumentationAuthoringFolder);
    }

    /// <summary>Asks for a new name. Returns null when the writer cancels.</summary>
    public static string Ask(Window owner,string title,string prompt,string text)
    {
      NewContentDialog dialog=new NewContentDialog(title,prompt,text);
      // Without an owner the dialog is shown modal on its own.
      string name=owner==null ? dialog.ShowModal() : dialog.ShowModal(owner);
      // Cancel and a blank name both give null, so callers need test for null only.
      return string.IsNullOrWhiteSpace(name) ? null : name;
    }
  }
}
