/*
 * Builds a small dialog that records one shortcut for a key binding. A keyboard-style KeysArtist
 * starts from the binding's current keys and draws through the model's KeysAspect and the dialog's
 * theme. Its Committed event assigns the new ShortKeys through the model's key options aspect and
 * submits, while Cancelled closes the dialog. Below it, a status bar shows the model's messages,
 * with the assign prompt in its left tray.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

using RC = Rhino.Runtime.Code;
using RCE = Rhino.Runtime.Code.Editor;
using RCEA = Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Components
{
    public class KeysAssignDialog<TModel> : BaseDialog
        where TModel : class, IEditorKeyOptions
    {
        #region Constructors

        public KeysAssignDialog(Window owner, RCEA.KeyBinding binding) : base(owner)
        {
            {
                // When the binding's keys are not ShortKeys, the cast yields null and the editor
                // starts empty with Keys.None.
                var keysArt = new KeysArtist(keyboard: true)
                {
                    Keys = (binding.Keys as Commands.ShortKeys)?.Keys ?? Keys.None
                };

                keysArt.KeysAspectBinding.BindDataContext((TModel m) => m.KeysAspect);
                keysArt.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);

                keysArt.Focus();

                keysArt.Committed += () =>
                {
                    // When the data context is not a key options aspect, nothing is assigned but
                    // the dialog still submits.
                    if (GetModel() is RCEA.IKeyOptionsAspect aspect)
                        aspect.Keys.Assign(binding, new Commands.ShortKeys(keysArt.Keys, false));

                    Submit();
                };

                keysArt.Cancelled += () =>
                {
                    Cancel();
                };

                var assignTip = new ControlBoardLabel();

                assignTip.TextBinding.BindDataContext((TModel m) => m.AssignPrompt, DualBindingMode.OneWay);
                assignTip.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);

                var status = new StatusBar();

                status.MessagesBinding.BindDataContext((TModel m) => m.Messages, DualBindingMode.OneWay);
                status.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

                status.LeftTray.AddToTray(assignTip, false);

                this.Menu = new MenuBar()
                {
                    IncludeSystemItems = MenuBarSystemItems.None
                };

                base.ClientSize = s_size;

                base.Content = new TableLayout()
                {
                    Rows =
                    {
                        new TableRow
                        {
                            // Lets the key editor take all the height the status bar row leaves.
                            ScaleHeight = true,
                            Cells = { keysArt }
                        },
                        status
                    }
                };
            }
        }
        #endregion

        /// <summary>
        /// The height gives 120 to the key editor plus one tray height for the status bar.
        /// </summary>
        protected static readonly Size s_size = new Size(256, 120 + RhinoCodeEditor.UI.Theme.TrayHeight);

        protected TModel GetModel() => this.DataContext as TModel;
    }
}
