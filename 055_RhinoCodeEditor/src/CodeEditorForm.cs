/*
 * Hosts an editor view model (the form's DataContext, cast to TEditor) in a resizable window and
 * keeps the two in step through bindings. Title, visibility, tip card and theme are bound to the
 * view model. Window bounds flow both ways: the model's Bounds are applied through
 * OnBoundsChanged, and moves or resizes are written back by UpdateBounds. BeginEdit and EndEdit
 * set m_hideOnClose, which decides whether a later close only hides the window or really closes it
 * and detaches its model. Closing first asks the model whether debugging may be stopped.
 */
using Eto.Forms;
using Eto.Drawing;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;
using System.ComponentModel;
using Rhino.Runtime.Code;
using System;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;
using System.Linq;

namespace RhinoCodeEditor;

public abstract class CodeEditorForm<TEditor> : BaseForm
    where TEditor : class, IEditor
{
    /// <summary>
    /// Tip card window whose DataContext follows Card and whose owner follows this form's load
    /// state.
    /// </summary>
    protected readonly TipCard m_tipCard;
    protected IEditorTipCard m_tipCardVM;
    /// <summary>
    /// True between BeginEdit and EndEdit; while set, OnClosing hides the form and cancels the
    /// close.
    /// </summary>
    protected bool m_hideOnClose = false;
    /// <summary>
    /// Set by UpdateBounds around its write of the model's Bounds, so the binding echo into
    /// OnBoundsChanged is swallowed instead of moving the form.
    /// </summary>
    protected bool m_skipBoundsUpdate = false;
    protected TEditor m_cachedvm = null;
    /// <summary>
    /// Set once the stop-debug prompt was answered Yes, so the repeated Close skips the prompt;
    /// OnClosing clears it again.
    /// </summary>
    private bool m_closeConfirmed = false;
    /// <summary>
    /// Raises a change notification so the two-way Visible binding pushes hide and show back to the
    /// model.
    /// </summary>
    public override bool Visible { get => base.Visible; set { base.Visible = value; OnPropertyChanged(nameof(Visible)); } }

    public BindableBinding<CodeEditorForm<TEditor>, IEditorTipCard> CardBinding => new(this, Binding.Property<IEditorTipCard>(nameof(Card)));
    public IEditorTipCard Card
    {
        get => m_tipCardVM;
        set
        {
            // Same instance: no rebinding and no notification.
            if (m_tipCardVM == value) return;
            m_tipCardVM = value;
            m_tipCard.DataContext = m_tipCardVM;
            OnPropertyChanged(nameof(Card));
        }
    }

    public event EventHandler HideOnClosed;

    protected CodeEditorForm(Window owner) : base(owner)
    {
        m_tipCard = new TipCard(null);
        m_tipCard.ThemeBinding.Bind<CodeEditorForm<TEditor>>(this, c => c.Theme, DualBindingMode.OneWay);
        InitForm();
    }

    /// <summary>
    /// If already loaded, this only brings the form forward; otherwise it shows it in hide-on-close
    /// mode.
    /// </summary>
    public virtual void BeginEdit()
    {
        if (Loaded)
        {
            if (!HasFocus) Focus();
            return;
        }
        m_hideOnClose = true;
        Show();
    }
    /// <summary>
    /// Clears hide-on-close so the following Close takes the full path in OnClosing, which clears
    /// Theme and DataContext.
    /// </summary>
    public virtual void EndEdit()
    {
        if (!Loaded) return;
        m_hideOnClose = false;
        Close();
        return;
    }
    public void Focus()
    {
        if (Loaded)
        {
            Visible = true;
            BringToFront();
        }
    }

    /// <summary>
    /// Runs from the base constructor, so overrides build their content before the derived
    /// constructor body runs.
    /// </summary>
    protected virtual void InitForm()
    {
        CompactTitleBar = true;
        Resizable = true;
        // Model Bounds go one way into OnBoundsChanged through a delegate binding typed on
        // MainEditor.
        this.BindDataContext(
            Binding.Delegate<MainEditor, Bounds>(null, setValue: (p, b) => p.OnBoundsChanged(b)),
            Binding.Property<IEditor, Bounds>(m => m.Bounds),
            DualBindingMode.OneWay);

        TitleBinding.BindDataContext<IEditor>(m => m.Title, DualBindingMode.OneWay);
        VisibleBinding.BindDataContext<IEditor>(m => m.Visible, DualBindingMode.TwoWay);
        CardBinding.BindDataContext<IEditor>(vm => vm.TipCard, DualBindingMode.OneWay);
    }

    protected TEditor GetModel()
    {
        return DataContext as TEditor;
    }

    /// <summary>
    /// Model bounds are relative to the top-left of the screen working area; AdjustForDesktop turns
    /// them back into desktop coordinates before they are applied.
    /// </summary>
    protected void OnBoundsChanged(Rhino.Runtime.Code.Editor.Models.Bounds bounds)
    {
        // The flag is consumed here, so it swallows exactly one callback.
        if (m_skipBoundsUpdate)
        {
            m_skipBoundsUpdate = false;
            return;
        }
        var invalid_bounds = new Rhino.Runtime.Code.Editor.Models.Bounds();
        if (bounds == null) return;
        // A default Bounds value counts as "no stored bounds" and leaves the window where it is.
        if (bounds == invalid_bounds) return;
        bounds = AdjustForDesktop(bounds, this);
        Location = new Point(bounds.X, bounds.Y);
        SetClientSize(new Size(bounds.Width, bounds.Height));
    }

    protected virtual Size GetDefaultSize()
    {
        return new Size(550, 600);
    }

    protected virtual Size GetDefaultMinSize()
    {
        // Minimum height is 400 on Windows and 350 on other systems; the width is 450 everywhere.
        return new Size(450, Rhino.Runtime.Code.RhinoCode.TargetOS == Rhino.Runtime.Code.TargetOS.Windows ? 400 : 350);
    }

    /// <summary>
    /// Each dimension falls back on its own: a null start size gives 550 x 600, and a null minimum
    /// size gives the platform default.
    /// </summary>
    protected void SetStartSize(Size? startSize, Size? minSize)
    {
        var d = GetDefaultSize();
        var s = new Size(
            startSize?.Width ?? d.Width,
            startSize?.Height ?? d.Height);
        var ms = GetDefaultMinSize();
        var m = new Size(
            minSize?.Width ?? ms.Width,
            minSize?.Height ?? ms.Height);
        SetClientSize(s, m);
    }
    protected void SetStartLocation(Point? startLocation)
    {
        if (startLocation.HasValue)
        {
            var p = startLocation.Value;
            Location = p;
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        var vm = GetModel();
        if (vm == null) return;
        // The model decides whether the key was consumed.
        vm.KeysPressed(e.KeyData, out var handled);
        e.Handled = handled;
    }

    /// <summary>
    /// A prompt that is already completed is awaited synchronously, so e.Cancel still reaches the
    /// caller. An open prompt is not, so the close is cancelled up front and reissued on Yes.
    /// </summary>
    protected override async void OnClosing(CancelEventArgs e)
    {
        var vm = GetModel();
        if (vm != null && !m_closeConfirmed)
        {
            var prompt = vm.Codes.PromptStopDebug();
            if (!prompt.IsCompleted)
            {
                // Closing is held while the prompt is open and requested again on a Yes.
                e.Cancel = true;
                if (await prompt == QuestionResponse.Yes && !IsDisposed)
                {
                    m_closeConfirmed = true;
                    Close();
                }
                return;
            }
            var ans = await prompt;
            // A No answer, or a form disposed while it waited, keeps the form open.
            if (ans != QuestionResponse.Yes || IsDisposed)
            {
                e.Cancel = true;
                return;
            }
        }
        // Reset so the next close asks again.
        m_closeConfirmed = false;
        base.OnClosing(e);
        if (m_hideOnClose)
        {
            Visible = false;
            HideOnClosed?.Invoke(this, new EventArgs());
            e.Cancel = true;
        }
        else
        {
            Visible = false;
            // A real close detaches the theme and the model, so the form no longer tracks the view
            // model.
            Theme = null;
            DataContext = null;
        }
    }

    protected override void OnLoadComplete(EventArgs e)
    {
        base.OnLoadComplete(e);
        // The tip card is owned by the nearest parent window, which is only known once loading has
        // completed.
        m_tipCard.Owner = FindParent<Window>();
    }

    protected override void OnUnLoad(EventArgs e)
    {
        m_tipCard.Owner = null;
        base.OnUnLoad(e);
    }

    protected override void OnLocationChanged(EventArgs e)
    {
        base.OnLocationChanged(e);
        UpdateBounds();
    }

    protected override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);
        UpdateBounds();
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // Shown does not go through the Visible setter, so the change is announced here for the
        // binding.
        OnPropertyChanged(nameof(Visible));
    }

    /// <summary>
    /// Stores the location relative to the top-left of the screen working area (the owner's screen
    /// if there is one). For example, a working area starting at (0,40) and a form at (100,140)
    /// stores (100,100). A zero client size stores the location as (0,0).
    /// </summary>
    protected void UpdateBounds()
    {
        var vm = GetModel();
        if (vm == null) return;
        var screen = Owner?.Screen ?? Screen;
        var topleftedge = (Point)(screen?.WorkingArea.TopLeft ?? PointF.Empty);
        var locationClient = ClientSize.IsZero ? Point.Empty : Location - topleftedge;
        var size = ClientSize;
        m_skipBoundsUpdate = true;
        vm.Bounds = new Rhino.Runtime.Code.Editor.Models.Bounds(locationClient.X, locationClient.Y, size.Width, size.Height);
        m_skipBoundsUpdate = false;
    }

    protected static Bounds AdjustForDesktop(Bounds bounds, Form form)
    {
        // Reverses UpdateBounds: (100,100) on a working area at (0,40) becomes (100,140). If no
        // screen contains that point, a default Bounds is returned.
        var screen = form.Owner?.Screen ?? form.Screen;
        if (AdjustForDesktop(
            new Point(bounds.X, bounds.Y), screen,
            out var p, out var s))
            return new Bounds(p.X, p.Y, bounds.Width, bounds.Height);
        return new Bounds();
    }

    protected static bool AdjustForDesktop(
        Point location,
        Screen screen,
        out Point adjustedPoint,
        out Screen adjustedScreen)
    {
        adjustedScreen = null;
        adjustedPoint = new Point();
        var pt = (Point)screen.WorkingArea.TopLeft + location;
        // The first screen whose working area contains the absolute point wins.
        var s = Screen.Screens.FirstOrDefault(s => s.WorkingArea.Contains(pt));
        if (s != null)
        {
            adjustedScreen = s;
            adjustedPoint = pt;
            return true;
        }
        return false;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            m_tipCard.Owner = null;
            m_tipCard.Dispose();
        }
        base.Dispose(disposing);
    }
}
