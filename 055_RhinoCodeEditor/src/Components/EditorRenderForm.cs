/*
 * Shows a resizable window around content supplied by the caller. A header shows the script title
 * and holds a toggle for following changes, and a status bar shows messages and the language name.
 * All text and state come from a TModel read from DataContext, which the nested Panel inherits
 * from the form. Theme flows from the form to the panel and status bar through bindings. Clicking
 * the follow button flips FollowChanges on the model, and the button's toggled state is read back
 * from the model through its binding.
 */
using System;
using Eto.Drawing;
using Eto.Forms;


using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.UI;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
  public class EditorRenderForm<TModel> : BaseForm
    where TModel : class, IEditorScriptRender
  {
    protected class Panel : HeaderedPanel
    {
      public Panel(Control content)
      {
        m_header.Height = RhinoCodeEditor.UI.Ruler.HeaderHeight;
        m_header.BorderTop = 0;
        m_header.BorderBottom = 1;

        var label = new ControlBoardLabel
        {
          TextAlignment = TextAlignment.Right,
          VerticalAlignment = VerticalAlignment.Center
        };
        label.TextBinding.BindDataContext<TModel>(m => m.ScriptTitle);
        label.ThemeBinding.Bind<EditorRenderForm<TModel>.Panel>(this, c => c.Theme);
        m_header.RightTray.AddToTray(label, false);

        // A separator splits the title from the follow toggle; the returned separator is themed
        // directly.
        m_header.RightTray.AddSeparatorToTray(true).ThemeBinding.Bind<EditorRenderForm<TModel>.Panel>(this, t => t.Theme);
        var follow = new IconButton(Icons.WatchToggle);
        follow.TooltipBinding.BindDataContext<TModel>(m => m.FollowChangesTip);
        follow.ToggledBinding.BindDataContext<TModel>(m => m.FollowChanges);
        follow.ThemeBinding.Bind<EditorRenderForm<TModel>.Panel>(this, c => c.Theme);
        follow.Click += OnFollowClick;
        m_header.RightTray.AddToTray(follow, false);

        m_container.Content = content;
      }

      protected TModel GetModel() => DataContext as TModel;

      protected override void OnThemeChanged()
      {
        base.OnThemeChanged();
        // Applied after the base handler, so this header color is the last value set on each theme
        // change.
        m_header.BackgroundColor = Theme.FieldColor;
      }

      private void OnFollowClick(object s, EventArgs e)
      {
        TModel model = GetModel();
        // With no model there is nothing to toggle, so the click is ignored.
        if (model == null)
          return;
        // The button's toggled look updates through its FollowChanges binding rather than being
        // set here.
        model.FollowChanges = !model.FollowChanges;
      }
    }
    
    public EditorRenderForm(Window owner, Control content)
      : base(owner)
    {
      var panel = new Panel(content);
      panel.ThemeBinding.Bind<EditorRenderForm<TModel>>(this, c => c.Theme);

      var stats = new StatusBar();
      stats.MessagesBinding.BindDataContext<TModel>(m => m.Messages);
      stats.ThemeBinding.Bind<EditorRenderForm<TModel>>(this, c => c.Theme);

      var lang = new ControlBoardLabel();
      lang.TextBinding.BindDataContext<TModel>(m => m.LanguageName);
      lang.ThemeBinding.Bind<EditorRenderForm<TModel>>(this, t => t.Theme);
      // Index 0 puts the language name ahead of any existing items in the right tray.
      stats.RightTray.InsertToTray(0,lang, false);

      this.TitleBinding.BindDataContext<TModel>(m => m.Title);
      this.Size = new Size(550, 600);
      this.Content = new TableLayout
      {
        Rows =
        {
          new TableRow {ScaleHeight= true, Cells = { panel }},
          stats
        }
      };
    }

    protected TModel GetModel() => DataContext as TModel;
  }
}
