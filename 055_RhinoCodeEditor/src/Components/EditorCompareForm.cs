/*
 * Form that compares an original and a modified script in an EdDiff view, driven by a model
 * implementing IEditorScriptCompare. Delegate bindings with no getter act as one-way pushes.
 * Whenever the model's language, original text or modified text changes, the matching async setter
 * on the diff view is called. The form's theme is reduced to a light or dark flag for the diff.
 * The nested Panel puts the diff under a header that shows both titles, a follow-changes toggle
 * and previous/next change buttons. A status bar below shows the model's messages and language
 * name.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using System;

namespace RhinoCodeEditor.Components;

public class EditorCompareForm<TModel> : BaseForm where TModel : class, IEditorScriptCompare
{
    protected TModel GetModel() => DataContext as TModel;

    public EditorCompareForm(Eto.Forms.Window owner) : base(owner)
    {
        var diff = new Ed.Eto.EdDiff();
        var body = new Panel(diff);
        body.ThemeBinding.Bind(this, c => c.Theme);

        var statusBar = new StatusBar();
        statusBar.MessagesBinding.BindDataContext((TModel m) => m.Messages);
        statusBar.ThemeBinding.Bind(this, c => c.Theme);

        var label = new ControlBoardLabel();
        label.TextBinding.BindDataContext((TModel m) => m.LanguageName);
        label.ThemeBinding.Bind(this, t => t.Theme);
        // Index 0 places the language label before any items the status bar already has in its
        // right tray.
        statusBar.RightTray.InsertToTray(0, label);

        this
            .BindDataContext(
                Eto.Forms.Binding.Delegate(null, setValue: (EditorCompareForm<TModel> p, Rhino.Runtime.Code.Languages.LanguageSpec v) =>
                {
                    // A missing language spec sends an empty family name instead of null.
                    diff.SetLanguageAsync(v?.Taxon.Family ?? string.Empty);
                }),
                Eto.Forms.Binding.Property((TModel m) => m.LanguageSpec)
                );

        this
            .BindDataContext(
                Eto.Forms.Binding.Delegate(null, setValue: (EditorCompareForm<TModel> p, string v) =>
                {
                    diff.SetOldTextAsync(v);
                }),
                Eto.Forms.Binding.Property((TModel m) => m.OriginalText)
                );

        this
            .BindDataContext(
                Eto.Forms.Binding.Delegate(null, setValue: (EditorCompareForm<TModel> p, string v) =>
                {
                    diff.SetNewTextAsync(v);
                }),
                Eto.Forms.Binding.Property((TModel m) => m.ModifiedText)
                );

        this
            .Bind(
                Eto.Forms.Binding.Delegate(null, setValue: (EditorCompareForm<TModel> p, RhinoCodeEditor.UI.Theme t) =>
                {
                    // True only for a non-null theme with Light appearance; a null theme is
                    // treated as dark.
                    var dt = t?.Appearance == Rhino.Runtime.Code.Display.Appearance.Light;
                    diff.SetThemeAsync(dt);
                }),
                Eto.Forms.Binding.Property(this, c => c.Theme)
                );

        this.TitleBinding.BindDataContext((TModel m) => m.Title);

        // Initial size of 550 by 600.
        Size = new Size(550, 600);
        Content = new Eto.Forms.TableLayout
        {
            Rows =
            {
                new Eto.Forms.TableRow{ ScaleHeight=true, Cells={ body } },
                statusBar
            }
        };
    }

    /// <summary>
    /// Header panel wrapping the diff view: the header title shows the original side and the right
    /// tray shows the modified side.
    /// </summary>
    protected class Panel : HeaderedPanel
    {
        public Panel(Ed.Eto.EdDiff diff)
        {
            m_header.Height = Ruler.HeaderHeight;
            m_header.BorderTop = 0;
            m_header.BorderBottom = 1;

            var modTitleLabel = new ControlBoardLabel
            {
                TextAlignment=Eto.Forms.TextAlignment.Right,
                VerticalAlignment=Eto.Forms.VerticalAlignment.Top
            };
            // The label is aligned right and top so the modified title sits against the tray's
            // right edge, opposite the original title.
            modTitleLabel.TextBinding.BindDataContext((TModel m) => m.ModifiedTitle);
            modTitleLabel.ThemeBinding.Bind(this, c => c.Theme);
            m_header.RightTray.AddToTray(modTitleLabel);

            m_header.RightTray.AddSeparatorToTray(true)
                .ThemeBinding.Bind(this, t => t.Theme);

            var followChanges = new IconButton(Icons.WatchToggle);
            followChanges.TooltipBinding.BindDataContext((TModel m) => m.FollowChangesTip);
            // The button's pressed look follows the model through this binding; the click handler
            // only flips the model value.
            followChanges.ToggledBinding.BindDataContext((TModel m) => m.FollowChanges);
            followChanges.ThemeBinding.Bind(this, c => c.Theme);
            followChanges.Click += (s, e) =>
            {
                // Clicks are ignored while no model of the expected type is bound.
                if (GetModel() is not TModel m)
                    return;
                m.FollowChanges = !m.FollowChanges;
            };
            m_header.RightTray.AddToTray(followChanges);

            m_header.RightTray.AddSeparatorToTray(true)
                .ThemeBinding.Bind(this, t => t.Theme);

            var prevChange = new IconButton(Icons.Prev);
            prevChange.TooltipBinding.BindDataContext((TModel m) => m.PrevChangeTip);
            prevChange.ThemeBinding.Bind(this, c => c.Theme);
            prevChange.Click += (s, e) =>
            {
                // Navigation goes straight to the diff view; the model is not involved.
                diff.PrevDiffAsync();
            };
            m_header.RightTray.AddToTray(prevChange);

            var nextChange = new IconButton(Icons.Next);
            nextChange.TooltipBinding.BindDataContext((TModel m) => m.NextChangeTip);
            nextChange.ThemeBinding.Bind(this, c => c.Theme);
            nextChange.Click += (s, e) =>
            {
                diff.NextDiffAsync();
            };
            m_header.RightTray.AddToTray(nextChange);

            TitleBinding.BindDataContext((TModel m) => m.OriginalTitle);
            m_container.Content = diff;
        }

        protected TModel GetModel() => DataContext as TModel;

        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();
            // Set after the base update so the header uses the field color, not the base theme's
            // header color.
            m_header.BackgroundColor = Theme.FieldColor;
        }
    }
}
