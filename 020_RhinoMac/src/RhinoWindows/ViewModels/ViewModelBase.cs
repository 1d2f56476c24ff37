/*
 * Base for view models bound to a nib-loaded Window, where the window's nullable DialogResult
 * drives both closing and the command outcome. OkButtonClicked sets it to true once OkToClose
 * agrees. CancelButtonClicked sets it to false and closes the window. WindowShouldClose checks a
 * close request against the same rules. CommandResult then reads the final value after ShowDialog
 * returns.
 */
using Rhino.Commands;
using RhinoWindows;

using RhinoMac;
using Window = RhinoMac.Window;

namespace RhinoWindows.ViewModels
{
    /// <summary>
    /// Base class for view model instances
    /// </summary>
    public abstract class ViewModelBase : NotificationObject
    {
        protected ViewModelBase()
        {
        }

        /// <summary>
        /// Determines whether it is ok to close the current dialog window.
        /// </summary>
        /// <returns>true if it is ok to close the window; otherwise, false.</returns>
        /// <param name="parent">Parent.</param>
        public virtual bool OkToClose(object parent) { return true;  }

        [System.CLSCompliant(false)]
        public Window Window { get; set; }

        public virtual bool WindowShouldClose()
        {
            // Closing is allowed if OK already set the result to true, or if the subclass approves
            // with a null parent. A refused close resets the result to null so no stale value
            // remains.
            if (Window?.DialogResult == true || OkToClose(null))
                return true;
            if (null != Window)
                Window.DialogResult = null;
            return false;
        }

        public virtual void WindowWillClose()
        {

        }

        [System.CLSCompliant(false)]
        public Window CreateWindowAndAttach(string windowNibName)
        {
            var window = Window.FromNib(windowNibName, this);

            return window;
        }

        [System.CLSCompliant(false)]
        public Window CreateApplicationWindowAndAttach(string windowNibName)
        {
            var window = Window.FromApplicationNib(windowNibName, this);

            return window;
        }

        public Result ShowDialog(string windowClassName)
        {
            CreateWindowAndAttach(windowClassName);
            Window.ShowDialog();

            // Read after the modal loop ends, so it reflects whatever DialogResult the button
            // handlers left.
            return CommandResult;
        }

        public virtual void OkButtonClicked()
        {
            if (null == Window)
                return;
            // Cleared before asking OkToClose, so a refused OK leaves no earlier result behind.
            Window.DialogResult = null;
            if (!OkToClose(Window))
                return;
            if (Window.IsVisible)
            {
                Window.DialogResult = true;
                Window.Close();
            }
        }

        public virtual void CancelButtonClicked()
        {
            if (null == Window)
                return;
            try
            {
                // Any exception from this assignment is swallowed, and the finally block closes
                // the window either way.
                Window.DialogResult = false;
            }
            catch
            {
            }
            finally
            {
                Window.Close();
            }
        }

        public virtual void HelpButtonClicked()
        {

        }


        public bool InDesignMode
        {
            get {
                return false;
            }
        }

        public Result CommandResult
        {
            get
            {
                if (null == Window)
                    return Result.Failure;
                // GetValueOrDefault turns null into false, so a window closed without an explicit
                // result yields Cancel.
                return Window.DialogResult.GetValueOrDefault() ? Result.Success : Result.Cancel;
            }
        }

    }
}
