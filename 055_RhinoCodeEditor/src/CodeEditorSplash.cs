/*
 * Shows a borderless, topmost window that cannot take focus, centred on its owner, while script
 * languages load. It draws a theme splash image or colour with the current message in a band along
 * the bottom. Language and load reporters set m_message and pop the window up, pumping the UI loop
 * so it repaints during loading. Subclasses supply the per-status and per-report texts, and
 * progress queries are answered with their preferred choice without asking the user.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;
using Rhino.UI;
using System.Threading.Tasks;

namespace RhinoCodeEditor;

public abstract class CodeEditorSplash : BaseForm, ILanguageQueryResponderAsync, IProgressQueryResponderAsync, ILanguageStatusChangedReporter, ILanguageLoadProgressReporter
{
    protected readonly Drawable m_d;
    protected string m_loadingMessage;
    protected string m_loadedMessage;
    protected string m_message;

    protected abstract string GetMessage(ILanguage language, ProgressChangedEventArgs args);
    protected abstract string GetMessage(LanguageLoadProgressReport report);

    public CodeEditorSplash(Window owner) : base(owner)
    {
        m_d = new Drawable();

        // Localized base words that GetBeginMessage and GetEndMessage combine with the model
        // title.
        m_loadingMessage = Localization.LocalizeString("Loading", 19);
        m_loadedMessage = Localization.LocalizeString("Loaded", 19);
        m_message = string.Empty;

        Topmost = true;
        AutoSize = false;
        Resizable = false;
        CanFocus = false;
        Closeable = false;
        ShowActivated = false;
        ShowInTaskbar = false;
        WindowStyle = WindowStyle.None;

        Padding = 0;

        Size = Ruler.Splash;
        // Centres on the owner: the owner's centre minus half of the splash size.
        Location = new Point(
            owner.Bounds.Center.X - Size.Width / 2,
            owner.Bounds.Center.Y - Size.Height / 2);

        ThemeBinding.BindDataContext<IEditor>(vm => vm.Theme, DualBindingMode.OneWay);
        m_d.Paint += OnPaint;
        Content = m_d;
    }

    protected virtual string GetBeginMessage()
    {
        var vm = GetModel()?.Title ?? string.Empty;
        // With no title this gives "Loading..."; otherwise the base word, a space and the title.
        return string.IsNullOrEmpty(vm)
            ? $"{m_loadingMessage}..."
            : $"{m_loadingMessage} {vm}";
    }

    protected virtual string GetEndMessage()
    {
        var vm = GetModel()?.Title ?? string.Empty;
        return string.IsNullOrEmpty(vm)
            ? $"{m_loadedMessage}"
            : $"{m_loadedMessage} {vm}";
    }

    protected virtual void OnPaint(object sender, PaintEventArgs e)
    {
        // Nothing is drawn until both the theme and the model are available.
        if (Theme is null || DataContext is null) return;
        var gs = e.Graphics;
        var rect = (Rectangle)e.ClipRectangle;
        if (Theme.TryGetSplash(out Icon splash))
            gs.DrawImage(splash, rect);
        else
            gs.Clear(Theme.SplashFieldColor);
        int y = rect.Height;
        int x = Ruler.Padding;
        var font = Theme.FontMedium;
        var sz = (Size)gs.MeasureString(font, m_message);
        // The text baseline sits one padding plus the text height above the bottom edge. For a
        // height of 200, a padding of 10 and a text height of 16, y is 174 and the band starts at
        // 164.
        y -= Ruler.Padding + sz.Height;
        gs.FillRectangle(Theme.SplashProgressColor, 0, y - Ruler.Padding, rect.Width, rect.Height);
        gs.DrawText(font, Theme.SplashTextColor, x, y, m_message);
        gs.DrawRectangle(Theme.SplashBorderColor, 0, 0, rect.Width - 1, rect.Height - 1);
    }

    protected IEditor GetModel()
    {
        return DataContext as IEditor;
    }

    protected void PopOut()
    {
        if (IsDisposed) return;
        m_d.Invalidate();
        Visible = true;
        Pump();
    }
    protected void PopIn()
    {
        if (IsDisposed) return;
        m_d.Invalidate();
        Visible = false;
        Pump();
    }

    /// <summary>
    /// Runs five UI loop iterations so the invalidation and visibility change take effect while
    /// loading holds the UI thread.
    /// </summary>
    protected static void Pump()
    {
        for (int i = 0; i < 5; i++)
            Application.Instance?.RunIteration();
    }

    Task<IProgressQueryChoice> IProgressQueryResponderAsync.QueryChoiceAsync(IProgressQuery query)
    {
        return Task.FromResult(query.GetPreferredChoice());
    }

    void ILanguageStatusChangedReporter.StatusChanged(ILanguage language, ProgressChangedEventArgs args)
    {
        m_message = GetMessage(language, args);
        // Status changes are marshalled onto the UI thread before the window is shown; the load
        // reporter methods below call PopOut directly.
        Application.Instance.Invoke(PopOut);
    }

    void ILanguageLoadProgressReporter.LoadProgressBegin()
    {
        m_message = GetBeginMessage();
        PopOut();
    }

    void ILanguageLoadProgressReporter.LoadProgressChanged(LanguageLoadProgressReport report)
    {
        m_message = GetMessage(report);
        PopOut();
    }

    /// <summary>
    /// Only sets the final message: the window is neither shown nor repainted here.
    /// </summary>
    void ILanguageLoadProgressReporter.LoadProgressEnd()
    {
        m_message = GetEndMessage();
    }
}
