/*
 * Shows the color panel with a caller-supplied color list selected, and tracks whether that
 * session is active. ShowDialog(Control) first clears any earlier session, can tie the new one to
 * a parent control's focus, then calls ShowDialog(Window). That method builds a read-only native
 * list from ColorList, attaches it, switches the panel to list mode and selects the list through
 * the panel's own popup. Deactivate undoes all of this and raises the active-changed callback;
 * losing key status, closing the panel or the parent losing focus each lead there.
 */
using AppKit;
using System;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Eto.Mac;
using Eto.Mac.Drawing;
using Eto.Mac.Forms;
using Foundation;
using Rhino;
using Rhino.UI;
using Rhino.UI.Forms;

namespace RhinoMac.Controls
{
    class ColorListDialogHandler : ColorDialogHandler, ColorListDialog.IHandler
    {
        /// <summary>
        /// A native color list whose editability is a settable flag, so entries can be inserted
        /// while it is editable and the list then locked so the panel shows it read-only.
        /// </summary>
        class CanEditColorList : NSColorList
        {
            public bool CanEdit { get; set; } = true;

            public CanEditColorList(string name) : base(name)
            { }

            public override bool IsEditable => CanEdit;
        }

        /// <summary>
        /// Static, so one native list is shared by every instance of this handler; DetatchList
        /// detaches and clears it before a new one is built.
        /// </summary>
        static CanEditColorList _nsColorList;
        Control _parent;
        bool _isActive;
        NSColorPanelMode? _lastMode;

        public ColorList ColorList { get; set; }

        ColorListDialog Widget => (ColorListDialog)base.Widget;
        ColorListDialog.ICallback Callback => (ColorListDialog.ICallback)base.Callback;

        public bool IsActive => _isActive;

        public bool AutoDetatch { get; set; } = true;

        DialogResult ColorListDialog.IHandler.ShowDialog(Control parent)
        {
            DetatchParent();

            // With AutoDetatch off or no parent, no focus hook is set and _parent stays null, as
            // DetatchParent just left it.
            if (AutoDetatch && parent != null)
            {
                var drawable = parent as Drawable;
                if (drawable != null)
                {
                    #pragma warning disable CS0219
                    var canFocus = drawable.CanFocus;
                    #pragma warning restore CS0219
                }
                _parent = parent;
                parent.Focus();
                // DetatchParent at the start of each call removes the previous subscription, so
                // repeated calls do not stack handlers.
                parent.LostFocus += Parent_LostFocus;
            }
            return ShowDialog(parent?.ParentWindow);
        }

        void Parent_LostFocus(object sender, EventArgs e)
        {
            Deactivate();
        }

        public override DialogResult ShowDialog(Eto.Forms.Window parent)
        {
            DetatchList();

            if (ColorList != null)
            {
                _nsColorList = new CanEditColorList(ColorList.Name ?? string.Empty);
                // Each entry goes in at its own index, so a list of three colors lands at
                // positions 0, 1 and 2 in the same order.
                for (int i = 0; i < ColorList.Count; i++)
                {
                    var entry = ColorList[i];
                    _nsColorList.InsertColor(entry.Color.ToNSUI(), entry.Name, i);
                }
                _nsColorList.CanEdit = false;
                Control.AttachColorList(_nsColorList);
            }

            if (ColorList != null)
            {
                _lastMode = Control.Mode;
                Control.Mode = NSColorPanelMode.ColorList;
                // Finds the panel's popup that offers an item titled with the list name; selecting
                // it and firing its action makes the panel show that list.
                var popup = GetChild(Control.ContentView, ColorList.Name);
                if (popup != null)
                {
                    popup.SelectItem(ColorList.Name ?? string.Empty);
                    if (popup.Action != null && popup.Target != null)
                    {
                        popup.SendAction(popup.Action, popup.Target);
                    }
                }
            }

            _isActive = true;
            Callback.OnIsActiveChanged(Widget, EventArgs.Empty);
            var result = base.ShowDialog(parent);
            // Only when no parent control is tracked does the panel take key status.
            if (_parent == null)
                Control.MakeKeyWindow();
            return result;
        }

        static NSPopUpButton GetChild(NSView view, string containedItem)
        {
            if (view is NSPopUpButton popup && popup.ItemWithTitle(containedItem) != null)
                return popup;
            foreach (var child in view.Subviews)
            {
                var item = GetChild(child, containedItem);
                if (item != null)
                    return item;
            }
            return null;
        }

        void DetatchList()
        {
            if (_nsColorList != null)
            {
                Control.DetachColorList(_nsColorList);
                _nsColorList = null;
            }
        }

        void DetatchParent()
        {
            Control.SetTarget(null);
            Control.SetAction(null);

            if (_lastMode != null)
            {
                Control.Mode = _lastMode.Value;
                _lastMode = null;
            }

            if (_parent != null)
            {
                _parent.LostFocus -= Parent_LostFocus;
                _parent = null;
            }
        }

        protected override void OnWillClose(NSNotification notification)
        {
            base.OnWillClose(notification);
            // Deactivate is queued rather than run now, so it happens after the close notification
            // has been handled.
            Application.Instance.AsyncInvoke(Deactivate);
        }

        protected override void OnDidResignKey(NSNotification notification)
        {
            base.OnDidResignKey(notification);
            Deactivate();
        }

        public void Deactivate()
        {
            DetatchParent();
            DetatchList();
            _isActive = false;
            Callback.OnIsActiveChanged(Widget, EventArgs.Empty);
        }
    }
}
