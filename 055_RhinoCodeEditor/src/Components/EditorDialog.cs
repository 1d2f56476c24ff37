/*
 * A modal editor dialog that hosts a tip card and a status bar and exposes bindable properties
 * that feed into them. The constructor registers named text-box and text-area styles, builds both
 * child controls and binds their commands, messages and theme one-way back to this dialog, so
 * setting InspectCommand, DismissCommand, Messages or Theme here updates the status bar. A toggle
 * button in the status bar's left tray flips ShowTipDots. A cancel runs the optional
 * IEditorDialog.OnCancel callback, and the tip card's Owner is set on load and cleared on unload
 * and on dispose.
 */
using System;
using System.ComponentModel;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
    public class EditorDialog: BaseDialog, IEditorDialog
    {
        protected readonly TipCard m_tipCard;
        protected readonly StatusBar m_statusBar;
        protected ICommand m_inspectCmd;
        protected ICommand m_dismissCmd;
        protected MessageStack m_messages;
        protected IEditorTipCard m_tipCardVM;
        protected bool m_showTips = true;
        protected string m_showTipsTip = string.Empty;

        /// <summary>
        /// Each access builds a new binding over Card; consumers bind to it to be told of the
        /// change notification raised in the setter.
        /// </summary>
        public BindableBinding<EditorDialog, IEditorTipCard> CardBinding => new BindableBinding<EditorDialog, IEditorTipCard>(
            this, Binding.Property<IEditorTipCard>(nameof(Card)));

        public IEditorTipCard Card
        {
            get => m_tipCardVM;
            set
            {
                // Compares by reference, so assigning the same instance again neither resets the
                // tip card's DataContext nor raises a notification.
                if (ReferenceEquals(m_tipCardVM, value))
                    return;
                m_tipCardVM = value;
                // The card view model is handed to the tip card directly as its DataContext, not
                // through a binding.
                m_tipCard.DataContext = m_tipCardVM;
                OnPropertyChanged();
            }
        }

        public BindableBinding<EditorDialog, bool> ShowTipDotsBinding => new BindableBinding<EditorDialog, bool>(
            this, Binding.Property<bool>(nameof(ShowTipDots)));

        public bool ShowTipDots
        {
            get => m_showTips;
            set
            {
                if (m_showTips != value)
                {
                    m_showTips = value;
                    OnPropertyChanged();
                }
            }
        }

        public BindableBinding<EditorDialog, string> ShowTipDotsTipBinding => new BindableBinding<EditorDialog, string>(
            this, Binding.Property<string>(nameof(ShowTipDotsTip)));

        public string ShowTipDotsTip
        {
            get => m_showTipsTip;
            set
            {
                // Null is stored as an empty string, so a binding never reads null; for example,
                // setting null while the value is already empty raises no notification.
                string tipText = value ?? string.Empty;
                if (m_showTipsTip != tipText)
                {
                    m_showTipsTip = tipText;
                    OnPropertyChanged();
                }
            }
        }

        public BindableBinding<EditorDialog, ICommand> InspectCommandBinding => new BindableBinding<EditorDialog, ICommand>(
            this, Binding.Property<ICommand>(nameof(InspectCommand)));

        public ICommand InspectCommand
        {
            get => m_inspectCmd;
            set
            {
                if (ReferenceEquals(m_inspectCmd, value))
                    return;
                m_inspectCmd = value;
                OnPropertyChanged();
            }
        }

        public BindableBinding<EditorDialog, ICommand> DismissCommandBinding => new BindableBinding<EditorDialog, ICommand>(
            this, Binding.Property<ICommand>(nameof(DismissCommand)));

        public ICommand DismissCommand
        {
            get => m_dismissCmd;
            set
            {
                if (ReferenceEquals(m_dismissCmd, value))
                    return;
                m_dismissCmd = value;
                OnPropertyChanged();
            }
        }

        public BindableBinding<EditorDialog, MessageStack> MessagesBinding => new BindableBinding<EditorDialog, MessageStack>(
            this, Binding.Property<MessageStack>(nameof(Messages)));

        public MessageStack Messages
        {
            get => m_messages;
            set
            {
                if (ReferenceEquals(m_messages, value))
                    return;
                m_messages = value;
                OnPropertyChanged();
            }
        }

        public EditorDialog(Window owner): base(owner)
        {
            // Four named styles are registered: the standard ones use Ruler.ButtonHeight with 4 px
            // top padding, and the compact ones use a fixed height of 22 with 2 px top padding.
            Styles.Add<SafeTextBox>("dialogs.safeTextBox", ct =>
            {
                ct.Height = Ruler.ButtonHeight;
                ct.Font = SystemFonts.Default(decoration: FontDecoration.None);
                ct.Padding = new Padding(4, 4, 4, 1);
            });
            Styles.Add<SafeTextBox>("dialogs.compactSafeTextBox", ct =>
            {
                ct.Height = 22;
                ct.Font = SystemFonts.Default(decoration: FontDecoration.None);
                ct.Padding = new Padding(4, 2, 4, 1);
            });
            Styles.Add<SafeTextArea>("dialogs.safeTextArea", ct =>
            {
                ct.Height = Ruler.ButtonHeight;
                ct.Font = SystemFonts.Default(decoration: FontDecoration.None);
                ct.Padding = new Padding(4, 4, 4, 1);
            });
            Styles.Add<SafeTextArea>("dialogs.compactSafeTextArea", ct =>
            {
                ct.Height = 22;
                ct.Font = SystemFonts.Default(decoration: FontDecoration.None);
                ct.Padding = new Padding(4, 2, 4, 1);
            });

            // The tip card is created with this dialog but gets its Owner only in OnLoadComplete.
            m_tipCard = new TipCard(this);
            m_tipCard.ThemeBinding.Bind(this, (c) => c.Theme);

            m_statusBar = new StatusBar();
            // These bindings read from the dialog, so the status bar follows later assignments to
            // these properties.
            m_statusBar.InspectCommandBinding.Bind(this, (c) => c.InspectCommand);
            m_statusBar.DismissCommandBinding.Bind(this, (c) => c.DismissCommand);
            m_statusBar.MessagesBinding.Bind(this, (c) => c.Messages);
            m_statusBar.ThemeBinding.Bind(this, (c) => c.Theme);

            var tip = new IconButton(Icons.TipToggle);
            tip.TooltipBinding.Bind(this, (c) => c.ShowTipDotsTip);
            tip.ToggledBinding.Bind(this, (c) => c.ShowTipDots);
            tip.ThemeBinding.Bind(this, (c) => c.Theme);
            // Clicking inverts ShowTipDots, and ToggledBinding then carries the new state back to
            // the button.
            tip.Click += (s, e) => ShowTipDots = !ShowTipDots;
            m_statusBar.LeftTray.AddToTray(tip);
        }

        /// <summary>
        /// Meant for key handlers: Escape is marked handled and cancels the dialog, and any other
        /// key passes through untouched.
        /// </summary>
        public void MaybeCancelDialog(KeyEventArgs e)
        {
            if (e.Key == Keys.Escape)
            {
                e.Handled = true;
                Cancel();
            }
        }

        #region IEditorDialog

        /// <summary>
        /// The callback is stored on an explicit interface property, so it can only be reached
        /// through an IEditorDialog reference.
        /// </summary>
        OnCancel IEditorDialog.OnCancel { get; set; }

        bool IEditorDialog.IsCanceled => Canceled;

        /// <summary>
        /// Opens the dialog with ShowModal.
        /// </summary>
        void IEditorDialog.Open() => ShowModal();

        void IEditorDialog.Cancel() => Cancel();

        void IEditorDialog.Close() => Close();

        #endregion

        #region Framework

        /// <summary>
        /// Because the method is async void, the framework's call returns at the first incomplete
        /// await in the callback. Any exception the callback throws is logged and not rethrown.
        /// </summary>
        protected override async void OnCancelling(CancelEventArgs args)
        {
            base.OnCancelled();

            // A cast is needed because OnCancel is implemented explicitly.
            var callback = ((IEditorDialog)this).OnCancel;
            if (callback is not null)
            {
                try
                {
                    await callback(args);
                }
                catch (Exception e)
                {
                    RhinoCode.Logger.Error($"Error during {nameof(IEditorDialog)}.{nameof(IEditorDialog.OnCancel)} invocation | {e}");
                }
            }
        }

        protected override void OnLoadComplete(EventArgs e)
        {
            base.OnLoadComplete(e);
            // The owner is assigned only after loading completes, so the tip card attaches to a
            // window that is already loaded.
            m_tipCard.Owner = this;
        }

        protected override void OnUnLoad(EventArgs e)
        {
            // The owner link is cleared before the base unload runs.
            m_tipCard.Owner = null;
            base.OnUnLoad(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The owner is cleared before the card is disposed, so the card no longer refers
                // to this dialog.
                m_tipCard.Owner = null;
                m_tipCard.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
