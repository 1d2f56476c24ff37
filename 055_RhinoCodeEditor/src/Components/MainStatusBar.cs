/*
 * Builds the main editor's status bar: one canvas spanning the left and right trays, a label
 * showing the current project's server id name, and an extra left tray holding a push button tied
 * to the editor's code-preview command. An IMainEditor data context drives it through three
 * bindings: editor host, current project and the languages' upside-down flag. Language and
 * platform registrations in the global RhinoCode registries also trigger a canvas relayout. Theme
 * and language-model changes are copied onto the canvas, and Dispose detaches the global event
 * handlers.
 */
using System;

using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
    public class MainStatusBar : EditorStatusBar<IMainEditor>
    {
        protected readonly MainStatusBarCanvas m_statusCanvas;

        protected readonly ControlBoardTray m_previewTray;
        protected readonly ControlBoardLabel m_projectIdLabel;

        public MainStatusBar()
        {
            // Left tray spacing and padding copy the right tray's values so both sides line up.
            LeftTraysSpacing = RightTraysSpacing;
            LeftTraysPadding = RightTraysPadding;

            // This one canvas instance is kept for the bar's life; both the constructor's final
            // SetCanvas and ClearCanvas install this same object.
            m_statusCanvas = new MainStatusBarCanvas(LeftTray, RightTray);

            m_projectIdLabel = new ControlBoardLabel();
            m_projectIdLabel.ThemeBinding.Bind(this, c => c.Theme);

            m_previewTray = CreateLeftTray();
            m_previewTray.ThemeBinding.Bind(this, c => c.Theme);

            var button = new ControlBoardPushButton(true);
            // The command is resolved from the IMainEditor data context rather than held directly,
            // so the button follows whichever editor is bound.
            button.CommandBinding.BindDataContext<IMainEditor>(m => m.Commands.CodeShowPreviewCommand);
            button.ThemeBinding.Bind(this, t => t.Theme);
            m_previewTray.AddToTray(button);

            LeftTray.AddToTray(m_projectIdLabel);

            // Each binding pairs a delegate binding with no getter (null) and a setter that calls
            // a handler with a property path on the model, so a change to that model value is
            // pushed into the matching handler.
            this.BindDataContext(Binding.Delegate<MainStatusBar, Host>(null, (MainStatusBar ms, Host h) => ms.OnHostChanged(h)), Binding.Property<IMainEditor, Host>(m => m.Configs.EditorHost));
            this.BindDataContext(Binding.Delegate<MainStatusBar, IProject>(null, (MainStatusBar ms, IProject p) => ms.OnProjectChanged(p)), Binding.Property<IMainEditor, IProject>(m => m.Projects.Current));
            this.BindDataContext(Binding.Delegate<MainStatusBar, bool>(null, (MainStatusBar es, bool v) => es.OnIsUpsideDownChanged(v)), Binding.Property<IMainEditor, bool>(m => m.Languages.IsUpsideDown));

            // These events belong to static registries, so the handlers are removed in Dispose;
            // otherwise the registries would keep this bar reachable after it is disposed.
            RhinoCode.Languages.Registered += OnLanguageRegisterd;
            RhinoCode.Platforms.Registered += OnPlatformRegistered;

            SetCanvas(m_statusCanvas);
        }

        public override void ClearCanvas() => SetCanvas(m_statusCanvas);

        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();

            m_statusCanvas.Theme = Theme;
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            // GetModel can yield null when no data context is set, and the canvas then gets null
            // languages.
            m_statusCanvas.Languages = GetModel()?.Languages;
        }

        protected override void OnScriptInfoChanged()
        {
            base.OnScriptInfoChanged();

            m_statusCanvas?.ResetLayout();
        }

        protected void OnHostChanged(Host host)
        {
            m_statusCanvas.Host = host;

            Invalidate();
        }

        protected void OnProjectChanged(IProject project)
        {
            // With no project the label is emptied and the layout is left as is; only a non-null
            // project triggers ResetLayout.
            if (project is null)
            {
                m_projectIdLabel.Text = string.Empty;
                return;
            }

            m_projectIdLabel.Text = project.Server.Id.Name;
            m_statusCanvas.ResetLayout();
        }

        protected void OnIsUpsideDownChanged(bool isUpsideDown)
        {
            // Upside-down mode hides both trays together, and clearing the flag shows them again.
            LeftTray.Visible = !isUpsideDown;
            RightTray.Visible = !isUpsideDown;
        }

        protected void OnPlatformRegistered(Rhino.Runtime.Code.Platform.IPlatform item) =>
            m_statusCanvas.ResetLayout();

        protected void OnLanguageRegisterd(Rhino.Runtime.Code.Languages.ILanguage item) =>
            m_statusCanvas.ResetLayout();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                RhinoCode.Languages.Registered -= OnLanguageRegisterd;
                RhinoCode.Platforms.Registered -= OnPlatformRegistered;
            }

            // Base disposal runs after the unsubscribing and also when disposing is false.
            base.Dispose(disposing);
        }
    }
}
