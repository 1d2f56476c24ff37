using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Aspects;
using System.ComponentModel;
using Font = Eto.Drawing.Font;
using static RhinoCodeEditor.Extensions.RhinoCodeExtensions;

namespace RhinoCodeEditor.Components
{
    /// <summary>
    /// Provides a template for general options editors.
    /// </summary>
    public abstract class OptionsDialog<TModel>
    : EditorDialog where TModel : class, IEditorOptions
    {
        /// <summary>
        /// Subclasses place these in their layout; text comes from the TModel data context, so
        /// labels stay empty until DataContext is a TModel.
        /// </summary>
        protected readonly Button m_okay, m_cancel, m_reset;

        /// <summary>
        /// Null is a valid cached value, meaning the special default font selection, so null does
        /// not mean nothing is cached.
        /// </summary>
        protected Font? m_cachedFont;
        protected TModel m_cachedvm;

        /// <summary>
        /// Instantinates the dialog of the provided options editor type.
        /// </summary>
        public OptionsDialog(Window owner) : base(owner)
        {
            // Instantiate Okay, Cancel and Reset buttons
            m_okay = new SimpleButton
            {
                Style = "dialogs.button",
                MinimumSize = new Size(100, -1)
            };
            // OneWay because button labels only follow the model and never write back.
            m_okay.TextBinding.BindDataContext((TModel m) => m.OkButtonText, DualBindingMode.OneWay);
            // Apply runs before Submit so changes are committed while the model is still the data
            // context.
            m_okay.Click += (s, e) => { OnOkayOptions(); Submit(); };

            m_cancel = new SimpleButton
            {
                Style = "dialogs.button",
                MinimumSize = new Size(80, -1)
            };
            m_cancel.TextBinding.BindDataContext((TModel m) => m.CancelButtonText, DualBindingMode.OneWay);
            // Skip runs before Cancel so the font rollback happens even when Cancel closes the
            // dialog.
            m_cancel.Click += (s, e) => { OnSkipOptions(); Cancel(); };

            m_reset = new SimpleButton
            {
                Style = "dialogs.button",
                MinimumSize = new Size(100, -1)
            };
            m_reset.TextBinding.BindDataContext((TModel m) => m.ResetButtonText, DualBindingMode.OneWay);
            // Reset leaves the dialog open and affects only the current group, not the whole
            // model.
            m_reset.Click += (s, e) => OnResetOptions();

            // Binding title, card, messages and tip dots
            TitleBinding.BindDataContext((TModel m) => m.Title, DualBindingMode.OneWay);

            CardBinding.BindDataContext((TModel m) => m.TipCard, DualBindingMode.OneWay);

            MessagesBinding.BindDataContext((TModel m) => m.Messages, DualBindingMode.OneWay);

            ShowTipDotsTipBinding.BindDataContext((TModel m) => m.ShowTipDotsButtonTip, DualBindingMode.OneWay);
            // TwoWay so the user's tip dots toggle is written back to the model.
            ShowTipDotsBinding.BindDataContext((TModel m) => m.ShowTipDots, DualBindingMode.TwoWay);

            DefaultButton = m_okay;
        }

        /// <summary>
        /// This is a virtual method to allow to call on ok of dialog
        /// to applay chages in options.
        /// Override this method to provide custom implementation.
        /// this method is automatically called just before
        /// <see cref="Dialog.Submit"/> is called on the Dialog
        /// base instance implementation.
        /// </summary>
        protected virtual void OnOkayOptions() =>
          GetModel()?.ApplyChanges();
        /// <summary>
        /// Does nothing when there is no model or no current group.
        /// </summary>
        protected virtual void OnResetOptions() =>
          GetModel()?.Current?.ResetChanges();
        protected virtual void OnSkipOptions()
        {
            // Pattern match skips the rollback entirely when DataContext is null or not a TModel.
            if (GetModel() is TModel model)
            {
                // skip and reload
                model.SkipChanges();

                // keep cached font if general changed it.
                model.GeneralOptionsAspect.FontAspect.ValueOrDefault = m_cachedFont?.ToDisplayFont();
                // Unsubscribes from the current model, which may differ from the cached one if
                // DataContext changed after CacheVM.
                model.GeneralOptionsAspect.FontAspect.PropertyChanged -=
                  OnGeneralFontValueChanged;
            }
        }

        /// <summary>
        /// Gets the view model typed from data context
        /// since the typed view model property is not
        /// available in the base layout class.
        /// </summary>
        protected TModel GetModel() => DataContext as TModel;

        /// <summary>
        /// User cancel runs OnSkipOptions here, and a Cancel button click also runs it before
        /// Cancel; SkipChanges must tolerate being called twice.
        /// </summary>
        protected override void OnCancelled()
        {
            base.OnCancelled();
            OnSkipOptions();
        }

        /// <summary>
        /// Default implementation of caching members that need
        /// to be rollbacked in case of skip actions.
        /// For instance: General Options Font since it affect the
        /// editor direct without being applied trouh OnOkayOptions.
        /// Calling this method by your self will create a caching point
        /// so skip will go to this point where the changes was made.
        /// </summary>
        protected virtual void CacheVM(TModel vm)
        {
            // Cache change maybe override in derived to cache more members
            m_cachedvm = vm;
            // Font edits take effect in the editor without waiting for Apply, so they are watched
            // here and rolled back on skip.
            m_cachedvm.GeneralOptionsAspect.FontAspect.PropertyChanged +=
              OnGeneralFontValueChanged;

            // Font special select (null) cached for OnSkip to rollback to
            m_cachedFont = m_cachedvm.GeneralOptionsAspect.FontAspect.ValueOrDefault?.ToEtoFont();
        }
        /// <summary>
        /// Cached VM is droped in-case of Cancel by user
        /// Cached VM will NOT be droped in case of
        /// a cancel trhiggered programaticly
        /// in this case you must manually call DropVM()
        /// Drop cached VM only if the changes
        /// has been commited thought
        /// </summary>
        protected virtual void DropVM()
        {
            // Guard makes DropVM safe to call repeatedly or before any CacheVM.
            if (m_cachedvm is not null)
            {
                // Font special select (null) cached for OnSkip to rollback to
                m_cachedFont = null;

                // Detach before clearing the field, or the handler keeps pushing font changes from
                // a dropped model.
                m_cachedvm.GeneralOptionsAspect.FontAspect.PropertyChanged -=
                  OnGeneralFontValueChanged;

                m_cachedvm = null;
            }
        }

        /// <summary>
        /// This method is invoked by the general font option.
        /// When the font is reasgined the changes is pushed
        /// to editor isntance directly without a need to invoke
        /// apply exclusevly.
        /// </summary>
        protected void OnGeneralFontValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ValueOrDefault changes are pushed; other property notifications from the font
            // aspect are ignored.
            if (e.PropertyName == nameof(IToggleAspect<Font?>.ValueOrDefault))
                GetModel()?.GeneralOptionsAspect.PushFontChanges();
        }
    }
}
