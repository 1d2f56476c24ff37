/*
 * Adds a ShowDialog overload taking a parent control to the color dialog and forwards it to a
 * handler that also reports an active flag.
 */
using Eto.Forms;
using Eto.Drawing;
using Eto;

namespace RhinoMac.Controls
{
	[Eto.Handler(typeof(IHandler))]
	class ModalColorDialog : ColorDialog
	{
		public new interface IHandler : ColorDialog.IHandler
		{
			bool IsActive { get; }
			DialogResult ShowDialog(Control parent);
		}

		IHandler Handler => (IHandler)base.Handler;

		public DialogResult ShowDialog(Control parent)
		{
			return Handler.ShowDialog(parent);
		}
	}
}
